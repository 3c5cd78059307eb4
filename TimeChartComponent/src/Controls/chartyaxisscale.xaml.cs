/*
 * Draws each data series' vertical scale bar on a canvas and turns drags of a bar's grips into new
 * grid rows for that series. AddItem puts a bar on the canvas only while its series is visible,
 * and subscribes to the series' property changes and the bar's grip and size events; RemoveItem
 * undoes both. SetPosition sets every bar's height and bottom offset by mapping the series' min
 * and max rows through the shared Y axis view, which holds the visible row count and the lowest
 * visible row. Any Y axis change or control resize repositions all bars, and the control's width
 * follows the widest bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TimeChartComponent.Controls
{
    public partial class ChartYAxisScale : ChartControl
    {
        #region Constructors
        public ChartYAxisScale()
        {
            InitializeComponent();
        }
        #endregion //Constructors

        #region Timer Pane Functions
        /// <summary>
        /// Handlers are attached even for a hidden series so a later Visibled change can still add
        /// its bar.
        /// </summary>
        public void AddItem(SeriesData data)
        {
            if (data.Series.Visibled)
            {
                ScaleBoard.Children.Add(data.SeriesScale);
                Canvas.SetRight(data.SeriesScale, 0);
            }

            data.PropertyChanged += SeriesData_PropertyChanged;
            data.SeriesScale.ScaleMaxGripDraged += SeriesScale_ScaleMaxGripDraged;
            data.SeriesScale.ScaleMinGripDraged += SeriesScale_ScaleMinGripDraged;
            data.SeriesScale.SizeChanged += SeriesScale_SizeChanged;
            SetPosition(data.SeriesScale);
        }

        public void RemoveItem(SeriesData data)
        {
            if (data.Series.Visibled)
            {
                ScaleBoard.Children.Remove(data.SeriesScale);
            }

            data.PropertyChanged -= SeriesData_PropertyChanged;
            data.SeriesScale.ScaleMaxGripDraged -= SeriesScale_ScaleMaxGripDraged;
            data.SeriesScale.ScaleMinGripDraged -= SeriesScale_ScaleMinGripDraged;
            data.SeriesScale.SizeChanged -= SeriesScale_SizeChanged;
        }


        public void ClearItem()
        {
            ScaleBoard.Children.Clear();
        }

        #endregion //Timer Pane Functions
        
        /// <summary>
        /// Whatever Y axis property changed, every bar may move or resize, so all are repositioned.
        /// </summary>
        protected override void OnYAxisPropertyChanged(string name)
        {
            DrawScale();
        }

        #region Privates Anotations
        private void DrawScale()
        {
            // Before layout the canvas has no size; the bars are placed on the next size change
            // instead.
            if (ScaleBoard.ActualWidth <= 0 || ScaleBoard.ActualHeight <= 0)
            {
                return;
            }

            foreach (ChartSeriesScale scale in ScaleBoard.Children)
            {
                SetPosition(scale);
            }
        }

        /// <summary>
        /// Rows count upward from the canvas bottom, and the +1 makes the max row inclusive.
        /// Example: a canvas 400 high with 10 visible rows gives 40 per row; with view start 0, min
        /// row 2 and max row 5, the bottom is 80 and the top 240, so the bar is 160 high and covers
        /// rows 2 to 5.
        /// </summary>
        private void SetPosition(ChartSeriesScale scale)
        {
            double gridHeight = ScaleBoard.ActualHeight / ChartData.YAxis.YAxisViewGridCount;
            double BarMaxGrid = gridHeight * (scale.Series.ScaleMaxGrid + 1 - ChartData.YAxis.YAxisViewTopPosition);
            double BarMinGrid = gridHeight * (scale.Series.ScaleMinGrid - ChartData.YAxis.YAxisViewTopPosition);

            scale.Height = Math.Max(1, (BarMaxGrid - BarMinGrid));
            scale.Width = Math.Max(1, ActualWidth);

            Canvas.SetBottom(scale, BarMinGrid);
        }
        /// <summary>
        /// Width takes the widest bar's actual width, or MinWidth when no bar is on the canvas.
        /// </summary>
        private void AdjustWidth()
        {
            if (ScaleBoard.Children.Count > 0)
            {
                double newWidth = ScaleBoard.Children
                    .OfType<FrameworkElement>().Max(d => d.ActualWidth);
                if (Width != newWidth)
                {
                    Width = newWidth;
                }
            }
            else
            {
                Width = MinWidth;
            }

        }
        #endregion //Privates Anotations

        #region EventHandler
        private void ChartYAxisScaleControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the canvas as wide as the control, since the bars are anchored to its right
            // edge.
            ScaleBoard.Width = ActualWidth;
            DrawScale();
        }

        private void SeriesScale_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustWidth();
        }


        /// <summary>
        /// With the Control modifier held, each wheel notch of 120 changes the visible row count by
        /// one, and rolling up adds rows. Integer division means a partial delta such as 60 changes
        /// nothing; without the modifier the event is left unhandled.
        /// </summary>
        private void ScaleBoard_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((GetModifierKey() & ModifierKey.Contorol) != 0)
            {
                ChartData.YAxis.YAxisViewGridCount += (int)(e.Delta / 120);
                e.Handled = true;
            }
        }
        private void SeriesData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SeriesData Series = (SeriesData)sender;
            switch (e.PropertyName)
            {
                // A label change repositions every bar, while a grid row change repositions only
                // this series' bar.
                case "ScaleMaxLabel":
                case "ScaleMinLabel":
                    DrawScale();
                    break;
                case "ScaleMaxGrid":
                case "ScaleMinGrid":
                    SetPosition(Series.SeriesScale);
                    break;
                // Showing a series adds and places its bar and hiding it removes the bar; either
                // way the widest bar may change, so the width is recalculated.
                case "Visibled":
                    if (Series.Series.Visibled)
                    {
                        ScaleBoard.Children.Add(Series.SeriesScale);
                        Canvas.SetRight(Series.SeriesScale, 0);
                        SetPosition(Series.SeriesScale);
                    }
                    else
                    {
                        ScaleBoard.Children.Remove(Series.SeriesScale);
                    }
                    AdjustWidth();
                    break;
            }
        }

        /// <summary>
        /// Converts the pointer's height above the canvas bottom into a row counted from the lowest
        /// visible row, and stores it as the series' max row. Example: with 40 per row and view
        /// start 0, a pointer at Y 130 gives (400 - 130) / 40 = 6.75, floored to row 6.
        /// </summary>
        private void SeriesScale_ScaleMaxGripDraged(object control, MouseEventArgs e)
        {
            ChartSeriesScale scale = (ChartSeriesScale)control;

            double y = 0;
            double gridHeight = ScaleBoard.ActualHeight / ChartData.YAxis.YAxisViewGridCount;
            y = Math.Floor((ScaleBoard.ActualHeight - e.GetPosition(ScaleBoard).Y) / gridHeight + ChartData.YAxis.YAxisViewTopPosition);
            scale.Series.ScaleMaxGrid = (int)y;
        }

        /// <summary>
        /// Same conversion as the max grip, written to the min row.
        /// </summary>
        private void SeriesScale_ScaleMinGripDraged(object control, MouseEventArgs e)
        {
            ChartSeriesScale scale = (ChartSeriesScale)control;

            double y = 0;
            double gridHeight = ScaleBoard.ActualHeight / ChartData.YAxis.YAxisViewGridCount;
            y = Math.Floor((ScaleBoard.ActualHeight - e.GetPosition(ScaleBoard).Y) / gridHeight + ChartData.YAxis.YAxisViewTopPosition);
            scale.Series.ScaleMinGrid = (int)y;
        }
        #endregion //EventHandler
    }
}
