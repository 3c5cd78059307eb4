/*
 * Draws the grid layer of a time chart in WPF. It lays out grid lines and places the A, B and T
 * cursor positions, and it positions and sizes series labels and graphs by their scale grid rows.
 * Pixel X positions and sampling-table entries are converted in both directions through the shared
 * ChartData axes. Redraws come from the base class's property-change overrides, resizing and
 * series events. Mouse dragging pans the view and the wheel changes grid counts. Dragging cursor A
 * or B outside the grid starts a timer that scrolls the view. Context-menu clicks either raise
 * FunctionRequest or call ChartData.SetViewPosition.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using TimeChartComponent.Converters;

namespace TimeChartComponent.Controls
{
    /// <summary>
    /// ChartViewGrid.xaml の相互作用ロジック
    /// </summary>
    public partial class ChartViewGrid : ChartControl
    {
        /// <summary>
        /// Raised only through NotifyFunctionRequest by the zoom and range context-menu items,
        /// which leave the axis changes to the event's handler.
        /// </summary>
        public event FunctionRequestEventHandler FunctionRequest;
        
        /// <summary>
        /// Runs only while cursor A or B is captured and dragged outside the grid area. It is
        /// started in their MouseMove handlers and stopped when the mouse returns inside or the
        /// left button is released.
        /// </summary>
        private DispatcherTimer scrollTimer;
        /// <summary>
        /// TimeSpan ticks are 100 ns each, so 1000000 ticks gives a 0.1 second (100 ms) interval
        /// between scroll steps.
        /// </summary>
        private readonly long SCROLL_TIMER_INTERVAL = 1000000;



        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChartViewGrid()
        {
            // Must run first, because the named elements used below are created by it.
            InitializeComponent();
            
            // バインドするもの
            this.BoradFrame.DataContext = this;
            // With this control as DataContext, the cursor and marker elements can bind to this
            // control's properties, such as the CursorPosition values refreshed through
            // NotifyPropertyChanged.
            this.CursorA.DataContext = this;
            this.CursorB.DataContext = this;
            this.CursorT.DataContext = this;
            this.MarkerA.DataContext = this;
            this.MarkerB.DataContext = this;
            this.MarkerT.DataContext = this;
            
            // A DispatcherTimer raises Tick on the UI thread, so ScrollTimer_Tick can change
            // ChartData and read element sizes directly.
            this.scrollTimer = new DispatcherTimer(DispatcherPriority.Normal);
            this.scrollTimer.Interval = new TimeSpan(SCROLL_TIMER_INTERVAL);
            this.scrollTimer.Tick += new EventHandler(ScrollTimer_Tick);
        }
        
        /// <summary>
        /// カーソルＡ位置プロパティの取得
        /// </summary>
        public double CursorPositionA
        {
            get
            {
                // Computed on every read, not cached. Bound elements see a new value only after
                // NotifyPropertyChanged("CursorPositionA") from OnCursorsPropertyChanged or
                // DrawCursor.
                return DataNumberToPoint(base.ChartData.Cursors.CursorDataA);
            }
        }

        /// <summary>
        /// カーソルＢ位置プロパティの取得
        /// </summary>
        public double CursorPositionB
        {
            get
            {
                // Same conversion as CursorPositionA, applied to cursor B's data number.
                return DataNumberToPoint(base.ChartData.Cursors.CursorDataB);
            }
        }

        /// <summary>
        /// マーカー位置プロパティの取得
        /// </summary>
        public double CursorPositionT
        {
            get
            {
                // Same conversion, applied to cursor T.
                return DataNumberToPoint(base.ChartData.Cursors.CursorDataT);
            }
        }

        /// <summary>
        /// グリッド幅プロパティの取得
        /// </summary>
        private double GridWidth
        {
            // Pixel width of one visible grid column, used to turn a drag distance into grid
            // units. For example, 800 px divided by 10 grids gives 80 px.
            get { return GridBoard.ActualWidth / ChartData.XAxis.XAxisViewGridCount; }
        }

        /// <summary>
        /// グリッド高さプロパティの取得
        /// </summary>
        private double GridHeight
        {
            // Pixel height of one grid row, used by SetPosition, SetSize and vertical panning. For
            // example, 400 px divided by 10 rows gives 40 px.
            get { return GridBoard.ActualHeight / ChartData.YAxis.YAxisViewGridCount; }
        }
        
        /// <summary>
        /// マウスアクション位置の取得／設定
        /// </summary>
        private Point MouseActionPoint { get; set; }

        /// <summary>
        /// マウスアクションＸ軸表示位置の取得／設定
        /// </summary>
        private double MouseActionXAxisPosition { get; set; }

        /// <summary>
        /// マウスアクションＹ軸表示位置の取得／設定
        /// </summary>
        private double MouseActionYAxisPosition { get; set; }
        /// <summary>
        /// コンテクストメニュー位置の取得／設定
        /// </summary>
        private double ContextPosition { get; set; }
 
        /// <summary>
        /// 項目の追加
        /// </summary>
        /// <param name="data">追加対象</param>
        public void AddItem(SeriesData data)
        {
            // Only visible series are put on the boards. Hidden ones still get handlers below, so
            // a later Visibled change can add them.
            if (data.Series.Visibled)
            {
                this.ChartBoard.Children.Add(data.SeriesGraph);
                this.LabelBoard.Children.Add(data.SeriesLabel);
                // Only the top edges are set here; graph height is applied by SetSize from
                // SetPositions or from the series event handlers.
                this.SetPosition(data.SeriesLabel, data.Series.ScaleMaxGrid);
                this.SetPosition(data.SeriesGraph, data.Series.ScaleMaxGrid);
            }
            // Subscribed whatever the visibility, so the handlers are detached only by RemoveItem.
            data.PropertyChanged += SeriesData_PropertyChanged;
            data.CollectionChanged += SeriesValue_CollectionChanged;
        }

        /// <summary>
        /// 項目の削除
        /// </summary>
        /// <param name="data">削除対象</param>
        public void RemoveItem(SeriesData data)
        {
            // Mirrors AddItem, using the series' current visibility to decide whether its visuals
            // are on the boards.
            if (data.Series.Visibled)
            {
                this.ChartBoard.Children.Remove(data.SeriesGraph);
                this.LabelBoard.Children.Remove(data.SeriesLabel);
            }
            // Detaches the handlers added in AddItem, so this control no longer reacts to the
            // removed series.
            data.PropertyChanged -= SeriesData_PropertyChanged;
            data.CollectionChanged -= SeriesValue_CollectionChanged;
        }

        /// <summary>
        /// 項目のクリア
        /// </summary>
        public void ClearItem()
        {
            // Removes only the visual children of both boards; the handlers attached in AddItem
            // are detached only by RemoveItem.
            this.ChartBoard.Children.Clear();
            this.LabelBoard.Children.Clear();
        }
        
        /// <summary>
        /// チャート表示情報　プロパティ変更時に処理する
        /// </summary>
        /// <param name="name">プロパティ名称</param>
        protected override void OnChartViewPropertyChanged(string name)
        {
            // The grid lines are recreated, and their stroke bindings with them, when either color
            // setting changes.
            if (name == "GridLineColor" || name == "ChartPanelColor")
            {
                DrawGrid();
            }
        }

        /// <summary>
        /// X軸表示情報　プロパティ変更時に処理する
        /// </summary>
        /// <param name="name">プロパティ名称</param>
        protected override void OnXAxisPropertyChanged(string name)
        {
            // A zoom changes column width, which moves grid lines and cursor pixels. Series tops
            // depend only on Y, so SetPositions is not needed. A change to XAxisGridDataCount or
            // SamplingTable changes only the index-to-pixel mapping, so only the cursors are
            // refreshed.
            if (name == "XAxisViewGridCount")
            {
                // 画面の拡大・縮小
                DrawGrid();
                DrawCursor();
            }
            else
                if (name == "XAxisViewTopPosition")
                {
                    // 画面のスクロール
                    DrawGrid();
                    // The cursor pixel positions depend on XAxisViewTopPosition through
                    // DataNumberToPoint, so they must be renotified after a horizontal scroll.
                    DrawCursor();
                    // Also reapplies every graph's width and height through SetSize.
                    SetPositions();
                }
                else
                    if (name == "XAxisGridDataCount" || name == "SamplingTable")
                    {
                        // カーソルを再描画する
                        DrawCursor();
                    }
        }

        /// <summary>
        /// Ｙ軸表示情報　プロパティ変更時に処理する
        /// </summary>
        /// <param name="name">プロパティ名称</param>
        protected override void OnYAxisPropertyChanged(string name)
        {
            // Row height changes, so series tops and graph heights from SetPosition and SetSize
            // must be recomputed along with the grid.
            if (name == "YAxisViewGridCount")
            {
                DrawGrid();
                DrawCursor();
                SetPositions();
            }
            else
                if (name == "YAxisViewTopPosition")
                {
                    // A vertical scroll shifts horizontal grid lines and series tops. Cursors are
                    // positioned only in X, so they are not redrawn.
                    DrawGrid();
                    SetPositions();
                }
        }

        /// <summary>
        /// カーソル情報　プロパティ変更時に処理する
        /// </summary>
        /// <param name="name">プロパティ名称</param>
        protected override void OnCursorsPropertyChanged(string name)
        {
            // Maps each cursor data property to the matching computed position property, so
            // elements bound to it reread DataNumberToPoint.
            if (name == "CursorDataA")
            {
                NotifyPropertyChanged("CursorPositionA");
            }
            else
                if (name == "CursorDataB")
                {
                    NotifyPropertyChanged("CursorPositionB");
                }
                else
                    if (name == "CursorDataT")
                    {
                        NotifyPropertyChanged("CursorPositionT");
                    }
        }
        
        /// <summary>
        /// 機能要求あり　実行する
        /// </summary>
        protected virtual void NotifyFunctionRequest(RequestCommands command)
        {
            // With no subscribers, the context-menu zoom and range commands have no effect.
            if (this.FunctionRequest != null)
                FunctionRequest(this, new FunctionRequestEventArgs(command));
        }

        /// <summary>
        /// グリッド描画
        /// </summary>
        private void DrawGrid()
        {
            // Before layout the size is 0. widthSize would then be 0, and the loop below would add
            // lines at X=0 without ever advancing.
            if (this.BaseBoard.ActualWidth <= 0.0 || this.BaseBoard.ActualHeight <= 0.0)
                return;

            // Every redraw discards and rebuilds all grid lines.
            this.GridBoard.Children.Clear();

            // グリッド横縦の幅を求めます
            double widthSize = this.BaseBoard.ActualWidth / base.ChartData.XAxis.XAxisViewGridCount;
            double heightSize ;
            
            // 縦線を書きます
            double xPosition = ((base.ChartData.XAxis.XAxisViewTopPosition % 1) != 0f) ? 1 - (base.ChartData.XAxis.XAxisViewTopPosition % 1) : 0;
            xPosition *= widthSize;
            
            // Because the test is <=, a line landing exactly on the right edge is still drawn.
            while (xPosition <= this.BaseBoard.ActualWidth)
            {
                Line g = new Line();
                // The binding path below is resolved against ChartData, so ChartView.GridLineColor
                // is read from it and turned into a brush by the converter.
                g.DataContext = this.ChartData;
                g.SetBinding(Line.StrokeProperty, new Binding("ChartView.GridLineColor") { Converter = this.Resources["BrushConverter"] as ColorToBrushConverter });
                // A 0.2 stroke with device-pixel snapping keeps the thin lines aligned to physical
                // pixels.
                g.SnapsToDevicePixels = true;
                g.StrokeThickness = 0.2;
                g.X1 = xPosition;
                g.X2 = xPosition;
                g.Y1 = 0;
                g.Y2 = BaseBoard.ActualHeight;
                this.GridBoard.Children.Add(g);

                xPosition += widthSize;
            }

            heightSize = this.BaseBoard.ActualHeight / base.ChartData.YAxis.YAxisViewGridCount;
            // Same phase calculation for rows, measured upward from the bottom edge.
            double yPosition = ((base.ChartData.YAxis.YAxisViewTopPosition % 1) != 0f ? 1 - (base.ChartData.YAxis.YAxisViewTopPosition % 1) : 0);
            yPosition *= heightSize;
            
            // 横線を書きます
            while (yPosition <= BaseBoard.ActualHeight)
            {
                Line g = new Line();
                g.DataContext = this.ChartData;
                g.SetBinding(Line.StrokeProperty, new Binding("ChartView.GridLineColor") { Converter = this.Resources["BrushConverter"] as ColorToBrushConverter });
                g.SnapsToDevicePixels = true;
                g.StrokeThickness = 0.2;
                g.X1 = 0;
                g.X2 = BaseBoard.ActualWidth;
                // yPosition counts up from the bottom, so it is flipped into canvas coordinates,
                // where Y grows downward.
                g.Y1 = BaseBoard.ActualHeight - yPosition;
                g.Y2 = BaseBoard.ActualHeight - yPosition;
                this.GridBoard.Children.Add(g);
                
                yPosition += heightSize;
            }
        }

        /// <summary>
        /// カーソル描画
        /// </summary>
        private void DrawCursor()
        {
            // Moves nothing itself. It raises change notifications so bound cursor elements
            // re-query the computed positions after a size or axis change.
            if (this.BaseBoard.ActualWidth <= 0.0 || this.BaseBoard.ActualHeight <= 0.0)
                return;

            NotifyPropertyChanged("CursorPositionA");
            NotifyPropertyChanged("CursorPositionB");
            NotifyPropertyChanged("CursorPositionT");
        }
       
        /// <summary>
        /// 全項目の表示位置設定
        /// </summary>
        private void SetPositions()
        {
            // Skipped until layout gives a real size, because GridHeight and
            // ChartBoard.ActualWidth would be meaningless.
            if (this.BaseBoard.ActualWidth <= 0.0 || this.BaseBoard.ActualHeight <= 0.0)
                return;

            // Each child is cast in the foreach, so LabelBoard must hold only ChartSeriesLabel and
            // ChartBoard only ChartSeriesGraph; any other child throws InvalidCastException.
            foreach (ChartSeriesLabel label in LabelBoard.Children)
            {
                SetPosition(label, label.Series.ScaleMaxGrid);
            }

            foreach (ChartSeriesGraph graph in ChartBoard.Children)
            {
                SetPosition(graph, graph.Series.ScaleMaxGrid);
                // Graphs also get width and height; labels only need their top edge.
                SetSize(graph);
            }
        }

        /// <summary>
        /// グラフ属性の表示位置設定
        /// </summary>
        /// <param name="item">対象グラフ属性</param>
        /// <param name="grid">スケール最大値位置</param>
        private void SetPosition(UIElement item, int grid)
        {
            // Rows are counted from the bottom, starting at 0. With a height of 400, GridHeight
            // 40, top position 0 and ScaleMaxGrid 3, the result is 400 - 4*40 = 240, the upper
            // edge of row 3.
            double p = this.BaseBoard.ActualHeight - (grid - base.ChartData.YAxis.YAxisViewTopPosition + 1) * this.GridHeight;
            Canvas.SetTop(item, p);
        }

        /// <summary>
        /// グラフ属性の表示サイズ設定
        /// </summary>
        /// <param name="graph">対象グラフ属性</param>
        private void SetSize(ChartSeriesGraph graph)
        {
            graph.Width = this.ChartBoard.ActualWidth;
            // The height spans rows ScaleMinGrid to ScaleMaxGrid inclusive. With min 1 and max 3
            // that is 3*40 = 120 px. From top 240 the bottom falls at 360, the lower edge of row
            // 1.
            graph.Height = (graph.Series.ScaleMaxGrid - graph.Series.ScaleMinGrid + 1) * this.GridHeight;
        }


        /// <summary>
        /// 位置を指定して変換テーブルのインデックスを取得
        /// </summary>
        /// <param name="point">表示位置</param>
        private int PointToDataNumber(double point)
        {
            // r is the number of data points across the visible width, and m is the number of
            // points scrolled off the left.
            List<ScaleTimeProperty> table = base.ChartData.XAxis.SamplingTable;
            int r = base.ChartData.XAxis.XAxisViewGridCount * base.ChartData.XAxis.XAxisGridDataCount;
            double m = base.ChartData.XAxis.XAxisViewTopPosition * base.ChartData.XAxis.XAxisGridDataCount;
            
            // Example: 10 grids of 100 points gives r=1000. A width of 800 and top position 2.5
            // gives m=250. Point 400 then maps to 750. Math.Round uses its default to-even rule at
            // .5 midpoints.
            int y = (int)Math.Round((r * point) / this.BaseBoard.ActualWidth + m);
           
            int q = 0;
            // A negative position or an empty table yields 0. Past the end yields the last entry's
            // Index. Otherwise the table entry's Index is returned, not the raw position y.
            if (y < 0 || table.Count == 0)
            {
                q = 0;  // 範囲外
            }
            else
            {
                if (y < table.Count)
                q = table[y].Index; // 範囲内
            else
                q = table[table.Count - 1].Index;  // 超過
            }
            
            return q;
        }

        /// <summary>
        /// 変換テーブルのインデックスを指定して表示位置を求める
        /// </summary>
        /// <param name="number">変換テーブルのインデックス</param>
        private double DataNumberToPoint(int number)
        {
            // 最大数と比較し
           int data = Math.Min(number, base.ChartData.XAxis.XAxisDataCount - 1);
            
            // 等しい、大きい数値の位置を検索する
            int m = base.ChartData.XAxis.SamplingTable.FindIndex(d => d.Index >= data);
            // FindIndex returns -1 when every entry is below data, so the last entry is used. With
            // an empty table m stays -1, and the method returns 0.
            if (m == -1)
            {
                // ないときは最後の数
                m = base.ChartData.XAxis.SamplingTable.Count - 1;
            }
            
            // サンプリングテーブルからその位置の値を求める
            double k = 0;
            // Interpolates a fractional table position between entries m-1 and m. For indices
            // [0,10,20,30] and data 25: m=3, t=10, x=5, k=2.5. When m is 0, k stays 0.
            if (0 < m)
            {
                double t = base.ChartData.XAxis.SamplingTable[m].Index - base.ChartData.XAxis.SamplingTable[m - 1].Index;
                double x = base.ChartData.XAxis.SamplingTable[m].Index - data;
                k = m - x / t;
            }
            double v = 0;
            if (m != -1)
            {
                // グラフ領域の点数
                int l = base.ChartData.XAxis.XAxisViewGridCount * base.ChartData.XAxis.XAxisGridDataCount;
                // スケール移動量
                double c = base.ChartData.XAxis.XAxisViewTopPosition * base.ChartData.XAxis.XAxisGridDataCount;
                // Converts the fractional position to pixels relative to the scrolled view. With
                // l=4, c=1 and width 800, k=2.5 gives 800*1.5/4 = 300. Off-screen cursors give
                // values below 0 or above the width.
                v = (this.BaseBoard.ActualWidth * (k - c) / l);
            }
            return v;
        }

 


        /// <summary>
        /// グリッドの表示幅変更　リサイズイベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void GridBoard_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every pixel mapping depends on size. The guards in these methods skip work while the
            // size is zero, so this handler performs the first full draw once layout gives a size.
            DrawGrid();
            DrawCursor();
            SetPositions();
        }

        private void ChartBoard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stores the drag anchor and the view positions at press time. MouseMove always
            // offsets from this start state, so small moves do not accumulate rounding.
            this.MouseActionPoint = e.GetPosition(this.ChartBoard);
            this.MouseActionXAxisPosition = base.ChartData.XAxis.XAxisViewTopPosition;
            this.MouseActionYAxisPosition = base.ChartData.YAxis.YAxisViewTopPosition;
            // Capture keeps MouseMove arriving while the pointer leaves the board. MouseMove pans
            // only while BaseBoard holds the capture.
            this.BaseBoard.CaptureMouse();
        }

        private void ChartBoard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.BaseBoard.IsMouseCaptured)
                this.BaseBoard.ReleaseMouseCapture();
        }

        private void ChartBoard_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.BaseBoard.IsMouseCaptured)
            {

                double dx = e.GetPosition(this.ChartBoard).X - this.MouseActionPoint.X;
                double dy = e.GetPosition(this.ChartBoard).Y - this.MouseActionPoint.Y;
                
                // Dragging right moves earlier data into view. A 160 px drag with 80 px columns
                // lowers XAxisViewTopPosition by 2.
                base.ChartData.XAxis.XAxisViewTopPosition = this.MouseActionXAxisPosition - (dx / GridWidth);
                // Dragging down raises YAxisViewTopPosition, which moves SetPosition tops
                // downward, so the content follows the pointer.
                base.ChartData.YAxis.YAxisViewTopPosition = this.MouseActionYAxisPosition + (dy / GridHeight);
            }
        }

        private void ChartBoard_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch has Delta 120, so one notch forward adds a grid on both axes and
            // one notch back removes one. Integer division turns deltas under 120 into 0.
            base.ChartData.XAxis.XAxisViewGridCount += e.Delta / 120;
            base.ChartData.YAxis.YAxisViewGridCount += e.Delta / 120;
        }

        private void CursorA_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selects cursor A and captures the mouse so dragging continues outside the element.
            // Marking the event handled keeps ancestor handlers from receiving the press.
            base.ChartData.Cursors.CursorSelectedA = true;
            this.CursorA.CaptureMouse();
            e.Handled = true;
        }

        private void CursorA_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press only deselects cursor A; it does not end a drag in progress.
            base.ChartData.Cursors.CursorSelectedA = false;
        }

        private void CursorA_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.CursorA.IsMouseCaptured)
            {
                // Ends any auto-scroll started while dragging, then releases the capture that
                // enabled dragging.
                if (this.scrollTimer.IsEnabled)
                {
                    this.scrollTimer.Stop();
                }
                this.CursorA.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        private void CursorA_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.CursorA.IsMouseCaptured)
            {
                // カーソル位置を変更する
                base.ChartData.Cursors.CursorDataA = PointToDataNumber(e.GetPosition(this.GridBoard).X);

                // グリッドエリア外の場合は自動スクロールする
                if (e.GetPosition(this.GridBoard).X >= 0 && e.GetPosition(this.GridBoard).X <= this.GridBoard.ActualWidth)
                {
                    // Back inside the grid, auto-scroll stops and direct tracking resumes.
                    if (this.scrollTimer.IsEnabled)
                    {
                        this.scrollTimer.Stop();
                    }
                }
                else if (!this.scrollTimer.IsEnabled)
                {
                    // On first leaving the grid, the view is repositioned once toward cursor A on
                    // the exited side. The timer then continues scrolling until re-entry or
                    // release.
                    if (e.GetPosition(this.GridBoard).X < 0)
                    {
                        base.ChartData.SetViewPosition(TimeChartData.ViewTargets.CursorA, TimeChartData.ViewPositions.Left);
                    }
                    else
                    {
                        base.ChartData.SetViewPosition(TimeChartData.ViewTargets.CursorA, TimeChartData.ViewPositions.Right);
                    }
                    this.scrollTimer.Start();
                }
            }
        }

        private void CursorB_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same selection and capture steps as cursor A's press handler.
            base.ChartData.Cursors.CursorSelectedB = true;
            this.CursorB.CaptureMouse();
            e.Handled = true;
        }

        private void CursorB_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press only deselects cursor B.
            base.ChartData.Cursors.CursorSelectedB = false;
        }

        private void CursorB_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.CursorB.IsMouseCaptured)
            {
                // Stops auto-scroll and releases the capture taken in CursorB_MouseLeftButtonDown.
                if (this.scrollTimer.IsEnabled)
                {
                    this.scrollTimer.Stop();
                }
                this.CursorB.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        private void CursorB_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.CursorB.IsMouseCaptured)
            {
                // グリッドエリア内の場合は表示位置を変更する
                if (e.GetPosition(this.GridBoard).X >= 0 && e.GetPosition(this.GridBoard).X <= this.GridBoard.ActualWidth)
                {
                    if (this.scrollTimer.IsEnabled)
                    {
                        this.scrollTimer.Stop();
                    }
                    base.ChartData.Cursors.CursorDataB = PointToDataNumber(e.GetPosition(this.GridBoard).X);
                }
                else if (!this.scrollTimer.IsEnabled)
                {
                    // On first leaving the grid, the view is set relative to cursor B on the
                    // exited side and the timer starts. While the timer runs, further moves
                    // outside the grid do nothing.
                    if (e.GetPosition(this.GridBoard).X < 0)
                    {
                        base.ChartData.SetViewPosition(TimeChartData.ViewTargets.CursorB, TimeChartData.ViewPositions.Left);
                    }
                    else
                    {
                        base.ChartData.SetViewPosition(TimeChartData.ViewTargets.CursorB, TimeChartData.ViewPositions.Right);
                    }
                    this.scrollTimer.Start();
                }
            }
        }

        /// <summary>
        /// タイマーの処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        void ScrollTimer_Tick(object sender, EventArgs e)
        {
            // The position is read each tick, so the scroll direction follows wherever the pointer
            // is now. Inside the board neither branch runs.
            Point position = Mouse.GetPosition(this.BaseBoard);
            if (position.X > this.BaseBoard.ActualWidth)
            {
                // Scrolls right one grid per tick. Any captured cursor is then pinned to the data
                // at the right edge.
                base.ChartData.XAxis.XAxisViewTopPosition++;
                if (this.CursorA.IsMouseCaptured)
                {
                    base.ChartData.Cursors.CursorDataA = PointToDataNumber(this.BaseBoard.ActualWidth);
                }
                if (this.CursorB.IsMouseCaptured)
                {
                    base.ChartData.Cursors.CursorDataB = PointToDataNumber(this.BaseBoard.ActualWidth);
                }
            }
            if (position.X < 0)
            {
                // On the left side the end position is lowered by one per tick, and any captured
                // cursor is pinned to the left edge.
                base.ChartData.XAxis.XAxisViewEndPosition--;
                if (this.CursorA.IsMouseCaptured)
                {
                    base.ChartData.Cursors.CursorDataA = PointToDataNumber(0);
                }
                if (this.CursorB.IsMouseCaptured)
                {
                    base.ChartData.Cursors.CursorDataB = PointToDataNumber(0);
                }
            }
        }


        private void SeriesData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is cast directly; these handlers are attached only to SeriesData
            // instances in AddItem.
            SeriesData data = (SeriesData)sender;

            // A scale range change moves both the label and the graph and resizes the graph.
            if (e.PropertyName == "ScaleMinGrid" || e.PropertyName == "ScaleMaxGrid")
            {
                SetPosition(data.SeriesLabel, data.Series.ScaleMaxGrid);
                SetPosition(data.SeriesGraph, data.Series.ScaleMaxGrid);
                SetSize(data.SeriesGraph);
            }
            else if (e.PropertyName == "Visibled")
            {
                // Showing adds the visuals and lays them out; hiding removes them. RemoveItem's
                // visibility check depends on the boards matching this flag.
                if (data.Series.Visibled)
                {
                    this.ChartBoard.Children.Add(data.SeriesGraph);
                    this.LabelBoard.Children.Add(data.SeriesLabel);
                    SetPosition(data.SeriesLabel, data.Series.ScaleMaxGrid);
                    SetPosition(data.SeriesGraph, data.Series.ScaleMaxGrid);
                    SetSize(data.SeriesGraph);
                }
                else
                {
                    this.ChartBoard.Children.Remove(data.SeriesGraph);
                    this.LabelBoard.Children.Remove(data.SeriesLabel);
                }
            }
        }

        private void SeriesValue_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // スケールの取りうる最大値が変更された場合も表示位置が変わる  
            SeriesData data = (SeriesData)sender;
            // Only the graph is repositioned and resized here; the label is left where it is.
            SetPosition(data.SeriesGraph, data.Series.ScaleMaxGrid);
            SetSize(data.SeriesGraph);
        }

        private void ChartViewGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Stores the menu-opening X, which MoveCursorA_Click and MoveCursorB_Click later
            // convert with PointToDataNumber.
            this.ContextPosition = e.CursorLeft;
        }

        private void XAxisExpand_Click(object sender, RoutedEventArgs e)
        {
            // Zoom and range items only raise requests; the subscriber decides how the axes
            // change.
            NotifyFunctionRequest(RequestCommands.GridZoomWide);
        }

        private void XAxisReduce_Click(object sender, RoutedEventArgs e)
        {
            NotifyFunctionRequest(RequestCommands.GridZoomNarrow);
        }

        private void YAxisExpand_Click(object sender, RoutedEventArgs e)
        {
            NotifyFunctionRequest(RequestCommands.GridZoomTall);
        }

        private void YAxisReduce_Click(object sender, RoutedEventArgs e)
        {
            NotifyFunctionRequest(RequestCommands.GridZoomShort);
        }

        private void WholeExpand_Click(object sender, RoutedEventArgs e)
        {
            NotifyFunctionRequest(RequestCommands.GridZoomIn);
        }

        private void WholeReduce_Click(object sender, RoutedEventArgs e)
        {
            NotifyFunctionRequest(RequestCommands.GridZoomOut);
        }

        private void ScaleExpand_Click(object sender, RoutedEventArgs e)
        {
            NotifyFunctionRequest(RequestCommands.RangeZoomIn);
        }

        private void ScaleReduce_Click(object sender, RoutedEventArgs e)
        {
            NotifyFunctionRequest(RequestCommands.RangeZoomOut);
        }

        private void ScaleRaise_Click(object sender, RoutedEventArgs e)
        {
            NotifyFunctionRequest(RequestCommands.RangeMoveUp);
        }

        private void ScaleLower_Click(object sender, RoutedEventArgs e)
        {
            NotifyFunctionRequest(RequestCommands.RangeMoveDown);
        }

        private void MoveToCursorA_Click(object sender, RoutedEventArgs e)
        {
            // Navigation items act directly on ChartData instead of raising a request.
            base.ChartData.SetViewPosition(TimeChartData.ViewTargets.CursorA);
        }

        private void MoveToCursorB_Click(object sender, RoutedEventArgs e)
        {
            base.ChartData.SetViewPosition(TimeChartData.ViewTargets.CursorB);
        }

        private void MoveToCursorT_Click(object sender, RoutedEventArgs e)
        {
            base.ChartData.SetViewPosition(TimeChartData.ViewTargets.CursorT);
        }

        private void MoveToTop_Click(object sender, RoutedEventArgs e)
        {
            base.ChartData.SetViewPosition(TimeChartData.ViewTargets.Top);
        }

        private void MoveToEnd_Click(object sender, RoutedEventArgs e)
        {
            base.ChartData.SetViewPosition(TimeChartData.ViewTargets.End);
        }

        private void MoveCursorA_Click(object sender, RoutedEventArgs e)
        {
            // Moves cursor A to the data at the right-click position and selects it.
            base.ChartData.Cursors.CursorDataA = PointToDataNumber(ContextPosition);
            base.ChartData.Cursors.CursorSelectedA = true;
        }

        private void MoveCursorB_Click(object sender, RoutedEventArgs e)
        {
            // Moves cursor B to the data at the right-click position and selects it.
            base.ChartData.Cursors.CursorDataB = PointToDataNumber(ContextPosition);
            base.ChartData.Cursors.CursorSelectedB = true;
        }
    }
}
