using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Galvator.Util.Wpf
{
    /// <summary>
    /// Converts a Color to a SolidColorBrush, and a SolidColorBrush back to its Color.
    /// </summary>
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((SolidColorBrush)value).Color;
        }
    }
}
