/*
 * Draws the x-axis tick lines and labels for the visible part of the chart onto ScaleCanvas. The
 * canvas is rebuilt from scratch whenever an x-axis property of the chart data changes or the
 * control resizes. DrawScale walks the visible range one grid step at a time, and CreateScale adds
 * a tick line and a label bound to the chart's scale color. Each label places itself only when it
 * is loaded, since its width is unknown before then. A label removes itself if it would overlap
 * its left neighbour. Ctrl and Shift with the mouse wheel write new grid counts back to the chart
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TimeChartComponent.Converters;

namespace TimeChartComponent.Controls
{
    public partial class ChartXAxisScale : ChartControl
    {
        /// <summary>
        /// Length of each tick line from the top of the canvas, and also the y position where
        /// labels start.
        /// </summary>
        private readonly double LABEL_TOP_MARGIN = 10;

        public ChartXAxisScale()
        {
            InitializeComponent();

            // DataContextの設定
            ScaleBaseLine.DataContext = this;
        }

        protected override void OnXAxisPropertyChanged(string name)
        {
            DrawScale();
        }

        private void DrawScale()
        {
            // Old ticks and labels are discarded. Every redraw recreates all children.
            ScaleCanvas.Children.Clear();

            // recreate the scale
            if (ScaleCanvas.ActualWidth > 0)
            {
                // calc the invisible axis count
                int index = (int)Math.Ceiling(ChartData.XAxis.XAxisViewTopPosition) * ChartData.XAxis.XAxisGridDataCount;

                // calc the invisible axis parsantage
                double move = Math.Ceiling(ChartData.XAxis.XAxisViewTopPosition) - ChartData.XAxis.XAxisViewTopPosition;

                // calc the interval width of sacle
                double interval = ScaleCanvas.ActualWidth / ChartData.XAxis.XAxisViewGridCount;

                // calc the drawing position
                double position = move * interval;

                // create the scales
                while (position <= ScaleCanvas.ActualWidth)
                {
                    CreateScale(GetScaleLabelText(index), position);

                    index += ChartData.XAxis.XAxisGridDataCount;
                    position += interval;
                }
            }
        }

        private void CreateScale(string value, double position)
        {
            // Line
            var line = new Line();
            line.DataContext = ChartData;
            line.SetBinding(Line.StrokeProperty, new Binding("ChartView.ScaleLineColor") { Converter = Resources["BrushConverter"] as ColorToBrushConverter });
            line.StrokeThickness = 1;
            line.X1 = position;
            line.X2 = position;
            line.Y2 = LABEL_TOP_MARGIN;
            ScaleCanvas.Children.Add(line);

            // Label
            var lbl = new TextBlock();
            lbl.DataContext = ChartData;
            lbl.SetBinding(TextBlock.ForegroundProperty, new Binding("ChartView.ScaleLineColor") { Converter = Resources["BrushConverter"] as ColorToBrushConverter });
            lbl.Text = value;
            lbl.Tag = position;
            lbl.Loaded += ScaleLabel_Loaded;
            ScaleCanvas.Children.Add(lbl);
        }

        private string GetScaleLabelText(int index)
        {
            // Grid lines past the end of the chart data get a tick but an empty label.
            if (ChartData.XAxis.XAxisChartDataCount <= index)
            {
                return string.Empty;
            }

            ScaleTimeProperty time = ChartData.XAxis.SamplingTable[index];

            // Elapsed-time units use custom TimeSpan formats with escaped separators. The
            // precision drops from four fractional digits down to whole hours. The hour part is
            // the total hour count, so whole days are folded into it. Any other
            // unit labels the line with the sample's data index.
            switch (ChartData.XAxis.XAxisUnitType)
            {
                case TimeChartData.XAxisUnitTypes.ElapsedTime_US:
                    return ((long)time.Time.TotalHours).ToString() + time.Time.ToString(@"\:mm\:ss\.ffff");
                case TimeChartData.XAxisUnitTypes.ElapsedTime_MS:
                    return ((long)time.Time.TotalHours).ToString() + time.Time.ToString(@"\:mm\:ss\.fff");
                case TimeChartData.XAxisUnitTypes.ElapsedTime_S:
                    return ((long)time.Time.TotalHours).ToString() + time.Time.ToString(@"\:mm\:ss");
                case TimeChartData.XAxisUnitTypes.ElapsedTime_M:
                    return ((long)time.Time.TotalHours).ToString() + time.Time.ToString(@"\:mm");
                case TimeChartData.XAxisUnitTypes.ElapsedTime_H:
                    return ((long)time.Time.TotalHours).ToString();
                default:
                    return time.Index.ToString();
            }
        }

        private void ChartXAxisScaleControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawScale();
        }

        private void ScaleCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Ctrl is tested first, so Ctrl+Shift changes the view grid count. With neither key
            // the event is left unhandled and keeps bubbling.
            ModifierKey key = GetModifierKey();

            // CTRL
            if ((key & ModifierKey.Contorol) == ModifierKey.Contorol)
            {
                // Delta / 120 is integer division: one standard notch changes the count by ±1, and
                // a smaller delta changes nothing.
                ChartData.XAxis.XAxisViewGridCount = ChartData.XAxis.XAxisViewGridCount + e.Delta / 120;
                e.Handled = true;
            }
            else if ((key & ModifierKey.Shift) == ModifierKey.Shift)
            {
                ChartData.XAxis.XAxisGridDataCount = ChartData.XAxis.XAxisGridDataCount + e.Delta / 120;
                e.Handled = true;
            }
        }

        private void ScaleLabel_Loaded(object sender, RoutedEventArgs e)
        {
            var label = sender as TextBlock;
            Canvas.SetTop(label, LABEL_TOP_MARGIN);
            // Centering needs ActualWidth, which exists only once the label is loaded. Tag carries
            // the tick x position from CreateScale.
            Canvas.SetLeft(label, (double)label.Tag - label.ActualWidth / 2);
            List<TextBlock> labels = ScaleCanvas.Children.OfType<TextBlock>().ToList();
            // Labels sit in the canvas in creation order, so index - 1 is the left neighbour among
            // the labels still present.
            int index = labels.FindIndex(d => d == label);
            if (index > 0)
            {
                // リサイズされた直後に間になるラベルは上書き
                if (Canvas.GetLeft(labels[index - 1]) + labels[index - 1].ActualWidth >= Canvas.GetLeft(label))
                {
                    ScaleCanvas.Children.Remove(label);
                }
            }
        }
    }
}
