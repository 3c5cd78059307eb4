/*
 * Pairs an index with a time, both fixed after construction; the time can be passed as a TimeSpan
 * or as a long count.
 */
using System;

namespace TimeChartComponent
{
    public class ScaleTimeProperty
    {
        /// <summary>
        /// TimeSpan型の時間を与えて生成
        /// </summary>
        /// <param name="index">シリーズ内のインデックス</param>
        /// <param name="time">シリーズの入力時間</param>
        public ScaleTimeProperty(int index, TimeSpan time)
        {
            Index = index;
            Time = time;
        }

        /// <summary>
        /// long型の時間を与えて生成
        /// </summary>
        /// <param name="index">シリーズ内のインデックス</param>
        /// <param name="time">シリーズの入力時間</param>
        public ScaleTimeProperty(int index, long time)
        {
            Index = index;
            // Each unit becomes 100 ticks of 100 ns, that is 10 µs: 5 becomes 500 ticks, or 50 µs.
            Time = new TimeSpan(time * 100);
        }

        /// <summary>
        /// インデックス
        /// </summary>
        public int Index
        {
            get;
            private set;
        }

        /// <summary>
        /// 時間
        /// </summary>
        public TimeSpan Time
        {
            get;
            private set;
        }
    }
}
