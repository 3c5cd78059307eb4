// Stand-in for the third-party control suite's chart (Infragistics.Controls.Charts.XamDataChart and its
// axes): a plain WPF Control holding a collection of axes; it draws nothing.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// A chart with its <see cref="Axes"/>.
    /// </summary>
    public class XamDataChart : Control
    {
        private readonly AxisCollection _AXES = new AxisCollection();

        public AxisCollection Axes
        {
            get { return _AXES; }
        }
    }

    /// <summary>
    /// The axes of a <see cref="XamDataChart"/>.
    /// </summary>
    public class AxisCollection : ObservableCollection<Axis>
    {
    }

    /// <summary>
    /// An axis of a <see cref="XamDataChart"/>.
    /// </summary>
    public abstract class Axis : Control
    {
    }

    public class NumericXAxis : Axis
    {
    }

    public class NumericYAxis : Axis
    {
    }

    public class CategoryXAxis : Axis
    {
    }
}
