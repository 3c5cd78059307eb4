// Stand-in for the third-party control suite's menu click arguments
// (Infragistics.Controls.Menus.ItemClickedEventArgs).
using System;

namespace Infragistics.Controls.Menus
{
    /// <summary>
    /// Arguments of <see cref="XamMenu.ItemClicked"/> and <see cref="XamContextMenu.ItemClicked"/>.
    /// </summary>
    public class ItemClickedEventArgs : EventArgs
    {
        public ItemClickedEventArgs(XamMenuItem item)
        {
            Item = item;
        }

        /// <summary>
        /// The clicked menu item; its DataContext is the item of the menu's ItemsSource.
        /// </summary>
        public XamMenuItem Item { get; private set; }
    }
}
