// Stand-in for the third-party control suite's tab control (Infragistics.Windows.Controls.XamTabControl):
// a plain WPF TabControl.
using System.Windows.Controls;

namespace Infragistics.Windows.Controls
{
    public class XamTabControl : TabControl
    {
    }
}
