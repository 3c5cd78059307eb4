/*
 * Maps a selected flag to an opacity for binding: 1 when selected and 0.7 otherwise, with the
 * reverse conversion as well.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TimeChartComponent.Converters
{
    public class SelectedOpacityConverter : IValueConverter
    {
        public const double OPACITY_SELECT = 1;
        public const double OPACITY_NORMAL = 0.7;

        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? OPACITY_SELECT : OPACITY_NORMAL;
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            double opacity = (double)value;
            // Only an exact 1 counts as selected, so 0.7, or any other value such as 0.9, gives
            // false.
            return OPACITY_SELECT == opacity;
        }
    }
}
