/*
 * Carries a TimeChartData.YAxisPropertyIndex in an EventArgs, so a handler can read which Y-axis
 * property changed; the value is set only in the constructor.
 */
using System;

namespace TimeChartComponent {
    /// <summary>
    /// Y軸属性変更検出のイベントパラメータクラス
    /// </summary>
    public class YAxisPropertyChangedEventArgs : EventArgs {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="index">Y軸属性</param>
        public YAxisPropertyChangedEventArgs(TimeChartData.YAxisPropertyIndex index) {
            PropertyIndex = index;
        }

        /// <summary>Y軸属性</summary>
        public TimeChartData.YAxisPropertyIndex PropertyIndex { get; private set; }
    }
}
