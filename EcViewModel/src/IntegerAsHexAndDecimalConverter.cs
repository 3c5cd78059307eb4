/*
 * Formats an unsigned 32-bit value as eight hex digits followed by its decimal form, for display
 * only.
 */
using System;
using System.Windows.Data;

namespace EcViewModel
{
    /// <summary>
    /// 整数値16進と10進両方の表記で表しているコンバータです。
    /// </summary>
    public class IntegerAsHexAndDecimalConverter : IValueConverter
    {
        /// <summary>
        /// バインディング ソースでバインディング ターゲットのデータを変換します。
        /// </summary>
        /// <param name="value">コンバート対象の値</param>
        /// <param name="typeTarget">ターゲットの型</param>
        /// <param name="parameter">使用するコンバーター パラメータ</param>
        /// <param name="culture">コンバーターで使用するカルチャ</param>
        /// <returns>16進と10進で表記した文字列</returns>
        public object Convert(object value, System.Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed UInt32 passes. Null and any other type, even an int, throw
            // ArgumentNullException.
            if (value == null || value.GetType() != typeof(UInt32))
            {
                throw new ArgumentNullException("value");
            }
            // Both placeholders use the same argument, so 255 gives "0x000000FF (255)" and
            // 4294967295 gives "0xFFFFFFFF (4294967295)".
            return string.Format("0x{0:X8} ({0})", value);
        }

        /// <summary>
        /// バインディング ターゲットでバインディング ソースのデータを変換します。
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="typeTarget">ターゲットの型</param>
        /// <param name="parameter">使用するコンバーター パラメータ</param>
        /// <param name="culture">コンバーターで使用するカルチャ</param>
        /// <returns>なし</returns>
        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion runs one way only, so a TwoWay binding through this converter would throw
            // here.
            throw new NotSupportedException();
        }
    }
}
