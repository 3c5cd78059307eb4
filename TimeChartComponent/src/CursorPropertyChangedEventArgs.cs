/*
 * Carries a TimeChartData.CursorPropertyIndex in an EventArgs, so a handler can read which cursor
 * property changed; the value is set only in the constructor.
 */
using System;

namespace TimeChartComponent {
    /// <summary>
    /// カーソル属性変更検出のイベントパラメータクラス
    /// </summary>
    public class CursorPropertyChangedEventArgs : EventArgs {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="index">カーソル属性</param>
        public CursorPropertyChangedEventArgs(TimeChartData.CursorPropertyIndex index) {
            PropertyIndex = index;
        }

        /// <summary>カーソル属性</summary>
        public TimeChartData.CursorPropertyIndex PropertyIndex { get; private set; }
    }
}
