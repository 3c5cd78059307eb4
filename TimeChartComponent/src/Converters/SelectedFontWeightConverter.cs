/*
 * Maps a selected flag to a font weight for binding: true gives ExtraBold and false gives Normal.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TimeChartComponent.Converters
{
    public class SelectedFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? FontWeights.ExtraBold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            FontWeight weight = (FontWeight)value;
            // Any weight at or above ExtraBold counts as selected, so Black also gives true and
            // SemiBold gives false.
            return FontWeights.ExtraBold <= weight;
        }
    }
}
