/*
 * Shows a labelled, colored chart marker that blinks while it is selected. Setting Selected starts
 * or stops a storyboard that animates the control's own MarkerEffect property. The property runs
 * from 1 to 0 and back, without end. The XAML elements bind to the control's dependency
 * properties, because their DataContext is set to the control itself. Right-click context menus
 * are suppressed on the marker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TimeChartComponent.Controls
{
    public partial class ChartViewMarker : UserControl
    {
        /// <summary>
        /// Selected is the only property whose change does work here: OnSelectedChanged starts or
        /// stops the blink.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(ChartViewMarker), new PropertyMetadata(false, OnSelectedChanged));
        public static readonly DependencyProperty MarkerLabelProperty = DependencyProperty.Register("MarkerLabel", typeof(string), typeof(ChartViewMarker), new PropertyMetadata(string.Empty, OnMarkerLabelChanged));
        public static readonly DependencyProperty MarkerColorProperty = DependencyProperty.Register("MarkerColor", typeof(Color), typeof(ChartViewMarker), new PropertyMetadata(Colors.Black, OnMarkerColorChanged));
        /// <summary>
        /// MarkerEffect is the value the storyboard animates. Its default of 1.0 equals the
        /// animation's start value. Stopping the storyboard lets the property fall back to this
        /// base value.
        /// </summary>
        public static readonly DependencyProperty MarkerEffectProperty = DependencyProperty.Register("MarkerEffect", typeof(double), typeof(ChartViewMarker), new PropertyMetadata(1.0, OnMarkerEffectChanged));

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public string MarkerLabel
        {
            get { return (string)GetValue(MarkerLabelProperty); }
            set { SetValue(MarkerLabelProperty, value); }
        }

        public Color MarkerColor
        {
            get { return (Color)GetValue(MarkerColorProperty); }
            set { SetValue(MarkerColorProperty, value); }
        }

        public double MarkerEffect
        {
            get { return (double)GetValue(MarkerEffectProperty); }
            set { SetValue(MarkerEffectProperty, value); }
        }

        /// <summary>
        /// Story is built once in the constructor and reused by every Begin and Stop, so toggling
        /// Selected never adds another animation.
        /// </summary>
        private Storyboard Story { get; set; }

        private DoubleAnimation Animation { get; set; }

        public ChartViewMarker()
        {
            InitializeComponent();

            // MarkerAnimation
            Story = new Storyboard();

            // DataContextの設定
            LayoutRoot.DataContext = this;
            // These elements bind to this control's own properties (label, color, effect), so they
            // must not inherit an outer data context.
            MarkerBoard.DataContext = this;
            MarkerTitle.DataContext = this;

            // Animationの作成
            Animation = new DoubleAnimation(1.0f, 0.0f, new TimeSpan(0, 0, 1));
            Storyboard.SetTargetProperty(Animation, new PropertyPath("MarkerEffect"));
            // The animation targets the control object directly, so Begin needs no name lookup to
            // find MarkerEffect.
            Storyboard.SetTarget(Animation, this);
            Story.Children.Add(Animation);
            Story.AutoReverse = true;
            Story.RepeatBehavior = RepeatBehavior.Forever;
        }

        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChartViewMarker).MarkerAnimation((d as ChartViewMarker).Selected);
        }

        private static void OnMarkerLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnMarkerColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnMarkerEffectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Begin restarts the storyboard from 1.0 each time Selected becomes true. Stop removes the
        /// animated value.
        /// </summary>
        private void MarkerAnimation(bool enabled)
        {
            if (enabled)
            {
                Story.Begin();
            }
            else
            {
                Story.Stop();
            }
        }

        private void ChartViewMarkerControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled keeps any context menu from opening over the marker.
            e.Handled = true;
        }
    }
}
