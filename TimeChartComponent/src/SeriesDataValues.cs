/*
 * Keeps the ordered list of points for one series and raises CollectionChanged after every add or
 * clear, carrying the affected items and their start index. Reading never exposes the inner list:
 * GetItems always returns a new list. That list holds all points, or those whose stored Index is a
 * multiple of a sample count, or the first point in each time interval. Single adds store a clone
 * of the point, whereas bulk adds and the list constructor keep the caller's objects or the list
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace TimeChartComponent
{
    /// <summary>
    /// SeriesDataが保持するシリーズに明細データ群を格納、操作するクラス
    /// </summary>
    public class SeriesDataValues : INotifyCollectionChanged
    {
        /// <summary>
        /// 空のListを与えてインスタンスを生成
        /// </summary>
        public SeriesDataValues()
        {
            Items = new List<SeriesDataValue>();
        }

        /// <summary>
        /// SeriesDataValueのリストを与えてインスタンスを生成
        /// </summary>
        /// <param name="values">格納したいSeriesDataValueのリスト</param>
        public SeriesDataValues(List<SeriesDataValue> values)
        {
            // The given list becomes the inner list itself. Later edits the caller makes to that
            // list change this collection without raising CollectionChanged.
            Items = values;
        }

        /// <summary>
        /// このクラス内のitemの要素数
        /// </summary>
        public int Count
        {
            get
            {
                // LINQ Count on a List reads its Count, so this is a plain item count.
                return Items.Count();
            }
        }

        #region INotifyCollectionChangedに関連する事項

        /// <summary>
        /// CollectionChangedイベント
        /// </summary>
        private void NotifyCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Raised synchronously on the caller's thread, after the list has already been
            // updated.
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
        /// <summary>
        /// CollectionChangedイベントの定義
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion

        /// <summary>
        /// 明細データ群が格納されるリスト
        /// </summary>
        private List<SeriesDataValue> Items
        {
            set;
            get;
        }

        /// <summary>
        /// 明細データをindex,value,timeで与えて追加する
        /// </summary>
        /// <param name="index">明細データのシリーズ内インデックス</param>
        /// <param name="value">明細データのシリーズの値</param>
        /// <param name="time">明細データのシリーズの入力時間</param>
        public void AddItem(int index, double value, TimeSpan time)
        {
            // The double is boxed into the object Value. Since the item is new, IndexOf finds it
            // at the last position, Count - 1.
            SeriesDataValue item = new SeriesDataValue(index, value, time);
            Items.Add(item);
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, Items.IndexOf(item));
            NotifyCollectionChanged(e);
        }

        /// <summary>
        /// 明細データを与えて追加する
        /// </summary>
        /// <param name="value">明細データ</param>
        public void AddItem(SeriesDataValue value)
        {
            // The caller's point is cloned, so changing it afterwards does not affect the stored
            // item.
            SeriesDataValue item = value.Clone();
            Items.Add(item);
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, Items.IndexOf(item));
            NotifyCollectionChanged(e);
        }

        /// <summary>
        /// 明細データの配列を与えて一度に追加する
        /// </summary>
        /// <param name="values">明細データの配列</param>
        public void AddItems(SeriesDataValue[] values)
        {
            // A copy of the input is reported as the added items, but the stored items are the
            // caller's own instances, not clones. The array must hold at least one element, since
            // the start index is taken from its first element.
            List<SeriesDataValue> valuesList = new List<SeriesDataValue>(values);
            Items.AddRange(values);
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, valuesList, Items.IndexOf(valuesList[0]));
            NotifyCollectionChanged(e);
        }

        /// <summary>
        /// 明細データのリストを与えて追加する
        /// </summary>
        /// <param name="values">明細データのリスト</param>
        public void AddItems(List<SeriesDataValue> values)
        {
            // Same as the array overload: the caller's instances are stored, and the list must
            // hold at least one element for the start index lookup.
            List<SeriesDataValue> valuesList = new List<SeriesDataValue>(values);
            Items.AddRange(values);
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, valuesList, Items.IndexOf(valuesList[0]));
            NotifyCollectionChanged(e);
        }

        /// <summary>
        /// クリアする
        /// </summary>
        public void Clear()
        {
            // The snapshot is taken before clearing, so the Remove event can list every removed
            // item, starting at index 0. An empty collection still raises the event, with an empty
            // list.
            List<SeriesDataValue> oldItems = new List<SeriesDataValue>(Items.ToArray());
            Items.Clear();
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems, 0);
            NotifyCollectionChanged(e);
        }

        /// <summary>
        /// コピーして明細データを返す
        /// </summary>
        /// <returns>SeriesDataValuesが保持する明細データのリスト</returns>
        public List<SeriesDataValue> GetItems()
        {
            return new List<SeriesDataValue>(Items);
        }

        /// <summary>
        /// コピーして引数のサンプリング間隔ごとの明細データを返す
        /// </summary>
        /// <param name="sampling">サンプリングの間隔
        /// this[n]がn識別を持つ</param>
        /// <returns>引数で指定するサンプリング間隔の明細データのリスト</returns>
        public List<SeriesDataValue> GetItems(int sampling)
        {
            // Filters on each point's Index field, not its list position. With sampling 3 and
            // Indexes 0 to 7, points 0, 3 and 6 are returned; a sampling of 0 throws
            // DivideByZeroException.
            return new List<SeriesDataValue>(Items.Where(i => (i.Index % sampling) == 0));
        }

        /// <summary>
        /// コピーして引数の時間間隔ごとの明細データを返す
        /// </summary>
        /// <param name="sampling">サンプリングの間隔</param>
        /// <returns>引数で指定する時間間隔の明細データのリスト</returns>
        public List<SeriesDataValue> GetItems(TimeSpan sampling)
        {
            // The border is the earliest time the next kept point may have; starting at 0 keeps
            // the first point at or after time zero.
            double border = 0;
            List<SeriesDataValue> list = new List<SeriesDataValue>();
            // Points are scanned in stored order. A point whose time falls below the current
            // border is skipped, even if it lies in an interval with no kept point.
            foreach (SeriesDataValue current in Items)
            {
                if (border <= current.Time.TotalMilliseconds)
                {
                    list.Add(current);
                    // Moves the border to the start of the interval after the kept point. With 100
                    // ms and times 0, 40, 120, 150, 310: 0 is kept (border 100), 40 skipped, 120
                    // kept (border 200), 150 skipped, 310 kept (border 400).
                    border = sampling.TotalMilliseconds * (Math.Floor(current.Time.TotalMilliseconds / sampling.TotalMilliseconds) + 1);
                }
            }
            return list;
        }
    }
}
