using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using EcCore;
using EcResources.Language;
using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Shows one EtherCAT slave in the TreeView. It holds the item view models of the slave's tab
    /// pages, the axis and parameter index mapping data of the slave and the slave edit commands
    /// (SlaveViewModel.Editing.cs) with their clipboard (SlaveViewModel.Clipboard.cs).
    /// </summary>
    /// <remarks>
    /// Every DeviceViewModel also owns one SlaveViewModel for the root slave (the master unit). It is
    /// never shown: it has no item view models, and its successors in the tree are the children of
    /// the device node. The device forwards its append, insert and paste commands to it.
    /// </remarks>
    public partial class SlaveViewModel : TreeViewSubItemViewModel
    {
        #region Internal Definitions

        /// <summary>
        /// How the master tells this slave apart on the bus when the node addresses follow the
        /// settings (MainDialogViewModel.IsSlaveForNodeAddressDiscriminationIsFollowSetting).
        /// </summary>
        public enum EnumNodeAddressDiscrimination
        {
            /// <summary>By the configured station address (PhysAddr).</summary>
            ByPhysAddr = 0,

            /// <summary>By the explicit device ID that the slave reports.</summary>
            ByExID = 1
        }

        #endregion

        #region Fields

        private SlaveTreeNode n_treeNode;

        private string n_systemName = string.Empty;
        private string n_dispSlaveName = string.Empty;

        private int n_axisNo;
        private ushort n_connectedAxesCount = 1;
        private bool n_isEncorder;
        private ObservableCollection<PamameterIndexMappingItem> n_parameterIndexMappingList;
        private EnumNodeAddressDiscrimination n_nodeAddressDiscrimination = EnumNodeAddressDiscrimination.ByPhysAddr;

        #endregion

        #region Init/Cleanup

        protected SlaveViewModel(SlaveTreeNode node, TreeViewItemViewModel parent)
            : base(parent)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (node.Slave == null)
                throw new ArgumentException("The tree node has no slave.", "node");

            ViewModels = new Dictionary<string, ViewModelBase>();
            DeviceVm = FindDeviceVm(parent);

            // The device replaces its tree nodes whenever it updates its views; the slave stays.
            n_treeNode = node;
            Slave = node.Slave;

            n_systemName = Slave.Name;
            n_dispSlaveName = Slave.Name;

            BuildContextMenu();
        }

        /// <summary>
        /// Creates the view model of a slave tree node.
        /// </summary>
        /// <param name="node">The tree node of the slave.</param>
        /// <param name="parent">The parent node: the device, or the slave this one is shown under.</param>
        public static SlaveViewModel Create(SlaveTreeNode node, TreeViewItemViewModel parent)
        {
            var result = new SlaveViewModel(node, parent);
            result.Init();

            return result;
        }

        /// <summary>
        /// Creates the view models of the tab pages and sets the node's text and icon.
        /// </summary>
        protected override void Init()
        {
            if (!IsRootSlave)
                CreateItemViewModels();

            UpdateNode();

            base.Init();
        }

        private void CreateItemViewModels()
        {
            if (MainDialogVm == null || DeviceVm == null)
                return;

            // Configuration
            ViewModels["Variables"] = new VariablesPdoListViewModel(DeviceVm, this, null);
            ViewModels["Advanced"] = new CfgGeneralExpertViewModel(MainDialogVm, null, Slave);
            ViewModels["Pdos"] = new CfgPdoViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["Mdp"] = new CfgMdpViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["InitCmds"] = new InitCmdsViewModel(DeviceVm, Slave, MainDialogVm);
            ViewModels["Dc"] = new CfgDcViewModel(DeviceVm, Slave);
            ViewModels["Group"] = new CfgHcViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["CoeOd"] = new CoeOdViewModel(MainDialogVm, DeviceVm, Slave, this);
            ViewModels["XmlSlave"] = new CfgXmlSlaveViewModel(MainDialogVm, DeviceVm, Slave);

            // Diagnosis
            ViewModels["General"] = new DiagGeneralViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["Extended"] = new DiagSlaveExtendedViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["EscReg"] = new DiagSlaveEscRegViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["Eeprom"] = new DiagSlaveEepromViewModel(DeviceVm, Slave);
            ViewModels["EepromHex"] = new DiagSlaveEepromHexViewModel(DeviceVm, Slave);
            ViewModels["Coe"] = new DiagSlaveCoeViewModel(DeviceVm, Slave);
            ViewModels["Aoe"] = new DiagSlaveAoeViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["History"] = new DiagSlaveHistoryViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["DcDiag"] = new DiagSlaveDcViewModel(MainDialogVm, DeviceVm, Slave);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            foreach (var viewModel in ViewModels)
            {
                if (viewModel.Value != null)
                    viewModel.Value.Dispose();
            }

            ViewModels.Clear();

            // The children are not disposed here: the device reuses the view models of the slaves
            // that remain when it rebuilds the tree.
            Children.Clear();

            n_treeNode = null;
            n_parameterIndexMappingList = null;
        }

        #endregion

        #region Properties

        #region langManForOuter

        /// <summary>
        /// Gets the language manager for the helper lists of the slave dialogs, which are no view
        /// models (TgtAxisNoComboItems, MappingFlagSelectList).
        /// </summary>
        public static EcLanguageManager langManForOuter
        {
            get
            {
                return EcLanguageManager.Instance;
            }
        }

        #endregion

        #region Slave

        /// <summary>
        /// Gets the slave shown by this node.
        /// </summary>
        public EcSlave Slave
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the device (master) node this slave belongs to.
        /// </summary>
        public DeviceViewModel DeviceVm
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets whether this node stands for the root slave (the master unit) of the device.
        /// </summary>
        public bool IsRootSlave
        {
            get
            {
                return Slave != null && Slave.IsRootSlave;
            }
        }

        /// <summary>
        /// Gets the view models of the slave's tab pages, keyed as
        /// MainDialogViewModel.FindViewByTabViewModel reads them. Empty for the root slave.
        /// </summary>
        public Dictionary<string, ViewModelBase> ViewModels
        {
            get;
            private set;
        }

        #endregion

        #region Names

        /// <summary>
        /// Gets the name of the slave in the configuration ("Slave_001 [type]").
        /// </summary>
        public string SlaveName
        {
            get
            {
                return (Slave != null) ? Slave.Name : string.Empty;
            }
        }

        /// <summary>
        /// Gets the name the slave had when this node was created. The name file (*.nam) pairs it
        /// with the display name.
        /// </summary>
        public string SystemSlaveName
        {
            get
            {
                return n_systemName;
            }
        }

        /// <summary>
        /// Gets or sets the name shown for the slave. It starts as the slave name; the name file
        /// (*.nam) and the user change it.
        /// </summary>
        public string DispSlaveName
        {
            get
            {
                return n_dispSlaveName;
            }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (n_dispSlaveName == value)
                    return;

                n_dispSlaveName = value;
                OnPropertyChanged("DispSlaveName");
                OnPropertyChanged("DisplayName");
                RaisePortNameChanged();

                if (MainDialogVm != null)
                    MainDialogVm.UpdateShortInfoWindow();
            }
        }

        /// <summary>
        /// Gets the display name of the slave (the same as DispSlaveName).
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return DispSlaveName;
            }
            protected set
            {
                DispSlaveName = value;
            }
        }

        /// <summary>
        /// Gets the text of the tree node: the display name, preceded by the axis number when the
        /// slave has one.
        /// </summary>
        public string PortName
        {
            get
            {
                if (IsRootSlave)
                    return Text;

                if (n_axisNo <= 0)
                    return DispSlaveName;

                return String.Format("{0}: {1}", String.Format(LangMan[2034].Text, n_axisNo), DispSlaveName);
            }
        }

        /// <summary>
        /// Gets the vendor name of the slave.
        /// </summary>
        public string SlaveVendor
        {
            get
            {
                if (Slave == null)
                    return string.Empty;

                if (!String.IsNullOrEmpty(Slave.VendorName))
                    return Slave.VendorName;

                return String.Format("0x{0:X8}", Slave.VendorId);
            }
        }

        /// <summary>
        /// Gets the name of the ESI file the slave was created from.
        /// </summary>
        public string SlaveEsi
        {
            get
            {
                if (Slave == null || Slave.EsiFileName == null)
                    return string.Empty;

                return Slave.EsiFileName;
            }
        }

        /// <summary>
        /// Gets the physical (station) address of the slave.
        /// </summary>
        public uint PhysAddr
        {
            get
            {
                return (Slave != null) ? Slave.Address : 0;
            }
        }

        #endregion

        #region Axis

        /// <summary>
        /// Gets or sets the first axis number of the slave (0: no axis assigned). The tree text
        /// shows it.
        /// </summary>
        public int AxisNo
        {
            get
            {
                return n_axisNo;
            }
            set
            {
                if (n_axisNo == value)
                    return;

                n_axisNo = value;
                OnPropertyChanged("AxisNo");
                RaisePortNameChanged();
            }
        }

        /// <summary>
        /// Gets or sets how many axes are connected to the slave. A multi-axis slave occupies the axis
        /// numbers AxisNo .. AxisNo + ConnectedAxesCount - 1.
        /// </summary>
        public ushort ConnectedAxesCount
        {
            get
            {
                return n_connectedAxesCount;
            }
            set
            {
                if (n_connectedAxesCount == value)
                    return;

                n_connectedAxesCount = value;
                OnPropertyChanged("ConnectedAxesCount");
            }
        }

        /// <summary>
        /// Gets or sets whether the axis of the slave is an encoder (some base mappings of the
        /// parameter index mapping cannot be used then).
        /// </summary>
        public bool IsEncorder
        {
            get
            {
                return n_isEncorder;
            }
            set
            {
                if (n_isEncorder == value)
                    return;

                n_isEncorder = value;
                OnPropertyChanged("IsEncorder");
            }
        }

        /// <summary>
        /// Gets or sets the parameter index mapping (PIM) of the slave's axes; null until it is set
        /// by the PIM dialog or loaded from a PIM file.
        /// </summary>
        public ObservableCollection<PamameterIndexMappingItem> ParameterIndexMappingList
        {
            get
            {
                return n_parameterIndexMappingList;
            }
            set
            {
                if (n_parameterIndexMappingList == value)
                    return;

                n_parameterIndexMappingList = value;
                OnPropertyChanged("ParameterIndexMappingList");
            }
        }

        /// <summary>
        /// Gets or sets how the master tells this slave apart on the bus.
        /// </summary>
        public EnumNodeAddressDiscrimination NodeAddressDiscrimination
        {
            get
            {
                return n_nodeAddressDiscrimination;
            }
            set
            {
                if (n_nodeAddressDiscrimination == value)
                    return;

                n_nodeAddressDiscrimination = value;
                OnPropertyChanged("NodeAddressDiscrimination");
            }
        }

        #endregion

        #endregion

        #region Tree

        /// <summary>
        /// Updates a node that the device shows at its top level from a (new) tree node and
        /// rebuilds its children. The device becomes the parent of the node.
        /// </summary>
        /// <param name="node">The tree node of this slave.</param>
        /// <param name="deviceVm">The device node.</param>
        /// <param name="mapping">The existing view models of the device's slaves, for reuse.</param>
        public void Update(SlaveTreeNode node, DeviceViewModel deviceVm, Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            if (deviceVm != null)
            {
                DeviceVm = deviceVm;
                if (Parent != deviceVm)
                    Parent = deviceVm;
            }

            UpdateFromNode(node, mapping);
        }

        private void UpdateFromNode(SlaveTreeNode node, Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            if (node != null && node.Slave == Slave)
                n_treeNode = node;

            UpdateNode();
            UpdateChildren(mapping);
        }

        /// <summary>
        /// Rebuilds the child nodes from the tree node: the slaves shown under this one. The
        /// existing view models of these slaves are reused, wherever they were shown before.
        /// </summary>
        /// <param name="mapping">The existing view models of the device's slaves.</param>
        public virtual void UpdateChildren(Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            Children.Clear();

            // The successors of the root slave are the children of the device node.
            if (n_treeNode == null || IsRootSlave)
                return;

            foreach (SlaveTreeNode childNode in n_treeNode.Children)
            {
                EcSlave childSlave = childNode.Slave;
                if (childSlave == null)
                    continue;

                SlaveViewModel childVm;
                if (mapping == null || !mapping.TryGetValue(childSlave, out childVm) || childVm.isDisposing)
                {
                    childVm = childSlave.IsSupported(EcSlave.EFeature.EMailboxGateway) ?
                        MdpSlaveViewModel.Create(childNode, this) :
                        SlaveViewModel.Create(childNode, this);
                }
                else if (childVm.Parent != this)
                {
                    childVm.Parent = this;
                }

                childVm.DeviceVm = DeviceVm;
                childVm.UpdateFromNode(childNode, mapping);
                Children.Add(childVm);
            }
        }

        /// <summary>
        /// Updates the text of the node after the axis number or the display name changed.
        /// </summary>
        public void RaisePortNameChanged()
        {
            if (!IsRootSlave)
                Text = PortName;

            OnPropertyChanged("PortName");
        }

        /// <summary>
        /// Sets text, image and state icon of the node from the slave.
        /// </summary>
        private void UpdateNode()
        {
            if (Slave == null)
                return;

            if (!IsRootSlave)
                Text = PortName;

            byte[] imageData = Slave.ImageData;
            ImageData = (imageData != null && imageData.Length > 0) ? imageData : DEFAULT_IMAGE_DATA;

            ApplyStateIcon();
        }

        /// <summary>
        /// Sets icon and text colour for the current operation mode: the state of the slave in
        /// diagnosis mode, the ESI image in configuration mode.
        /// </summary>
        private void ApplyStateIcon()
        {
            if (MainDialogVm != null && MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                var generalVm = GetViewModel("General") as DiagGeneralViewModel;
                EcEtherCatState state = (generalVm != null) ? generalVm.CurrentStateAsEnum : EcEtherCatState.EEcEtherCatStateUnknown;

                switch (state)
                {
                    case EcEtherCatState.PreOperational:
                        Icon = DIAG_DEVICE_PRE_OP_ICON;
                        break;
                    case EcEtherCatState.SafeOperational:
                        Icon = DIAG_DEVICE_SAFE_OP_ICON;
                        break;
                    case EcEtherCatState.Operational:
                        Icon = DIAG_DEVICE_OP_ICON;
                        break;
                    default:
                        Icon = DIAG_DEVICE_INIT_ICON;
                        break;
                }

                TextColor = (generalVm != null && generalVm.ErrorState != 0) ?
                    DIAG_DEVICE_WARN_COLOR : DIAG_DEVICE_DEFAULT_COLOR;
            }
            else
            {
                Icon = LoadSlaveImage();
                TextColor = EcClipboard.IsPendingCut(this) ? Brushes.LightGray : DIAG_DEVICE_DEFAULT_COLOR;
            }
        }

        private BitmapImage LoadSlaveImage()
        {
            byte[] imageData = (Slave != null) ? Slave.ImageData : null;
            if (imageData != null && imageData.Length > 0)
            {
                BitmapImage image = EcUtility.ArrayToImage(imageData);
                if (image != null)
                    return image;
            }

            return DEFAULT_IMG;
        }

        /// <summary>
        /// Gets the tree nodes that follow this slave: the device's nodes for the root slave, the
        /// own children otherwise.
        /// </summary>
        private IEnumerable<TreeViewSubItemViewModel> SuccessorNodes
        {
            get
            {
                if (IsRootSlave)
                {
                    return (DeviceVm != null) ?
                        DeviceVm.Children : Enumerable.Empty<TreeViewSubItemViewModel>();
                }

                return Children;
            }
        }

        /// <summary>
        /// Collects this node and the slave nodes below it, parents before children.
        /// </summary>
        internal List<SlaveViewModel> GetSubtree()
        {
            var result = new List<SlaveViewModel>();
            CollectSubtree(this, result);
            return result;
        }

        private static void CollectSubtree(SlaveViewModel slaveVm, List<SlaveViewModel> result)
        {
            result.Add(slaveVm);

            foreach (TreeViewSubItemViewModel child in slaveVm.Children)
            {
                var childSlaveVm = child as SlaveViewModel;
                if (childSlaveVm != null)
                    CollectSubtree(childSlaveVm, result);
            }
        }

        private static DeviceViewModel FindDeviceVm(TreeViewItemViewModel node)
        {
            while (node != null)
            {
                var deviceVm = node as DeviceViewModel;
                if (deviceVm != null)
                    return deviceVm;

                var slaveVm = node as SlaveViewModel;
                if (slaveVm != null)
                    return slaveVm.DeviceVm;

                node = node.Parent;
            }

            return null;
        }

        private ViewModelBase GetViewModel(string key)
        {
            ViewModelBase viewModel;
            return ViewModels.TryGetValue(key, out viewModel) ? viewModel : null;
        }

        #endregion

        #region Device Handling

        /// <summary>
        /// Forwards a notification of the device to the item view models of this slave and to the
        /// nodes that follow it.
        /// </summary>
        public void NotifyGenericDeviceNotification(NotificationCode code, object data, string[] msgs)
        {
            if (isDisposing)
                return;

            foreach (var viewModel in ViewModels.Values.ToList())
            {
                if (viewModel != null)
                    viewModel.OnGenericDeviceNotification(code, data, msgs);
            }

            foreach (TreeViewSubItemViewModel node in SuccessorNodes.ToList())
            {
                var slaveVm = node as SlaveViewModel;
                if (slaveVm != null)
                {
                    slaveVm.NotifyGenericDeviceNotification(code, data, msgs);
                    continue;
                }

                var slotVm = node as MdpSlotViewModel;
                if (slotVm != null)
                    slotVm.NotifyGenericDeviceNotification(code, data, msgs);
            }
        }

        #endregion

        #region Overrides

        public override void OnOperationModeSwitch(OperationMode mode)
        {
            var menu = (mode == OperationMode.EConfig) ? _CFG_CONTEXT_MENU : _DIAG_CONTEXT_MENU;

            ContextMenu.MenuItems.Clear();

            foreach (var entry in menu.MenuItems)
                ContextMenu.MenuItems.Add(entry);

            ContextMenu.Visibility = (ContextMenu.MenuItems.Count == 0) ?
                System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

            ApplyStateIcon();
        }

        public override void OnLanguageSwitch()
        {
            LanguageSwitch(_CFG_CONTEXT_MENU);
            LanguageSwitch(_DIAG_CONTEXT_MENU);

            // The axis prefix of the tree text is a language text.
            RaisePortNameChanged();
        }

        public override string[][] GetShortInfo()
        {
            if (Slave == null)
                return null;

            // Rows as for the device (name, description, vendor), plus the revision of the slave.
            var shortInfo = new string[4][];
            shortInfo[0] = new string[] { LangMan[2011].Text, DispSlaveName };
            shortInfo[1] = new string[] { LangMan[2012].Text, Slave.Description ?? string.Empty };
            shortInfo[2] = new string[] { LangMan[2013].Text, SlaveVendor };
            shortInfo[3] = new string[] { LangMan[2014].Text, String.Format("0x{0:X8}", Slave.RevisionNo) };

            return shortInfo;
        }

        public override void UpdateSlaveState()
        {
            if (isDisposing)
                return;

            ApplyStateIcon();

            if (MainDialogVm != null)
                MainDialogVm.UpdateTopologyView(this, true);
        }

        #endregion
    }
}
