/*
 * Carries a TimeChartData.XAxisPropertyIndex in an EventArgs, so a handler can read which X-axis
 * property changed; the value is set only in the constructor.
 */
using System;

namespace TimeChartComponent {
    /// <summary>
    /// X軸属性変更検出のイベントパラメータクラス
    /// </summary>
    public class XAxisPropertyChangedEventArgs : EventArgs {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="index">X軸属性</param>
        public XAxisPropertyChangedEventArgs(TimeChartData.XAxisPropertyIndex index) {
            PropertyIndex = index;
        }

        /// <summary>X軸属性</summary>
        public TimeChartData.XAxisPropertyIndex PropertyIndex { get; private set; }
    }
}
