/*
 * Bool and string converters for bindings. BooleanToVisibilityConverter maps a bool to a
 * Visibility, with optional semicolon-separated flags in the parameter that invert the input or
 * collapse instead of hide. InvertBooleanConverter and EmiIsEnabledConverter both return the
 * negated bool. EmiBooleanConverter reads a numeric string as true only when it equals 1, and
 * MasterPropertyVisibilityConverter shows or hides an editor for two row types by their IsBoolean
 * flag. All of them are one-way and throw on ConvertBack.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EcViewModel
{
    /// <summary>
    /// 論理型から表示状態へのコンバータクラスです。
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// 変換します。
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="typeTarget">変換後の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の値</returns>
        public object Convert(object value, System.Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed bool is accepted. Null or any other type throws ArgumentNullException
            // before the parameter is looked at.
            if (value == null || value.GetType() != typeof(bool))
            {
                throw new ArgumentNullException("value");
            }

            // Flags apply only when the parameter is a string. Any other parameter gets the plain
            // mapping below.
            if (parameter != null && parameter is string)
            {
                bool boolParameter = (bool)value;
                Visibility hiddenVisibility = Visibility.Hidden;

                // Tokens must equal "invert" or "collapse" exactly, with matching case and no
                // spaces, so "invert; collapse" ignores the second flag; unknown tokens are
                // skipped. For example, true with "invert;collapse" gives Collapsed, false with
                // "invert" gives Visible, and "invert;invert" cancels out.
                string[] visibilityParametereSet = ((string)parameter).Split(';');
                if (visibilityParametereSet.Length != 0)
                {
                    foreach (string visibilityParameter in visibilityParametereSet)
                    {
                        if(visibilityParameter.Equals("invert"))
                        {
                            boolParameter = !boolParameter;
                        }
                        else if(visibilityParameter.Equals("collapse"))
                        {
                            // Collapsed removes the element from layout, whereas Hidden keeps its
                            // space.
                            hiddenVisibility = Visibility.Collapsed;
                        }
                    }
                }

                if (boolParameter)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return hiddenVisibility;
                }
            }
            else
            {
                // Without a string parameter, true maps to Visible and false to Hidden, never
                // Collapsed.
                if ((bool)value)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// 変換します。
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="typeTarget">変換前の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換前の値</returns>
        /// <exception cref="System.NotSupportedException">このメソッドはサポートされていないため。</exception>
        public object ConvertBack(object value, System.Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// 論理型から反転の論理型へのコンバータクラスです。
    /// </summary>
    public class InvertBooleanConverter : IValueConverter
    {
        /// <summary>
        /// 変換します。
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="typeTarget">変換後の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の値</returns>
        public object Convert(object value, System.Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed bool passes; null and other types throw ArgumentNullException. The
            // result is the negation.
            if (value == null || value.GetType() != typeof(bool))
            {
                throw new ArgumentNullException("value");
            }
            if ((bool)value)
            {
                return (false);
            }
            return (true);
        }
        /// <summary>
        /// 変換します。
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="typeTarget">変換前の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換前の値</returns>
        /// <exception cref="System.NotSupportedException">このメソッドはサポートされていないため。</exception>
        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 論理型から真偽値のコンバータクラスです。
    /// </summary>
    public class EmiIsEnabledConverter : IValueConverter
    {
        /// <summary>
        /// 変換します。
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="typeTarget">変換後の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の値</returns>
        public object Convert(object value, System.Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same check and same result as InvertBooleanConverter: true yields false and false
            // yields true.
            if (value == null || value.GetType() != typeof(bool))
            {
                throw new ArgumentNullException("value");
            }
            if ((bool)value)
            {
                return (false);
            }
            return (true);
        }
        /// <summary>
        /// 変換します。
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="typeTarget">変換前の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換前の値</returns>
        /// <exception cref="System.NotSupportedException">このメソッドはサポートされていないため。</exception>
        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// 文字列から論理型へのコンバータクラスです。
    /// </summary>
    public class EmiBooleanConverter : IValueConverter
    {
        /// <summary>
        /// 変換します。
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="typeTarget">変換後の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の値</returns>
        public object Convert(object value, System.Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a string passes. Anything else, including a number, throws
            // ArgumentNullException.
            if (value == null || value.GetType() != typeof(string))
            {
                throw new ArgumentNullException("value");
            }

            Int32 number;
            // TryParse uses the current culture and allows surrounding whitespace and a sign, so
            // "1", " 1 " and "+01" give true, while "2", "1.0" and "abc" give false.
            if (Int32.TryParse(value as String, out number))
            {
                return number == 1;
            }

            return false;
        }
        /// <summary>
        /// 変換します。
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="typeTarget">変換前の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換前の値</returns>
        /// <exception cref="System.NotSupportedException">このメソッドはサポートされていないため。</exception>
        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// マスタ属性 (ItemVM.CfgGeneralExpertViewModel.MasterPropertyViewModel.IsBoolean) をコマンド テキスト編集コントロールに割り当てるため、
    /// Visibility 値に変換するコンバータです。
    /// </summary>
    public class MasterPropertyVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// 変換します。
        /// </summary>
        /// <param name="value">コマンド テキスト編集コントロールに割り当てるマスタ属性 (ItemVM.CfgGeneralExpertViewModel.MasterPropertyViewModel.IsBoolean)</param>
        /// <param name="typeTarget">変換後の型 Visibility.Visible：表示する, Visibility.Collapsed：表示しない</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の値</returns>
        public object Convert(object value, System.Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // Two row types are recognised, each by an as-cast. Any other value, including null,
            // falls through to Collapsed.
            ItemVM.CfgGeneralExpertViewModel.MasterPropertyViewModel masterPropertyVM = value as ItemVM.CfgGeneralExpertViewModel.MasterPropertyViewModel;
            if (masterPropertyVM != null)
            {
                String visible = parameter as String;
                // Without a string parameter the result is the bool false, not a Visibility.
                if (visible == null)
                {
                    return (false);
                }

                bool ret;
                // The parameter "txt" shows the control for rows that are not IsBoolean, and any
                // other string shows it for rows that are. An IsBoolean row gives Collapsed with
                // "txt" and Visible with any other string.
                if (visible.Equals("txt"))
                {
                    ret = !(masterPropertyVM.IsBoolean);
                }
                else
                {
                    ret = (masterPropertyVM.IsBoolean);
                }

                return (ret ? Visibility.Visible : Visibility.Collapsed);
            }


            // Applies the same rule as above to the second row type.
            DialogsVM.EditEmiFilesDialogEntry emiIO = value as DialogsVM.EditEmiFilesDialogEntry;
            if (emiIO != null)
            {
                String visible = parameter as String;
                if (visible == null)
                {
                    return (false);
                }

                bool ret;
                if (visible.Equals("txt"))
                {
                    ret = !(emiIO.IsBoolean);
                }
                else
                {
                    ret = (emiIO.IsBoolean);
                }

                return (ret ? Visibility.Visible : Visibility.Collapsed);
            }



            // Reached for null and for every other type.
            return (Visibility.Collapsed);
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
