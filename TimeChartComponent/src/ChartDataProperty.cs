/*
 * Holds the chart's colour settings and bitmap edge mode as bindable properties with preset
 * defaults. These are a MintCream background, a Snow chart panel, and black grid lines, scale
 * lines and messages. Each setter compares the new value with the stored one. Only on a difference
 * does it store the value and raise a notification, named after the property, through the
 * inherited NotifyPropertyChanged.
 */
using System.Windows.Media;

namespace TimeChartComponent
{
    public class ChartDataProperty : TimeChartDataBase
    {
        #region field private
        /// <summary>
        /// Color is a value type, so each field holds its own copy, and the setters compare colours
        /// by value, not by reference.
        /// </summary>
        private Color backgroundColor = Colors.MintCream;
        private Color chartPanelColor = Colors.Snow;

        private Color gridLineColor = Colors.Black;
        private Color scaleLineColor = Colors.Black;
        private Color messageColor = Colors.Black;

        /// <summary>
        /// Aliased is WPF's edge mode without antialiasing, so graph edges start out hard-edged
        /// until another EdgeMode is assigned.
        /// </summary>
        private EdgeMode graphEdgeMode = EdgeMode.Aliased;
        #endregion

        #region constructor
        public ChartDataProperty()
        {
        }
        #endregion

        #region field protected
        #endregion

        #region property public
        /// <summary>
        /// 背景の色
        /// </summary>
        public Color BackgroundColor
        {
            set
            {
                // Assigning the current colour again raises nothing; a changed alpha alone still
                // counts as a change.
                if (backgroundColor != value)
                {
                    backgroundColor = value;
                    NotifyPropertyChanged("BackgroundColor");
                }
            }
            get
            {
                return backgroundColor;
            }
        }
        /// <summary>
        /// チャートエリアの塗りつぶしの色
        /// </summary>
        public Color ChartPanelColor
        {
            set
            {
                if (chartPanelColor != value)
                {
                    chartPanelColor = value;
                    NotifyPropertyChanged("ChartPanelColor");
                }
            }
            get
            {
                return chartPanelColor;
            }
        }

        /// <summary>
        /// グリッドの線の色
        /// </summary>
        public Color GridLineColor
        {
            set
            {
                if (gridLineColor != value)
                {
                    gridLineColor = value;
                    NotifyPropertyChanged("GridLineColor");
                }
            }
            get
            {
                return gridLineColor;
            }
        }

        /// <summary>
        /// スケールの線の色
        /// </summary>
        public Color ScaleLineColor
        {
            set
            {
                if (scaleLineColor != value)
                {
                    scaleLineColor = value;
                    NotifyPropertyChanged("ScaleLineColor");
                }
            }
            get
            {
                return scaleLineColor;
            }
        }

        /// <summary>
        /// メッセージ文字列の描画色
        /// </summary>
        public Color MessageColor
        {
            set
            {
                if (messageColor != value)
                {
                    messageColor = value;
                    NotifyPropertyChanged("MessageColor");
                }
            }
            get
            {
                return messageColor;
            }
        }

        /// <summary>
        /// グラフの描画方法（ビットマップの拡縮方法）
        /// </summary>
        public EdgeMode GraphEdgeMode
        {
            set
            {
                // EdgeMode defines Unspecified and Aliased. Setting Unspecified restores WPF's
                // default antialiased edges and raises GraphEdgeMode.
                if (graphEdgeMode != value)
                {
                    graphEdgeMode = value;
                    NotifyPropertyChanged("GraphEdgeMode");
                }
            }
            get
            {
                return graphEdgeMode;
            }
        }
        #endregion

        #region method private
        #endregion

        #region method protected
        #endregion

        #region method public
        #endregion
    }
}
