/*
 * Draws one time-chart series as a polyline inside a WPF path and lets the user drag it up or down
 * by whole grid steps. The constructor subscribes to series and value changes and builds one
 * PathGeometry, whose single figure holds one PolyLineSegment. SetValues picks the samples to plot
 * into ChartValues according to the X-axis unit. DrawGraph then refills that segment from the
 * visible slice of ChartValues. Joining a chart, X-axis, size, value and series changes all
 * trigger a redraw, with SetValues run first when the change affects which samples are picked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TimeChartComponent.Controls
{
    /// <summary>
    /// 時系列チャートシリーズグラフオブジェクトです。
    /// </summary>
    public partial class ChartSeriesGraph : ChartControl
    {
        #region Fields

        /// <summary>
        /// TimeSpan ticks are 100 ns, so these are ticks per microsecond, millisecond, second,
        /// minute and hour.
        /// </summary>
        private const long TIME_COEFFICIENT_US = (long)10;
        private const long TIME_COEFFICIENT_MS = (long)10000;
        private const long TIME_COEFFICIENT_S = (long)10000000;
        private const long TIME_COEFFICIENT_M = (long)600000000;
        private const long TIME_COEFFICIENT_H = (long)36000000000;

        #endregion

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChartSeriesGraph(SeriesDataProperty series, SeriesDataValues values)
        {
            InitializeComponent();
            // Both the root and the line bind to this control, so XAML can reach GraphGeometry.
            LayoutRoot.DataContext = this;
            GraphLine.DataContext = this;

            Series = series;
            Series.PropertyChanged += Series_PropertyChanged;

            Values = values;
            Values.CollectionChanged += Values_CollectionChanged;
            // Until a chart is attached, every item is plotted, the same as SetValues does with no
            // ChartData.
            ChartValues = Values.GetItems();

            GraphGeometry = new PathGeometry();
            GraphFigure = new PathFigure();
            GraphSegments = new PathSegmentCollection();
            GraphSegment = new PolyLineSegment();

            // The geometry chain is built only once. DrawGraph clears and refills
            // GraphSegment.Points and moves GraphFigure.StartPoint, so the same geometry object
            // stays bound.
            GraphSegments.Add(GraphSegment);
            GraphFigure.Segments = GraphSegments;
            GraphGeometry.Figures.Add(GraphFigure);
        }
        #endregion

        #region Properties

        /// <summary>
        /// シリーズ設定プロパティ
        /// </summary>
        public SeriesDataProperty Series { get; private set; }
        /// <summary>
        /// シリーズ値配列
        /// </summary>
        public SeriesDataValues Values { get; private set; }

        /// <summary>
        /// シリーズグラフ描画ジオメトリ
        /// </summary>
        public PathGeometry GraphGeometry { get; private set; }

        private PathFigure GraphFigure { get; set; }
        private PathSegmentCollection GraphSegments { get; set; }
        private PolyLineSegment GraphSegment { get; set; }

        private List<SeriesDataValue> ChartValues { get; set; }

        /// <summary>
        /// Y position in this control where the current drag began. It is set on mouse down and
        /// read on every move.
        /// </summary>
        private double MouseMoveStartPosition { get; set; }
        #endregion

        #region Methods
        protected override void OnXAxisPropertyChanged(string name)
        {
            switch (name)
            {
                case "XAxisTotalGridCount":
                case "XAxisGridDataCount":
                case "XAxisViewGridCount":
                case "XAxisViewTopPosition":
                    DrawGraph();
                    break;
                // A unit change alters which samples are picked, so ChartValues is rebuilt before
                // redrawing. The view changes above only shift the drawn slice.
                case "XAxisUnitType":
                case "XAxisUnitValue":
                    SetValues();
                    DrawGraph();
                    break;
            }
        }

        /// <summary>
        /// A series that joins a chart (ChartData set) is resampled and drawn at once, without
        /// waiting for the next X-axis change or value.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ChartDataProperty && e.NewValue != null)
            {
                SetValues();
                DrawGraph();
            }
        }

        private void SetValues()
        {
            // Outside a chart there is no X axis to sample by, so all values are kept.
            if (ChartData == null)
            {
                ChartValues = Values.GetItems();
                return;
            }
            // Each elapsed-time unit scales XAxisUnitValue by its tick coefficient, e.g.
            // ElapsedTime_MS with 5 gives 50,000 ticks, i.e. 5 ms. An unlisted unit type leaves
            // ChartValues unchanged.
            switch (ChartData.XAxis.XAxisUnitType)
            {
                case TimeChartData.XAxisUnitTypes.SamplingNumber:
                    ChartValues = Values.GetItems(ChartData.XAxis.XAxisUnitValue);
                    break;
                case TimeChartData.XAxisUnitTypes.ElapsedTime_H:
                    ChartValues = Values.GetItems(new TimeSpan((long)ChartData.XAxis.XAxisUnitValue * TIME_COEFFICIENT_H));
                    break;
                case TimeChartData.XAxisUnitTypes.ElapsedTime_M:
                    ChartValues = Values.GetItems(new TimeSpan((long)ChartData.XAxis.XAxisUnitValue * TIME_COEFFICIENT_M));
                    break;
                case TimeChartData.XAxisUnitTypes.ElapsedTime_S:
                    ChartValues = Values.GetItems(new TimeSpan((long)ChartData.XAxis.XAxisUnitValue * TIME_COEFFICIENT_S));
                    break;
                case TimeChartData.XAxisUnitTypes.ElapsedTime_MS:
                    ChartValues = Values.GetItems(new TimeSpan((long)ChartData.XAxis.XAxisUnitValue * TIME_COEFFICIENT_MS));
                    break;
                case TimeChartData.XAxisUnitTypes.ElapsedTime_US:
                    ChartValues = Values.GetItems(new TimeSpan((long)ChartData.XAxis.XAxisUnitValue * TIME_COEFFICIENT_US));
                    break;
            }
        }

        /// <summary>
        /// シリーズグラフを描画します。
        /// </summary>
        private void DrawGraph()
        {
            // Points are cleared first, so a hidden or disabled series, or one with no chart, ends
            // up with an empty line.
            GraphSegment.Points.Clear();
            if (Values != null && ChartData != null && Series.Visibled && Series.Enabled)
            {
                // Example: view top 2.5 grids and end 7.5 grids at 10 data per grid give
                // startDataIndex 25 and ceiling 75, so dataCount is 50 + 2 = 52.
                var startDataIndex = (int)Math.Floor(ChartData.XAxis.XAxisViewTopPosition * ChartData.XAxis.XAxisGridDataCount);
                var dataCount = ((int)Math.Ceiling(ChartData.XAxis.XAxisViewEndPosition * ChartData.XAxis.XAxisGridDataCount) - startDataIndex) + 2;
                var values = ChartValues.Skip(startDataIndex).Take(dataCount);

                double previousY = 0.0d;
                int index = 0;
                foreach (var item in values)
                {
                    // Index counts from the slice start, so x 0 is the sample at startDataIndex.
                    // Example: width 501 with 5 view grids of 10 data gives 10 px per sample.
                    double x = index * (ActualWidth - 1) / (ChartData.XAxis.XAxisViewGridCount * ChartData.XAxis.XAxisGridDataCount);
                    double y = 0.0d;
                    dynamic range;
                    dynamic difference;
                    // Y grows downward, so the scale maximum maps to 0 and the minimum to
                    // ActualHeight. Example: max 100, min 0, value 25 gives 0.75 × ActualHeight. A
                    // zero range puts every point at ActualHeight.
                    switch (Series.DataType)
                    {
                        case TimeChartData.DataTypes.Single:
                            range = (double)Series.ScaleMaxValue - (double)Series.ScaleMinValue;
                            difference = (double)Series.ScaleMaxValue - (double)item.Value;
                            y = ActualHeight * (range != 0.0d ? difference / range : 1);
                            break;
                        case TimeChartData.DataTypes.Double:
                            // Both operands are divided by 10, so the ratio matches the unscaled
                            // one.
                            range = Series.ScaleMaxValue / 10.0d - Series.ScaleMinValue / 10.0d;
                            difference = Series.ScaleMaxValue / 10.0d - Convert.ToDouble(item.Value) / 10.0d;
                            y = ActualHeight * (range != 0.0d ? difference / range : 1);
                            break;
                        case TimeChartData.DataTypes.Bit:
                            // A nonzero bit sits one pixel below the top and zero sits two pixels
                            // above the bottom, keeping both levels inside the control.
                            y = Convert.ToDouble(item.Value) != 0 ? 1 : ActualHeight - 2;
                            break;
                        default:
                            // The default branch does the same mapping in decimal arithmetic and
                            // converts the result back to double.
                            range = Convert.ToDecimal(Series.ScaleMaxValue) - Convert.ToDecimal(Series.ScaleMinValue);
                            difference = Convert.ToDecimal(Series.ScaleMaxValue) - Convert.ToDecimal(item.Value);
                            y = (double)(Convert.ToDecimal(ActualHeight) * (range != 0 ? difference / range : 1));
                            break;
                    }

                    // The first sample becomes the figure's start point rather than a segment
                    // point.
                    if (index == 0)
                    {
                        GraphFigure.StartPoint = new Point(0.0d, y);
                    }
                    else
                    {
                        // DIGITAL布置の時は、立ち上がりを表現
                        if (Series.DataType == TimeChartData.DataTypes.Bit)
                        {
                            // An extra point at the previous level makes a horizontal run followed
                            // by a vertical edge, giving a square wave.
                            GraphSegment.Points.Add(new Point(x, previousY));
                        }
                        GraphSegment.Points.Add(new Point(x, y));
                    }
                    previousY = y;

                    index++;
                }

                // Points are changed in place on the same geometry, so the binding is told to
                // re-read GraphGeometry.
                NotifyPropertyChanged("GraphGeometry");

                if (values.Count() != 0)
                {
                    // The offset is zero or negative: the floored index minus the fractional view
                    // start, e.g. 25 − 25.4 = −0.4 samples. The line is moved left by that many
                    // sample widths so the view top lines up with the left edge.
                    var startOffset = startDataIndex - ChartData.XAxis.XAxisViewTopPosition * ChartData.XAxis.XAxisGridDataCount;
                    Canvas.SetLeft(GraphLine, ActualWidth / (ChartData.XAxis.XAxisViewGridCount * ChartData.XAxis.XAxisGridDataCount) * startOffset);
                }
            }
        }

        private void ChartSeriesGraphControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawGraph();
        }

        /// <summary>
        /// シリーズ値配列の値が変更された時に描画をします。
        /// </summary>
        private void Values_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SetValues();
            DrawGraph();
        }

        private void GraphLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Setting Selected raises Series_PropertyChanged, which brings this graph to the
            // front.
            Series.Selected = true;
            // Capture keeps MouseMove and MouseUp coming to the line even when the pointer leaves
            // it. Handled stops the press from bubbling further.
            GraphLine.CaptureMouse();
            MouseMoveStartPosition = e.GetPosition(this).Y;
            e.Handled = true;
        }

        private void GraphLine_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (GraphLine.IsMouseCaptured)
            {
                GraphLine.ReleaseMouseCapture();
            }
        }

        private void GraphLine_MouseMove(object sender, MouseEventArgs e)
        {
            if (GraphLine.IsMouseCaptured)
            {
                // One grid's height in pixels, e.g. 400 px with grids 0..9 gives 40 px.
                double gridHeight = ActualHeight / (Series.ScaleMaxGrid - Series.ScaleMinGrid + 1);
                // Offset is measured from the drag start, not from the last move, and is positive
                // when dragging upward.
                double offset = (MouseMoveStartPosition - e.GetPosition(this).Y) / gridHeight;
                // Rounding toward zero counts only whole grids, e.g. −1.7 gives −1 and 1.7 gives
                // 1.
                var moveGridIndex = offset < 0 ? (int)Math.Ceiling(offset) : (int)Math.Floor(offset);
                Series.MoveGrid(moveGridIndex);
            }
        }

        private void Series_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ScaleMaxValue":
                case "ScaleMinValue":
                case "ScaleMaxGrid":
                case "ScaleMinGrid":
                case "DataType":
                case "Visibled":
                case "Enabled":
                    DrawGraph();
                    break;
                case "Selected":
                    // The selected series is drawn above unselected ones.
                    Panel.SetZIndex(this, Series.Selected ? 1 : 0);
                    break;
            }
        }

        #endregion
    }
}
