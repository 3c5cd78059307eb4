/*
 * One point of a series: its index within the series, its value as an object and its time as a
 * TimeSpan, all freely settable. Time can be given directly or as a millisecond count, and Clone
 * produces a new point with the same three values.
 */
using System;

namespace TimeChartComponent
{
    /// <summary>
    /// SeriesDataのValueに格納する明細データを格納、操作するクラス
    /// </summary>
    public class SeriesDataValue
    {
        /// <summary>
        /// TimeSpan型の時間を与えて生成
        /// </summary>
        /// <param name="index">シリーズ内のインデックス</param>
        /// <param name="value">シリーズの値</param>
        /// <param name="time">シリーズの入力時間</param>
        public SeriesDataValue(int index, object value, TimeSpan time)
        {
            Index = index;
            Value = value;
            Time = time;
        }

        /// <summary>
        /// ミリ秒のlong型の時間を与えて生成
        /// </summary>
        /// <param name="index">シリーズ内のインデックス</param>
        /// <param name="value">シリーズの値</param>
        /// <param name="time">シリーズの入力時間</param>
        public SeriesDataValue(int index, object value, long time)
        {
            Index = index;
            Value = value;
            // A tick is 100 ns, so milliseconds times 10000 gives ticks: 1500 becomes 15,000,000
            // ticks, that is 1.5 s.
            Time = new TimeSpan(time * 10000);
        }

        /// <summary>
        /// SeriesのValuesに格納するためのSeriesDataValueのインデックス
        /// </summary>
        public int Index
        {
            set;
            get;
        }

        /// <summary>
        /// SeriesのValuesに格納するためのSeriesDataValueの値
        /// </summary>
        public object Value
        {
            set;
            get;
        }

        /// <summary>
        /// SeriesのValuesに格納するためのSeriesDataValueの時間
        /// </summary>
        public TimeSpan Time
        {
            set;
            get;
        }

        /// <summary>
        /// このSeriesDataValueのコピーを作成
        /// </summary>
        /// <returns>コピーして作成したSeriesDataValueのインスタンス</returns>
        public SeriesDataValue Clone()
        {
            // Builds a new point with the same fields. Value is an object reference, so a
            // reference-type value is shared with the original, not copied.
            return new SeriesDataValue(Index, Value, Time);
        }
    }
}
