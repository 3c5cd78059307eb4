/*
 * Selector control whose code only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace TimeChartComponent.Controls
{
  public partial class DistanceUnitSeleclor : ChartControl
  {
    public DistanceUnitSeleclor()
    {
      InitializeComponent();
    }
  }
}
