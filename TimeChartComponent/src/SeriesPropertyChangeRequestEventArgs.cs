using System;

namespace TimeChartComponent
{
    /// <summary>
    /// Event data of a request to edit a series' settings: the series' index and name at the
    /// time of the request (raised on a double-click of the series' scale).
    /// </summary>
    public class SeriesPropertyChangeRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="index">Index of the series in TimeChartData.Series</param>
        /// <param name="name">Name of the series</param>
        public SeriesPropertyChangeRequestEventArgs(int index, string name)
        {
            SeriesIndex = index;
            SeriesName = name;
        }

        /// <summary>Index of the series in TimeChartData.Series</summary>
        public int SeriesIndex { get; private set; }

        /// <summary>Name of the series</summary>
        public string SeriesName { get; private set; }
    }
}
