/*
 * Turns a bool into Visible or Hidden, one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EcViewModel
{
    /// <summary>
    /// 論理値を可視性に変換するコンバータです。
    /// </summary>
    public class EmiVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// ソースからターゲットへ渡されたデータを変換します。
        /// </summary>
        /// <param name="value">ソースに指定された値</param>
        /// <param name="typeTarget">ターゲットの型</param>
        /// <param name="parameter">使用するコンバーター パラメーターを渡します</param>
        /// <param name="culture">コンバーターで使用する国別情報</param>
        /// <returns>可視性</returns>
        public object Convert(object value, System.Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed bool is accepted; null or another type throws ArgumentNullException. A
            // nullable bool that holds a value arrives boxed as a plain bool and passes.
            if (value == null || value.GetType() != typeof(Boolean))
            {
                throw new ArgumentNullException("value");
            }
            if ((Boolean)value)
            {
                return Visibility.Visible;
            }
            // Returns Hidden, not Collapsed, so the element disappears but keeps its layout space.
            return Visibility.Hidden;
        }

        /// <summary>
        /// コンバートでターゲットからバインディングターゲットに渡されたバインディングを変換します
        /// </summary>
        /// <param name="value">バインディングによって生成される値。</param>
        /// <param name="typeTarget">ソースの型</param>
        /// <param name="parameter">使用するコンバーター パラメーターを渡します</param>
        /// <param name="culture">コンバーターで使用する国別情報</param>
        /// <returns>なし</returns>
        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
