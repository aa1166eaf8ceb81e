using System;
using System.Collections.Generic;

namespace Galvator.Util
{
    /// <summary>
    /// Counts units added over time and gives their rate per second over a sliding window.
    /// </summary>
    public abstract class PerSecondRateCounter<T>
    {
        protected PerSecondRateCounter(TimeSpan tsWindow)
        {
            _tsWindow = tsWindow;
        }

        /// <summary>
        /// Time of the oldest units still in the window.
        /// </summary>
        public DateTime Start
        {
            get { return _rgentry.Count > 0 ? _rgentry.Peek().Key : MostRecent; }
        }

        /// <summary>
        /// Time of the latest add.
        /// </summary>
        public DateTime MostRecent { get; private set; }

        public double UnitsPerSecond
        {
            get { return _UnitsPer(_total); }
        }

        public void Add(T unit)
        {
            Add(unit, DateTime.Now);
        }

        public void Add(T unit, DateTime dt)
        {
            _rgentry.Enqueue(new KeyValuePair<DateTime, T>(dt, unit));
            _total = _SumUnit(_total, unit);
            MostRecent = dt;

            // Units more than the window behind the latest add leave the total.
            while (_rgentry.Count > 0 && MostRecent - _rgentry.Peek().Key > _tsWindow)
            {
                _total = _DiffUnit(_total, _rgentry.Dequeue().Value);
            }
        }

        // subclass p/i
        protected abstract T _SumUnit(T unit1, T unit2);
        protected abstract T _DiffUnit(T unit1, T unit2);
        protected abstract double _UnitsPer(T unit);

        // private
        private readonly TimeSpan _tsWindow;
        private readonly Queue<KeyValuePair<DateTime, T>> _rgentry = new Queue<KeyValuePair<DateTime, T>>();
        private T _total;
    }
}
