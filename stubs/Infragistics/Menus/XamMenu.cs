// Stand-in for the third-party control suite's menu bar (Infragistics.Controls.Menus.XamMenu):
// a plain WPF Menu whose item containers are XamMenuItems and which reports clicks through ItemClicked.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Menus
{
    /// <summary>
    /// A menu bar. A click on an item without sub-items raises <see cref="ItemClicked"/>.
    /// </summary>
    public class XamMenu : Menu
    {
        public XamMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnMenuItemClick));
        }

        /// <summary>
        /// Raised when an item without sub-items is clicked.
        /// </summary>
        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new XamMenuItem();
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is XamMenuItem item)
            {
                ItemClicked?.Invoke(this, new ItemClickedEventArgs(item));
            }
        }
    }
}
