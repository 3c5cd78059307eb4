/*
 * Holds a message text and its enabled and visibility flags for display on the chart. These can
 * only be changed through SetMessage and ClearMessage, which raise a property-changed notification
 * for each of the three values. The control is its own DataContext, so its XAML bindings read
 * these properties directly. The color is a dependency property whose change callback raises the
 * same notification.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace TimeChartComponent.Controls
{
  /// <summary>
  /// Control that shows a message on the chart.
  /// </summary>
  public partial class ChartMessage : ChartControl
  {
    #region --- Property DrawMessage ---

    public static readonly DependencyProperty MessageColorProperty
      = DependencyProperty.Register("MessageColor", typeof(Color), typeof(ChartMessage), new PropertyMetadata(Colors.Black, OnMessageColorChanged));

    public Color MessageColor
    {
      get { return (Color)GetValue(MessageColorProperty); }
      set { SetValue(MessageColorProperty, value); }
    }

    public string MessageContent
    {
      get; private set;
    }

    public bool MessageEnabled
    {
      get; private set;
    }

    public System.Windows.Visibility MessageVisibility
    {
      get; private set;
    }

    public void SetMessage(string content)
    {
      // All three values are set before any notification, so a binding reacting to one already
      // sees the others updated.
      this.MessageContent = content;
      this.MessageEnabled = true;
      this.MessageVisibility = System.Windows.Visibility.Visible;

      this.NotifyPropertyChanged("MessageContent");
      this.NotifyPropertyChanged("MessageEnabled");
      this.NotifyPropertyChanged("MessageVisibility");
    }

    public void ClearMessage()
    {
      this.MessageContent = string.Empty;
      this.MessageEnabled = false;
      this.MessageVisibility = System.Windows.Visibility.Collapsed;

      this.NotifyPropertyChanged("MessageContent");
      this.NotifyPropertyChanged("MessageEnabled");
      this.NotifyPropertyChanged("MessageVisibility");
    }

    #endregion


    #region --- METHODS ---

    public ChartMessage()
    {
      InitializeComponent();
      // Bindings in the markup resolve against this control's own properties.
      this.DataContext = this;
    }

    private static void OnMessageColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as ChartMessage).NotifyPropertyChanged("MessageColor");
    }

    #endregion
  }
}
