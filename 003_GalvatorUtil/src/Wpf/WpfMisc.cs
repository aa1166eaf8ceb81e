/*
 * Extension helpers that add or subtract a Size component-wise, either offsetting a Point or
 * combining two sizes.
 */
using System.Windows;

namespace Galvator.Util.Wpf
{
    public static class WpfMisc
    {
        public static Point Add(this Point point, Size size)
        {
            return new Point(point.X + size.Width, point.Y + size.Height);
        }

        public static Size Add(this Size size1, Size size2)
        {
            return new Size(size1.Width + size2.Width, size1.Height + size2.Height);
        }

        public static Point Subtract(this Point point, Size size)
        {
            return new Point(point.X - size.Width, point.Y - size.Height);
        }

        public static Size Subtract(this Size size1, Size size2)
        {
            // Size rejects negative dimensions, so this throws ArgumentException when size2
            // exceeds size1 in either dimension.
            return new Size(size1.Width - size2.Width, size1.Height - size2.Height);
        }
    }
}
