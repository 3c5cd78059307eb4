/*
 * Converts a Color to a SolidColorBrush for binding, and converts back by reading the brush's
 * Color.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;

namespace TimeChartComponent.Converters
{
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // Creates a new brush on every call; any value that is not a boxed Color throws on the
            // cast.
            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((SolidColorBrush)value).Color;
        }
    }
}
