/*
 * Converts between TimeChartData's distance unit enum and its short display label, using
 * UNIT_STRINGS in one direction and a matching switch in the other.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;

namespace TimeChartComponent.Converters
{
    /// <summary>
    /// 距離単位種別変換コンバータ(距離単位種別 ←→ String値)
    /// </summary>
    public class DistanceUnitConverter : IValueConverter
    {
        /// <summary>
        /// 距離単位種別 →String値 変換ディクショナリー
        /// </summary>
        public static readonly Dictionary<TimeChartData.DistanceUnitTypes, string> UNIT_STRINGS
            = new Dictionary<TimeChartData.DistanceUnitTypes, string>()
        {
            {TimeChartData.DistanceUnitTypes.SamplingNumber, "SMPL"},
            {TimeChartData.DistanceUnitTypes.ElapsedTime_MS, "ms"},
            {TimeChartData.DistanceUnitTypes.ElapsedTime_S, "s"},
            {TimeChartData.DistanceUnitTypes.ElapsedTime_M, "min"},
            {TimeChartData.DistanceUnitTypes.ElapsedTime_H, "h"}          
        };

        /// <summary>
        /// 距離単位種別 →String値 へ変換する
        /// </summary>
        /// <param name="value">距離単位種別</param>
        /// <param name="type"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>距離単位</returns>
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed DistanceUnitTypes, and a member missing from UNIT_STRINGS
            // makes the indexer throw KeyNotFoundException, so every unit needs an entry in the
            // dictionary.
            TimeChartData.DistanceUnitTypes distanceType = (TimeChartData.DistanceUnitTypes)value;
            return UNIT_STRINGS[distanceType];
        }

        /// <summary>
        /// String値 → 距離単位種別 へ変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="type"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>距離単位種別</returns>
        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cases mirror UNIT_STRINGS, so each label that Convert produces maps back to its
            // unit; for example "min" returns ElapsedTime_M. Matching is exact and case-sensitive,
            // so "MS" matches no case.
            switch((string)value)
            {
                case "SMPL": return TimeChartData.DistanceUnitTypes.SamplingNumber;
                case "ms": return TimeChartData.DistanceUnitTypes.ElapsedTime_MS;
                case "s": return TimeChartData.DistanceUnitTypes.ElapsedTime_S;
                case "min": return TimeChartData.DistanceUnitTypes.ElapsedTime_M;
                case "h": return TimeChartData.DistanceUnitTypes.ElapsedTime_H;
            }

            // Any label that matches no case, including null, falls back to SamplingNumber instead
            // of failing, while a value that is not a string throws on the cast above.
            return TimeChartData.DistanceUnitTypes.SamplingNumber;
        }
    }
}
