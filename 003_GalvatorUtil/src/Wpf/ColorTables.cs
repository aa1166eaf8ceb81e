/*
 * Builds fixed-size color lookup tables from WPF gradient stops and exposes three shared rainbow
 * variants. MultiPointGradientColorTable splits a stop collection into GradientRange segments. It
 * then picks one table length large enough that the steepest segment changes each channel by about
 * one level per entry, and interpolates each segment into its share of that length. The ColorTable
 * base constructor copies the lazily generated sequence into an array, so stop validation and
 * generation happen during construction. RainbowColorTable passes every color through an optional
 * modifier and then a sine curve, and MutedRainbowColorTable supplies a modifier that evens out
 * the channel sums.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Galvator.Util.Wpf
{
    /// <summary>
    /// Represents a table of color values for gradients and colormap styles.
    /// </summary>
    public class ColorTable : IEnumerable<Color>
    {
        public static ColorTable LinearRainbow
        {
            get { return _linearRainbow.Value; }
        }

        public static ColorTable Rainbow
        {
            get { return _rainbow.Value; }
        }

        public static ColorTable MutedRainbow
        {
            get { return _mutedRainbow.Value; }
        }

        public static GradientStopCollection RainbowGradientStops
        {
            // Returns a new collection of copied stops on each call, so callers may change it
            // without altering the shared rainbow stops.
            get { return _rainbowPoints.Clone(); }
        }

        private readonly Color[] _table;

        /// <summary>
        /// Each table property returns the Value of its static Lazy field, so all callers share one
        /// instance of each table.
        /// </summary>
        private static readonly Lazy<LinearRainbowColorTable> _linearRainbow =
            LazyF.Create(() => new LinearRainbowColorTable());

        private static readonly Lazy<RainbowColorTable> _rainbow =
            LazyF.Create(() => new RainbowColorTable());

        private static readonly Lazy<MutedRainbowColorTable> _mutedRainbow =
            LazyF.Create(() => new MutedRainbowColorTable());

        /// <summary>
        /// Seven stops evenly spaced at sixths from offset 0 to offset 1, which meets the first and
        /// last offset checks in _GetTable. Each neighbouring pair differs in a single channel.
        /// </summary>
        protected static readonly GradientStopCollection _rainbowPoints =
            new GradientStopCollection()
            {
                    new GradientStop(Colors.Red, 0.0 / 6.0),
                    new GradientStop(Colors.Yellow, 1.0 / 6.0),
                    new GradientStop(Color.FromRgb(0, 255, 0), 2.0 / 6.0),
                    new GradientStop(Colors.Cyan, 3.0 / 6.0),
                    new GradientStop(Colors.Blue, 4.0 / 6.0),
                    new GradientStop(Colors.Magenta, 5.0 / 6.0),
                    new GradientStop(Color.FromRgb(255, 0, 1), 6.0 / 6.0)
            };

        /// <summary>
        /// Indexes straight into the array, so an index outside 0 to Count - 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Color this[int index]
        {
            get { return _table[index]; }
        }

        public int Count
        {
            get { return _table.Length; }
        }

        public IEnumerator<Color> GetEnumerator()
        {
            for (int i = 0; i < _table.Length; i++)
            {
                yield return _table[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// ToArray enumerates the source once and keeps the copy, which is what runs the _GetTable
        /// iterator and any modifier Select, so invalid stops throw from this constructor.
        /// </summary>
        protected ColorTable(IEnumerable<Color> table)
        {
            _table = table.ToArray();
        }
    }

    /// <summary>
    /// Represents a color table that uses a GradientStopCollection to generate a full table.
    /// </summary>
    public class MultiPointGradientColorTable : ColorTable
    {
        /// <summary>
        /// One segment between two adjacent stops, holding the start color and the signed
        /// per-channel differences (-255 to 255) to the end color.
        /// </summary>
        private struct GradientRange
        {
            private readonly Color _startColor;
            private readonly int _deltaA;
            private readonly int _deltaR;
            private readonly int _deltaG;
            private readonly int _deltaB;

            public int ColorCount { get; private set; }

            public double OffsetLength { get; private set; }

            public GradientRange(GradientStop start, GradientStop end)
                : this()
            {
                _startColor = start.Color;
                Color endColor = end.Color;
                _deltaA = endColor.A - _startColor.A;
                _deltaR = endColor.R - _startColor.R;
                _deltaG = endColor.G - _startColor.G;
                _deltaB = endColor.B - _startColor.B;

                // The number of entries needed so no channel moves more than one level per step:
                // red to yellow has a green delta of 255, giving 256.
                ColorCount = new[] { _deltaR, _deltaG, _deltaB, _deltaA }.Max(delta => Math.Abs(delta)) + 1;

                OffsetLength = end.Offset - start.Offset;

                if (OffsetLength < 0)
                {
                    throw new ArgumentOutOfRangeException("Invalid gradient stop values. The start value must have an offset not greater than that of the end value.");
                }
            }

            /// <summary>
            /// With n = outputCount - 1, yields n colors for steps 1 to n. The start color is left
            /// out because the preceding segment, or the first yield in _GetTable, already produced
            /// it. Step n equals the end color exactly, and an outputCount of 1 or less yields
            /// nothing.
            /// </summary>
            public IEnumerable<Color> GetColors(int outputCount)
            {
                outputCount--;
                for (int i = 1; i <= outputCount; i++)
                {
                    // Each step adds i/n of the delta, and the byte cast truncates, so a delta of
                    // 255 over n = 255 rises by exactly one per step.
                    double a = _startColor.A + i * _deltaA / (double)outputCount;
                    double r = _startColor.R + i * _deltaR / (double)outputCount;
                    double g = _startColor.G + i * _deltaG / (double)outputCount;
                    double b = _startColor.B + i * _deltaB / (double)outputCount;

                    yield return Color.FromArgb
                        (
                            (byte)a,
                            (byte)r,
                            (byte)g,
                            (byte)b
                        );
                }
            }

            private int _CompensateForGamma(double componentValue, double gammaCompensation)
            {
                double value = componentValue / 255.0;
                value = Math.Pow(value, gammaCompensation);

                return (int)Math.Round(value * 255.0);
            }
        }

        private const string _kargErrorMessage = "gradientPoints must have at least two Color values";

        public MultiPointGradientColorTable(GradientStopCollection gradientStops)
            : base(_GetTable(gradientStops))
        { }

        public MultiPointGradientColorTable(GradientStopCollection gradientStops, Func<Color, Color> modifier)
            : base(_GetTable(gradientStops).Select(modifier))
        { }

        /// <summary>
        /// Using the given GradientStopCollection, generates a full table of output Colors.
        /// </summary>
        private static IEnumerable<Color> _GetTable(GradientStopCollection gradientStops)
        {
            if (gradientStops.Count < 2)
            {
                throw new ArgumentException("At least two gradient stop values are required");
            }

            // Offsets must span exactly 0 to 1 so that each segment's OffsetLength is its fraction
            // of the whole table.
            if (gradientStops[0].Offset != 0)
            {
                throw new ArgumentException("First gradient stop must have offset of 0");
            }

            if (gradientStops[gradientStops.Count - 1].Offset != 1)
            {
                throw new ArgumentException("Last gradient stop must have offset of 1");
            }

            var stops = gradientStops.ToArray();
            var ranges = Enumerable.Range(0, stops.Length - 1)
                .Select(i => new GradientRange(stops[i], stops[i + 1]))
                .ToArray();

            // The total length is the largest ColorCount / OffsetLength over all segments, so
            // every segment's share gets at least its ColorCount entries. For the rainbow stops a
            // segment needs 256 entries over a length of 1/6, giving 1536.
            int outputCount = (int)Math.Round(ranges[0].ColorCount / ranges[0].OffsetLength);

            foreach (var range in ranges)
            {
                int rangeNeededCount = (int)Math.Round(range.ColorCount / range.OffsetLength);
                if (rangeNeededCount > outputCount)
                {
                    outputCount = rangeNeededCount;
                }
            }

            // Always start with this color
            yield return stops[0].Color;

            foreach (var range in ranges)
            {
                // A segment's share is its OffsetLength times the total. A rainbow segment gets
                // round(1536 / 6) = 256 and contributes 255 new colors, so the rainbow table holds
                // 1 + 6 * 255 = 1531 entries rather than exactly outputCount.
                int thisRangeOutputCount = (int)Math.Round(range.OffsetLength * outputCount);
                var rangeOutputColors = range.GetColors(thisRangeOutputCount);

                foreach (var color in rangeOutputColors)
                {
                    yield return color;
                }
            }
        }
    }

    public class LinearRainbowColorTable : MultiPointGradientColorTable
    {
        internal LinearRainbowColorTable()
            : base(_rainbowPoints)
        { }
    }

    /// <summary>
    /// Represents a full-scale rainbow color table.
    /// </summary>
    public class RainbowColorTable : MultiPointGradientColorTable
    {
        /// <summary>
        /// The caller's modifier runs first and the sine curve last, so the curve sees the modified
        /// color and every result has full alpha.
        /// </summary>
        internal RainbowColorTable(Func<Color, Color> modifier)
            : base(ColorTable._rainbowPoints, color => _CurveColor(modifier(color)))
        { }

        internal RainbowColorTable()
            : this(color => color)
        { }

        private static Color _CurveColor(Color color)
        {
            return Color.FromArgb(255, _LinearToCurved(color.R), _LinearToCurved(color.G), _LinearToCurved(color.B));
        }

        private static byte _LinearToCurved(byte linear)
        {
            // Maps 0 to 255 onto a quarter sine wave, keeping 0 and 255 fixed and lifting middle
            // values. Adding 0.5 before the byte cast rounds to nearest, so 128 becomes 181.
            double val = linear / 255.0 * (Math.PI / 2.0);
            return (byte)(255.0 * Math.Sin(val) + 0.5);
        }
    }

    /// <summary>
    /// Represents a rainbow color table with lower saturation.
    /// </summary>
    public class MutedRainbowColorTable : RainbowColorTable
    {
        internal MutedRainbowColorTable()
            : base(color => _NormalizeColor(color))
        { }

        /// <summary>
        /// Scales the channels so they sum to about 255 before the curve is applied. Red (255, 0,
        /// 0) is unchanged, while yellow (255, 255, 0) becomes (128, 128, 0), so two-channel colors
        /// get no larger channel sum than single-channel ones.
        /// </summary>
        private static Color _NormalizeColor(Color color)
        {
            double sum = color.R + color.G + color.B;
            double factor = 255.0 / sum;

            return Color.FromRgb
                (
                (byte)(color.R * factor + 0.5),
                (byte)(color.G * factor + 0.5),
                (byte)(color.B * factor + 0.5)
                );
        }
    }
}
