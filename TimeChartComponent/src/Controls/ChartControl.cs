/*
 * Serves as the base for the chart's child controls: it holds a shared TimeChartData in the
 * ChartData dependency property and turns changes inside that model into overridable hooks. When
 * ChartData is set, the static callback forwards to the instance handler, which moves the
 * PropertyChanged subscriptions for ChartView, XAxis, YAxis and Cursors from the old model to the
 * new one. Each later change reaches the matching On...PropertyChanged hook with only the property
 * name, and these hooks do nothing unless a subclass overrides them. It also raises
 * INotifyPropertyChanged for its own properties and reads the current modifier keys.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace TimeChartComponent.Controls
{
    /// <summary>
    /// チャートコントロールの基本クラス
    /// </summary>
    public class ChartControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// ホイールスパン
        /// </summary>
        public const int WHEEL_SPAN = 120;

        /// <summary>
        /// 修飾子
        /// </summary>
        public enum ModifierKey
        {
            /// <summary>
            /// The members are bit values so modifiers can be combined with |: Contorol is 1, Shift
            /// is 2 and Alternate is 4.
            /// </summary>
            Nothing = 0,
            Contorol = 1,
            Shift = 1 << 1,
            Alternate = 1 << 2,
            /// <summary>
            /// Each combined name is the sum of its bits; for example Ctrl+Alt is 1|4 = 5, which
            /// equals CtrlAlt.
            /// </summary>
            CtrlShift = Contorol | Shift,
            CtrlAlt = Contorol | Alternate,
            ShiftAlt = Shift | Alternate,
            CtrlShiftAlt = Contorol | Shift | Alternate
        };

        /// <summary>
        /// TimeChartData DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ChartDataProperty = DependencyProperty.Register("ChartData",
                                                typeof(TimeChartData), typeof(ChartControl), new PropertyMetadata(OnChartDataChanged));

        #region ChartData メソッド

        /// <summary>
        ///  TimeChartData
        /// </summary>
        public TimeChartData ChartData
        {
            // Going through SetValue means that setting the property from code or from a binding
            // runs OnChartDataChanged, but assigning the same instance again does not.
            set { this.SetValue(ChartDataProperty, value); }
            get { return (TimeChartData)this.GetValue(ChartDataProperty); }
        }

        /// <summary>
        /// System.ComponentModel.INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更イベント通知
        /// </summary>
        /// <param name="name">プロパティ名</param>
        protected virtual void NotifyPropertyChanged(string name)
        {
            // Raised with this control as sender; with no subscribers nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        ///  修飾子キーの取得
        /// </summary>
        /// <returns>押されている修飾子キーの取得</returns>
        protected ModifierKey GetModifierKey()
        {
            // Starts at Nothing and ORs in one bit for each modifier group, read from the live
            // keyboard state. For example, left Ctrl together with right Shift gives
            // Contorol|Shift, which equals CtrlShift.
            ModifierKey key = ModifierKey.Nothing;

            if ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down ||
                (Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down)
            {
                key |= ModifierKey.Contorol;
            }

            if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
            {
                key |= ModifierKey.Shift;
            }

            if ((Keyboard.GetKeyStates(Key.LeftAlt) & KeyStates.Down) == KeyStates.Down ||
                (Keyboard.GetKeyStates(Key.RightAlt) & KeyStates.Down) == KeyStates.Down)
            {
                key |= ModifierKey.Alternate;
            }

            return key;
        }

        /// <summary>
        ///    TimeChartData 変更対応処理
        /// </summary>
        /// <param name="e"></param>
        protected void OnChartDataChanged(DependencyPropertyChangedEventArgs e)
        {
            // The old subscriptions are removed first so a control that switches models no longer
            // reacts to the old one. Removing with a newly built delegate works because delegates
            // compare by target and method.
            if (e.OldValue != null)
            {
                (e.OldValue as TimeChartData).ChartView.PropertyChanged -= new PropertyChangedEventHandler(ChartView_PropertyChanged);
                (e.OldValue as TimeChartData).XAxis.PropertyChanged -= new PropertyChangedEventHandler(XAxis_PropertyChanged);
                (e.OldValue as TimeChartData).YAxis.PropertyChanged -= new PropertyChangedEventHandler(YAxis_PropertyChanged);
                (e.OldValue as TimeChartData).Cursors.PropertyChanged -= new PropertyChangedEventHandler(Cursors_PropertyChanged);
            }

            // A null new value leaves the control unsubscribed. Otherwise the same four sources
            // are hooked, so the virtual hooks receive the changes the new model raises from then
            // on.
            if (e.NewValue != null)
            {
                (e.NewValue as TimeChartData).ChartView.PropertyChanged += new PropertyChangedEventHandler(ChartView_PropertyChanged);
                (e.NewValue as TimeChartData).XAxis.PropertyChanged += new PropertyChangedEventHandler(XAxis_PropertyChanged);
                (e.NewValue as TimeChartData).YAxis.PropertyChanged += new PropertyChangedEventHandler(YAxis_PropertyChanged);
                (e.NewValue as TimeChartData).Cursors.PropertyChanged += new PropertyChangedEventHandler(Cursors_PropertyChanged);
            }
        }

        /// <summary>
        /// TimeChartData の ChartView 変更対応処理
        /// </summary>
        /// <param name="name">ChartView のプロパティ名</param>
        protected virtual void OnChartViewPropertyChanged(string name)
        {
        }

        /// <summary>
        /// TimeChartData の XAxis 変更対応処理
        /// </summary>
        /// <param name="name">XAxis のプロパティ名</param>
        protected virtual void OnXAxisPropertyChanged(string name)
        {
        }

        /// <summary>
        /// TimeChartData の YAxis 変更対応処理
        /// </summary>
        /// <param name="name">YAxis のプロパティ名</param>
        protected virtual void OnYAxisPropertyChanged(string name)
        {
        }

        /// <summary>
        /// TimeChartData の Cursors 変更対応処理
        /// </summary>
        /// <param name="name">Cursors のプロパティ名</param>
        protected virtual void OnCursorsPropertyChanged(string name)
        {
        }

        /// <summary>
        /// The property is registered with ChartControl as its owner, so d is this class or a
        /// subclass, and the call is forwarded to the instance overload of the same name.
        /// </summary>
        private static void OnChartDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChartControl).OnChartDataChanged(e);
        }
        
        private void ChartView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each of these four handlers ignores the sender and passes only the property name to
            // its matching virtual hook.
            this.OnChartViewPropertyChanged(e.PropertyName);
        }

        private void XAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnXAxisPropertyChanged(e.PropertyName);
        }

        private void YAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnYAxisPropertyChanged(e.PropertyName);
        }

        private void Cursors_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnCursorsPropertyChanged(e.PropertyName);
        }

        #endregion
    }
}
