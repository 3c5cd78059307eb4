/*
 * Tests whether a welcome page mode is one of a list of mode names passed as the parameter, and
 * yields the int 1 or 0 for the target.
 */
using System;
using System.Windows;
using System.Windows.Data;
using EcViewModel.TreeVM;

namespace EcViewModel
{
    /// <summary>
    /// ウェルカムページのモードを表示値に変換するコンバータです。
    /// </summary>
    public class WelcomePageModeVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// ソースからターゲットへ渡されたデータを変換します。
        /// </summary>
        /// <param name="value">ソースに指定された値</param>
        /// <param name="typeTarget">ターゲットの型</param>
        /// <param name="parameter">使用するコンバーター パラメーターを渡します</param>
        /// <param name="culture">コンバーターで使用する国別情報</param>
        /// <returns>一致するモードがあれば1、なければ0</returns>
        public object Convert(object value, System.Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or any type other than the mode enum throws ArgumentNullException.
            if (value == null || !(value.GetType() == typeof(DeviceViewModel.EWelcomePageMode)))
            {
                throw new ArgumentNullException("value");
            }

            // The parameter must be a string of member names joined by '|'; "A|B" with mode A
            // returns 1 at the first name. A non-string parameter throws InvalidCastException and
            // null throws NullReferenceException. Each name is parsed case-sensitively by
            // Enum.Parse, which throws on an unknown name, but names after a match are never
            // parsed.
            foreach (string valueName in ((string)parameter).Split('|'))
            {
                if (((DeviceViewModel.EWelcomePageMode)value) == (DeviceViewModel.EWelcomePageMode)Enum.Parse(typeof(DeviceViewModel.EWelcomePageMode), valueName))
                {
                    return 1;
                }
            }

            // The results are boxed ints, not Visibility values.
            return 0;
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
