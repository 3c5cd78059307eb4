/*
 * Bundles one chart series: its appearance settings (SeriesDataProperty), its values
 * (SeriesDataValues) and the label, scale and graph objects built from them. The constructor
 * creates the settings and values, stores the given key in the settings and subscribes to their
 * change events. Only then does it build the three chart objects, which share those same
 * instances. Setting changes are re-raised through the inherited property notification, and value
 * changes through this class's own CollectionChanged. Both use this SeriesData as sender, so a
 * listener can tell series apart without knowing the inner objects.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using TimeChartComponent.Controls;

namespace TimeChartComponent
{
    /// <summary>
    /// 起動中のチャートに表示する全体データを格納、操作するクラス
    /// </summary>
    public class SeriesData : TimeChartDataBase
    {
        /// <summary>
        /// 作成時に設定したキーをSeriesDataPropertyのPrimaryKeyに設定する
        /// また各コントロールへの連携をここで行う
        /// </summary>
        /// <param name="key">新規作成したキー文字列</param>
        public SeriesData(object key)
        {
            Series = new SeriesDataProperty();
            // The key is stored as given; nothing here checks it for null or uniqueness.
            Series.PrimaryKey = key;
            Series.PropertyChanged += new PropertyChangedEventHandler(Series_PropertyChanged);

            Values = new SeriesDataValues();
            Values.CollectionChanged += new NotifyCollectionChangedEventHandler(Values_CollectionChanged);

            // The chart objects receive the very Series and Values instances exposed below. Only
            // this constructor sets those properties, so the instances stay the same for the
            // object's life.
            SeriesLabel = new ChartSeriesLabel(Series);
            SeriesScale = new ChartSeriesScale(Series);
            SeriesGraph = new ChartSeriesGraph(Series, Values);
        }

        /// <summary>
        /// SeriesDataValuesをNotifyCollectionChangedイベントに割り当てる
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e"></param>
        private void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Passes the original event args on unchanged; only the sender is swapped for this
            // SeriesData.
            NotifyCollectionChanged(this, e);
        }

        /// <summary>
        /// SeriesDataPropertyをPropertyChangedイベントに割り当てる
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e"></param>
        private void Series_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(this, e);
        }

        /// <summary>
        /// CollecionChangedイベントを送信する
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e"></param>
        protected virtual void NotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // With no subscribers the event is dropped; the method is virtual, so a derived class
            // can change how the event is raised.
            if (CollectionChanged != null)
            {
                CollectionChanged(sender, e);
            }
        }
        /// <summary>
        /// CollectionChangedイベントの定義
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// チャートに表示するシリーズの外観と表示設定を格納したオブジェクト
        /// </summary>
        public SeriesDataProperty Series
        {
            private set;
            get;
        }
        /// <summary>
        /// チャートに表示するシリーズの値を格納したオブジェクト
        /// </summary>
        public SeriesDataValues Values
        {
            private set;
            get;
        }
        /// <summary>
        /// シリーズの値データの数
        /// </summary>
        public int DataCount
        {
            get
            {
                // Read live from Values, so it changes as items are added or cleared.
                return Values.Count;
            }
        }
        /// <summary>
        /// チャートに表示するシリーズ名のラベル
        /// </summary>
        public ChartSeriesLabel SeriesLabel
        {
            private set;
            get;
        }
        /// <summary>
        /// チャートに表示するシリーズの縦軸スケール
        /// </summary>
        public ChartSeriesScale SeriesScale
        {
            private set;
            get;
        }
        /// <summary>
        /// チャートに表示するシリーズの値のグラフ
        /// </summary>
        public ChartSeriesGraph SeriesGraph
        {
            private set;
            get;
        }
    }
}
