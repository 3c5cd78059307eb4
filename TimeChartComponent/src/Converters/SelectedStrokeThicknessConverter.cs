/*
 * Maps a selected flag to a stroke thickness for binding: 2 when selected and 1 otherwise, with
 * the reverse conversion as well.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TimeChartComponent.Converters
{
    public class SelectedStrokeThicknessConverter : IValueConverter
    {
        public const double THICKNESS_SELECT = 2;
        public const double THICKNESS_NORMAL = 1;

        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? THICKNESS_SELECT : THICKNESS_NORMAL;
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            double thickness = (double)value;
            // Any thickness of 2 or more counts as selected, so 1.5 gives false and 3 gives true.
            return THICKNESS_SELECT <= thickness;
        }
    }
}
