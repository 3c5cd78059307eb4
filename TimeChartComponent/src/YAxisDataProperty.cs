/*
 * Keeps the vertical axis scroll window: a total grid count clamped to 10..100000, a visible count
 * clamped to 10..500, and a top position kept within 0..total-view. The end position is derived as
 * top plus view. Each setter that leaves the window end past the total pulls it back, and both
 * positions are announced together through NotifyPropertyChanged.
 */
using System;
using System.Linq;
using System.Windows;

namespace TimeChartComponent {
    /// <summary>
    /// グラフ縦軸データ管理
    /// </summary>
    public class YAxisDataProperty : TimeChartDataBase {
        #region マジックナンバー
        /// <summary>グラフ縦軸総グリッド数（制限・最大）</summary>
        private const int YAXIS_MAX_TOTAL_GRID_COUNT = 100000;
        /// <summary>グラフ縦軸総グリッド数（制限・最小）</summary>
        private const int YAXIS_MIN_TOTAL_GRID_COUNT = 10;
        /// <summary>グラフ縦軸表示グリッド数（制限・最大）</summary>
        private const int YAXIS_MAX_VIEW_GRID_COUNT = 500;
        /// <summary>グラフ縦軸表示グリッド数（制限・最小）</summary>
        private const int YAXIS_MIN_VIEW_GRID_COUNT = 10;
        #endregion

        /// <summary>グラフ縦軸総グリッド数</summary>
        int yAxisTotalGridCount = 50;
        /// <summary>グラフ縦軸表示グリッド数</summary>
        int yAxisViewGridCount = 50;
        /// <summary>グラフ縦軸表示位置（グリッド線開始位置）</summary>
        double yAxisViewTopPosition = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public YAxisDataProperty() {
        }

        /// <summary>
        /// グラフY軸総グリッド数
        /// </summary>
        public int YAxisTotalGridCount {
            get {
                // The stored total is raised to the view count on read, so a 50-cell total with a
                // 200-cell view reports 200.
                return Math.Max(yAxisTotalGridCount, YAxisViewGridCount);
            }
            set {
                int wVal = Math.Min(Math.Max(YAXIS_MIN_TOTAL_GRID_COUNT, value), YAXIS_MAX_TOTAL_GRID_COUNT);
                if (yAxisTotalGridCount != wVal) {
                    yAxisTotalGridCount = wVal;
                    NotifyPropertyChanged("YAxisTotalGridCount");

                    // 表示終了位置の補正
                    if (YAxisViewEndPosition > YAxisTotalGridCount)
                        YAxisViewEndPosition = YAxisTotalGridCount;
                }
            }
        }

        /// <summary>グラフY軸表示グリッド数</summary>
        public int YAxisViewGridCount {
            get {
                return yAxisViewGridCount;
            }
            set {
                int wVal = Math.Min(Math.Max(YAXIS_MIN_VIEW_GRID_COUNT, value), YAXIS_MAX_VIEW_GRID_COUNT);
                if (yAxisViewGridCount != wVal) {
                    yAxisViewGridCount = wVal;
                    NotifyPropertyChanged("YAxisViewGridCount");

                    // 表示終了位置の補正
                    if (YAxisViewEndPosition > YAxisTotalGridCount)
                        YAxisViewEndPosition = YAxisTotalGridCount;
                }
            }
        }

        /// <summary>グラフY軸表示位置（グリッド線開始位置）</summary>
        public double YAxisViewTopPosition {
            get {
                return yAxisViewTopPosition;
            }
            set {
                if (yAxisViewTopPosition != value) {
                    // With total 100 and view 50, a request of 80 stores 50, and a negative
                    // request stores 0.
                    yAxisViewTopPosition = Math.Max(0, Math.Min(YAxisTotalGridCount - YAxisViewGridCount, value));
                    NotifyPropertyChanged("YAxisViewTopPosition");
                    NotifyPropertyChanged("YAxisViewEndPosition");
                }
            }
        }

        /// <summary>グラフY軸表示位置（グリッド線終了位置）</summary>
        public double YAxisViewEndPosition {
            get {
                return YAxisViewTopPosition + YAxisViewGridCount;
            }
            set {
                if (YAxisViewEndPosition != value) {
                    // Recomputes the top from the wanted end: an end of 30 with a view of 50 gives
                    // top 0.
                    yAxisViewTopPosition = Math.Max(0, Math.Min(YAxisTotalGridCount, value) - YAxisViewGridCount);
                    NotifyPropertyChanged("YAxisViewTopPosition");
                    NotifyPropertyChanged("YAxisViewEndPosition");
                }
            }
        }
    }
}
