/*
 * Shows an axis caption next to a unit string made of an integer count and a unit suffix, which
 * with the defaults reads "Sampling Interval" beside "1SMPL". UnitString is computed from
 * UnitValue and UnitType and has no change tracking of its own. The callbacks for those two
 * dependency properties therefore raise PropertyChanged for it, so the TextBlock bound to it
 * re-reads the text.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TimeChartComponent.Controls
{
    public partial class ChartXAxisUnit : UserControl, INotifyPropertyChanged
    {
        #region Constants and Fields
        /// <summary>
        /// Caption for the first TextBlock; its binding tracks this dependency property directly,
        /// so its change callback does nothing.
        /// </summary>
        public static readonly DependencyProperty UnitLabelProperty =
                               DependencyProperty.Register(
                                       "UnitLabel",
                                       typeof(string),
                                       typeof(ChartXAxisUnit),
                                       new PropertyMetadata("Sampling Interval", OnUnitLabelChanged));
        
        public static readonly DependencyProperty UnitValueProperty =
                               DependencyProperty.Register(
                                       "UnitValue",
                                       typeof(int),
                                       typeof(ChartXAxisUnit),
                                       new PropertyMetadata(1, OnUnitValueChanged));
        
        public static readonly DependencyProperty UnitTypeProperty =
                               DependencyProperty.Register(
                                       "UnitType",
                                       typeof(string),
                                       typeof(ChartXAxisUnit),
                                       new PropertyMetadata("SMPL", OnUnitTypeChanged));
        #endregion //Constants and Fields

        # region Event Handler
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion //Event Handler
        public ChartXAxisUnit()
        {
            InitializeComponent();

            // Only the two TextBlocks get this control as DataContext, so their bindings resolve
            // here while the control's own DataContext stays whatever its parent supplies.
            LabelName.DataContext = this;
            XAxisUnit.DataContext = this;
        }

        #region Properties
        public string UnitLabel
        {
            get { return (string)GetValue(UnitLabelProperty); }
            set { SetValue(UnitLabelProperty, value); }
        }
        public int UnitValue
        {
            get { return (int)GetValue(UnitValueProperty); }
            set { SetValue(UnitValueProperty, value); }
        }
        public string UnitType
        {
            get { return (string)GetValue(UnitTypeProperty); }
            set { SetValue(UnitTypeProperty, value); }
        }
        /// <summary>
        /// Built on each read rather than stored, with no separator: UnitValue 5 and UnitType "ms"
        /// give "5ms".
        /// </summary>
        public string UnitString
        {
            get { return UnitValue.ToString() + UnitType; }
        }
        #endregion //Properties
        
        # region Common Functions
        protected virtual void NotifyPropertyChanged(string name) 
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion //Common Functions

        #region Dependency Events
        private static void OnUnitLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Either part of UnitString changing must raise its notification, or the bound TextBlock
        /// keeps showing the old text.
        /// </summary>
        private static void OnUnitTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChartXAxisUnit).NotifyPropertyChanged("UnitString");
        }
        private static void OnUnitValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChartXAxisUnit).NotifyPropertyChanged("UnitString");
        }
        #endregion //Dependency Events


        
    }
}
