/*
 * Maps a boolean to Visible or Hidden for binding, and converts back.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TimeChartComponent.Converters
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // False gives Hidden rather than Collapsed, so the element keeps its layout space
            // while it is invisible.
            return (bool)value ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visi = (Visibility)value;
            // Only Visible gives true; Hidden and Collapsed both give false.
            return visi == Visibility.Visible;
        }
    }
}
