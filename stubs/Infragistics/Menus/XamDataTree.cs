// Stand-in for the third-party control suite's data tree (Infragistics.Controls.Menus.XamDataTree):
// a plain WPF TreeView whose nodes are XamDataTreeNodes, with the active item as a two-way property and
// the node layout (children, expand state) given as member paths.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Menus
{
    /// <summary>
    /// A tree over <see cref="ItemsControl.ItemsSource"/>. The text of a node comes from DisplayMemberPath or
    /// ItemTemplate (a HierarchicalDataTemplate also works), its children from <see cref="ChildrenMemberPath"/>
    /// and its expand state from <see cref="IsExpandedMemberPath"/>; template and paths apply on every level.
    /// </summary>
    public class XamDataTree : TreeView
    {
        #region Dependency properties

        public static readonly DependencyProperty ActiveDataItemProperty = DependencyProperty.Register(
            "ActiveDataItem", typeof(object), typeof(XamDataTree),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnActiveDataItemChanged));

        public static readonly DependencyProperty ChildrenMemberPathProperty = DependencyProperty.Register(
            "ChildrenMemberPath", typeof(string), typeof(XamDataTree));

        public static readonly DependencyProperty IsExpandedMemberPathProperty = DependencyProperty.Register(
            "IsExpandedMemberPath", typeof(string), typeof(XamDataTree));

        #endregion

        #region Properties

        /// <summary>
        /// The data item of the selected node (two-way). Setting it selects the node of that item once the node exists.
        /// </summary>
        public object ActiveDataItem
        {
            get { return GetValue(ActiveDataItemProperty); }
            set { SetValue(ActiveDataItemProperty, value); }
        }

        /// <summary>
        /// Path, relative to a data item, of the collection of its children.
        /// </summary>
        public string ChildrenMemberPath
        {
            get { return (string)GetValue(ChildrenMemberPathProperty); }
            set { SetValue(ChildrenMemberPathProperty, value); }
        }

        /// <summary>
        /// Path, relative to a data item, of its expand state (bound two-way).
        /// </summary>
        public string IsExpandedMemberPath
        {
            get { return (string)GetValue(IsExpandedMemberPathProperty); }
            set { SetValue(IsExpandedMemberPathProperty, value); }
        }

        /// <summary>
        /// The selected node.
        /// </summary>
        public XamDataTreeNode ActiveNode { get; internal set; }

        #endregion

        #region Overrides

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
            ((XamDataTreeNode)element).Prepare(this, item);
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            if (SelectedItem == null)
            {
                ActiveNode = null;
            }
            SetCurrentValue(ActiveDataItemProperty, SelectedItem);
        }

        #endregion

        #region Selection from the data side

        private static void OnActiveDataItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tree = (XamDataTree)d;
            if (e.NewValue != null && !Equals(e.NewValue, tree.SelectedItem))
            {
                SelectNode(tree, e.NewValue);
            }
        }

        // Searches the nodes generated so far; a node generated later is selected by Prepare.
        private static bool SelectNode(ItemsControl parent, object item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem node)
            {
                node.IsSelected = true;
                node.BringIntoView();
                return true;
            }

            foreach (object child in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is ItemsControl childNode && SelectNode(childNode, item))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
