/*
 * Draws a vertical thumb over a rail that stands for all Y axis rows, and moves the visible row
 * range on a thumb drag, a rail click or a wheel turn. One row is the rail height divided by the
 * total row count. The thumb is as tall as the visible rows and sits with its bottom at the view's
 * start row, counted up from the rail bottom. A drag captures the mouse on the thumb and measures
 * pointer travel from the press saved in MoveStartPoint and MoveStartPosition.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TimeChartComponent.Controls
{
    public partial class ChartYAxisSlider : ChartControl
    {
        /// <summary>
        /// Pixels by which the transparent grip extends past the visible thumb at each end,
        /// enlarging the area that can be grabbed.
        /// </summary>
        private const int SLIDER_SIDE_MARGIN = 6;

        #region Property Propertys
        /// <summary>
        /// View start row at the press and press Y in rail coordinates; a drag offsets the view
        /// from this pair.
        /// </summary>
        private double MoveStartPosition
        {
            get;
            set;
        }
        private double MoveStartPoint
        {
            get;
            set;
        }
        #endregion //Property Propertys

        #region Constructors
        public ChartYAxisSlider()
        {
            InitializeComponent();
        }
        #endregion //Constructors

        protected override void OnYAxisPropertyChanged(string name)
        {
            DrawSlider();
        }

        #region Privates Anotations
        /// <summary>
        /// Example: a rail 300 high with 30 total rows gives 10 pixels per row; 10 visible rows
        /// starting at row 5 give a 100-high thumb at bottom 50 and a 112-high grip at bottom 44.
        /// </summary>
        private void DrawSlider()
        {
            Slider.Height = ChartData.YAxis.YAxisViewGridCount *
                (Rail.ActualHeight / ChartData.YAxis.YAxisTotalGridCount);
            Canvas.SetBottom(Slider, PositionToPoint(ChartData.YAxis.YAxisViewTopPosition));

            SliderGrip.Height = ChartData.YAxis.YAxisViewGridCount *
                (Rail.ActualHeight / ChartData.YAxis.YAxisTotalGridCount)
                + (SLIDER_SIDE_MARGIN * 2);
            Canvas.SetBottom(SliderGrip, PositionToPoint(ChartData.YAxis.YAxisViewTopPosition)
                - SLIDER_SIDE_MARGIN);
        }
        private double PointToPosition(double point)
        {
            return point / (Rail.ActualHeight / ChartData.YAxis.YAxisTotalGridCount);
        }
        private double PositionToPoint(double position)
        {
            return position * (Rail.ActualHeight / ChartData.YAxis.YAxisTotalGridCount);
        }
        /// <summary>
        /// Mouse Y counts down from the rail top, while canvas placement counts up from its bottom;
        /// this flips one into the other.
        /// </summary>
        private double OrdinateToPoint(double ordinate)
        {
            return Rail.ActualHeight - ordinate;
        }
        private double PointToOrdinate(double point)
        {
            return Rail.ActualHeight - point;
        }
        #endregion //Privates Anotations

        #region EventHandler
        private void ChartYAxisSliderControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawSlider();
        }

        /// <summary>
        /// A press below the thumb moves the view start down to the clicked row, and a press above
        /// it moves the view end up to it. A drag then starts from the new state, so moving with
        /// the button held keeps scrolling.
        /// </summary>
        private void Rail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double YPoint = OrdinateToPoint(e.GetPosition(Rail).Y);
            if (YPoint < PositionToPoint(ChartData.YAxis.YAxisViewTopPosition))
            {
                ChartData.YAxis.YAxisViewTopPosition = PointToPosition(YPoint);
            }
            else if (YPoint > PositionToPoint(ChartData.YAxis.YAxisViewEndPosition))
            {
                ChartData.YAxis.YAxisViewEndPosition = PointToPosition(YPoint);
            }
            MoveStartPosition = ChartData.YAxis.YAxisViewTopPosition;
            MoveStartPoint = e.GetPosition(Rail).Y;
            Slider.CaptureMouse();
        }

        /// <summary>
        /// Each wheel notch of 120 shifts the view start by one row, and rolling up moves it up;
        /// while a drag holds the capture the wheel does nothing.
        /// </summary>
        private void Rail_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!Slider.IsMouseCaptured)
            {
                ChartData.YAxis.YAxisViewTopPosition += (int)(e.Delta / 120);
                e.Handled = true;
            }
        }

        private void Slider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MoveStartPosition = ChartData.YAxis.YAxisViewTopPosition;
            MoveStartPoint = e.GetPosition(Rail).Y;
            Slider.CaptureMouse();
            // Marking the press handled stops it from bubbling to the rail, which would treat it
            // as a click beside the thumb.
            e.Handled = true;
        }

        private void Slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Slider.IsMouseCaptured)
            {
                Slider.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Travel is measured from the saved press point, so each move sets an absolute position.
        /// Example: at 10 pixels per row, a pointer 25 above the press point puts the view start
        /// 2.5 rows above its starting value.
        /// </summary>
        private void Slider_MouseMove(object sender, MouseEventArgs e)
        {
            if (Slider.IsMouseCaptured)
            {
                double gridPoint = Rail.ActualHeight / ChartData.YAxis.YAxisTotalGridCount;
                double distance = (MoveStartPoint - e.GetPosition(Rail).Y) / gridPoint;
                ChartData.YAxis.YAxisViewTopPosition = MoveStartPosition + distance;
                e.Handled = true;
            }
        }
        #endregion //EventHandler
    }
}
