// Stand-in for the third-party control suite's menu item (Infragistics.Controls.Menus.XamMenuItem):
// a plain WPF MenuItem whose sub-items are XamMenuItems too.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Menus
{
    /// <summary>
    /// The item container of <see cref="XamMenu"/> and <see cref="XamContextMenu"/>, and of its own sub-items.
    /// </summary>
    public class XamMenuItem : MenuItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new XamMenuItem();
        }
    }
}
