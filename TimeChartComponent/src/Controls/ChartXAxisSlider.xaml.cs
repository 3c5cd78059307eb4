/*
 * Runs the overview bar under the chart. A slider on a rail marks the visible x range, and cursors
 * A and B can be dragged to data samples. Three coordinate systems meet here: grid positions in
 * the chart data, pixels along Rail, and data numbers found through SamplingTable. Pixels per grid
 * is always Rail.ActualWidth / XAxisGridCount. Cursor elements bind to the CursorPosition
 * properties with this control as DataContext. Those properties are refreshed through
 * NotifyPropertyChanged whenever cursor data, the axis, or the size changes. Mouse drags capture
 * the element and convert pixel movement back into chart-data values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TimeChartComponent.Controls
{
    public partial class ChartXAxisSlider : ChartControl
    {
        /// <summary>
        /// Extra width on each side of SliderGrip around Slider, so the grip can be grabbed beyond
        /// the slider's edges.
        /// </summary>
        private const int SLIDER_SIDE_MARGIN = 6;

        public int XAxisGridCount
        {
            // Total grid count of the data, never less than the view grid count. Example: 95
            // samples at 10 per grid give ceil(9.5) = 10, and a view of 12 grids raises this to
            // 12.
            get { return Math.Max((int)Math.Ceiling((double)ChartData.XAxis.SamplingTable.Count / (double)ChartData.XAxis.XAxisGridDataCount), ChartData.XAxis.XAxisViewGridCount); }
        }

        public double CursorPositionA
        {
            get { return DataNumberToPoint(ChartData.Cursors.CursorDataA); }
        }

        public double CursorPositionB
        {
            get { return DataNumberToPoint(ChartData.Cursors.CursorDataB); }
        }

        public double CursorPositionT
        {
            get { return DataNumberToPoint(ChartData.Cursors.CursorDataT); }
        }

        /// <summary>
        /// View top position, in grids, when the current slider drag began.
        /// </summary>
        private double MoveStartPosition { get; set; }

        /// <summary>
        /// Rail x coordinate, in pixels, where the current drag began.
        /// </summary>
        private double MoveStartPoint { get; set; }

        public ChartXAxisSlider()
        {
            InitializeComponent();

            // DataContextの設定
            CursorA.DataContext = this;
            CursorB.DataContext = this;
            CursorT.DataContext = this;
        }

        #region ChartData Changed

        protected override void OnXAxisPropertyChanged(string name)
        {
            switch (name)
            {
                case "XAxisDataCount":
                case "XAxisViewGridCount":
                case "XAxisGridDataCount":
                case "SamplingTable":
                    {
                        // These changes alter the pixels per grid, so the slider is resized before
                        // being repositioned and the cursors are recomputed.
                        ResizeSlider();
                        DrawSlider();
                        DrawCursor();
                        break;
                    }
                case "XAxisViewTopPosition":
                    {
                        // Scrolling keeps the scale unchanged, so only the slider moves.
                        DrawSlider();
                        break;
                    }
            }
        }

        protected override void OnCursorsPropertyChanged(string name)
        {
            switch (name)
            {
                case "CursorDataA":
                    {
                        NotifyPropertyChanged("CursorPositionA");
                        break;
                    }
                case "CursorDataB":
                    {
                        NotifyPropertyChanged("CursorPositionB");
                        break;
                    }
                case "CursorDataT":
                    {
                        NotifyPropertyChanged("CursorPositionT");
                        break;
                    }
            }
        }

        #endregion

        #region Drawing Elements Methods

        private void DrawSlider()
        {
            Canvas.SetLeft(Slider, PositionToPoint(ChartData.XAxis.XAxisViewTopPosition));
            // The grip is shifted left by the margin so that Slider sits centered inside it.
            Canvas.SetLeft(SliderGrip, PositionToPoint(ChartData.XAxis.XAxisViewTopPosition) - SLIDER_SIDE_MARGIN);
        }

        private void ResizeSlider()
        {
            // リサイズ
            Slider.Width = ChartData.XAxis.XAxisViewGridCount * (Rail.ActualWidth / XAxisGridCount);
            // Example: rail 600, XAxisGridCount 10, view 5 grids give a slider of 300 and a grip
            // of 312.
            SliderGrip.Width = ChartData.XAxis.XAxisViewGridCount * (Rail.ActualWidth / XAxisGridCount) + SLIDER_SIDE_MARGIN * 2;
        }

        private void DrawCursor()
        {
            NotifyPropertyChanged("CursorPositionA");
            NotifyPropertyChanged("CursorPositionB");
            NotifyPropertyChanged("CursorPositionT");
        }

        #endregion

        /// <summary>
        /// Converts a rail pixel to grid units. PositionToPoint below is its inverse.
        /// </summary>
        private double PointToPosition(double point)
        {
            return point / (Rail.ActualWidth / XAxisGridCount);
        }

        private double PositionToPoint(double position)
        {
            return position * (Rail.ActualWidth / XAxisGridCount);
        }

        private int PointToDataNumber(double point)
        {
            int dataNum = 0;

            // Returns 0 for a zero-width rail, an empty sampling table or a negative x. This
            // covers drags to the left of the rail.
            if (Rail.ActualWidth != 0 && ChartData.XAxis.SamplingTable.Count > 0 && point >= 0)
            {
                // Example: width 600, larger of 100 and the grid total is 100, point 150 → index
                // 25. The result is that table entry's data number, clamped to the last entry and
                // to XAxisDataCount - 1.
                int index = (int)Math.Round(Math.Max(ChartData.XAxis.XAxisChartDataCount, ChartData.XAxis.XAxisTotalGridCount * ChartData.XAxis.XAxisGridDataCount) * point / Rail.ActualWidth);
                dataNum = ChartData.XAxis.SamplingTable[Math.Min(index, ChartData.XAxis.SamplingTable.Count - 1)].Index;
                dataNum = Math.Min(dataNum, ChartData.XAxis.XAxisDataCount - 1);
            }

            return dataNum;
        }


        private double DataNumberToPoint(int number)
        {
            double position = 0;

            if (ChartData.XAxis.SamplingTable.Count != 0)
            {
                int dataIndex;
                // Finds the first sampling entry at or past the number, or the last entry when the
                // number lies beyond the table.
                if (ChartData.XAxis.SamplingTable[ChartData.XAxis.SamplingTable.Count - 1].Index >= number)
                {
                    dataIndex = ChartData.XAxis.SamplingTable.FindIndex(d => d.Index >= number);
                }
                else
                {
                    dataIndex = ChartData.XAxis.SamplingTable.Count - 1;
                }

                double positionIndex = 0;
                if (dataIndex > 0)
                {
                    double dataWidth = ChartData.XAxis.SamplingTable[dataIndex].Index - ChartData.XAxis.SamplingTable[dataIndex - 1].Index;
                    double beforeSpc = ChartData.XAxis.SamplingTable[dataIndex].Index - number;
                    // Interpolates a fractional table position. Example: entries with Index 10 and
                    // 20 at positions 1 and 2 put number 15 at 1.5. Beyond the table, beforeSpc is
                    // negative, and the result is capped at Count below.
                    positionIndex = dataIndex - beforeSpc / dataWidth;
                }

                int max = Math.Max(ChartData.XAxis.SamplingTable.Count, ChartData.XAxis.XAxisTotalGridCount * ChartData.XAxis.XAxisGridDataCount);
                // Scales the table position to pixels using the same data span that
                // PointToDataNumber uses.
                position = Rail.ActualWidth * Math.Min(positionIndex, ChartData.XAxis.SamplingTable.Count) / max;
            }

            return position;
        }

        private void ChartXAxisSliderControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeSlider();
            DrawSlider();
            DrawCursor();
        }

        private void Rail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double xpos = e.GetPosition(Rail).X;
            // A click left of the slider moves the view top to that point. A click at or past the
            // view end moves the end there.
            if (xpos < PositionToPoint(ChartData.XAxis.XAxisViewTopPosition))
            {
                ChartData.XAxis.XAxisViewTopPosition = PointToPosition(xpos);
            }
            else if (xpos >= PositionToPoint(ChartData.XAxis.XAxisViewEndPosition))
            {
                ChartData.XAxis.XAxisViewEndPosition = PointToPosition(xpos);
            }

            // Starts a drag from the updated position, so press-and-drag on the rail continues as
            // a slider drag.
            MoveStartPosition = ChartData.XAxis.XAxisViewTopPosition;
            MoveStartPoint = e.GetPosition(Rail).X;
            Slider.CaptureMouse();
        }


        private void Rail_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!Slider.IsMouseCaptured)
            {
                // Scrolls one grid per wheel notch, and does nothing while a slider drag holds
                // capture.
                ChartData.XAxis.XAxisViewTopPosition = ChartData.XAxis.XAxisViewTopPosition + (e.Delta / 120);
                e.Handled = true;
            }
        }

        private void Slider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MoveStartPosition = ChartData.XAxis.XAxisViewTopPosition;
            MoveStartPoint = e.GetPosition(Rail).X;
            Slider.CaptureMouse();
            e.Handled = true;
        }

        private void Slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Slider.IsMouseCaptured)
            {
                Slider.ReleaseMouseCapture();
            }
        }

        private void Slider_MouseMove(object sender, MouseEventArgs e)
        {
            if (Slider.IsMouseCaptured)
            {
                double gridWidth = Rail.ActualWidth / XAxisGridCount;
                // Offset is measured from the drag start rather than from the last move, so it
                // does not drift. Example: grid width 60 and 90 px moved add 1.5 grids.
                var move = (e.GetPosition(Rail).X - MoveStartPoint) / gridWidth;
                ChartData.XAxis.XAxisViewTopPosition = MoveStartPosition + move;
                e.Handled = true;
            }
        }

        private void CursorA_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move events arriving when the pointer leaves the cursor glyph.
            CursorA.CaptureMouse();
            ChartData.Cursors.CursorSelectedA = true;
            e.Handled = true;
        }

        private void CursorA_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (CursorA.IsMouseCaptured)
            {
                CursorA.ReleaseMouseCapture();
            }
        }

        private void CursorA_MouseMove(object sender, MouseEventArgs e)
        {
            if (CursorA.IsMouseCaptured)
            {
                // x is clamped to the rail's right end. Negative x maps to data number 0.
                ChartData.Cursors.CursorDataA = PointToDataNumber(Math.Min(Rail.ActualWidth, e.GetPosition(Rail).X));
            }
        }

        private void CursorB_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CursorB.CaptureMouse();
            // Same drag sequence as cursor A: capture, mark selected in the chart data, then
            // update CursorDataB on each move.
            ChartData.Cursors.CursorSelectedB = true;
            e.Handled = true;
        }

        private void CursorB_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (CursorB.IsMouseCaptured)
            {
                CursorB.ReleaseMouseCapture();
            }
        }

        private void CursorB_MouseMove(object sender, MouseEventArgs e)
        {
            if (CursorB.IsMouseCaptured)
            {
                ChartData.Cursors.CursorDataB = PointToDataNumber(Math.Min(Rail.ActualWidth, e.GetPosition(Rail).X));
            }
        }
    }
}
