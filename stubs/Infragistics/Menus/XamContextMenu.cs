// Stand-in for the third-party control suite's context menu (Infragistics.Controls.Menus.XamContextMenu):
// a plain WPF ContextMenu whose item containers are XamMenuItems and which reports clicks through ItemClicked.
// It builds its items anew when ItemsSource is set again to the same collection, which the program does each
// time a tree node's menu opens (MainDialogResources).
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Menus
{
    /// <summary>
    /// A context menu. A click on an item without sub-items raises <see cref="ItemClicked"/>.
    /// </summary>
    public class XamContextMenu : ContextMenu
    {
        public XamContextMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnMenuItemClick));
        }

        /// <summary>
        /// Raised when an item without sub-items is clicked.
        /// </summary>
        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        /// <summary>
        /// The items. Set again to the same collection, the items are built anew, so that they read their
        /// view models again (their enabled state, for example).
        /// </summary>
        public new IEnumerable ItemsSource
        {
            get { return base.ItemsSource; }
            set
            {
                if (ReferenceEquals(base.ItemsSource, value))
                {
                    Items.Refresh();
                }
                else
                {
                    base.ItemsSource = value;
                }
            }
        }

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
