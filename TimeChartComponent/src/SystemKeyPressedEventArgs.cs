/*
 * Event data that carries the system key that was pressed, fixed at construction.
 */
using System;
using System.Windows.Input;

namespace TimeChartComponent
{
    public class SystemKeyPressedEventArgs : EventArgs
    {
        public SystemKeyPressedEventArgs(Key key)
        {
            SystemKey = key;
        }

        public Key SystemKey
        {
            get;
            private set;
        }
    }
}
