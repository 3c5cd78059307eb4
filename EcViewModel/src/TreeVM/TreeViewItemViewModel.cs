/*
 * Base of every node in the view models' trees: the project tree of the main window and the trees
 * of the delete and group dialogs. A node knows its parent, shows a text and an icon, and keeps
 * its expand state; expanding a node expands its ancestors too, so a node opened from code is
 * visible. It also supplies the rows of the short-info panel and holds the shared images and
 * colours of the tree: the default device image and the EtherCAT state icons, which are the ones
 * of ViewModelSettings.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Base class of a tree node: parent link, text, icon, expand state and short info.
    /// </summary>
    public abstract class TreeViewItemViewModel : ViewModelBase
    {
        #region Shared images and colours
        /// <summary>
        /// Image of a device node in configuration mode.
        /// </summary>
        public static readonly BitmapImage DEFAULT_IMG = ViewModelSettings.CONFIG_DEVICE_ICON;

        /// <summary>
        /// Encoded bytes of <see cref="DEFAULT_IMG"/>, handed to the topology view.
        /// </summary>
        public static readonly byte[] DEFAULT_IMAGE_DATA = ViewModelSettings.CONFIG_DEVICE_INIT_IMAGE_DATA;

        /// <summary>
        /// State icons in diagnosis mode (Init, Pre-Op, Safe-Op, Op).
        /// </summary>
        public static readonly BitmapImage DIAG_DEVICE_INIT_ICON = ViewModelSettings.DIAG_DEVICE_INIT_ICON;
        public static readonly BitmapImage DIAG_DEVICE_PRE_OP_ICON = ViewModelSettings.DIAG_DEVICE_PRE_OP_ICON;
        public static readonly BitmapImage DIAG_DEVICE_SAFE_OP_ICON = ViewModelSettings.DIAG_DEVICE_SAFE_OP_ICON;
        public static readonly BitmapImage DIAG_DEVICE_OP_ICON = ViewModelSettings.DIAG_DEVICE_OP_ICON;

        /// <summary>
        /// Text colour of a node in normal state, and of a node whose bus does not match the
        /// configuration in diagnosis mode.
        /// </summary>
        public static readonly Brush DIAG_DEVICE_DEFAULT_COLOR = Brushes.Black;
        public static readonly Brush DIAG_DEVICE_WARN_COLOR = Brushes.Red;
        #endregion

        #region M_Variables
        private TreeViewItemViewModel n_parent;
        private bool n_isExpanded;
        private string n_text;
        private BitmapImage n_icon;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a node below the given parent.
        /// </summary>
        /// <param name="parent">The parent node; null for a top node.</param>
        protected TreeViewItemViewModel(TreeViewItemViewModel parent)
        {
            n_parent = parent;
            n_text = string.Empty;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The parent node; null for a top node. A derived node sets it when a node is reused
        /// below another parent (the slave tree rebuilt in another tree style).
        /// </summary>
        public TreeViewItemViewModel Parent
        {
            get
            {
                return n_parent;
            }
            protected set
            {
                n_parent = value;
            }
        }

        /// <summary>
        /// The topmost ancestor of this node (the project node in the main tree); null when the
        /// node has no parent, that is when it is a top node itself or hangs in no tree.
        /// </summary>
        public TreeViewItemViewModel Root
        {
            get
            {
                TreeViewItemViewModel root = n_parent;
                while (root != null && root.Parent != null)
                {
                    root = root.Parent;
                }
                return root;
            }
        }

        /// <summary>
        /// Whether the node shows its children. Expanding a node expands its ancestors as well.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return n_isExpanded;
            }
            set
            {
                if (n_isExpanded != value)
                {
                    n_isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                if (n_isExpanded && n_parent != null)
                {
                    n_parent.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// The text of the node.
        /// </summary>
        public string Text
        {
            get
            {
                return n_text;
            }
            set
            {
                if (n_text != value)
                {
                    n_text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// The icon of the node.
        /// </summary>
        public BitmapImage Icon
        {
            get
            {
                return n_icon;
            }
            set
            {
                if (n_icon != value)
                {
                    n_icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }

        /// <summary>
        /// The node's text is its display name.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return base.DisplayName ?? n_text;
            }
            protected set
            {
                base.DisplayName = value;
            }
        }
        #endregion

        #region Short info
        /// <summary>
        /// Rows of the short-info panel, each { label, value }: 0 name, 1 description, 2 vendor
        /// and an optional 3 revision. A node without short info returns null, which leaves the
        /// panel as it is.
        /// </summary>
        /// <returns>The rows, or null.</returns>
        public virtual string[][] GetShortInfo()
        {
            return null;
        }
        #endregion
    }
}
