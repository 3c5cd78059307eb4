// Stand-in for the third-party control suite's tree node (Infragistics.Controls.Menus.XamDataTreeNode):
// a plain WPF TreeViewItem, the container of one data item of a XamDataTree.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Infragistics.Controls.Menus
{
    /// <summary>
    /// A node of <see cref="XamDataTree"/>.
    /// </summary>
    public class XamDataTreeNode : TreeViewItem
    {
        private XamDataTree n_tree;

        /// <summary>
        /// Whether the node has child nodes.
        /// </summary>
        public bool HasChildren
        {
            get { return HasItems; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new XamDataTreeNode();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is XamDataTreeNode;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((XamDataTreeNode)element).Prepare(n_tree, item);
        }

        /// <summary>
        /// A double click does not expand or collapse the node: the views' MouseDoubleClick handlers do that
        /// themselves (MasterCfgSlaveToSlaveCopyTabView) and would undo it. The tree still raises MouseDoubleClick.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.ClickCount % 2 == 0)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            if (n_tree != null)
            {
                n_tree.ActiveNode = this;
            }
        }

        /// <summary>
        /// Applies the tree's member paths to this node (its DataContext is the data item).
        /// </summary>
        internal void Prepare(XamDataTree tree, object item)
        {
            n_tree = tree;
            if (tree == null || item == this)
            {
                return;
            }

            if (!string.IsNullOrEmpty(tree.ChildrenMemberPath) && BindingOperations.GetBindingBase(this, ItemsSourceProperty) == null)
            {
                SetBinding(ItemsSourceProperty, new Binding(tree.ChildrenMemberPath));
            }

            if (!string.IsNullOrEmpty(tree.IsExpandedMemberPath))
            {
                SetBinding(IsExpandedProperty, new Binding(tree.IsExpandedMemberPath) { Mode = BindingMode.TwoWay });
            }

            if (item != null && Equals(item, tree.ActiveDataItem))
            {
                IsSelected = true;
            }
        }
    }
}
