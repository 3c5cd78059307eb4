/*
 * Builds a two-level checkable tree of slave entries for a selection dialog: top-level items share
 * one list, and each item keeps its children in its own Children list. Checking an item also
 * checks the items before it in its list, and unchecking it clears the items after it, so checked
 * items stay at the front. The static HotConnectModeActive makes IsChecked use the recursive
 * SetIsChecked instead of the two-level UpdateItems. GroupItemVmCollection turns item property
 * changes into Reset notifications so that views and AllItemsChecked refresh.
 */
namespace EcViewModel.DialogsVM
{
    using EcCore;
    using EcViewModel.TreeVM;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Media.Imaging;

    public class GroupItemViewModel : GenericTreeViewItemViewModel<GroupItemViewModel>
    {
        #region Constructor

        /// <summary>
        /// Without a slave view model the item stays collapsed and its check state stays null.
        /// Otherwise, isChecked true makes the item mandatory and checks it through IsChecked. The
        /// final direct write sends no notification and turns the initial null into false for an
        /// unchecked item.
        /// </summary>
        public GroupItemViewModel(ObservableCollection<GroupItemViewModel> owner, bool isMainOwner, EcSlave slave, TreeViewItemViewModel parent, SlaveViewModel slaveVm, bool isChecked)
            : base(parent)
        {
            Owner = owner;

            Slave = slave;
            SlaveVm = slaveVm;
            IsMainOwner = isMainOwner;

            if (null == SlaveVm)
            {
                return;
            }
            IsExpanded = true;
            IsMandatory = isChecked;
            n_isChecked = isChecked;
        }

        #endregion

        #region OnDispose

        /// <summary>
        /// Children are disposed before they are cleared. With Owner null afterwards, UpdateItems
        /// does nothing and IsEnabled falls back to the parent.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            foreach (GroupItemViewModel item in Children)
            {
                item.Dispose();
            }
            Children.Clear();


            SlaveVm = null;
            Slave = null;
            Owner = null;
        }

        #endregion

        #region Owner

        ObservableCollection<GroupItemViewModel> Owner { get; set; }

        bool IsMainOwner { get; set; }

        SlaveViewModel SlaveVm { get; set; }

        #endregion

        #region Slave

        public EcSlave Slave { get; private set; }

        #endregion

        #region SlaveIcon

        public BitmapImage SlaveIcon
        {
            get
            {
                if (null == SlaveVm)
                {
                    return null;
                }
                return SlaveVm.Icon;
            }
        }

        #endregion

        #region BeautifiedName

        public string BeautifiedName
        {
            get
            {
                if (null == SlaveVm)
                {
                    return string.Empty;
                }
                return SlaveVm.Text;
            }
        }

        #endregion

        #region HotConnectModeActive

        /// <summary>
        /// Static, so one setting applies to every item in every tree.
        /// </summary>
        public static bool HotConnectModeActive { get; set; }

        #endregion

        #region IsEnabled

        /// <summary>
        /// A mandatory item is disabled. In the top-level list only the first item is disabled, and
        /// items in any other list are enabled; e.g. top-level items [A, D] give A disabled and D
        /// enabled. An item without an owner is enabled only when its parent has an owner and is
        /// not first there.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (n_isMandatory)
                {
                    return false;
                }

                var owner = Owner;
                if (owner != null)
                {
                    return !IsMainOwner || owner.IndexOf(this) != 0;
                }

                var parent = Parent as GroupItemViewModel;
                if (parent != null)
                {
                    owner = parent.Owner;
                    return owner != null && owner.IndexOf(parent) != 0;
                }
                return false;
            }
        }

        #endregion

        #region IsMandatory

        /// <summary>
        /// Setting true also checks the item through IsChecked, which runs its propagation; setting
        /// false leaves the check state unchanged. Only IsEnabled is notified.
        /// </summary>
        internal bool IsMandatory
        {
            get { return n_isMandatory; }
            set
            {
                if (value == n_isMandatory)
                {
                    return;
                }

                n_isMandatory = value;
                if (value)
                {
                    IsChecked = true;
                }
                OnPropertyChanged(@"IsEnabled");
            }
        }

        bool n_isMandatory;

        #endregion

        #region IsChecked

        bool? n_isChecked;

        public bool? IsChecked
        {
            get { return n_isChecked; }
            set
            {
                if (HotConnectModeActive)
                {
                    SetIsChecked(value, true, true);
                    return;
                }

                UpdateItems(value);
            }
        }

        /// <summary>
        /// updateChildren pushes the state down, and updateParent spreads it to siblings and up the
        /// tree. Calls made on siblings and children pass updateParent false, so only the starting
        /// item and its ancestors spread the change further.
        /// </summary>
        void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // If same -> skip
            if (value == n_isChecked)
            {
                return;
            }

            // Update member
            n_isChecked = value;

            // Handle children
            if (updateChildren && n_isChecked.HasValue)
            {
                // Outside hot mode only unchecking reaches children; checking a parent leaves its
                // children as they are.
                if (HotConnectModeActive || !n_isChecked.Value)
                {
                    foreach (var item in Children)
                    {
                        item.SetIsChecked(n_isChecked, true, false);
                    }
                }
            }

            // Handle predecessor
            if (updateParent && Owner != null)
            {
                var index = Owner.IndexOf(this);
                if (n_isChecked.HasValue && index >= 0)
                {
                    // For four siblings and index 2, checking visits items 0 and 1, and unchecking
                    // visits only item 3.
                    var start = n_isChecked.Value ? 0 : index + 1;
                    var end = (n_isChecked.Value) ? index : Owner.Count;
                    for (int i = start; i < end; ++i)
                    {
                        Owner[i].SetIsChecked(n_isChecked, true, false);
                    }
                }
            }

            // Inform parent
            if (updateParent && (HotConnectModeActive || n_isChecked == true))
            {
                // Outside hot mode only a checked state climbs to the parent; in hot mode any
                // state climbs, and the parent also pushes it to its own children.
                var parent = Parent as GroupItemViewModel;
                if (parent != null)
                {
                    parent.SetIsChecked(n_isChecked, HotConnectModeActive, true);
                }
            }

            OnPropertyChanged(@"IsChecked");
        }

        /// <summary>
        /// Stores and notifies the new state first, then runs two passes: one over this item's list
        /// and one over its parent's list. Example: unchecking a child of the first top-level item
        /// clears its later siblings, then clears every later top-level item that was not already
        /// unchecked, along with that item's children. Checking a child checks its earlier
        /// siblings, its parent, and every earlier top-level item with all of its children.
        /// Unchecking never clears the parent.
        /// </summary>
        void UpdateItems(bool? newState)
        {
            if (Owner == null)
            {
                return;
            }

            // If same -> skip
            if (newState == n_isChecked)
            {
                return;
            }
            n_isChecked = newState;
            OnPropertyChanged(@"IsChecked");

            var owner = Owner;
            var item = this;
            for (int layer = 2; layer > 0; --layer)
            {
                var index = owner.IndexOf(item);
                if (newState.HasValue && index >= 0)
                {
                    int start = newState.Value ? 0 : index + 1;
                    int end = (newState.Value) ? index : owner.Count;
                    for (int i = start; i < end; ++i)
                    {
                        owner[i].SetIsChecked(newState, true, false);
                        if (newState.Value)
                        {
                            // SetIsChecked does not push a check down outside hot mode, so the
                            // children of earlier items are checked here.
                            foreach (var gitem in owner[i].Children)
                            {
                                gitem.SetIsChecked(true, true, false);
                            }
                        }
                    }
                }

                // Handle children
                if (IsMainOwner)
                {
                    // IsMainOwner is this item's flag on both passes; the children are cleared
                    // without further propagation.
                    if (newState.HasValue && !newState.Value)
                    {
                        foreach (var citem in item.Children)
                        {
                            citem.SetIsChecked(false, false, false);
                        }
                    }
                }

                // Go upwards ...
                item = item.Parent as GroupItemViewModel;
                if (item == null)
                {
                    break;
                }
                owner = item.Owner;

                if (newState.HasValue && newState.Value)
                {
                    item.SetIsChecked(true, false, false);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Items added through Add or Insert are subscribed. Each of their property changes raises a
    /// Reset unless BeginUpdate is active, and EndUpdate raises one Reset for the whole batch.
    /// </summary>
    public class GroupItemVmCollection : ObservableCollection<GroupItemViewModel>
    {
        protected override void InsertItem(int index, GroupItemViewModel item)
        {
            base.InsertItem(index, item);
            this[index].PropertyChanged += GroupItemVmCollectionPropertyChanged;
        }

        bool n_updating;

        public void GroupItemVmCollectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!n_updating)
            {
                OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// True only if every top-level item and each of its direct children is checked true, not
        /// null. An empty collection gives true.
        /// </summary>
        public bool AllItemsChecked
        {
            get
            {
                if (!Items.All(groupItemViewModel => true == groupItemViewModel.IsChecked))
                {
                    return false;
                }

                if (Items.Any(groupItemViewModel => !groupItemViewModel.Children.All(groupItemVm => true == groupItemVm.IsChecked)))
                {
                    return false;
                }

                return true;
            }
        }

        public void BeginUpdate()
        {
            n_updating = true;
        }

        public void EndUpdate()
        {
            // The Reset is raised while suppression still holds, so property changes made by its
            // handlers add no further Reset.
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            n_updating = false;
        }
    }
}
