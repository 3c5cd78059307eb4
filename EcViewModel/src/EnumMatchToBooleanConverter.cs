/*
 * Maps an enum value to true when its name equals the converter parameter. In the other direction
 * it maps a true target back to the enum member named by the parameter.
 */
using System;
using System.Windows.Data;

namespace EcViewModel
{
    /// <summary>
    /// 列挙型から論理型へ変換するコンバータです。
    /// </summary>
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// データを渡されたターゲットに転送する前に変更します。
        /// </summary>
        /// <param name="value">source から提供された値</param>
        /// <param name="targetType"><paramref name="value"/> パラメータでターゲット プロパティの型へのバインディングを表す型</param>
        /// <param name="parameter">使用する変換子パラメータ値</param>
        /// <param name="culture">変換子で使用するカルチャ</param>
        /// <returns>変換子によって生成された値。</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value == null) || (parameter == null))
                return false;
            string checkValue = value.ToString();
            string targetValue = parameter.ToString();
            // Compares names, not numbers, and ignores case: a member named Online with parameter
            // "online" gives true.
            return checkValue.Equals(targetValue,
                     StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// データをターゲットからソースに転送する前に変更します。
        /// </summary>
        /// <param name="value">ターゲットによって更新されたバインディング ターゲット</param>
        /// <param name="targetType"><paramref name="value"/> パラメータの型</param>
        /// <param name="parameter">使用する変換子パラメータ値</param>
        /// <param name="culture">変換子で使用するカルチャ</param>
        /// <returns>変換子によって生成された値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value == null) || (parameter == null))
                return null;
            bool useValue;
            string targetValue = parameter.ToString();
            try
            {
                // A value that is not a boxed bool counts as false.
                useValue = (bool)value;
            }
            catch
            {
                useValue = false;
            }

            // Only true maps back; false or an empty parameter returns null. Enum.Parse throws
            // ArgumentException when the parameter names no member of targetType, and it also
            // accepts a numeric string.
            if (useValue && targetType != null && targetValue != string.Empty)
                return Enum.Parse(targetType, targetValue);
            else
                return null;
        }
    }
}
