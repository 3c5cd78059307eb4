/*
 * Carries a TimeChartData.SeriesPropertyIndex in an EventArgs, so a handler can read which series
 * property changed; the value is set only in the constructor.
 */
using System;

namespace TimeChartComponent {
    /// <summary>
    /// 系列属性変更検出のイベントパラメータクラス
    /// </summary>
    public class SeriesPropertyChangedEventArgs : EventArgs {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="index">系列属性</param>
        public SeriesPropertyChangedEventArgs(TimeChartData.SeriesPropertyIndex index) {
            PropertyIndex = index;
        }

        /// <summary>系列属性</summary>
        public TimeChartData.SeriesPropertyIndex PropertyIndex { get; private set; }
    }
}
