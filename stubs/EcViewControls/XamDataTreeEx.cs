// Stand-in for the in-house control EcViewControls.XamDataTreeEx: the control suite's data tree, unchanged.
using Infragistics.Controls.Menus;

namespace EcViewControls
{
    /// <summary>
    /// The program's data tree (see <see cref="XamDataTree"/> for items, active item and node layout).
    /// </summary>
    public class XamDataTreeEx : XamDataTree
    {
    }
}
