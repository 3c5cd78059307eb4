/*
 * Runs the group selection dialog: it turns a sequence of slaves into a two-level
 * GroupItemViewModel tree, counts the checked entries and records whether the dialog was
 * confirmed. Assigning SourceSlaveNodes builds the tree through CreateViewModels and notifies the
 * bound collection. Both commands set DialogResult before asking the view to close.
 */
namespace EcViewModel.DialogsVM
{
    using EcCore;
    using EcViewModel.DialogService;
    using EcViewModel.TreeVM;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    public class GroupSelectDialogViewModel : ViewModelBase
    {
        readonly DeviceViewModel _DEVICE_VM;

        EcSlave n_rootGroupSlave;
        IEnumerable<EcSlave> n_groupSlaves;

        public DialogResult DialogResult{ get; private set; }

        public GroupItemVmCollection GroupSlavesModelCollection { get; private set; }

        /// <summary>
        /// A null sequence, an empty one, or one whose first element is null is stored, but no tree
        /// is built.
        /// </summary>
        public IEnumerable<EcSlave> SourceSlaveNodes
        {
            get { return n_groupSlaves; }
            set
            {
                n_groupSlaves = value;
                if (value == null)
                {
                    return;
                }

                n_rootGroupSlave = n_groupSlaves.FirstOrDefault();
                if (null == n_rootGroupSlave)
                {
                    return;
                }

                CreateViewModels();
                OnPropertyChanged(@"GroupSlavesModelCollection");
            }
        }

        /// <summary>
        /// Adds the checked children of each top-level item to the checked top-level items; e.g.
        /// two checked top-level items with three checked children give 5.
        /// </summary>
        public uint GroupMemberCnt
        {
            get
            {
                // Normal slaves
                var count = 0u;
                foreach (var groupItemViewModel in GroupSlavesModelCollection)
                {
                    if (null == groupItemViewModel)
                    {
                        continue;
                    }
                    // Filter selected as master slave
                    count += (uint)groupItemViewModel.Children.Count(hcGroupItemViewModel => true == hcGroupItemViewModel.IsChecked);
                }
                // Masterslaves
                return count + (uint)GroupSlavesModelCollection.Count(hcGroupItemViewModel => true == hcGroupItemViewModel.IsChecked);
            }
        }

        #region Constructor

        public GroupSelectDialogViewModel(DeviceViewModel deviceVm)
        {
            _DEVICE_VM = deviceVm;
            GroupSlavesModelCollection = new GroupItemVmCollection();
            // DialogResult stays ECancel unless CreateHcGroup runs.
            DialogResult = DialogResult.ECancel;
        }

        #endregion

        #region OnDispose

        protected override void OnDispose()
        {
            base.OnDispose();

            GroupSlavesModelCollection = null;
            n_rootGroupSlave = null;
            n_groupSlaves = null;
            n_createGroupCommand = null;
            n_cancelCommand = null;
        }

        #endregion

        #region CreateHcGroupCommand

        public ICommand CreateHcGroupCommand
        {
            // Created once and cached; the can-execute check uses CanCreateHcGroup, which always
            // returns true.
            get { return n_createGroupCommand ?? (n_createGroupCommand = new RelayCommand(param => CreateHcGroup(), param => CanCreateHcGroup)); }
        }

        ICommand n_createGroupCommand;

        public static bool CanCreateHcGroup
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region CancelCommand

        public ICommand CancelCommand
        {
            get { return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(param => Cancel(), param => CanClose)); }
        }

        ICommand n_cancelCommand;

        #endregion

        private void Cancel()
        {
            DialogResult = DialogResult.ECancel;
            OnRequestClose();
        }

        /// <summary>
        /// The result is set before the close request so that handlers of that request see EOk.
        /// </summary>
        private void CreateHcGroup()
        {
            DialogResult = DialogResult.EOk;
            OnRequestClose();
        }

        /// <summary>
        /// Clears the static hot mode, which changes how every GroupItemViewModel propagates
        /// checks. Null slaves and slaves without a view model are skipped. The first kept slave,
        /// and any later slave for which the current master's Slave.SlaveOpIsGroupVm returns true,
        /// starts a new top-level item; the rest become children of the latest one. Example: kept
        /// slaves A, b, c, D, e, with D starting a new item, give A[b, c] and D[e].
        /// </summary>
        private void CreateViewModels()
        {
            // Tell the system that we are not in HotConnect group mode
            GroupItemViewModel.HotConnectModeActive = false;

            // data collection
            GroupItemViewModel masterItem = null;
            // Only the first kept slave is created checked, which makes it mandatory and therefore
            // checked and disabled; skipped slaves do not clear this flag.
            var flag_checked = true;
            foreach (var slave in n_groupSlaves)
            {
                if (null == slave)
                {
                    continue;
                }

                var slaveVm = _DEVICE_VM.FindViewModel(slave);
                if (null == slaveVm)
                {
                    continue;
                }

                GroupItemViewModel parent = null;
                if ((null == masterItem) || masterItem.Slave.SlaveOpIsGroupVm(slave))
                {
                    // New master item
                    parent = new GroupItemViewModel(GroupSlavesModelCollection, true, slave, slaveVm.Parent, slaveVm, flag_checked);
                    masterItem = parent;
                    GroupSlavesModelCollection.Add(parent);
                }
                // parent is null unless a top-level item was just created, so the slave becomes a
                // child only in that case.
                if (!ReferenceEquals(masterItem, parent))
                {
                    var item = new GroupItemViewModel(masterItem.Children, false, slave, masterItem, slaveVm, flag_checked);
                    masterItem.Children.Add(item);
                }
                flag_checked = false;
            }
        }
    }
}
