/*
 * Supplies the int addition, subtraction and per-second conversion the base rate counter needs.
 */
using System;

namespace Galvator.Util
{
	public class Int32PerSecondRateCounter : PerSecondRateCounter<Int32>
	{
		public Int32PerSecondRateCounter( TimeSpan tsWindow ) : base( tsWindow ) {}

		#region PerSecondRateCounter<int> Members

		protected override int _SumUnit( int unit1, int unit2 )
		{
			return unit1 + unit2;
		}

		protected override int _DiffUnit( int unit1, int unit2 )
		{
			return unit1 - unit2;
		}

		protected override double _UnitsPer( int unit )
		{
			// The int is divided as a double, so 30 over 10 seconds gives 3.0, and equal
			// timestamps give Infinity or NaN.
			return unit / (MostRecent - Start).TotalSeconds;
		}

		#endregion
	}
}
