/*
 * Base for the chart data model that implements INotifyPropertyChanged. It offers two raise
 * helpers, one naming a property of this object and one relaying another object's notification
 * unchanged.
 */
using System.Windows;

namespace TimeChartComponent
{
    public class TimeChartDataBase : System.ComponentModel.INotifyPropertyChanged
    {
        //**************************************************
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        //**************************************************
        protected virtual void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Relays an incoming notification with its original sender and arguments, instead of
        /// replacing the sender with this object.
        /// </summary>
        protected virtual void NotifyPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(sender, e);
        }
    }
}
