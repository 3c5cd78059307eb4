// Stand-in for the third-party control suite's ribbon button (Infragistics.Windows.Ribbon.ButtonTool):
// a plain WPF Button (Command, Content).
using System.Windows.Controls;

namespace Infragistics.Windows.Ribbon
{
    public class ButtonTool : Button
    {
    }
}
