/*
 * Bundles one named chart change for subscribers of the handler delegate declared here: a property
 * name, a changed flag, and up to eleven optional sub-argument objects, one per chart area (X, Y1
 * and Y2 axes and their labels, series, animation, clipboard, cursors, mouse). Every sub-argument
 * setter passes the incoming value and its backing field to Value_Compare, which stores the value
 * when it differs and reports whether it matched. A mismatch sets changed. Setters only raise that
 * flag and never clear it, so once any assignment differs it stays true for the life of the
 * object.
 */
using System;

namespace TimeChartComponent
{
    /// <summary>
    /// チャートコンポーネントの各プロパティに変更点が発生したときに呼び出されるデリゲート
    /// </summary>
    public delegate void ChartPropertyChangedEventHandler(ChartDataProperty property, ChartPropertyChangedEventArgs e);
    /// <summary>
    /// チャートの view settingを格納するプロパティクラス 
    /// </summary>
    public class ChartPropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// PropertyName値格納キー, プロパティの名前を格納する変
        /// </summary>
        private string propertyName;
        /// <summary>
        /// プロパティの取得関数
        /// </summary>
        public string PropertyName { get{return propertyName;} }

        ///<summary>
        /// プロパティの変更フラグ
        /// </summary>
        private bool changed;
        /// <summary>
        /// プロパティの変更フラグの取得関数
        /// </summary>
        public bool Changed { get{return changed;} }

        ///<summary>
        /// X軸各データの変更フラグ・格納クラス
        ///
        ///chartdata.csにXAxisDataプロパティあり, XAxisパラメーター
        /// </summary>
        private ChartXAxisPropertyChangedEventArgs xAxisPropertyChangedEventArgs;
        /// <summary>
        /// X軸各データの変更フラグ・格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartXAxisPropertyChangedEventArgs XAxisPropertyChangedEventArgs
        {
            get { return xAxisPropertyChangedEventArgs; }
            set
            {
                // On a mismatch, Value_Compare has already stored value in the field. On a match,
                // the field keeps its existing instance. Only a false result, meaning the values
                // differ, marks the args as changed. Example: with the field null and value
                // non-null, Equals normally returns false, so the field takes value and changed
                // becomes true.
                if (!Value_Compare<ChartXAxisPropertyChangedEventArgs>(value, ref xAxisPropertyChangedEventArgs))
                {
                    // Using |= true is the same as setting true, so the flag is sticky: assigning
                    // the original value back later does not clear it.
                    changed |= true;
                }
            }
        }

        /// <summary>
        /// Y1軸各データの変更フラグ・格納クラス、chartdata.csにY1AxisDataプロパティあり, 
        ///
        /// Y1軸パラメーター
        /// </summary>
        private ChartY1AxisPropertyChangedEventArgs y1AxisPropertyChangedEventArgs;
        /// <summary>
        /// Y1軸各データの変更フラグ・格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartY1AxisPropertyChangedEventArgs Y1AxisPropertyChangedEventArgs
        {
            get { return y1AxisPropertyChangedEventArgs; }
            set
            {
                // This uses the same compare-and-store rule as the X axis setter. Assigning an
                // equal object leaves the earlier instance in the field.
                if (!Value_Compare<ChartY1AxisPropertyChangedEventArgs>(value, ref y1AxisPropertyChangedEventArgs))
                {
                    changed |= true;
                }
            }
        }

        /// <summary>
        /// Y2軸各データの変更フラグ・格納クラス、chartdata.csにY2AxisDataプロパティあり, 
        ///
        /// Y2軸パラメーター
        /// </summary>
        private ChartY2AxisPropertyChangedEventArgs y2AxisPropertyChangedEventArgs;
        /// <summary>
        /// Y2軸各データの変更フラグ・格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartY2AxisPropertyChangedEventArgs Y2AxisPropertyChangedEventArgs
        {
            get { return y2AxisPropertyChangedEventArgs; }
            set
            {
                // Assigning null over null does nothing and leaves changed untouched. Assigning
                // null over a non-null value empties the field and sets changed.
                if (!Value_Compare<ChartY2AxisPropertyChangedEventArgs>(value, ref y2AxisPropertyChangedEventArgs))
                {
                    changed |= true;
                }
            }
        }

        /// <summary>
        /// 各シリーズデータの変更フラグ・格納クラス、chartdata.csにseriesPropertyChangedEventArgsプロパティあり, 
        ///
        /// シリーズパラメーター
        /// </summary>
        private ChartSeriesPropertyChangedEventArgs seriesPropertyChangedEventArgs;
        /// <summary>
        /// 各シリーズデータの変更フラグ・格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartSeriesPropertyChangedEventArgs SeriesPropertyChangedEventArgs
        {
            get { return seriesPropertyChangedEventArgs; }
            set
            {
                // Equality is decided by the series type's own Equals. If that type does not
                // override Equals it compares references, so two separately built but identical
                // instances count as a change.
                if (!Value_Compare<ChartSeriesPropertyChangedEventArgs>(value, ref seriesPropertyChangedEventArgs))
                {
                    changed |= true;
                }
            }
        }

        /// <summary>
        /// X軸各ラベルの変更フラグ・格納クラス、chartdata.csに、xAxisDataProreamのXAxisLabelsプロパティあり, 
        ///
        /// X軸に書かれるラベルパラメーター
        /// </summary>
        private ChartXAxisLabelsPropertyChangedEventArgs xAxisLabelsPropertyChangedEventArgs;
        /// <summary>
        /// X軸各ラベルの変更フラグ・格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartXAxisLabelsPropertyChangedEventArgs XAxisLabelsPropertyChangedEventArgs
        {
            get { return xAxisLabelsPropertyChangedEventArgs; }
            set
            {
                // The label fields have no constructor parameter, so this setter is the only way
                // they get a value. Each field is tracked on its own and nothing is passed on to
                // the axis args.
                if (!Value_Compare<ChartXAxisLabelsPropertyChangedEventArgs>(value, ref xAxisLabelsPropertyChangedEventArgs))
                {
                    changed |= true;
                }
            }
        }

        /// <summary>
        /// Y1軸各ラベルの変更フラグ・格納クラス、chartdata.csに、y1AxisDataProreamのY1AxisLabelsプロパティあり, 
        ///
        /// Y1軸に書かれるラベルパラメーター
        /// </summary>
        private ChartY1AxisLabelsPropertyChangedEvent y1AxisLabelsPropertyChangedEventArgs;
        /// <summary>
        /// Y1軸各ラベルの変更フラグ・格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartY1AxisLabelsPropertyChangedEvent Y1AxisLabelsPropertyChangedEventArgs
        {
            get { return y1AxisLabelsPropertyChangedEventArgs; }
            set
            {
                // This field is typed ChartY1AxisLabelsPropertyChangedEvent, which is a different
                // type from the Y2 label field. Only the stored reference and the flag are
                // touched.
                if (!Value_Compare<ChartY1AxisLabelsPropertyChangedEvent>(value, ref y1AxisLabelsPropertyChangedEventArgs))
                {
                    changed |= true;
                }
            }
        }

        /// <summary>
        /// Y2軸各ラベルの変更フラグ・格納クラス、chartdata.csに、y2AxisDataProreamのY2AxisLabelsプロパティあり, 
        ///
        /// Y2軸に書かれるラベルパラメーター
        /// </summary>
        private ChartYAxisLabelsPropertyChangedEvent y2AxisLabelsPropertyChangedEventArgs;
        /// <summary>
        /// Y2軸各ラベルの変更フラグ・格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartYAxisLabelsPropertyChangedEvent Y2AxisLabelsPropertyChangedEventArgs
        {
            get { return y2AxisLabelsPropertyChangedEventArgs; }
            set
            {
                if (!Value_Compare<ChartYAxisLabelsPropertyChangedEvent>(value, ref y2AxisLabelsPropertyChangedEventArgs))
                {
                    changed |= true;
                }
            }
        }

        /// <summary>
        /// 各アニメーションの変更フラグ・格納クラス、chartdata.csの、アニメーションデータプロパティあり, 
        ///
        /// アニメーションパラメーター
        /// </summary>
        private ChartAnimationPropertyChangedEventArgs animationPropertyChangedEventArgs;
        /// <summary>
        /// 各アニメーションの変更フラグ・格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartAnimationPropertyChangedEventArgs AnimationPropertyChangedEventArgs
        {
            get { return animationPropertyChangedEventArgs; }
            set
            {
                // The full constructor also assigns this field directly. That path skips this
                // comparison, so it never raises changed by itself.
                if (!Value_Compare<ChartAnimationPropertyChangedEventArgs>(value, ref animationPropertyChangedEventArgs))
                {
                    changed |= true;
                }
            }
        }

        /// <summary>
        /// クリップボードのラベルデータの格納クラス、chartdata.csの、クリップボードプロパティあり, 
        ///
        /// クリップボードデータパラメーター
        /// </summary>
        private ChartClipboardDataPropertyChangedEventArgs clipboardDataPropertyChangedEventArgs;
        /// <summary>
        /// クリップボードのラベルデータの格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartClipboardDataPropertyChangedEventArgs ClipboardDataPropertyChangedEventArgs 
        { 
            get { return clipboardDataPropertyChangedEventArgs; }
            set
            {
                // Clipboard args start null and can be filled only through this setter.
                if (!Value_Compare<ChartClipboardDataPropertyChangedEventArgs>(value, ref clipboardDataPropertyChangedEventArgs))
                {
                    changed |= true;
                }
            }
        }

        /// <summary>
        /// 各カーソルのの変更フラグ・格納クラス、chartdata.csのCursorsデータプロパティあり, 
        ///
        /// カーソルデータパラメーター
        /// </summary>
        private ChartCursorsPropertyChangedEventArgs cursorsPropertyChangedEventArgs;
        /// <summary>
        /// 各カーソルのの変更フラグ・格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartCursorsPropertyChangedEventArgs CursorsPropertyChangedEventArgs
        {
            get { return cursorsPropertyChangedEventArgs; }
            set
            {
                // Cursor args likewise start null and can be filled only through this setter.
                if (!Value_Compare<ChartCursorsPropertyChangedEventArgs>(value, ref cursorsPropertyChangedEventArgs))
                {
                    changed |= true;
                }
            }
        }

        /// <summary>
        /// マウスのの変更フラグ・格納クラス、chartdata.csのMouseプロパティあり, 
        ///
        /// マウス入力データパラメーター
        /// </summary>
        private ChartMouseInputPropertyChangedEventARgs mousePropertyChangedEventArgs;
        /// <summary>
        /// マウスのの変更フラグ・格納クラスの取得関数&設定&変更フラグ監視関数
        /// </summary>
        public ChartMouseInputPropertyChangedEventARgs MousePropertyChangedEventArgs
        {
            get { return mousePropertyChangedEventArgs; }
            set
            {
                // Mouse args can come from the constructor's mouseinput argument or from here.
                // Only this path updates changed.
                if (!Value_Compare<ChartMouseInputPropertyChangedEventARgs>(value, ref mousePropertyChangedEventArgs))
                {
                    changed |= true;
                }
            }
        }
   
        /// <summary>
        /// sets property value by using given value and compare flag
        /// </summary>
        private bool Value_Compare<T>(T value, ref T refrectValue)
        {
            // Returns true when value matches the current field, meaning nothing to do, and false
            // when it differs. refrectValue is written only in the mismatch case or when value is
            // null.
            bool flag = false;

            // Null is handled first because calling Equals on a null value would throw.
            if (value == null)
            {
                // Null over null reports a match, and null over an object reports a mismatch.
                flag = (refrectValue == null);
                refrectValue = value;
                return flag;
            }

            // value is non-null here, but refrectValue may be null. In that case Equals normally
            // returns false and the new value is stored.
            if (!value.Equals(refrectValue))
            {
                refrectValue = value;
                flag = false;
            }
            else
            {
                // On a match the field is not reassigned, so it keeps its existing instance rather
                // than the equal one passed in.
                flag = true;
            }

            return flag;
        }

        /// <summary>
        /// テスト用
        /// </summary>
        /// <param name="time">呼び出し時刻</param>
        /// <param name="name">プロパティの名前</param>
        public ChartPropertyChangedEventArgs(System.DateTime time, string name)
        {
            // Only the name is kept. changed stays false and every sub-argument field stays null
            // until assigned through its property.
            propertyName = name;
        }

        /// <summary>
        /// チャート全般のパラメーター
        /// </summary>
        /// <param name="time">呼び出し時刻</param>
        /// <param name="name">プロパティの名前</param>
        /// <param name="_changed">変更フラグ</param>
        /// <param name="x">X軸パラメーター</param>
        /// <param name="y1">Y1軸パラメーター</param>
        /// <param name="y2">Y2軸パラメーター</param>
        /// <param name="series">シリーズパラメーター</param>
        /// <param name="animation">アニメーションパラメーター</param>
        /// <param name="mouseinput">マウス入力パラメーター</param>
        public ChartPropertyChangedEventArgs(System.DateTime time, string name, bool _changed,
            ChartXAxisPropertyChangedEventArgs x, ChartY1AxisPropertyChangedEventArgs y1, ChartY2AxisPropertyChangedEventArgs y2,
            ChartSeriesPropertyChangedEventArgs series,
            ChartAnimationPropertyChangedEventArgs animation,
            ChartMouseInputPropertyChangedEventARgs mouseinput)
        {
            propertyName = name;
            // changed is taken as given rather than computed, because the fields below are
            // assigned directly without Value_Compare.
            changed = _changed;
            // Only six of the eleven sub-argument fields have parameters. The three label fields,
            // clipboard and cursors stay null here.
            xAxisPropertyChangedEventArgs = x;
            y1AxisPropertyChangedEventArgs = y1;
            y2AxisPropertyChangedEventArgs = y2;
            seriesPropertyChangedEventArgs = series;
            animationPropertyChangedEventArgs = animation;
            mousePropertyChangedEventArgs = mouseinput;
        }
    }

}
