/*
 * Shows one series as a tab-shaped label whose text and target width follow the series' LabelMode.
 * After construction and after every mode change, SetSize waits for the next layout pass, measures
 * the title and animates Width toward the new target. Each resulting SizeChanged rebuilds the path
 * and moves the gradient stops. Mouse handlers capture the pointer so that a drag selects the
 * series and shifts it by whole grid steps, and a double-click changes its mode.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TimeChartComponent.Controls
{
  public partial class ChartSeriesLabel : UserControl, INotifyPropertyChanged
  {
    #region Properities
    public SeriesDataProperty Series { get; private set; }
    public PathGeometry LabelGeometry { get; private set; }
    public double ColorlessLeft
    {
      get
      {
        return colorlessLeft;
      }
      private set
      {
        if (colorlessLeft != value)
        {
          colorlessLeft = value;
          NotifyPropertyChanged("ColorlessLeft");
        }
      }
    }
    /// <summary>
    /// Offset where the gradient reaches full gray. At 0.5 both stops meet, so there is no flat
    /// gray band.
    /// </summary>
    private double colorlessLeft = 0.5;
    public double ColorlessRight
    {
      get
      {
        return colorlessRight;
      }
      private set
      {
        if (colorlessRight != value)
        {
          colorlessRight = value;
          NotifyPropertyChanged("ColorlessRight");
        }
      }
    }
    private double colorlessRight = 0.5;

    private double MouseMoveStartPosition { get; set; }
    #endregion

    #region Contructor======================================================

    /// <summary>
    /// ActualHeight is still 0 at this point, so InitializeGeometry builds nothing. The shape first
    /// appears on the first SizeChanged.
    /// </summary>
    public ChartSeriesLabel(SeriesDataProperty series)
    {
      InitializeComponent();
      InitializeGeometry();

      LayoutRoot.DataContext = this;
      LabelTitle.DataContext = this;
      LabelBoard.DataContext = this;
      Series = series;
      Series.PropertyChanged += Series_PropertyChanged;

      SetTitle();
      SetSize();
    }
    #endregion

    #region INotifyPropertyChanged members

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void NotifyPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    #endregion

    #region Operation UI functions===========================================
    private void InitializeGeometry()
    {
      // Runs only when the control has a height. The figure itself is always LABEL_ROUND_SIZE
      // tall, whatever the actual height is.
      if (ActualHeight != 0)
      {
        var figure = new PathFigure();
        figure.StartPoint = new Point(0, 0);

        figure.Segments.Add(
          new LineSegment(new Point(ActualWidth - 9, 0), true)
          );
        // Rounds the right end with a 9-wide, LABEL_ROUND_SIZE-tall arc from (ActualWidth-9, 0) to
        // (ActualWidth, 18).
        figure.Segments.Add(
          new ArcSegment(
            new Point(ActualWidth, LABEL_ROUND_SIZE),
            new Size(9, LABEL_ROUND_SIZE),
            0, false, SweepDirection.Clockwise, true)
          );
        figure.Segments.Add(
          new LineSegment(new Point(0, LABEL_ROUND_SIZE), true)
          );
        figure.Segments.Add(
          new LineSegment(new Point(0, 0), true)
          );

        LabelGeometry = new PathGeometry();
        LabelGeometry.Figures.Add(figure);
        NotifyPropertyChanged("LabelGeometry");
      }
    }

    private void SetTitle()
    {
      switch (Series.LabelMode)
      {
        case TimeChartData.LabelModes.Hidden:
          LabelTitle.Text = string.Empty;
          break;
        case TimeChartData.LabelModes.Narrow:
          LabelTitle.Text = Series.Index.ToString();
          break;
        case TimeChartData.LabelModes.Broad:
          LabelTitle.Text = Series.SeriesName;
          break;
      }
    }

    private void SetSize()
    {
      // Deferred at Background priority so that LabelTitle.ActualWidth reflects the text SetTitle
      // just assigned. Example: Narrow with a 12-pixel title gives max(40, 52) = 52, and Broad
      // with an 80-pixel title gives max(150, 120) = 150.
      Action action = delegate()
      {
        double width = 0;
        switch (Series.LabelMode)
        {
          case TimeChartData.LabelModes.Hidden:
            width = LABEL_SIZE_HIDDEN;
            break;
          case TimeChartData.LabelModes.Narrow:
            width = Math.Max(LABEL_SIZE_NARROW, LabelTitle.ActualWidth + LABEL_SIZE_NARROW);
            break;
          case TimeChartData.LabelModes.Broad:
            width = Math.Max(LABEL_SIZE_BROAD, LabelTitle.ActualWidth + LABEL_SIZE_NARROW);
            break;
        }
        Height = LabelTitle.ActualHeight + 4;
        ResizeLabel(width);
      };

      Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
    }

    private void ResizeLabel(double width)
    {
      if (Width != width)
      {
        // The difference is truncated to whole pixels before scaling. Each pixel costs 20000 ticks
        // (2 ms), so going from 40 to 150 takes 110 × 20000 = 2,200,000 ticks = 0.22 s.
        TimeSpan elapsedTime = new TimeSpan((long)Math.Abs(Width - width) * DURATION_COEFFICIENT);
        var animation = new DoubleAnimation(Width, width, elapsedTime);
        Storyboard.SetTargetProperty(animation, new PropertyPath("Width"));
        Storyboard.SetTarget(animation, this);

        Storyboard storyboard = new Storyboard();
        storyboard.Children.Add(animation);
        storyboard.Begin();
      }
    }
    #endregion

    #region Event Handler====================================================
    private void Series_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Index":
        case "SeriesName":
          SetTitle();
          SetSize();
          break;
        case "LabelMode":
          SetTitle();
          SetSize();
          break;
        case "Selected":
          // A selected label is raised above its unselected siblings in the containing panel.
          Panel.SetZIndex(this, Series.Selected ? 1 : 0);
          break;
      }
    }

    private void ChartSeriesLabelControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      InitializeGeometry();

      if (e.WidthChanged)
      {
        // Each end fades over min(20, width/2) pixels. At width 150 the stops are 20/150 ≈ 0.133
        // and 0.867. At width 10 they are 5/10 = 0.5 for both, so the gray band disappears.
        ColorlessLeft = 0 + Math.Min(MAX_GRADATION_WIDTH, e.NewSize.Width / 2) / e.NewSize.Width;
        ColorlessRight = 1 - Math.Min(MAX_GRADATION_WIDTH, e.NewSize.Width / 2) / e.NewSize.Width;
      }
    }

    private void LabelBoard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Capturing the mouse keeps MouseMove events arriving while the pointer is dragged outside
      // the path.
      LabelBoard.CaptureMouse();
      MouseMoveStartPosition = e.GetPosition(this).Y;
      Series.Selected = true;
      e.Handled = true;

      // A double-click cycles the mode Hidden → Broad → Narrow → Hidden. The change comes back
      // through Series_PropertyChanged, which updates the title and animates the width.
      if (e.ClickCount == 2)
      {
        switch (Series.LabelMode)
        {
          case TimeChartData.LabelModes.Hidden:
            Series.LabelMode = TimeChartData.LabelModes.Broad;
            break;
          case TimeChartData.LabelModes.Narrow:
            Series.LabelMode = TimeChartData.LabelModes.Hidden;
            break;
          case TimeChartData.LabelModes.Broad:
            Series.LabelMode = TimeChartData.LabelModes.Narrow;
            break;
        }
      }
    }

    private void LabelBoard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (LabelBoard.IsMouseCaptured)
      {
        LabelBoard.ReleaseMouseCapture();
      }
    }

    private void LabelBoard_MouseMove(object sender, MouseEventArgs e)
    {
      if (LabelBoard.IsMouseCaptured)
      {
        // Pixel height of one grid step is AreaHeight / ScaleGridCount. An upward drag gives a
        // positive value. The start position is not reset during the drag, so the value counts
        // grid steps since the press.
        double movelLength = (MouseMoveStartPosition - e.GetPosition(this).Y) / (Series.AreaHeight / Series.ScaleGridCount);
        // Rounds toward zero, so only whole grid steps count. Example: AreaHeight 200 with 10
        // grids gives 20 pixels per step, so dragging up 45 pixels gives 2.25 → 2, and dragging
        // down 45 gives -2.
        int grids = movelLength < 0 ? (int)Math.Ceiling(movelLength) : (int)Math.Floor(movelLength);

        Series.MoveGrid(grids);
      }
    }

    private void LabelTitle_Loaded(object sender, RoutedEventArgs e)
    {
      var text = (TextBlock)sender;
      // Temporary height taken from the title. SetSize later replaces it with the title height
      // plus 4.
      Height = text.ActualHeight;
      SetSize();
    }

    #endregion

    #region Const

    private const double LABEL_SIZE_HIDDEN = 10;
    private const double LABEL_SIZE_NARROW = 40;
    private const double LABEL_SIZE_BROAD = 150;

    /// <summary>
    /// Serves as both the drawn height of the label shape and the vertical radius of its rounded
    /// end.
    /// </summary>
    private const double LABEL_ROUND_SIZE = 18;
    private const long DURATION_COEFFICIENT = 20000;
    private const double MAX_GRADATION_WIDTH = 20;
    #endregion
  }
}
