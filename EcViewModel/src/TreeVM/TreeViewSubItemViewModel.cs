/*
 * Common part of every node of the main window's project tree (project, master, slave, MDP slot).
 * A node carries the main view model, a context menu whose entries a derived node swaps between
 * its configuration and diagnosis menus on a mode switch, its text colour and the image bytes
 * the topology view shows. Derived nodes are built in two steps: a static Create runs the
 * constructor and then Init, which may call virtual members safely; the base Init applies the
 * current operation mode so the context menu is filled from the start.
 */
using System.Windows;
using System.Windows.Media;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Base class of the nodes of the project tree.
    /// </summary>
    public abstract class TreeViewSubItemViewModel : GenericTreeViewItemViewModel<TreeViewSubItemViewModel>
    {
        #region M_Variables
        private readonly MenuItemViewModel _CONTEXT_MENU = new MenuItemViewModel();
        private MainDialogViewModel n_mainDialogVm;
        private byte[] n_imageData;
        private Brush n_textColor = DIAG_DEVICE_DEFAULT_COLOR;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a node below the given parent. A node below another project-tree node takes
        /// over its main view model; a top node gets it set by its Create.
        /// </summary>
        /// <param name="parent">The parent node; null for the project node.</param>
        protected TreeViewSubItemViewModel(TreeViewItemViewModel parent)
            : base(parent)
        {
            var parentNode = parent as TreeViewSubItemViewModel;
            if (parentNode != null)
            {
                n_mainDialogVm = parentNode.MainDialogVm;
            }
            _CONTEXT_MENU.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Second construction step, run by the static Create of the derived node once the
        /// constructor has finished. Overrides set up their item view models first and call the
        /// base last.
        /// </summary>
        protected virtual void Init()
        {
            OnOperationModeSwitch(n_mainDialogVm != null ? n_mainDialogVm.CurrOpMode : OperationMode.EConfig);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The main view model that owns the tree.
        /// </summary>
        public MainDialogViewModel MainDialogVm
        {
            get
            {
                return n_mainDialogVm;
            }
            protected set
            {
                n_mainDialogVm = value;
            }
        }

        /// <summary>
        /// Encoded image of the node (ESI image of a slave or module), shown by the topology view.
        /// </summary>
        public byte[] ImageData
        {
            get
            {
                return n_imageData;
            }
            set
            {
                n_imageData = value;
                OnPropertyChanged("ImageData");
            }
        }

        /// <summary>
        /// Text colour of the node: grey for an empty slot or a cut slave, red for a bus mismatch
        /// in diagnosis mode.
        /// </summary>
        public Brush TextColor
        {
            get
            {
                return n_textColor;
            }
            set
            {
                if (n_textColor != value)
                {
                    n_textColor = value;
                    OnPropertyChanged("TextColor");
                }
            }
        }

        /// <summary>
        /// The context menu of the node. Its entries are those of the current operation mode; it
        /// is collapsed while it has none.
        /// </summary>
        public MenuItemViewModel ContextMenu
        {
            get
            {
                return _CONTEXT_MENU;
            }
        }
        #endregion

        #region Mode, language and state
        /// <summary>
        /// Called for every node when the operation mode changes. A node without menus of its own
        /// only shows or hides its context menu.
        /// </summary>
        /// <param name="mode">The new operation mode.</param>
        public virtual void OnOperationModeSwitch(OperationMode mode)
        {
            _CONTEXT_MENU.Visibility = (_CONTEXT_MENU.MenuItems.Count == 0) ?
                Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Called when the user switches the language: reloads the texts of the context menu.
        /// </summary>
        public virtual void OnLanguageSwitch()
        {
            LanguageSwitch(_CONTEXT_MENU);
        }

        /// <summary>
        /// Reloads the texts of a menu and of all its submenus in the current language.
        /// </summary>
        /// <param name="menu">The menu; null does nothing.</param>
        protected void LanguageSwitch(MenuItemViewModel menu)
        {
            if (menu == null)
            {
                return;
            }

            menu.OnLanguageSwitch();
            foreach (MenuItemViewModel item in menu.MenuItems)
            {
                LanguageSwitch(item);
            }
        }

        /// <summary>
        /// Updates the state icon and colour of the node from the diagnosis data. A node without
        /// an EtherCAT state of its own (the project node) has nothing to update.
        /// </summary>
        public virtual void UpdateSlaveState()
        {
        }
        #endregion
    }
}
