// Stand-in for the third-party control suite's combo box (Infragistics.Windows.Editors.XamComboEditor):
// a plain WPF ComboBox.
using System.Windows.Controls;

namespace Infragistics.Windows.Editors
{
    public class XamComboEditor : ComboBox
    {
    }
}
