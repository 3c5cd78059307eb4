/*
 * Event data that carries which chart view property changed, as a
 * TimeChartData.ChartViewPropertyIndex fixed at construction.
 */
using System;

namespace TimeChartComponent
{
    public class ChartPropertyChangedEventArgs : EventArgs
    {
        public ChartPropertyChangedEventArgs(TimeChartData.ChartViewPropertyIndex index)
        {
            PropertyIndex = index;
        }

        public TimeChartData.ChartViewPropertyIndex PropertyIndex
        {
            private set;
            get;
        }
    }
}
