/*
 * A tree node with a typed list of children. The list belongs to the node; a derived node fills
 * it, and disposes and clears its children itself in its OnDispose, since only it knows whether
 * the children are still shared with a newer tree.
 */
namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Tree node whose children are of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">Type of the child nodes.</typeparam>
    public abstract class GenericTreeViewItemViewModel<T> : TreeViewItemViewModel
        where T : TreeViewItemViewModel
    {
        #region M_Variables
        private readonly ObservableCollectionEx<T> _CHILDREN = new ObservableCollectionEx<T>();
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a node without children below the given parent.
        /// </summary>
        /// <param name="parent">The parent node; null for a top node.</param>
        protected GenericTreeViewItemViewModel(TreeViewItemViewModel parent)
            : base(parent)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// The child nodes, in display order.
        /// </summary>
        public ObservableCollectionEx<T> Children
        {
            get
            {
                return _CHILDREN;
            }
        }
        #endregion
    }
}
