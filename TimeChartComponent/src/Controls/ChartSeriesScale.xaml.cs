/*
 * Draws a vertical value scale for one chart series: evenly spaced tick lines along the right edge
 * of a canvas, each with a text label of the series value at that height. Changes to the series'
 * scale range, data type or interval, and resizes of the control, run DrawScale, which rebuilds
 * the tick elements when their count changes and otherwise moves and relabels the existing ones in
 * place. Labels are positioned after they load, once their height is known, and the control's
 * width then follows the widest label. Mouse grips for the top and bottom of the range capture the
 * mouse and pass drag moves to subscribers, and a double-click selects the series.
 */
namespace TimeChartComponent.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Shapes;

    public partial class ChartSeriesScale : UserControl
    {
        /// <summary>
        /// The double-click event hands subscribers the series itself as sender; the grip events
        /// pass this control and the raw mouse arguments.
        /// </summary>
        public delegate void ScaleDoubleClickedEventHandler(SeriesDataProperty sender, EventArgs e);
        public delegate void ScaleMaxGripDragedEventHandler(object sender, MouseEventArgs e);
        public delegate void ScaleMinGripDragedEventHandler(object sender, MouseEventArgs e);

        public event ScaleDoubleClickedEventHandler ScaleDoubleClicked;
        public event ScaleMaxGripDragedEventHandler ScaleMaxGripDraged;
        public event ScaleMinGripDragedEventHandler ScaleMinGripDraged;

        /// <summary>
        /// Labels sit this far from the canvas's right edge, and the same amount is added to the
        /// widest label when sizing the control (a 30 px label gives width 41).
        /// </summary>
        private const double LABEL_RIGHT_MARGIN = 0x0b;

        public ChartSeriesScale(SeriesDataProperty series)
        {
            this.InitializeComponent();
            // Each named element gets this control as its data context, so their bindings resolve
            // against members such as Series.
            this.LayoutRoot.DataContext = this;
            this.ScaleRange.DataContext = this;
            this.ScaleMin.DataContext = this;
            this.ScaleMax.DataContext = this;
            this.ValueMin.DataContext = this;
            this.ValueMax.DataContext = this;
            this.Series = series;
            this.Series.PropertyChanged += Series_PropertyChanged;
        }

        public SeriesDataProperty Series { get; private set; }

        /// <summary>
        /// Each tick needs one Line and one TextBlock, so the expected child count is twice the
        /// tick count. Ticks sit at Interval, 2·Interval, … below GridCount: GridCount 10 and
        /// Interval 3 give ticks 3, 6, 9, and ceil(10/3) − 1 = 3. With no ticks the width comes
        /// only from the min and max labels, with MinWidth as a floor.
        /// </summary>
        private void DrawScale()
        {
            int scaleCount = Math.Max(0, (int)Math.Ceiling(Series.ScaleGridCount / (double)Series.ScaleInterval) - 1);
            if (ScaleBoard.Children.Count != scaleCount * 2)
            {
                NewdrawScale();
            }
            else
            {
                RedrawScale();
            }

            if (ScaleBoard.Children.Count == 0)
            {
                this.Width = Math.Max(this.MinWidth, Math.Max(ValueMax.ActualWidth, ValueMin.ActualWidth) + LABEL_RIGHT_MARGIN);
            }
        }

        /// <summary>
        /// Clearing first keeps the Line/TextBlock pairs in tick order, which ReviceScale depends
        /// on. An empty data type or a hidden control leaves the canvas with no children.
        /// </summary>
        private void NewdrawScale()
        {
            ScaleBoard.Children.Clear();
            if (Series.DataType != TimeChartData.DataTypes.Empty && this.Visibility == Visibility.Visible)
            {
                for (uint grids = Series.ScaleInterval; grids < Series.ScaleGridCount; grids += Series.ScaleInterval)
                {
                    // Height 200, GridCount 10 and tick 3 give position 60 from the bottom.
                    double position = grids * (ScaleBoard.ActualHeight / Series.ScaleGridCount);
                    string value = GridToDataValue(grids);
                    CreateScale(position, value);
                }
            }
        }

        /// <summary>
        /// Moves and relabels existing elements without recreating them; only called when the child
        /// count already matches the tick count.
        /// </summary>
        private void RedrawScale()
        {
            if (Series.DataType != TimeChartData.DataTypes.Empty && this.Visibility == Visibility.Visible)
            {
                uint index = 0;
                for (uint grids = Series.ScaleInterval; grids < Series.ScaleGridCount; grids += Series.ScaleInterval, index++)
                {
                    double position = grids * (ScaleBoard.ActualHeight / Series.ScaleGridCount);
                    string value = GridToDataValue(grids);
                    ReviceScale(index, position, value);
                }
                AdjustWidth();
            }
        }

        /// <summary>
        /// Y is measured from the top, so the tick at position 60 on a 200 px canvas is drawn at Y
        /// = 140, eight pixels long at the right edge.
        /// </summary>
        private void CreateScale(double position, string value)
        {
            Line scaleLine = new Line()
            {
                DataContext = this,
                IsHitTestVisible = false,
                X1 = ScaleBoard.ActualWidth - 8,
                X2 = ScaleBoard.ActualWidth,
                Y1 = ScaleBoard.ActualHeight - position,
                Y2 = ScaleBoard.ActualHeight - position,
            };
            scaleLine.SetBinding(Line.StrokeProperty, new Binding("Series.SeriesColor") { Converter = this.Resources["BrushConverter"] as Converters.ColorToBrushConverter });
            scaleLine.SetBinding(Line.StrokeThicknessProperty, new Binding("Series.Selected") { Converter = this.Resources["ThicknessConverter"] as Converters.SelectedStrokeThicknessConverter });
            ScaleBoard.Children.Add(scaleLine);

            // The label's height is unknown until it loads, so its position travels in Tag and
            // ScaleLabel_Loaded places it.
            TextBlock valueLabel = new TextBlock()
            {
                DataContext = this,
                IsHitTestVisible = false,
                Text = value,
                Tag = position,
            };
            valueLabel.SetBinding(TextBlock.ForegroundProperty, new Binding("Series.SeriesColor") { Converter = this.Resources["BrushConverter"] as Converters.ColorToBrushConverter });
            valueLabel.Loaded += ScaleLabel_Loaded;
            valueLabel.SizeChanged += Label_SizeChanged;
            ScaleBoard.Children.Add(valueLabel);
        }

        /// <summary>
        /// OfType keeps insertion order, so the index-th Line and the index-th TextBlock belong to
        /// the same tick.
        /// </summary>
        private void ReviceScale(uint index, double position, string value)
        {
            Line scaleLine = ScaleBoard.Children.OfType<Line>().ToArray()[index];
            scaleLine.X1 = ScaleBoard.ActualWidth - 8;
            scaleLine.X2 = ScaleBoard.ActualWidth;
            scaleLine.Y1 = ScaleBoard.ActualHeight - position;
            scaleLine.Y2 = ScaleBoard.ActualHeight - position;

            TextBlock valueLabel = ScaleBoard.Children.OfType<TextBlock>().ToArray()[index];
            valueLabel.Text = value;
            valueLabel.Tag = position;
            // Subtracting half the label height centres the text vertically on its tick.
            Canvas.SetBottom(valueLabel, position - valueLabel.ActualHeight / 2);
        }

        /// <summary>
        /// Width is the widest of the tick labels and the min and max labels, plus the right
        /// margin; assigning only when the value differs avoids an extra layout pass when nothing
        /// changed.
        /// </summary>
        private void AdjustWidth()
        {
            if (ScaleBoard.Children.Count != 0)
            {
                double width = ScaleBoard.Children.OfType<FrameworkElement>().Where(d => d.GetType() == typeof(TextBlock)).Max(d => d.ActualWidth);
                width = Math.Max(width, ValueMin.ActualWidth);
                width = Math.Max(width, ValueMax.ActualWidth);
                if (this.ActualWidth != width + LABEL_RIGHT_MARGIN)
                {
                    this.Width = width + LABEL_RIGHT_MARGIN;
                }
            }
        }

        /// <summary>
        /// The value at a grid step is ScaleMin + grid·(ScaleMax − ScaleMin)/GridCount: min 0, max
        /// 1000, GridCount 10 and grid 3 give 300. The data type then picks the truncation and text
        /// format, and any other type yields an empty string.
        /// </summary>
        private string GridToDataValue(uint grid)
        {
            switch (Series.DataType)
            {
                case TimeChartData.DataTypes.Signed:
                    {
                        double diff = (double)(Series.ScaleMaxValue - Series.ScaleMinValue) / Series.ScaleGridCount;
                        // Truncated to a whole number, then formatted with the series'
                        // DecimalPlace.
                        return SeriesDataProperty.FixedPointString((long)(Series.ScaleMinValue + grid * diff), Series.DecimalPlace);
                    }
                case TimeChartData.DataTypes.Unsigned:
                    {
                        double diff = (double)(Series.ScaleMaxValue - Series.ScaleMinValue) / Series.ScaleGridCount;
                        return SeriesDataProperty.FixedPointString((ulong)(Series.ScaleMinValue + grid * diff), Series.DecimalPlace);
                    }
                case TimeChartData.DataTypes.Single:
                    {
                        double diff = ((double)Series.ScaleMaxValue - (double)Series.ScaleMinValue) / Series.ScaleGridCount;
                        // Seven significant digits.
                        return ((double)(Series.ScaleMinValue + grid * diff)).ToString("G7");
                    }
                case TimeChartData.DataTypes.Double:
                    {
                        // Both bounds are divided by ten before the difference is taken, and the
                        // result is multiplied back by ten before formatting with sixteen
                        // significant digits.
                        double diff = (Series.ScaleMaxValue / 10.0 - Series.ScaleMinValue / 10.0) / Series.ScaleGridCount;
                        double value = (double)(Series.ScaleMinValue / 10.0 + grid * diff);
                        value = value * 10;

                        return value.ToString("G16");
                    }
                case TimeChartData.DataTypes.Hex:
                    {
                        double diff = (double)(Series.ScaleMaxValue - Series.ScaleMinValue) / Series.ScaleGridCount;
                        // Uppercase hexadecimal of the truncated value.
                        return ((ulong)(Series.ScaleMinValue + grid * diff)).ToString("X");
                    }
                case TimeChartData.DataTypes.Binary:
                    {
                        double diff = (double)(Series.ScaleMaxValue - Series.ScaleMinValue) / Series.ScaleGridCount;
                        // Reinterpreting the unsigned value as long gives its full 64-bit pattern
                        // in base 2.
                        return Convert.ToString((long)(ulong)(Series.ScaleMinValue + grid * diff), 2);
                    }
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only range, type and interval changes redraw the ticks; a selection change puts this
        /// scale above its siblings in the parent panel.
        /// </summary>
        private void Series_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ScaleMaxValue":
                case "ScaleMinValue":
                case "DataType":
                case "ScaleInterval":
                    {
                        DrawScale();
                        break;
                    }
                case "Selected":
                    {
                        Panel.SetZIndex(this, Series.Selected ? 1 : 0);
                        break;
                    }
            }
        }

        /// <summary>
        /// Tick positions depend on the canvas height, so a resize redraws them and reports the new
        /// height to the series as its area height.
        /// </summary>
        private void ChartSeriesScaleControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawScale();
            Series.AreaHeight = this.ActualHeight;
        }

        /// <summary>
        /// Nothing happens unless someone subscribes, and only when the left button is down; the
        /// series is marked selected before listeners run.
        /// </summary>
        private void ChartSeriesScaleControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ScaleDoubleClicked != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.Series.Selected = true;
                    ScaleDoubleClicked(this.Series, new EventArgs());
                }
            }
        }

        /// <summary>
        /// With tick labels present the shared width rule applies; with none, only the min and max
        /// labels count, never going below MinWidth.
        /// </summary>
        private void ValueLabel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ScaleBoard.Children.Count != 0)
            {
                AdjustWidth();
            }
            else
            {
                this.Width = Math.Max(this.MinWidth, Math.Max(ValueMax.ActualWidth, ValueMin.ActualWidth) + LABEL_RIGHT_MARGIN);
            }
        }

        /// <summary>
        /// Runs once the label has a measured height, so the vertical centring on Tag's position
        /// can be computed here.
        /// </summary>
        private void ScaleLabel_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock valueLabel = (TextBlock)sender;

            Canvas.SetRight(valueLabel, LABEL_RIGHT_MARGIN);
            Canvas.SetBottom(valueLabel, (double)valueLabel.Tag - valueLabel.ActualHeight / 2);
            AdjustWidth();
        }

        private void Label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustWidth();
        }

        /// <summary>
        /// Capturing keeps move events coming while the pointer leaves the grip during a drag, and
        /// marking the event handled stops it bubbling to the control's own handlers.
        /// </summary>
        private void GripMax_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GripMax.CaptureMouse();
            this.Series.Selected = true;
            e.Handled = true;
        }

        private void GripMax_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (GripMax.IsMouseCaptured)
            {
                GripMax.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Moves are forwarded only while this grip holds the capture, that is between its button
        /// press and release.
        /// </summary>
        private void GripMax_MouseMove(object sender, MouseEventArgs e)
        {
            if (GripMax.IsMouseCaptured)
            {
                if (ScaleMaxGripDraged != null)
                {
                    ScaleMaxGripDraged(this, e);
                }
            }
        }

        /// <summary>
        /// Same pattern as the max grip: capture, select the series, and stop the press from
        /// bubbling.
        /// </summary>
        private void GripMin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GripMin.CaptureMouse();
            this.Series.Selected = true;
            e.Handled = true;
        }

        private void GripMin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (GripMin.IsMouseCaptured)
            {
                GripMin.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Forwards moves to min-grip subscribers only while the capture taken on button press is
        /// still held.
        /// </summary>
        private void GripMin_MouseMove(object sender, MouseEventArgs e)
        {
            if (GripMin.IsMouseCaptured)
            {
                if (ScaleMinGripDraged != null)
                {
                    ScaleMinGripDraged(this, e);
                }
            }
        }

    }
}
