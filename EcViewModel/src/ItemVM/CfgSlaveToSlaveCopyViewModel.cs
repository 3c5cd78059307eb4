using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EcCore;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Config::Slave-to-slave-copy; the master copies the value of an input variable of one slave
    /// to an output variable of another slave in every cycle. The source tree lists the slaves
    /// with their input variables, the destination tree the slaves with their output variables.
    /// Apply links the selected source to the selected destination (the view also applies on a
    /// double-click of a variable), Clear removes the link of the selected variable. The links are
    /// kept by the engine (EcMasterSlaveToSlaveCopy of the master).
    /// </summary>
    public class CfgSlaveToSlaveCopyViewModel : ViewModelBase
    {
        #region -------------------------  Members  ------------------------------

        /// <summary>
        /// Opacity of a destination that the selected source cannot be linked to.
        /// </summary>
        private const double INCOMPATIBLE_OPACITY = 0.4;

        private readonly MainDialogViewModel _MAIN_DIALOG_VM;
        private readonly DeviceViewModel _DEVICE_VM;
        private readonly EcSlave _SLAVE;

        private readonly TreeSelectionHelper _SOURCE_SELECTION_HELPER = new TreeSelectionHelper();
        private readonly TreeSelectionHelper _DESTINATION_SELECTION_HELPER = new TreeSelectionHelper();

        private ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm> n_sourceSlaves;
        private ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm> n_destinationSlaves;
        private object n_selectedSourceItem;
        private object n_selectedDestinationItem;
        private bool n_isDestinationActive;
        private bool n_isRefreshPending;

        private RelayCommand n_applyCommand;
        private RelayCommand n_clearCommand;

        #endregion


        #region ------------------------- Construction ----------------------------

        /// <summary>
        /// Slave-to-slave copy of a master.
        /// </summary>
        /// <param name="mainDialogVm">Main dialog view model</param>
        /// <param name="deviceVm">Master</param>
        /// <param name="slave">Slave whose variables are offered, or null for all slaves of the master</param>
        public CfgSlaveToSlaveCopyViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            _MAIN_DIALOG_VM = mainDialogVm;
            _DEVICE_VM = deviceVm;
            _SLAVE = slave;
            n_sourceSlaves = new ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm>();
            n_destinationSlaves = new ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm>();
            n_isRefreshPending = true;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            n_applyCommand = null;
            n_clearCommand = null;
            n_selectedSourceItem = null;
            n_selectedDestinationItem = null;
            n_sourceSlaves = new ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm>();
            n_destinationSlaves = new ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm>();
        }

        #endregion


        #region ------------------------- Commands ----------------------------

        /// <summary>
        /// Links the selected source variable to the selected destination variable.
        /// </summary>
        public ICommand ApplyCommand
        {
            get
            {
                if (n_applyCommand == null && !isDisposing)
                    n_applyCommand = new RelayCommand(param => Apply(), param => CanApply);

                return n_applyCommand;
            }
        }

        /// <summary>
        /// Removes the link of the selected variable.
        /// </summary>
        public ICommand ClearCommand
        {
            get
            {
                if (n_clearCommand == null && !isDisposing)
                    n_clearCommand = new RelayCommand(param => Clear(), param => CanClear);

                return n_clearCommand;
            }
        }

        #endregion


        #region -------------------------  Properties  ------------------------------

        /// <summary>
        /// Source tree: slaves with their input variables.
        /// </summary>
        public ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm> SourceSlaves
        {
            get { return n_sourceSlaves; }
            private set
            {
                if (n_sourceSlaves != value)
                {
                    n_sourceSlaves = value;
                    OnPropertyChanged("SourceSlaves");
                }
            }
        }

        /// <summary>
        /// Destination tree: slaves with their output variables.
        /// </summary>
        public ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm> DestinationSlaves
        {
            get { return n_destinationSlaves; }
            private set
            {
                if (n_destinationSlaves != value)
                {
                    n_destinationSlaves = value;
                    OnPropertyChanged("DestinationSlaves");
                }
            }
        }

        /// <summary>
        /// Active node of the source tree (slave or variable).
        /// </summary>
        public object SelectedSourceItem
        {
            get { return n_selectedSourceItem; }
            set
            {
                if (n_selectedSourceItem != value)
                {
                    n_selectedSourceItem = value;
                    n_isDestinationActive = false;
                    UpdateDestinationOpacity();
                    OnPropertyChanged("SelectedSourceItem");
                    OnPropertyChanged("SelectedSourceVariable");
                }
            }
        }

        /// <summary>
        /// Active node of the destination tree (slave or variable).
        /// </summary>
        public object SelectedDestinationItem
        {
            get { return n_selectedDestinationItem; }
            set
            {
                if (n_selectedDestinationItem != value)
                {
                    n_selectedDestinationItem = value;
                    n_isDestinationActive = true;
                    OnPropertyChanged("SelectedDestinationItem");
                    OnPropertyChanged("SelectedDestinationVariable");
                }
            }
        }

        /// <summary>
        /// The selected source, if a variable is selected.
        /// </summary>
        public CfgSlaveToSlaveViewModelVariableVm SelectedSourceVariable
        {
            get { return n_selectedSourceItem as CfgSlaveToSlaveViewModelVariableVm; }
        }

        /// <summary>
        /// The selected destination, if a variable is selected.
        /// </summary>
        public CfgSlaveToSlaveViewModelVariableVm SelectedDestinationVariable
        {
            get { return n_selectedDestinationItem as CfgSlaveToSlaveViewModelVariableVm; }
        }

        /// <summary>
        /// True if the selected source can be linked to the selected destination.
        /// </summary>
        public bool CanApply
        {
            get
            {
                EcMasterSlaveToSlaveCopy copy = GetSlaveToSlaveCopy();
                CfgSlaveToSlaveViewModelVariableVm source = SelectedSourceVariable;
                CfgSlaveToSlaveViewModelVariableVm destination = SelectedDestinationVariable;
                if (copy == null || source == null || destination == null)
                {
                    return false;
                }
                return copy.CanAddLink(source.Variable, destination.Variable);
            }
        }

        /// <summary>
        /// True if the variable selected last is linked.
        /// </summary>
        public bool CanClear
        {
            get
            {
                CfgSlaveToSlaveViewModelVariableVm variable = n_isDestinationActive ? SelectedDestinationVariable : SelectedSourceVariable;
                return GetSlaveToSlaveCopy() != null && variable != null && variable.Link != null;
            }
        }

        #endregion


        #region -------------------------  Activation, notifications  ------------------------------

        public override void OnActivation()
        {
            base.OnActivation();

            if (n_isRefreshPending)
            {
                Update();
            }
        }

        public override void OnRefresh()
        {
            Update();
        }

        /// <summary>
        /// The trees follow the slaves and their PDO data.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.EPdoUpdated ||
                code == NotificationCode.AddedPdo ||
                code == NotificationCode.RemovedPdo ||
                code == NotificationCode.AddedSlave ||
                code == NotificationCode.RemovedSlave ||
                code == NotificationCode.AddedMdpSlot ||
                code == NotificationCode.RemovedMdpSlot ||
                code == NotificationCode.UpdatedEniStructure)
            {
                if (_MAIN_DIALOG_VM != null && _MAIN_DIALOG_VM.IsActiveView(this))
                {
                    Update();
                }
                else
                {
                    n_isRefreshPending = true;
                }
            }
        }

        #endregion


        #region -------------------------  Methods  ------------------------------

        /// <summary>
        /// Rebuilds both trees from the slaves' variables and the master's links.
        /// </summary>
        public void Update()
        {
            n_isRefreshPending = false;
            if (isDisposing || _DEVICE_VM == null || _DEVICE_VM.Device == null)
            {
                return;
            }

            _DEVICE_VM.Device.VerifyUpdateDependencies();

            EcMasterSlaveToSlaveCopy copy = GetSlaveToSlaveCopy();
            List<EcMasterSlaveToSlaveCopy.EcCoreSlaveToSlaveCopyLink> links = (copy != null && copy.Links != null)
                ? copy.Links.ToList()
                : new List<EcMasterSlaveToSlaveCopy.EcCoreSlaveToSlaveCopyLink>();

            ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm> sources = new ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm>();
            ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm> destinations = new ObservableCollection<CfgSlaveToSlaveCopyViewModelSlaveVm>();

            foreach (EcSlave slave in GetSlaves())
            {
                CfgSlaveToSlaveCopyViewModelSlaveVm source = CreateSlaveVm(slave, true, links, n_sourceSlaves);
                if (source.Variables.Count > 0)
                {
                    sources.Add(source);
                }
                CfgSlaveToSlaveCopyViewModelSlaveVm destination = CreateSlaveVm(slave, false, links, n_destinationSlaves);
                if (destination.Variables.Count > 0)
                {
                    destinations.Add(destination);
                }
            }

            object selectedSource = n_selectedSourceItem;
            object selectedDestination = n_selectedDestinationItem;
            bool isDestinationActive = n_isDestinationActive;

            _SOURCE_SELECTION_HELPER.Update(n_sourceSlaves, sources, selectedSource as TreeSelectionHelper.IItem);
            _DESTINATION_SELECTION_HELPER.Update(n_destinationSlaves, destinations, selectedDestination as TreeSelectionHelper.IItem);

            SourceSlaves = sources;
            DestinationSlaves = destinations;

            SelectedSourceItem = (selectedSource != null) ? _SOURCE_SELECTION_HELPER.SelectedItem : null;
            SelectedDestinationItem = (selectedDestination != null) ? _DESTINATION_SELECTION_HELPER.SelectedItem : null;
            n_isDestinationActive = isDestinationActive;

            UpdateDestinationOpacity();
        }

        private IEnumerable<EcSlave> GetSlaves()
        {
            if (_SLAVE != null)
            {
                return new[] { _SLAVE };
            }
            EcDevice device = _DEVICE_VM.Device.Device;
            if (device == null || device.Slaves == null)
            {
                return new EcSlave[0];
            }
            return device.Slaves.Cast<EcSlave>().ToList();
        }

        /// <summary>
        /// The tree node of a slave with its input (source tree) or output (destination tree)
        /// variables; the expand state of the previous node of the slave is kept.
        /// </summary>
        private static CfgSlaveToSlaveCopyViewModelSlaveVm CreateSlaveVm(EcSlave slave, bool inputs,
            List<EcMasterSlaveToSlaveCopy.EcCoreSlaveToSlaveCopyLink> links,
            IEnumerable<CfgSlaveToSlaveCopyViewModelSlaveVm> previous)
        {
            CfgSlaveToSlaveCopyViewModelSlaveVm slaveVm = new CfgSlaveToSlaveCopyViewModelSlaveVm
            {
                Slave = slave,
                Name = String.Format("{0} ({1})", slave.Name, slave.Address),
                Image = ViewModelSettings.CONFIG_DEVICE_ICON
            };

            CfgSlaveToSlaveCopyViewModelSlaveVm old = (previous != null) ? previous.FirstOrDefault(p => p.Slave == slave) : null;
            slaveVm.IsExpanded = (old != null) ? old.IsExpanded : true;

            if (slave.VariablesData == null || slave.VariablesData.CfgVariables == null)
            {
                return slaveVm;
            }

            foreach (EcSlaveVariables.Variable variable in slave.VariablesData.CfgVariables)
            {
                if (variable.IsAlignmentEntry || variable.IsInput != inputs)
                {
                    continue;
                }
                slaveVm.Variables.Add(new CfgSlaveToSlaveViewModelVariableVm
                {
                    Variable = variable,
                    Name = variable.FullName,
                    Link = inputs
                        ? links.FirstOrDefault(l => IsSameVariable(l.Src, variable))
                        : links.FirstOrDefault(l => IsSameVariable(l.Dst, variable))
                });
            }
            return slaveVm;
        }

        /// <summary>
        /// True if two variable objects stand for the same PDO entry of the same slave (the
        /// engine may give new objects after the PDO data changed).
        /// </summary>
        private static bool IsSameVariable(EcSlaveVariables.Variable a, EcSlaveVariables.Variable b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a == null || b == null || a.Parent == null || b.Parent == null)
            {
                return false;
            }
            if (a.Parent.Slave != b.Parent.Slave || a.IsInput != b.IsInput)
            {
                return false;
            }
            if (a.Pdo == null || b.Pdo == null || a.PdoEntry == null || b.PdoEntry == null)
            {
                return false;
            }
            return a.Pdo.Index == b.Pdo.Index &&
                   a.PdoEntry.Index == b.PdoEntry.Index &&
                   a.PdoEntry.Subindex == b.PdoEntry.Subindex;
        }

        /// <summary>
        /// Dims the destinations the selected source cannot be linked to.
        /// </summary>
        private void UpdateDestinationOpacity()
        {
            EcMasterSlaveToSlaveCopy copy = GetSlaveToSlaveCopy();
            CfgSlaveToSlaveViewModelVariableVm source = SelectedSourceVariable;

            foreach (CfgSlaveToSlaveCopyViewModelSlaveVm slaveVm in n_destinationSlaves)
            {
                foreach (CfgSlaveToSlaveViewModelVariableVm destination in slaveVm.Variables)
                {
                    bool compatible = (copy == null || source == null) || copy.CanAddLink(source.Variable, destination.Variable);
                    destination.Opacity = compatible ? 1.0 : INCOMPATIBLE_OPACITY;
                }
            }
        }

        private EcMasterSlaveToSlaveCopy GetSlaveToSlaveCopy()
        {
            if (_DEVICE_VM == null || _DEVICE_VM.Device == null || _DEVICE_VM.Device.Device == null)
            {
                return null;
            }
            return _DEVICE_VM.Device.Device.SlaveToSlaveCopy;
        }

        private void Apply()
        {
            if (!CanApply)
            {
                return;
            }
            EcMasterSlaveToSlaveCopy copy = GetSlaveToSlaveCopy();
            if (!copy.AddLink(SelectedSourceVariable.Variable, SelectedDestinationVariable.Variable))
            {
                return;
            }
            // the source stays selected, so that more destinations can be linked to it
            _SOURCE_SELECTION_HELPER.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
            _DESTINATION_SELECTION_HELPER.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
            Update();
        }

        private void Clear()
        {
            if (!CanClear)
            {
                return;
            }
            EcMasterSlaveToSlaveCopy copy = GetSlaveToSlaveCopy();
            if (n_isDestinationActive)
            {
                copy.RemoveLink(SelectedDestinationVariable.Link);
            }
            else
            {
                // a source can feed several destinations: remove all its links
                EcSlaveVariables.Variable source = SelectedSourceVariable.Variable;
                foreach (EcMasterSlaveToSlaveCopy.EcCoreSlaveToSlaveCopyLink link in copy.Links.Where(l => IsSameVariable(l.Src, source)).ToList())
                {
                    copy.RemoveLink(link);
                }
            }
            Update();
        }

        #endregion
    }


    #region -------------------------  Wrapper Classes For Bindings  ------------------------------

    /// <summary>
    /// Base of the tree nodes of the slave-to-slave copy trees.
    /// </summary>
    public class CfgSlaveToSlaveCopyViewModelBaseVm : ViewModelBase
    {
        private bool n_isExpanded;
        private Brush n_textColor = new SolidColorBrush(Colors.Black);

        public BitmapImage Image { get; set; }
        public string Name { get; set; }

        public bool IsExpanded
        {
            get { return n_isExpanded; }
            set
            {
                if (n_isExpanded != value)
                {
                    n_isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public Brush TextColor
        {
            get { return n_textColor; }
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
        /// The name of the node.
        /// </summary>
        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }


    /// <summary>
    /// A slave in the slave-to-slave copy trees, with the variables it offers.
    /// </summary>
    public class CfgSlaveToSlaveCopyViewModelSlaveVm : CfgSlaveToSlaveCopyViewModelBaseVm, TreeSelectionHelper.IItem
    {
        public CfgSlaveToSlaveCopyViewModelSlaveVm()
        {
            Variables = new ObservableCollection<CfgSlaveToSlaveViewModelVariableVm>();
        }

        public EcSlave Slave { get; set; }

        public ObservableCollection<CfgSlaveToSlaveViewModelVariableVm> Variables { get; private set; }

        #region Implementation of ListSelectionHelper.IItem

        public string ToListSelectionItem()
        {
            return (Slave != null) ? String.Format("{0:D4}", Slave.Address) : Name;
        }

        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
        }

        #endregion

        #region Implementation of TreeSelectionHelper.IItem

        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            return Variables;
        }

        #endregion
    }

    #endregion // Wrapper Classes For Bindings
}
