/*
 * A small WPF program that hosts a TimeChartView, feeds it two series from a 10 ms
 * DispatcherTimer, and answers the chart's zoom requests by changing grid counts. The constructor
 * sets up the time axis and both series. Each tick adds one axis time stamp and one value per
 * series under the same index, then moves the view to the end. Main runs the window on an STA
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using TimeChartComponent;

namespace TimeChartExample
{
    /// <summary>A TimeChartView with a time axis, two series fed by a timer, and zoom on FunctionRequest.</summary>
    public class MainWindow : Window
    {
        private TimeChartView n_chart;
        private SeriesData n_sine, n_pulse;
        /// <summary>
        /// Sample index shared by the axis and both series; its time stamp is n_index * 10 ms,
        /// matching the 10 ms axis unit and timer interval.
        /// </summary>
        private int n_index;

        public MainWindow()
        {
            Title = "TimeChartComponent example";
            Width = 900;
            Height = 500;
            n_chart = new TimeChartView();
            n_chart.FunctionRequest += Chart_FunctionRequest;
            Content = n_chart;

            // Time axis in milliseconds, sampled every 10 ms; 10 samples per grid, 10 grids shown.
            XAxisDataProperty xAxis = n_chart.ChartData.XAxis;
            xAxis.XAxisUnitType = TimeChartData.XAxisUnitTypes.ElapsedTime_MS;
            xAxis.XAxisUnitValue = 10;
            xAxis.XAxisGridDataCount = 10;
            xAxis.XAxisViewGridCount = 10;
            n_chart.ChartData.YAxis.YAxisViewGridCount = 20;

            // The two series get separate grid ranges (6 to 19 and 1 to 3) on the 20-grid Y axis.
            n_sine = AddSeries("sine", Colors.Red, TimeChartData.DataTypes.Double, 6, 19);
            // The sine values stay within -1..1, so the scale is set to exactly that range.
            n_sine.Series.SetScaleValue(-1.0, 1.0);
            n_pulse = AddSeries("pulse", Colors.Blue, TimeChartData.DataTypes.Bit, 1, 3);

            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(10) };
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        [STAThread]
        public static void Main()
        {
            new Application().Run(new MainWindow());
        }

        private SeriesData AddSeries(string name, Color color, TimeChartData.DataTypes type, int minGrid, int maxGrid)
        {
            SeriesData series = new SeriesData(name);
            series.Series.SeriesName = name;
            series.Series.SeriesColor = color;
            series.Series.DataType = type;
            series.Series.SetScaleGrid(minGrid, maxGrid, 2);
            series.Series.Visibled = true;
            n_chart.ChartData.Series.Add(series);
            return series;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // One time stamp on the axis and one value per series, then the view follows the end.
            TimeSpan time = TimeSpan.FromMilliseconds(n_index * 10);
            n_chart.ChartData.XAxis.AddScaleTime(new ScaleTimeProperty(n_index, time));
            // n_index / 20.0 gives a period of about 126 samples, roughly 1.26 s.
            n_sine.Values.AddItem(n_index, Math.Sin(n_index / 20.0), time);
            // Integer division gives 0 for indices 0 to 49 and 1 for 50 to 99, so the pulse
            // toggles every 50 samples (500 ms).
            n_pulse.Values.AddItem(n_index, (n_index / 50) % 2, time);
            n_index++;
            n_chart.ChartData.SetViewPosition(TimeChartData.ViewTargets.End);
        }

        private void Chart_FunctionRequest(object sender, FunctionRequestEventArgs e)
        {
            // The chart only asks; the host decides what a command does. Here: zoom by 2 grids.
            XAxisDataProperty xAxis = n_chart.ChartData.XAxis;
            YAxisDataProperty yAxis = n_chart.ChartData.YAxis;
            switch (e.Command)
            {
                // Fewer visible grids show a shorter span: 10 X grids of 10 samples show 100
                // samples, and 8 grids show 80.
                case RequestCommands.GridZoomWide: xAxis.XAxisViewGridCount -= 2; break;
                case RequestCommands.GridZoomNarrow: xAxis.XAxisViewGridCount += 2; break;
                case RequestCommands.GridZoomTall: yAxis.YAxisViewGridCount -= 2; break;
                case RequestCommands.GridZoomShort: yAxis.YAxisViewGridCount += 2; break;
                case RequestCommands.GridZoomIn: xAxis.XAxisViewGridCount -= 2; yAxis.YAxisViewGridCount -= 2; break;
                case RequestCommands.GridZoomOut: xAxis.XAxisViewGridCount += 2; yAxis.YAxisViewGridCount += 2; break;
            }
        }
    }
}
