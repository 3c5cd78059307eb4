/*
 * Shows a pair of cursor symbols above the distance between them with its unit, and raises
 * DoubleClicked when the distance area is double-clicked. DistanceText is a computed property with
 * no change tracking of its own. The value and unit callbacks and a size-change check raise
 * PropertyChanged for it. Each read either formats the number or masks it with asterisks when the
 * control's Width is smaller than the rendered text. The symbols are plain dependency property
 * bindings that need no extra notification.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TimeChartComponent.Controls
{
    public partial class CursorDistance : UserControl, INotifyPropertyChanged
    {
        #region Constants and Fields
        public static readonly DependencyProperty FromSymbolProperty =
                               DependencyProperty.Register(
                                       "FromSymbol",
                                       typeof(string),
                                       typeof(CursorDistance),
                                       new PropertyMetadata(string.Empty, OnFromSymbolChanged));
        
        public static readonly DependencyProperty ToSymbolProperty =
                               DependencyProperty.Register(
                                       "ToSymbol",
                                       typeof(string),
                                       typeof(CursorDistance),
                                       new PropertyMetadata(string.Empty, OnToSymbolChanged));
        
        public static readonly DependencyProperty DistanceValueProperty =
                               DependencyProperty.Register(
                                       "DistanceValue",
                                       typeof(double),
                                       typeof(CursorDistance),
                                       new PropertyMetadata(0.0, OnDistanceValueChanged));
        
        public static readonly DependencyProperty DistanceUnitProperty =
                               DependencyProperty.Register(
                                       "DistanceUnit",
                                       typeof(string),
                                       typeof(CursorDistance),
                                       new PropertyMetadata("SMPL", OnDistanceUnitChanged));
        #endregion //Constants and Fields

        # region Event Handler
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler DoubleClicked;
        #endregion //Event Handler

        #region Constructors
        public CursorDistance()
        {
            InitializeComponent();

            // Only the three TextBlocks get this control as DataContext, so their bindings resolve
            // here while the control's own DataContext is left to its parent.
            Symbol1.DataContext = this;
            Symbol2.DataContext = this;
            Distance.DataContext = this;
        }
        #endregion //Constructors

        #region Properties
        public string FromSymbol
        {
            get { return (string)GetValue(FromSymbolProperty); }
            set { SetValue(FromSymbolProperty, value); }
        }
        public string ToSymbol
        {
            get { return (string)GetValue(ToSymbolProperty); }
            set { SetValue(ToSymbolProperty, value); }
        }
        public double DistanceValue
        {
            get { return (double)GetValue(DistanceValueProperty); }
            set { SetValue(DistanceValueProperty, value); }
        }
        public string DistanceUnit
        {
            get { return (string)GetValue(DistanceUnitProperty); }
            set { SetValue(DistanceUnitProperty, value); }
        }
        /// <summary>
        /// The value is formatted with up to two decimals and the unit appended: 12.345 with "SMPL"
        /// gives "12.35SMPL", and 3.0 gives "3SMPL". When Width is below the rendered text width,
        /// the string becomes asterisks of the same length. An unset Width is NaN, so the
        /// comparison is false and the number is shown.
        /// </summary>
        public string DistanceText
        {
            get
            {
                string strDistance = DistanceValue.ToString("0.##") + DistanceUnit;
                if (Width < Distance.ActualWidth)
                {
                    strDistance = new string('*', strDistance.Length);
                }
                return (strDistance);
            }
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
        /// <summary>
        /// Plain EventArgs; the sender is the control that was double-clicked.
        /// </summary>
        protected virtual void NotifyDoubleClicked()
        {
            if (DoubleClicked != null)
            {
                DoubleClicked(this, new EventArgs());
            }
        }
        #endregion //Common Functions

        #region Dependency Events
        private static void OnFromSymbolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        private static void OnToSymbolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Value and unit both feed DistanceText, so each change must raise its notification or the
        /// bound text stays stale.
        /// </summary>
        private static void OnDistanceValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CursorDistance).NotifyPropertyChanged("DistanceText");
        }
        private static void OnDistanceUnitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CursorDistance).NotifyPropertyChanged("DistanceText");
        }
        #endregion //Dependency Events

        #region Event
        /// <summary>
        /// The text is re-read only when the actual width crosses the rendered text width in either
        /// direction, because only then can DistanceText switch between the number and asterisks.
        /// Example: with text 60 wide, a change from 80 to 50 refreshes it, while 80 to 70 does
        /// not.
        /// </summary>
        private void CursorDistanceControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.PreviousSize.Width >= Distance.ActualWidth
                && e.NewSize.Width <Distance.ActualWidth
                || e.PreviousSize.Width < Distance.ActualWidth
                && e.NewSize.Width>=Distance.ActualWidth)
            {
                NotifyPropertyChanged("DistanceText");
            }
        }
        #endregion

        /// <summary>
        /// Clicks land on the transparent rectangle behind the text, which is not hit-testable.
        /// ClickCount is 2 only on the second click of a sequence, so a triple click raises one
        /// event.
        /// </summary>
        private void Distance_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                NotifyDoubleClicked();
            }
        }
    }
}
