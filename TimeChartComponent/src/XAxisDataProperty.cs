/*
 * Manages the horizontal axis of the chart: a list of scale-time entries, a reduced SamplingTable
 * drawn from it, and a scrolling view window measured in grid cells. The sampling table is rebuilt
 * from XAxisScaleTimes whenever entries are added or the unit value or unit type changes. It keeps
 * either every n-th sample index or the first entry in each time bucket. XAxisTotalGridCount is
 * derived from the sampled count, the grid data count and the view grid count, and each setter
 * that can shrink it then pulls the view end back inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TimeChartComponent {
    /// <summary>
    /// グラフ横軸データ管理
    /// </summary>
    public class XAxisDataProperty : TimeChartDataBase {
        /// <summary>時間単位係数：US</summary>
        private const long TIME_COEFFICIENT_US = 10L;
        /// <summary>時間単位係数：MS</summary>
        private const long TIME_COEFFICIENT_MS = 10 * 1000L;
        /// <summary>時間単位係数：S</summary>
        private const long TIME_COEFFICIENT_S = 10 * 1000 * 1000L;
        /// <summary>時間単位係数：M</summary>
        private const long TIME_COEFFICIENT_M = 60 * TIME_COEFFICIENT_S;
        /// <summary>時間単位係数：H</summary>
        private const long TIME_COEFFICIENT_H = 60 * TIME_COEFFICIENT_M;

        /// <summary>横軸の最大グリッドデータ数</summary>
        private const int XAXIS_MAX_GRID_DATA_COUNT = 100;
        /// <summary>横軸の最小グリッドデータ数</summary>
        private const int XAXIS_MIN_GRID_DATA_COUNT = 1;
        /// <summary>横軸のグリッド数制限（最大）</summary>
        private const int XAXIS_MAX_VIEW_GRID_COUNT = 1000;
        /// <summary>横軸のグリッド数制限（最小）</summary>
        private const int XAXIS_MIN_VIEW_GRID_COUNT = 10;
        /// <summary>横軸の単位値制限（最大）</summary>
        private const int XAXIS_MAX_UNIT_VALUE = 1000;
        /// <summary>横軸の単位値制限（最小）</summary>
        private const int XAXIS_MIN_UNIT_VALUE = 1;

        /// <summary>単位文字列</summary>
        public static readonly Dictionary<TimeChartData.XAxisUnitTypes, string> UNIT_STRINGS = new Dictionary<TimeChartData.XAxisUnitTypes, string>(){
            {TimeChartData.XAxisUnitTypes.SamplingNumber,   "SMPL"},
            {TimeChartData.XAxisUnitTypes.ElapsedTime_US,   "us"},
            {TimeChartData.XAxisUnitTypes.ElapsedTime_MS,   "ms"},
            {TimeChartData.XAxisUnitTypes.ElapsedTime_S,    "s"},
            {TimeChartData.XAxisUnitTypes.ElapsedTime_M,    "min"},
            {TimeChartData.XAxisUnitTypes.ElapsedTime_H,    "h"},
        };

        #region 内部変数
        /// <summary>グラフ横軸グリッドデータ数</summary>
        private int xAxisGridDataCount = 5;
        /// <summary>グラフ横軸表示グリッド数</summary>
        private int xAxisViewGridCount = XAXIS_MIN_VIEW_GRID_COUNT;
        /// <summary>グラフ横軸表示位置（グリッド線開始位置）</summary>
        private double xAxisViewTopPosition = 0;
        /// <summary>グラフ横軸単位値</summary>
        private int xAxisUnitValue = 1;
        /// <summary>グラフ横軸単位タイプ</summary>
        private TimeChartData.XAxisUnitTypes xAxisUnitType = TimeChartData.XAxisUnitTypes.SamplingNumber;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public XAxisDataProperty() {
            // Both lists are created here; the add and clear methods change XAxisScaleTimes in
            // place, while SamplingTable is replaced by a fresh list on each rebuild.
            XAxisScaleTimes = new List<ScaleTimeProperty>();
            SamplingTable = new List<ScaleTimeProperty>();
        }

        /// <summary>グラフX軸データ数</summary>
        public int XAxisDataCount { get { return XAxisScaleTimes.Count; } }
        /// <summary>サンプリングテーブルのデータ数</summary>
        public int XAxisChartDataCount { get { return SamplingTable.Count; } }
        /// <summary>グラフX軸グリッドテータ数</summary>
        public int XAxisGridDataCount {
            get {
                return xAxisGridDataCount;
            }
            set {
                // Clamped to 1..100, which also keeps the divisor in XAxisTotalGridCount from
                // being zero.
                int wVal = Math.Min(Math.Max(XAXIS_MIN_GRID_DATA_COUNT, value), XAXIS_MAX_GRID_DATA_COUNT);
                if (xAxisGridDataCount != wVal) {
                    xAxisGridDataCount = wVal;
                    NotifyPropertyChanged("XAxisGridDataCount");
                    // The total is computed from this value, so it is announced as changed as
                    // well.
                    NotifyPropertyChanged("XAxisTotalGridCount");

                    // 表示終了位置の補正
                    if (XAxisViewEndPosition > XAxisTotalGridCount)
                        XAxisViewEndPosition = XAxisTotalGridCount;
                }
            }
        }
        /// <summary>グラフX軸表示グリッド数（内部変数 10～1000）</summary>
        public int XAxisViewGridCount {
            get {
                return xAxisViewGridCount;
            }
            set {
                // Clamped to 10..1000; the total is never less than this value.
                int wVal = Math.Min(Math.Max(XAXIS_MIN_VIEW_GRID_COUNT, value), XAXIS_MAX_VIEW_GRID_COUNT);
                if (xAxisViewGridCount != wVal) {
                    xAxisViewGridCount = wVal;
                    NotifyPropertyChanged("XAxisViewGridCount");

                    //　XAxisTotalGridCountは「XAxisViewGridCount」に依存するので、XAxisViewGridCountが設定された場合、Bindingの都合上、明示的に変更通知送る必要あり
                    if (Math.Ceiling((double)XAxisChartDataCount / (double)XAxisGridDataCount) < XAxisViewGridCount)
                        NotifyPropertyChanged("XAxisTotalGridCount");

                    // 表示終了位置の補正
                    if (XAxisViewEndPosition > XAxisTotalGridCount)
                        XAxisViewEndPosition = XAxisTotalGridCount;
                }
            }
        }
        /// <summary>
        /// グラフX軸総グリッド数
        /// </summary>
        public int XAxisTotalGridCount {
            get {
                // Grid cells needed for the sampled data, rounded up, but never fewer than the
                // visible count. At 5 samples per cell, 1234 samples give ceil(246.8) = 247, while
                // 30 samples give 6, so the view count, for example 10, is returned instead.
                return Math.Max((int)Math.Ceiling((double)XAxisChartDataCount / XAxisGridDataCount), XAxisViewGridCount);
            }
        }

        /// <summary>グラフX軸表示位置（グリッド線開始位置）</summary>
        public double XAxisViewTopPosition {
            get {
                return xAxisViewTopPosition;
            }
            set {
                if (xAxisViewTopPosition != value) {
                    // Clamps the start into 0..total-view so the window stays inside the data.
                    // With total 247 and view 10, a request for 300 stores 237, and a negative
                    // value stores 0.
                    xAxisViewTopPosition = Math.Max(0, Math.Min(XAxisTotalGridCount - XAxisViewGridCount, value));
                    NotifyPropertyChanged("XAxisViewTopPosition");
                }
            }
        }

        /// <summary>グラフX軸表示位置（グリッド線終了位置）</summary>
        public double XAxisViewEndPosition {
            get {
                // Derived, not stored: the window always spans exactly XAxisViewGridCount cells
                // from the top position.
                return XAxisViewTopPosition + XAxisViewGridCount;
            }
            set {
                if (XAxisViewEndPosition != value) {
                    // Moves the window by recomputing its start. With total 247 and view 10, an
                    // end of 500 is cut to 247 and the top becomes 237, while an end below the
                    // view count gives top 0.
                    xAxisViewTopPosition = Math.Max(0, Math.Min(XAxisTotalGridCount, value) - XAxisViewGridCount);
                    NotifyPropertyChanged("XAxisViewTopPosition");
                }
            }
        }

        /// <summary>
        /// グラフX軸単位値（経過時間設定）
        /// </summary>
        public int XAxisUnitValue {
            get {
                return xAxisUnitValue;
            }
            set {
                // Clamped to 1..1000. This is the step n in sample-number mode and the bucket
                // length in the time modes, so the sampling table is rebuilt below.
                int wVal = Math.Min(Math.Max(XAXIS_MIN_UNIT_VALUE, value), XAXIS_MAX_UNIT_VALUE);
                if (xAxisUnitValue != wVal) {
                    xAxisUnitValue = wVal;
                    NotifyPropertyChanged("XAxisUnitValue");
                    // Rebuilt here because the sampling step has just changed; the data count and
                    // the total derived from it are announced afterwards.
                    SamplingTable = GetSamplingTable();
                    NotifyPropertyChanged("SamplingTable");
                    NotifyPropertyChanged("XAxisChartDataCount");
                    NotifyPropertyChanged("XAxisTotalGridCount");

                    // 表示終了位置の補正
                    if (XAxisViewEndPosition > XAxisTotalGridCount)
                        XAxisViewEndPosition = XAxisTotalGridCount;
                }
            }
        }

        /// <summary>
        /// グラフX軸単位の種類（単位の選択）
        /// </summary>
        public TimeChartData.XAxisUnitTypes XAxisUnitType {
            get { return xAxisUnitType; }
            set {
                if (xAxisUnitType != value) {
                    xAxisUnitType = value;
                    NotifyPropertyChanged("XAxisUnitType");
                    NotifyPropertyChanged("XAxisUnitTypeString");

                    // Changing the unit type changes how the table is sampled, for example from
                    // index steps to time buckets, so the table is rebuilt from the full
                    // scale-time list.
                    SamplingTable = GetSamplingTable();
                    NotifyPropertyChanged("SamplingTable");
                    NotifyPropertyChanged("XAxisChartDataCount");
                    NotifyPropertyChanged("XAxisTotalGridCount");

                    // 表示終了位置の補正
                    if (XAxisViewEndPosition > XAxisTotalGridCount)
                        XAxisViewEndPosition = XAxisTotalGridCount;
                }
            }
        }

        /// <summary>
        /// グラフX軸単位文字列
        /// </summary>
        public string XAxisUnitTypeString {
            get {
                // Dictionary lookup; a unit type without an entry in UNIT_STRINGS throws
                // KeyNotFoundException.
                return UNIT_STRINGS[XAxisUnitType];
            }
        }

        /// <summary>X軸の時間テーブル</summary>
        public List<ScaleTimeProperty> XAxisScaleTimes { get; private set; }
        /// <summary>描画用の時間テーブル</summary>
        public List<ScaleTimeProperty> SamplingTable { get; private set; }

        /// <summary>
        /// 経過時間追加メソッド
        /// </summary>
        /// <param name="time">経過時間</param>
        public void AddScaleTime(ScaleTimeProperty time) {
            // Each add rebuilds the sampling table from the whole list, so the work per call grows
            // with the number of stored entries.
            XAxisScaleTimes.Add(time);
            SamplingTable = GetSamplingTable();
            NotifyPropertyChanged("SamplingTable");
            NotifyPropertyChanged("XAxisDataCount");
            NotifyPropertyChanged("XAxisTotalGridCount");
        }
        /// <summary>
        /// 経過時間追加メソッド
        /// </summary>
        /// <param name="times">経過時間</param>
        public void AddScaleTimes(ScaleTimeProperty[] times) {
            // A null array makes AddRange throw ArgumentNullException before anything is rebuilt.
            XAxisScaleTimes.AddRange(times);
            SamplingTable = GetSamplingTable();
            NotifyPropertyChanged("SamplingTable");
            NotifyPropertyChanged("XAxisDataCount");
            NotifyPropertyChanged("XAxisTotalGridCount");
        }
        /// <summary>
        /// 経過時間追加メソッド
        /// </summary>
        /// <param name="times">経過時間</param>
        public void AddScaleTimes(List<ScaleTimeProperty> times) {
            XAxisScaleTimes.AddRange(times);
            SamplingTable = GetSamplingTable();
            NotifyPropertyChanged("SamplingTable");
            NotifyPropertyChanged("XAxisDataCount");
            NotifyPropertyChanged("XAxisTotalGridCount");
        }
        /// <summary>
        /// 経過時間クリアメソッド
        /// </summary>
        public void ClearScaleTimes() {
            // Both lists are emptied in place rather than rebuilt.
            XAxisScaleTimes.Clear();
            SamplingTable.Clear();
            NotifyPropertyChanged("SamplingTable");
            NotifyPropertyChanged("XAxisDataCount");
            NotifyPropertyChanged("XAxisTotalGridCount");

            // Resets the window to the start through the property setter, which notifies only if
            // the top was not already 0.
            XAxisViewTopPosition = 0;
        }

        /// <summary>
        /// サンプリングテーブル取得メソッド
        /// </summary>
        private List<ScaleTimeProperty> GetSamplingTable() {
            // Picks the sampling rule for the current unit type. Each elapsed-time unit turns the
            // unit value into TimeSpan ticks of 100 ns through the coefficients, so 5 ms gives 5 *
            // 10,000 = 50,000 ticks. Even the largest case, 1000 hours = 1000 * 36,000,000,000
            // ticks, fits in a long.
            if (XAxisUnitType == TimeChartData.XAxisUnitTypes.SamplingNumber)
                return GetSamplingTable(XAxisUnitValue);
            else if (XAxisUnitType == TimeChartData.XAxisUnitTypes.ElapsedTime_H)
                return GetSamplingTable(new TimeSpan(XAxisUnitValue * TIME_COEFFICIENT_H));
            else if (XAxisUnitType == TimeChartData.XAxisUnitTypes.ElapsedTime_M)
                return GetSamplingTable(new TimeSpan(XAxisUnitValue * TIME_COEFFICIENT_M));
            else if (XAxisUnitType == TimeChartData.XAxisUnitTypes.ElapsedTime_S)
                return GetSamplingTable(new TimeSpan(XAxisUnitValue * TIME_COEFFICIENT_S));
            else if (XAxisUnitType == TimeChartData.XAxisUnitTypes.ElapsedTime_MS)
                return GetSamplingTable(new TimeSpan(XAxisUnitValue * TIME_COEFFICIENT_MS));
            else if (XAxisUnitType == TimeChartData.XAxisUnitTypes.ElapsedTime_US)
                return GetSamplingTable(new TimeSpan(XAxisUnitValue * TIME_COEFFICIENT_US));
            else
                return new List<ScaleTimeProperty>();
        }
        /// <summary>
        /// サンプリングテーブル取得メソッド
        /// </summary>
        /// <param name="sampling">サンプリング間隔</param>
        private List<ScaleTimeProperty> GetSamplingTable(int sampling) {
            // Keeps entries whose Index is a multiple of the step, so a step of 5 keeps indices 0,
            // 5 and 10. The XAxisUnitValue clamp keeps the step at 1 or more, so the modulo never
            // divides by zero.
            return new List<ScaleTimeProperty>(XAxisScaleTimes.Where(i => i.Index % sampling == 0));
        }
        /// <summary>
        /// サンプリングテーブル取得メソッド
        /// </summary>
        /// <param name="sampling">サンプリング間隔</param>
        private List<ScaleTimeProperty> GetSamplingTable(TimeSpan sampling) {
            List<ScaleTimeProperty> wList = new List<ScaleTimeProperty>();
            // Threshold in milliseconds for the next entry to keep; starting at 0 takes the first
            // entry at time 0 or later.
            double wTestTime = 0;
            foreach (ScaleTimeProperty wItem in XAxisScaleTimes) {
                // Entries are walked in list order, and an entry below the threshold is skipped,
                // so one earlier than an entry already kept is dropped even if it comes later in
                // the list.
                if (wTestTime <= wItem.Time.TotalMilliseconds) {
                    wList.Add(wItem);
                    // Moves the threshold to the start of the bucket after the kept entry. With a
                    // 5 ms step and times 0, 2, 4, 6, 11, 12 ms, 0 is kept (next threshold 5), 6
                    // is kept (floor(6/5)+1 = 2, so next 10), 11 is kept (next 15) and 12 is
                    // skipped, giving 0, 6, 11.
                    wTestTime = sampling.TotalMilliseconds * (Math.Floor(wItem.Time.TotalMilliseconds / sampling.TotalMilliseconds) + 1);
                }
            }
            return wList;
        }
    }
}
