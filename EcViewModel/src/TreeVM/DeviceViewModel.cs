/*
 * Tree view model for one master unit. It wraps an EcCore device in an EcGuiDevice, exposes the
 * device's settings, connection state and context-menu commands to the UI, and keeps the child
 * slave view models in step with the device's slave tree. Device notifications arrive in
 * GenericNotificationHandler, which adjusts selection and icons and then forwards each
 * notification to every sub view model and to the root slave. Bus scans and mismatch checks read a
 * binary slave-information file fetched through MainDialogVm delegates and parse fixed 53-word
 * records from it. Instances come from Create, so Init runs after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
using System.IO;

using EcBase;
using EcCore;
using EcResources;
using EcResources.Logger;
using EcViewModel.DialogService;
using EcViewModel.ItemVM;
using EcViewModel.DialogsVM;

using System.Windows.Threading;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Two template menus, one per operation mode, are built once and copied into the inherited
    /// ContextMenu whenever the mode switches. The inherited isDisposing flag gates most command
    /// getters and Can checks, so a view model being torn down offers no actions.
    /// </summary>
    public class DeviceViewModel : TreeViewSubItemViewModel
    {
        #region Internal Definitions

        /// <summary>
        /// Request handled by CheckWelcomePageMode. Only EOfflineConfiguration, EScanBus and
        /// ESwitchToDiagMode trigger an action there, and each of them sets the mode back to EOff
        /// afterwards. LocalConnect and RemoteConnect consult this value only while it is not EOff.
        /// </summary>
        public enum EWelcomePageMode
        {
            EOff,
            EOfflineConfiguration,
            EOnlineConfiguration,
            ERemoteConfiguration,
            ERemoteDiagnosis,
            EScanBus,
            ESwitchToDiagMode
        }
        #endregion

        #region Fields

        /// <summary>
        /// One row of the comparison in CheckMismatch, filled either from a configured slave or
        /// from a record of the slave-information file. stationAddress is the address compared
        /// between both sides. useExid is set only on configured rows; it tells the bus row at the
        /// same index to translate its raw address through DelegateGetEcExid.
        /// </summary>
        private struct TSlaveInfo
        {
            public UInt16 stationAddress;
            public UInt32 vendorId;
            public UInt32 productCode;
            public UInt32 revisionNumber;
            /// <summary>
            /// Empty on bus rows. CheckMismatch treats a non-empty name as proof that a configured
            /// slave exists at that position.
            /// </summary>
            public string dispSlaveName;
            public string description;
            public bool useExid;
        }

        /// <summary>
        /// Pairs the id read from word 0 of a slave record with the slave built from that record.
        /// SetSlaveDataFromMewtocol uses these pairs to find the parent that a later record names
        /// through its first port word.
        /// </summary>
        public struct TSlaveList
        {
            public UInt32 slaveId;
            public EcSlave slave;
        }

        /// <summary>
        /// Template menus for configuration and diagnosis mode. They are never shown directly:
        /// OnOperationModeSwitch copies their entries into ContextMenu, and UpdateContextMenus
        /// clears and rebuilds both templates.
        /// </summary>
        private readonly MenuItemViewModel _CFG_CONTEXT_MENU = new MenuItemViewModel();
        private readonly MenuItemViewModel _DIAG_CONTEXT_MENU = new MenuItemViewModel();

        /// <summary>
        /// Backing fields for the commands, created lazily by the property getters below. A getter
        /// that tests isDisposing returns null during disposal if its command was not created yet.
        /// The getters that use ?? create the command in any state.
        /// </summary>
        private RelayCommand n_scanCommand;
        private RelayCommand n_appendCommand;
        private RelayCommand n_paste2Command;
        private RelayCommand n_insertCommand;
        private RelayCommand n_removeCommand;
        private RelayCommand n_localConnectCommand;
        private RelayCommand n_remoteConnectCommand;
        private RelayCommand n_disconnectCommand;

        private RelayCommand n_generateEniCommand;
        private RelayCommand n_exportEniBuilderConfigCommand;
        private RelayCommand n_exportEsi2CHeaderCommand;
        private RelayCommand n_importEniCommand;
        private RelayCommand n_resetEsiDataCommand;
        private RelayCommand n_changeMasterUnitCommand;
        private RelayCommand n_showMasterDiffCommand;
        private RelayCommand n_showEoeEndpointCommand;
        private RelayCommand n_clearErrorCountersCommand;
        private RelayCommand n_exportEniCompressedCommand;
        private RelayCommand n_addAllSlavesCommand;
        private RelayCommand n_enablePerfMonitoringCommand;

        private RelayCommand n_browseLocalEniFileCommand; 

        /// <summary>
        /// Cleared by Connect after a successful connection. Set again by Disconnect and at the end
        /// of the constructor.
        /// </summary>
        private bool n_modeSelectionEnabled = false;
        /// <summary>
        /// Suffix appended to the tree text. It is empty while offline and becomes " &lt;text
        /// 1052&gt;" after Connect. The ConnectedString setter rebuilds Text whenever it changes.
        /// </summary>
        private string n_connectedString;
        private bool n_isLocalConnected;
        private bool n_isRemoteConnected;
        private int n_setToOperational;

        /// <summary>
        /// Kept as a field so EnablePerfMonitoring can read the IsChecked state of this checkable
        /// entry. Each menu rebuild reuses the same instance, so the checked state survives
        /// UpdateContextMenus.
        /// </summary>
        private MenuItemViewModel n_diagPerfMonitoringMenu = new MenuItemViewModel();

        /// <summary>
        /// Both names start as the device name in the constructor. DispDeviceName also writes
        /// through to Device.Device.Name; SystemDeviceName only stores its value.
        /// </summary>
        private string n_systemName = string.Empty;
        private string n_dispName = string.Empty;
        private EWelcomePageMode n_deviceWelcomePageMode;

        /// <summary>
        /// Path of the last ENI written by GenerateEni(bool). Its base name is proposed for the
        /// next export and takes precedence over the project file name.
        /// </summary>
        private string n_lastEniFileName;

        /// <summary>
        /// The expert submenu and its separator. BuildCfgExpertMenu recreates them, and
        /// ToggleCfgExpertMenu always gives both the same visibility.
        /// </summary>
        private MenuItemViewModel n_cfgExpertMenu;
        private MenuItemViewModel n_cfgExpertMenuSeparator;

        #endregion

        #region Properties

        #region Commands

        /// <summary>
        /// Disabled in diagnosis mode through CanScan. Runs Scan, which asks for confirmation
        /// before replacing existing slaves.
        /// </summary>
        public ICommand ScanCommand
        {
            get
            {
                if (n_scanCommand == null && !isDisposing)
                {
                    n_scanCommand = new RelayCommand((param) => this.Scan(),
                                           (param) => this.CanScan);
                }
                return n_scanCommand;
            }
        }

        /// <summary>
        /// Enabled and executed through RootSlaveVm, so the root slave decides whether another
        /// slave can be appended.
        /// </summary>
        public ICommand AppendCommand
        {
            get
            {
                if (n_appendCommand == null && !isDisposing)
                {
                    n_appendCommand = new RelayCommand((param) => this.Append(),
                                           (param) => this.CanAppend);
                }
                return n_appendCommand;
            }
        }

        public ICommand Paste2Command
        {
            get
            {
                // Bound to the 'Paste Append Slave' entry. Both delegates forward to RootSlaveVm,
                // which also owns the clipboard check.
                return n_paste2Command ?? (n_paste2Command = new RelayCommand((param) => this.PasteAppend(),
                                      (param) => this.CanPasteAppend));
            }
        }

        /// <summary>
        /// Insert forwards to RootSlaveVm without the disposal check that Append makes. CanInsert
        /// still returns false while disposing.
        /// </summary>
        public ICommand InsertCommand
        {
            get
            {
                if (n_insertCommand == null && !isDisposing)
                {
                    n_insertCommand = new RelayCommand((param) => this.Insert(),
                                           (param) => this.CanInsert);
                }
                return n_insertCommand;
            }
        }

        /// <summary>
        /// Removes the whole master unit, not a slave. CanRemove is constant, so the entry is
        /// always enabled.
        /// </summary>
        public ICommand RemoveCommand
        {
            get
            {
                if (n_removeCommand == null && !isDisposing)
                {
                    n_removeCommand = new RelayCommand((param) => this.Remove(),
                                           (param) => this.CanRemove);
                }
                return n_removeCommand;
            }
        }

        /// <summary>
        /// Toggles between local bus coupler mode and offline mode. The entry is enabled only when
        /// WinPcap, an adapter and, in analyser mode, a local ENI file are present.
        /// </summary>
        public ICommand LocalConnectCommand
        {
            get
            {
                if (n_localConnectCommand == null && !isDisposing)
                {
                    n_localConnectCommand = new RelayCommand((param) => this.LocalConnect(),
                                           (param) => this.CanLocalConnect);
                }
                return n_localConnectCommand;
            }
        }

        /// <summary>
        /// Toggles between remote configuration mode and offline mode. Other modes disable the
        /// entry.
        /// </summary>
        public ICommand RemoteConnectCommand
        {
            get
            {
                if (n_remoteConnectCommand == null && !isDisposing)
                {
                    n_remoteConnectCommand = new RelayCommand((param) => this.RemoteConnect(),
                                           (param) => this.CanRemoteConnect);
                }
                return n_remoteConnectCommand;
            }
        }

        /// <summary>
        /// Disconnect ends a live connection but leaves CurrentMode as it is.
        /// </summary>
        public ICommand DisconnectCommand
        {
            get
            {
                if (n_disconnectCommand == null && !isDisposing)
                {
                    n_disconnectCommand = new RelayCommand((param) => this.Disconnect(),
                                           (param) => this.CanDisconnect);
                }
                return n_disconnectCommand;
            }
        }

        public ICommand GenerateEniCommand
        {
            get
            {
                if (n_generateEniCommand == null && !isDisposing)
                {
                    // Runs the duplicate-data check first. The save dialog opens only when
                    // CheckDuplicateSlaveDataShowMessage returns false.
                    n_generateEniCommand = new RelayCommand((param) => this.CheckBeforeGenerateEni(),
                                           (param) => CanGenerateEni);
                }
                return n_generateEniCommand;
            }
        }

        /// <summary>
        /// Shown only when EniBuilder support is switched on in MainDialogVm. Enabled once the tree
        /// has at least one child.
        /// </summary>
        public ICommand ExportEniBuilderConfigCommand
        {
            get
            {
                if (n_exportEniBuilderConfigCommand == null && !isDisposing)
                {
                    n_exportEniBuilderConfigCommand = new RelayCommand((param) => this.ExportEniBuilderConfig(),
                                           (param) => this.CanExportEniBuilderConfig);
                }
                return n_exportEniBuilderConfigCommand;
            }
        }

        /// <summary>
        /// Shown only when ESI2C support is switched on in MainDialogVm. Same enable rule as the
        /// EniBuilder export.
        /// </summary>
        public ICommand ExportEsi2CHeaderCommand
        {
            get
            {
                if (n_exportEsi2CHeaderCommand == null && !isDisposing)
                {
                    n_exportEsi2CHeaderCommand = new RelayCommand((param) => this.ExportEsi2CHeader(),
                                           (param) => this.CanExportEsi2CHeader);
                }
                return n_exportEsi2CHeaderCommand;
            }
        }

        public ICommand ImportEniCommand
        {
            get
            {
                // Enabled only in configuration mode. Importing replaces the current slave tree
                // after a confirmation.
                return n_importEniCommand ?? (n_importEniCommand = new RelayCommand((param) => this.ImportEni(),
                                      (param) => this.CanImportEni));
            }
        }

        /// <summary>
        /// Enabled only when the tree has children. The reset asks about MDP data when MDP slaves
        /// exist.
        /// </summary>
        public ICommand ResetEsiDataCommand
        {
            get
            {
                if (n_resetEsiDataCommand == null && !isDisposing)
                {
                    n_resetEsiDataCommand = new RelayCommand((param) => this.ResetEsiData(),
                                           (param) => this.CanResetEsiData);
                }
                return n_resetEsiDataCommand;
            }
        }

        /// <summary>
        /// Opens the unit selection dialog and rebuilds the device for the chosen unit description,
        /// copying all slaves.
        /// </summary>
        public ICommand ChangeMasterUnitCommand
        {
            get
            {
                if (n_changeMasterUnitCommand == null && !isDisposing)
                {
                    n_changeMasterUnitCommand = new RelayCommand((param) => this.ChangeMasterUnit(),
                                           (param) => this.CanChangeMasterUnit);
                }
                return n_changeMasterUnitCommand;
            }
        }

        public ICommand ShowMasterDiffCommand
        {
            get
            {
                // Enabled only in diagnosis mode; opens the master diff dialog for the core
                // device.
                return n_showMasterDiffCommand ?? (n_showMasterDiffCommand = new RelayCommand((param) => this.ShowMasterDiff(),
                                      (param) => this.CanShowMasterDiff));
            }
        }

        public ICommand ShowEoeEndpointCommand
        {
            get
            {
                // Enabled only in configuration mode with the local bus coupler selected in the
                // core settings.
                return n_showEoeEndpointCommand ?? (n_showEoeEndpointCommand = new RelayCommand((param) => this.ShowEoeEndpoint(),
                                      (param) => this.CanShowEoeEndpoint));
            }
        }

        public ICommand ClearErrorCountersCommand
        {
            get
            {
                // Enabled only in diagnosis mode while a core device exists. Execution pauses
                // MainDialogVm's worker around the request.
                if (n_clearErrorCountersCommand == null && !isDisposing)
                {
                    n_clearErrorCountersCommand = new RelayCommand((param) => this.ClearErrorCounters(),
                                           (param) => this.CanClearErrorCounters);
                }
                return n_clearErrorCountersCommand;
            }
        }

        public ICommand EnablePerfMonitoringCommand
        {
            get
            {
                // Executes after the checkable menu entry has toggled, so EnablePerfMonitoring
                // sees the new checked state.
                return n_enablePerfMonitoringCommand ?? (n_enablePerfMonitoringCommand = new RelayCommand((param) => this.EnablePerfMonitoring(),
                                      (param) => this.CanEnablePerfMonitoring));
            }
        }

        public ICommand BrowseLocalEniFileCommand
        {
            get
            {
                // Enabled under the same rules as IsUseLocalEniFileEnabled, except that it is also
                // disabled while disposing.
                return n_browseLocalEniFileCommand ?? (n_browseLocalEniFileCommand = new RelayCommand((param) => this.BrowseLocalEniFile(),
                                      (param) => this.CanBrowseLocalEniFile));
            }
        }

        public ICommand ExportEniCompressedCommand
        {
            get
            {
                // Part of the expert submenu; produces a gzip-named ENI through GenerateEni(true).
                if (n_exportEniCompressedCommand == null && !isDisposing)
                {
                    n_exportEniCompressedCommand = new RelayCommand((param) => this.ExportEniCompressed(),
                                          (param) => this.CanExportEniCompressed);
                }
                return n_exportEniCompressedCommand;
            }
        }

        public ICommand AddAllSlavesCommand
        {
            get
            {
                // Part of the expert submenu; fills the tree from the ESI cache inside a
                // cancellable progress dialog.
                if (n_addAllSlavesCommand == null && !isDisposing)
                {
                    n_addAllSlavesCommand = new RelayCommand((param) => this.AddAllSlaves(),
                                          (param) => this.CanAddAllSlaves);
                }
                return n_addAllSlavesCommand;
            }
        }

        #endregion

        #region Connection Commands

        /// <summary>
        /// Mirrors whether CurrentMode is ELocalBusCoupler. It is assigned by the constructor, and
        /// the setter does nothing when the value is unchanged.
        /// </summary>
        public bool IsLocalConnected
        {
            get
            {
                return n_isLocalConnected;
            }
            set
            {
                if (n_isLocalConnected == value)
                    return;

                this.n_isLocalConnected = value;

                // Once neither the local nor the remote flag is set, the adapter list is read
                // again (with argument true) and both adapter properties are announced to the UI.
                if (!n_isRemoteConnected && !n_isLocalConnected)
                {
                    Device.Device.UpdateNetworkAdapterList(true);
                    this.OnPropertyChanged("NetworkAdapters");
                    this.OnPropertyChanged("SelectedNetworkAdapter");
                }

                this.OnPropertyChanged("IsLocalConnected");
                this.OnPropertyChanged("LocalConnectText");
            }
        }

        /// <summary>
        /// Gets whether the local connect text.
        /// </summary>
        public string LocalConnectText
        {
            get
            {
                // Text 1040 is shown while the flag is false and text 1041 while it is true.
                // RemoteConnectText applies the same rule to the remote flag.
                return !this.n_isLocalConnected ? LangMan[1040].Text : LangMan[1041].Text;
            }
        }

        /// <summary>
        /// Gets or sets the remote connect state.
        /// </summary>
        public bool IsRemoteConnected
        {
            get
            {
                return n_isRemoteConnected;
            }
            set
            {
                if (n_isRemoteConnected == value)
                    return;

                this.n_isRemoteConnected = value;

                if (!n_isLocalConnected && !n_isRemoteConnected)
                {
                    Device.Device.UpdateNetworkAdapterList(true);
                    this.OnPropertyChanged("NetworkAdapters");
                    this.OnPropertyChanged("SelectedNetworkAdapter");
                }
                this.OnPropertyChanged("IsRemoteConnected");
                this.OnPropertyChanged("RemoteConnectText");
            }
        }

        /// <summary>
        /// Gets whether the remote connect text.
        /// </summary>
        public string RemoteConnectText
        {
            get
            {
                return !this.n_isRemoteConnected ? LangMan[1040].Text : LangMan[1041].Text;
            }
        }

        #endregion

        #region Device Configuration

        /// <summary>
        /// Device configuration.
        /// </summary>
        internal EcDevice.Settings ConfigDevice
        {
            get
            {
                // Returns the live settings object. The setters below change it in place and then
                // call SettingsUpdate to hand it to the device.
                return Device.Device.SettingsData;
            }
        }

        public IEcCustomPropertyList CustomProperties
        {
            get
            {
                return Device.Device.CustomProperties;
            }
        }

        /// <summary>
        /// Bound flag for the mode choice. It changes only through Connect, Disconnect and the
        /// constructor, and it raises a notification only on a real change.
        /// </summary>
        public bool ModeSelectionEnabled
        {
            get
            {
                return this.n_modeSelectionEnabled;
            }

            set
            {
                if (n_modeSelectionEnabled != value)
                {
                    n_modeSelectionEnabled = value;
                    OnPropertyChanged("ModeSelectionEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets the configuration mode.
        /// </summary>
        public EcDevice.MasterMode CurrentMode
        {
            get
            {
                return ConfigDevice.Mode;
            }

            // The setter has no equality check. Every assignment pushes the settings to the
            // device, rebuilds the main menu and announces again each enable flag that depends on
            // the mode.
            set
            {
                ConfigDevice.Mode = value;
                Device.Device.SettingsUpdate(Device.Device.SettingsData, false);

                OnPropertyChanged("CurrentMode");
                MainDialogVm.Menu.Update(string.Empty);

                OnPropertyChanged("IsNetworkAdapterEnabled");
                OnPropertyChanged("IsUseLocalEniFileEnabled");
                OnPropertyChanged("CanBrowseLocalEniFile");
                OnPropertyChanged("IsIpAddressEnabled");
                OnPropertyChanged("IsPortEnabled");
                OnPropertyChanged("IsMasterInstanceEnabled");
            }
        }

        #endregion

        #region ConnectText

        /// <summary>
        /// Suffix shown after the node name. Assigning the same value again does nothing, so Text
        /// is not rebuilt.
        /// </summary>
        public string ConnectedString
        {
            get
            {
                return n_connectedString;
            }
            set
            {
                if (n_connectedString != value)
                {
                    n_connectedString = value;
                    this.OnPropertyChanged("ConnectedString");

                    // The tree text uses MainDialogVm.MasterName when one is set and DeviceName
                    // otherwise. For example, a master name "M1" with the suffix " <x>" gives "M1
                    // <x>".
                    if (string.IsNullOrEmpty(this.MainDialogVm.MasterName))
                    {
                        this.Text = this.DeviceName + this.ConnectedString;
                    }
                    else
                    {
                        this.Text = this.MainDialogVm.MasterName + this.ConnectedString;
                    }
                }
            }
        }

        #endregion

        #region DeviceName

        /// <summary>
        /// Reads and writes the name on the core device. Both accessors do nothing while no core
        /// device is attached.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (Device.Device == null)
                    return null;

                return Device.Device.Name;
            }

            set
            {
                if (Device.Device == null)
                    return;

                if (Device.Device.Name != value)
                {
                    Device.Device.Name = value;
                    OnPropertyChanged("DeviceName");

                    // When MainDialogVm has a master name, both the device node and the root slave
                    // node show that name instead of the device name. Only the device node gets
                    // the connection suffix.
                    if (string.IsNullOrEmpty(this.MainDialogVm.MasterName))
                    {
                        this.Text = this.DeviceName + this.ConnectedString;
                        this.RootSlaveVm.Text = this.DeviceName;
                    }
                    else
                    {
                        this.Text = this.MainDialogVm.MasterName + this.ConnectedString;
                        this.RootSlaveVm.Text = this.MainDialogVm.MasterName;
                    }
                    // Dependencies, the short-info window and the tree are refreshed only when the
                    // name really changed.
                    Device.UpdateDependencies();

                    if (MainDialogVm != null)
                    {
                        MainDialogVm.UpdateShortInfoWindow();
                        MainDialogVm.CallTreeViewUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// Plain storage with no notification. The constructor fills it with the device name.
        /// </summary>
        public string SystemDeviceName
        {
            get { return n_systemName; }
            set { n_systemName = value; }
        }
        public string DispDeviceName
        {
            get
            {
                return n_dispName;
            }
            set
            {
                // Unlike DeviceName, this setter writes the core name directly and builds Text
                // from the value itself, ignoring MasterName. It does not touch the root slave
                // node and does not refresh dependencies.
                if (n_dispName == value) return;
                n_dispName = value;
                Device.Device.Name = value;
                OnPropertyChanged("DispDeviceName");
                this.Text = value + this.ConnectedString;
            }
        }

        #endregion

        #region Welcome Page Mode

        /// <summary>
        /// Raises a change notification only on a real change. CheckWelcomePageMode assigns it
        /// several times within one call.
        /// </summary>
        public EWelcomePageMode DeviceWelcomePageMode
        {
            get
            {
                return n_deviceWelcomePageMode;
            }
            set
            {
                if (n_deviceWelcomePageMode != value)
                {
                    n_deviceWelcomePageMode = value;
                    OnPropertyChanged("DeviceWelcomePageMode");
                }
            }
        }

        #endregion

        #region Device

        /// <summary>
        /// Gets the device view model.
        /// </summary>
        public EcGuiDevice Device
        {
            // Replaced only by the constructor, by ChangeMasterUnit (with a new GUI device) and by
            // OnDispose (set to null).
            get;
            private set;
        }

        #endregion

        #region Root Slave

        /// <summary>
        /// Gets the root slave. This is the ViewModel of the master unit.
        /// </summary>
        public SlaveViewModel RootSlaveVm
        {
            // View model of the master's own root slave. It is created in the constructor from the
            // classic slave view and disposed in OnDispose.
            get;
            private set;
        }

        #endregion

        #region NetworkAdapters

        /// <summary>
        /// Returns the core device's list, or null when no core device is attached. Callers in this
        /// class check for both null and empty.
        /// </summary>
        public List<NetworkAdapterProperties> NetworkAdapters
        {
            get
            {
                if (Device.Device == null)
                    return null;

                return Device.Device.NetworkAdapters;
            }
        }

        /// <summary>
        /// Writing the adapter goes straight to the core device's AssignedNetworkAdapter and then
        /// notifies the UI.
        /// </summary>
        public NetworkAdapterProperties SelectedNetworkAdapter
        {
            get
            {
                if (Device.Device == null)
                    return null;

                return Device.Device.AssignedNetworkAdapter;
            }

            set
            {
                if (Device.Device == null)
                    return;

                Device.Device.AssignedNetworkAdapter = value;
                OnPropertyChanged("SelectedNetworkAdapter");
            }
        }

        #endregion

        #region MasterCycleTime

        /// <summary>
        /// Value in microseconds (CycleTimeUs). A change is pushed to the device through
        /// SettingsUpdate; assigning the current value does nothing.
        /// </summary>
        public uint MasterCycleTime
        {
            get
            {
                return ConfigDevice.CycleTimeUs;
            }

            set
            {
                if (value == ConfigDevice.CycleTimeUs)
                    return;

                ConfigDevice.CycleTimeUs = value;
                Device.Device.SettingsUpdate(Device.Device.SettingsData, false);

                OnPropertyChanged("MasterCycleTime");
            }
        }

        public string[] MasterCycleTimeList
        {
            get
            {
                if (Device.Device == null)
                    return null;

                // The list comes from the 'CycleTimeList' entry of the master group as a string
                // separated by ';'. For example, "500;1000;2000" gives three entries.
                return Device.Device.Emi.MasterGrp["CycleTimeList"].Value.Split(new char[] { ';' });
            }
        }

        /// <summary>
        /// Index of the current cycle time in MasterCycleTimeList, found by comparing strings. With
        /// the list "500;1000;2000" and a cycle time of 1000 it returns 1. When the value is not in
        /// the list it falls back to 0, which selects the first entry.
        /// </summary>
        public int SelectedMasterCycleTime
        {
            get
            {
                if (Device.Device == null)
                    return 0;

                String[] cycleTimeList = MasterCycleTimeList;
                for (int i = 0; i < cycleTimeList.Length; i++)
                {
                    if (cycleTimeList[i].Equals(MasterCycleTime.ToString()))
                        return i;
                }

                return 0;
            }

            set
            {
                if (Device.Device == null)
                    return;

                // Parses the entry back to a number and stores it through MasterCycleTime. In the
                // example, setting index 2 stores 2000 and pushes it to the device. value must be
                // a valid index and the entry must parse as an unsigned number; otherwise the
                // indexer or UInt32.Parse throws.
                MasterCycleTime = UInt32.Parse(MasterCycleTimeList[value]);
            }
        }

        #endregion

        #region TreeStyle

        /// <summary>
        /// The style is stored on the GUI device, which supplies the flat or classic slave tree
        /// that UpdateChildren reads.
        /// </summary>
        public ETreeStyle TreeStyle
        {
            get
            {
                return Device.TreeStyle;
            }

            set
            {
                if (Device.Device == null || Device.TreeStyle == value)
                    return;

                // Passing true rebuilds the children from the newly chosen view and skips the
                // topology refresh.
                Device.TreeStyle = value;
                this.UpdateChildren(true);
            }
        }

        #endregion

        #region NetworkSelection

        /// <summary>
        /// The adapter can be chosen only when WinPcap 4 or newer is present, at least one adapter
        /// exists, the unit is offline and the unit description does not set the Fixed flag on its
        /// NetworkAdapter entry.
        /// </summary>
        public bool IsNetworkAdapterEnabled
        {
            get
            {
                if (!DeviceViewModel.IsWinPcapInstalled())
                    return false;

                if (NetworkAdapters == null || !NetworkAdapters.Any())
                    return false;

                if (CurrentMode != EcDevice.MasterMode.EOffline)
                    return false;

                if (Device.Emi.LocalSystemGrp["NetworkAdapter"].Fixed)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// The IP address is editable only offline and only when the unit description does not set
        /// the Fixed flag on it.
        /// </summary>
        public bool IsIpAddressEnabled
        {
            get
            {
                if (CurrentMode != EcDevice.MasterMode.EOffline)
                    return false;

                if (Device.Emi.RemoteSystemGrp["IPAddress"].Fixed)
                    return false;

                return true;
            }
        }
        
        /// <summary>
        /// Same rule as IsIpAddressEnabled, applied to the remote port entry.
        /// </summary>
        public bool IsPortEnabled
        {
            get
            {
                if (Device.Emi.RemoteSystemGrp["Port"].Fixed)
                    return false;

                return CurrentMode == EcDevice.MasterMode.EOffline;
            }
        }

        /// <summary>
        /// Same rule applied to the master instance entry.
        /// </summary>
        public bool IsMasterInstanceEnabled
        {
            get
            {
                if (Device.Emi.RemoteSystemGrp["MasterInstance"].Fixed)
                    return false;

                return CurrentMode == EcDevice.MasterMode.EOffline;
            }
        }

        #endregion

        #region Use local ENI file

        /// <summary>
        /// Follows the analyser setting. When it is true, CanLocalConnect also requires a chosen
        /// LocalEniFile, and ConfigureMaster loads that file instead of generating an ENI.
        /// </summary>
        public bool IsLocalEniFileVisible
        {
            get
            {
                return ViewModelSettings.UseEcLyserMode;
            }
        }

        /// <summary>
        /// Same rules as IsNetworkAdapterEnabled except for the adapter-list check.
        /// CanBrowseLocalEniFile reads this value.
        /// </summary>
        public bool IsUseLocalEniFileEnabled
        {
            get
            {
                if (!DeviceViewModel.IsWinPcapInstalled())
                    return false;

                if (CurrentMode != EcDevice.MasterMode.EOffline)
                    return false;

                if (Device.Emi.LocalSystemGrp["NetworkAdapter"].Fixed)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Path stored in the device settings. A new value is pushed with SettingsUpdate and
        /// announced; an equal value does nothing.
        /// </summary>
        public string LocalEniFile
        {
            get
            {
                return this.Device.Device.SettingsData.LocalEniFile;
            }
            set
            {
                if (value == this.Device.Device.SettingsData.LocalEniFile)
                    return;

                this.Device.Device.SettingsData.LocalEniFile = value;
                this.Device.Device.SettingsUpdate(this.Device.Device.SettingsData, false);

                OnPropertyChanged("LocalEniFile");
            }
        }
        #endregion

        #region Logger

        /// <summary>
        /// Logging goes through MainDialogVm, so it needs MainDialogVm to be set.
        /// </summary>
        public LogManager Logger
        {
            get
            {
                return MainDialogVm.Logger;
            }
        }

        #endregion

        #region ViewModels
        /// <summary>
        /// Gets the view models.
        /// </summary>
        public Dictionary<string, ViewModelBase> ViewModels
        {
            // Sub view models by fixed key, filled in Init. Every device notification is forwarded
            // to each of them, and OnDispose disposes them all.
            get;
            private set;
        }

        #endregion

        #endregion

        #region Init/Cleanup

        /// <summary>
        /// Protected so that instances come from Create, which calls Init once construction is
        /// done. The order in this constructor matters: Device must exist before RootSlaveVm, the
        /// adapter selection and the mode checks, because all of them read it.
        /// </summary>
        protected DeviceViewModel(EcCore.EcDevice device, IoDevicesViewModel parent)
            : base(parent)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            ViewModels = new Dictionary<string, ViewModelBase>();
            // MainDialogVm is taken from the parent first, because the GUI device, the menu
            // builders and the notification handler all use it.
            this.MainDialogVm = parent.MainDialogVm;

            // Create main device object
            Device = new EcGuiDevice(MainDialogVm, device,
                                            Dispatcher.CurrentDispatcher);

            n_setToOperational = -1;

            // Setup view model for slaves
            RootSlaveVm = SlaveViewModel.Create(Device.SlavesAsClassicView, this);
            RootSlaveVm.Text = Device.Device.Name;

            // Select the network adapter
            SelectedNetworkAdapter = Device.Device.AssignedNetworkAdapter;

            // A device without a stored mode starts as a local bus coupler. This assignment goes
            // through the CurrentMode setter, so it already calls SettingsUpdate and raises the
            // mode notifications.
            if (CurrentMode == EcDevice.MasterMode.EUndefined)
                CurrentMode = EcDevice.MasterMode.ELocalBusCoupler;

            ModeSelectionEnabled = true;

            Text = DeviceName + ConnectedString;
            Icon = DEFAULT_IMG;
            ImageData = DEFAULT_IMAGE_DATA;

            //Sets the UnitName
            if (string.IsNullOrEmpty(Device.Device.Emi.MasterGrp["UnitName"].Value))
            {
                Device.Device.Emi.MasterGrp["UnitName"].Value = Device.Device.Name;
            }

            //setup callback handler for updates on the device
            Device.GenericNotificationEvent += GenericNotificationHandler;

            // Built only after MainDialogVm and the device are set, because the builders query
            // MainDialogVm's switches and its plug-in manager.
            BuildContextMenu();

            // Without WinPcap 4 or newer, or without any adapter, local bus coupler mode falls
            // back to offline. This writes ConfigDevice.Mode directly and raises no property
            // change. The SettingsUpdate call below pushes it to the device together with
            // SystemTime64Bit.
            if (!IsWinPcapInstalled() || NetworkAdapters == null || !NetworkAdapters.Any())
            {
                if (ConfigDevice.Mode == EcDevice.MasterMode.ELocalBusCoupler)
                    ConfigDevice.Mode = EcDevice.MasterMode.EOffline;
            }

            // Both flags are derived from the final mode. Since both start false, assigning false
            // leaves them unchanged and raises nothing.
            IsLocalConnected = CurrentMode == EcDevice.MasterMode.ELocalBusCoupler;
            IsRemoteConnected = CurrentMode == EcDevice.MasterMode.ERemoteConfiguration;

            // Subscribes to a static system event. OnRemoveFromDevice removes the handler; until
            // then the static event keeps a reference to this instance.
            NetworkChange.NetworkAddressChanged += NetworkChangedCallback;

            ConfigDevice.SystemTime64Bit = false;
            Device.Device.SettingsUpdate(ConfigDevice, false);

            n_systemName = Device.Device.Name;
            n_dispName = Device.Device.Name;
        }

        /// <summary>
        /// Factory that runs the virtual Init only after the constructor has set Device,
        /// RootSlaveVm and the menus.
        /// </summary>
        public static DeviceViewModel Create(EcDevice device, IoDevicesViewModel parent)
        {
            var result = new DeviceViewModel(device, parent);
            result.Init();

            return result;
        }

        /// <summary>
        /// Performs the initialization.
        /// </summary>
        protected override void Init()
        {
            // DisplayName falls back to "Device" when the core name is null. The dictionary keys
            // are fixed: "General" is cast to DiagGeneralViewModel in UpdateChildrenState, so that
            // entry must keep its key and type. UpdateChildren runs before base.Init.
            DisplayName = Device.Device.Name ?? "Device";

            ViewModels["Variables"] = new VariablesPdoListViewModel(this);
            ViewModels["Advanced"] = new CfgGeneralExpertViewModel(MainDialogVm, Device.Device, RootSlaveVm.Slave);
            ViewModels["Dc"] = new CfgMasterDcViewModel(this);
            ViewModels["CoeOd"] = new CoeOdViewModel(MainDialogVm, this, CoeOdViewModel.CoeOdFilter.EMaster);
            ViewModels["General"] = new DiagGeneralViewModel(MainDialogVm, this, null);
            ViewModels["History"] = new DiagSlaveHistoryViewModel(MainDialogVm, this, null);
            ViewModels["SlaveToSlave"] = new CfgSlaveToSlaveCopyViewModel(MainDialogVm, this, null);

            UpdateChildren();

            base.Init();
        }

        /// <summary>
        /// Disposes the root slave, every sub view model and then the GUI device, and sets the
        /// references to null so later calls see them as gone. Event subscriptions are left to
        /// OnRemoveFromDevice.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            if (RootSlaveVm != null)
            {
                RootSlaveVm.Dispose();
                RootSlaveVm = null;
            }

            foreach (var viewModel in ViewModels)
                viewModel.Value.Dispose();

            ViewModels.Clear();

            if (Device != null)
            {
                Device.Dispose();
                Device = null;
            }
        }

        /// <summary>
        /// Detaches this view model from the GUI device's notifications and from network address
        /// changes, after telling the GUI device that it is being removed.
        /// </summary>
        public void OnRemoveFromDevice()
        {
            if (Device != null)
            {
                Device.OnRemoveFromDevice();
                Device.GenericNotificationEvent -= GenericNotificationHandler;
            }
            NetworkChange.NetworkAddressChanged -= NetworkChangedCallback;
        }

        /// <summary>
        /// Clears ContextMenu and copies in the entries of the current mode's template. When the
        /// template has no entries, the menu is collapsed.
        /// </summary>
        public override void OnOperationModeSwitch(OperationMode mode)
        {
            var menu = (mode == OperationMode.EConfig) ? _CFG_CONTEXT_MENU : _DIAG_CONTEXT_MENU;

            ContextMenu.MenuItems.Clear();

            foreach (var entry in menu.MenuItems)
                ContextMenu.MenuItems.Add(entry);

            ContextMenu.Visibility = (ContextMenu.MenuItems.Count == 0) ?
                Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Switches the texts of both templates, including the one not shown now, and then of the
        /// whole subtree.
        /// </summary>
        public override void OnLanguageSwitch()
        {
            LanguageSwitch(_CFG_CONTEXT_MENU);
            LanguageSwitch(_DIAG_CONTEXT_MENU);

            OnLanguageSwitchRecursive(this);
        }

        /// <summary>
        /// Depth-first: each child switches its language before its own children do.
        /// </summary>
        public void OnLanguageSwitchRecursive(TreeViewSubItemViewModel tvm)
        {
            foreach (TreeViewSubItemViewModel item in tvm.Children)
            {
                item.OnLanguageSwitch();
                this.OnLanguageSwitchRecursive(item);
            }
        }

        /// <summary>
        /// Three label/value rows: the display name, the unit description (empty when there is no
        /// Emi) and a fixed text 603.
        /// </summary>
        public override string[][] GetShortInfo()
        {
            var shortInfo = new string[3][];
            shortInfo[0] = new string[] { LangMan[2011].Text, DispDeviceName };
            shortInfo[1] = new string[] { LangMan[2012].Text, ((Device.Device.Emi != null) ?
                Device.Device.Emi.Description : string.Empty) };
            shortInfo[2] = new string[] { LangMan[2013].Text, LangMan[603].Text };

            return shortInfo;
        }

        #endregion

        #region CfgInterfaceCommand

        #region LocalConnect

        /// <summary>
        /// Local connection needs WinPcap 4 or newer, at least one adapter, a chosen local ENI file
        /// in analyser mode, and a mode that is either offline or already local.
        /// </summary>
        private bool CanLocalConnect
        {
            get
            {
                if (isDisposing)
                    return false;

                if (!IsWinPcapInstalled())
                    return false;

                if (NetworkAdapters == null || !NetworkAdapters.Any())
                    return false;

                if (IsLocalEniFileVisible && String.IsNullOrEmpty(LocalEniFile))
                {
                    return false;
                }

                return CurrentMode == EcDevice.MasterMode.EOffline ||
                    CurrentMode == EcDevice.MasterMode.ELocalBusCoupler;
            }
        }

        /// <summary>
        /// Toggles between ELocalBusCoupler and EOffline through the CurrentMode setter, which
        /// pushes the mode to the device. When a welcome-page mode is active, it then starts a bus
        /// scan through CheckWelcomePageMode.
        /// </summary>
        public void LocalConnect()
        {
            CurrentMode = (CurrentMode != EcDevice.MasterMode.ELocalBusCoupler) ?
                CurrentMode = EcDevice.MasterMode.ELocalBusCoupler :
                CurrentMode = EcDevice.MasterMode.EOffline;

            n_setToOperational = -1;

            if (DeviceWelcomePageMode != EWelcomePageMode.EOff)
            {
                this.CheckWelcomePageMode(EWelcomePageMode.EScanBus);
            }
        }

        #endregion

        #region RemoteConnect

        /// <summary>
        /// Remote toggling is allowed only from offline mode or from remote configuration itself.
        /// </summary>
        private bool CanRemoteConnect
        {
            get
            {
                if (isDisposing)
                    return false;

                return CurrentMode == EcDevice.MasterMode.EOffline ||
                    CurrentMode == EcDevice.MasterMode.ERemoteConfiguration;
            }
        }

        /// <summary>
        /// Same toggle for ERemoteConfiguration. With the welcome page in ERemoteConfiguration it
        /// scans the bus; in any other welcome mode that is not EOff it switches to diagnosis.
        /// </summary>
        public void RemoteConnect()
        {
            CurrentMode = (CurrentMode != EcDevice.MasterMode.ERemoteConfiguration) ?
                CurrentMode = EcDevice.MasterMode.ERemoteConfiguration :
                CurrentMode = EcDevice.MasterMode.EOffline;

            n_setToOperational = -1;

            if (DeviceWelcomePageMode != EWelcomePageMode.EOff)
            {
                this.CheckWelcomePageMode((DeviceWelcomePageMode ==
                    DeviceViewModel.EWelcomePageMode.ERemoteConfiguration) ?
                    EWelcomePageMode.EScanBus :
                    EWelcomePageMode.ESwitchToDiagMode);
            }
        }

        #endregion

        #region Disconnect

        /// <summary>
        /// Any mode other than offline allows Disconnect.
        /// </summary>
        private bool CanDisconnect
        {
            get 
            {
                if (isDisposing)
                    return false;

                return !(CurrentMode == EcDevice.MasterMode.EOffline);
            }
        }

        #endregion


        #region Scan

        /// <summary>
        /// Scanning is blocked in diagnosis mode and while disposing.
        /// </summary>
        public bool CanScan
        {
            get
            {
                return !(isDisposing || MainDialogVm.CurrOpMode == OperationMode.EDiagnose);
            }
        }

        #endregion

        #endregion

        #region Commands

        /// <summary>
        /// Clears the fabric, and reads the information from the device. This
        /// might take long, depending on the number of slaves that are
        /// currently connected.
        /// </summary>
        public void Scan()
        {
            // Existing slaves would be replaced, so the user must confirm with text 324. Any
            // answer other than Yes leaves the tree unchanged.
            if (Device.Device.Slaves.Count > 0)
            {
                if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                    LangMan[324].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // 2015/12/01 Add new scan method.
            ScanEtherCatNetworkByMewtocol();
            // Runs whatever ScanEtherCatNetworkByMewtocol returned, so the work folder is also
            // removed after a failure.
            EcFuncs.DeleteWorkFolderForTempFiles();
        }

        /// <summary>
        /// Scans through the core device inside a cancellable progress dialog and returns false on
        /// cancel. The found slaves replace the tree only if their number fits MaxSlaveCount; an
        /// oversized result shows a message and still returns true without building a tree.
        /// </summary>
        public bool ScanWithProgress(bool scanBus, bool rasIsConfigured = false,
            bool signalCfgBusScan = false)
        {
            var slaveList = new List<EcSlave>();
            bool success = false;

            if (!ProgressDialogViewModelHelper.Show(MainDialogVm,
                LangMan[1053].Text,
                () => success = Device.Device.Scan(scanBus, rasIsConfigured,
                        slaveList),
                true))
                return false;

            // A failed scan whose LastErrorCode equals this value is not reported; the method goes
            // on with the slaves collected so far.
            if (!success && Device.Device.LastErrorCode != 2551250989)
            {
                ShowMasterError(321);
                return false;
            }

            // ignoreCurrentCount is true because the scan result replaces the existing slaves, so
            // only the scanned count is checked against the limit.
            if (!CheckMaxSlaveCount(slaveList.Count, true))
                return true;

            Device.Device.BuildTreeFromBusScan(slaveList, signalCfgBusScan, false);
            return true;
        }
        #region Scan from Mewtocol
        /// <summary>
        /// Two steps: fetch the slave-information file through MainDialogVm, then rebuild the tree
        /// from it. Each step shows its own message on failure, so the caller only sees the
        /// combined result.
        /// </summary>
        public bool ScanEtherCatNetworkByMewtocol()
        {
            string slaveInfoFilename;
            if (!CreateSlaveInfoFromMewtocol(out slaveInfoFilename))
            {
                return false;
            }
            if (!SetSlaveDataFromMewtocol(slaveInfoFilename))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fetches the same file as the scan but compares it with the configuration instead of
        /// rebuilding. differenceList stays null on any failure.
        /// </summary>
        public bool MismatchAnalyzerByMewtocol(out List<MasterDiffDialogItem> differenceList)
        {
            differenceList = null;

            string slaveInfoFilename;
            if (!CreateSlaveInfoFromMewtocol(out slaveInfoFilename))
                return false;

            if (!CheckMismatch(slaveInfoFilename, out differenceList))
                return false;

            return true;
        }


        /// <summary>
        /// Asks MainDialogVm for a slave-information file and a CoE data file and returns their
        /// full paths under TEMP_DIRECTORY_UPLOAD_PATH. A non-zero delegate result shows the
        /// delegate's message, with the Asterisk icon for result 3 and Exclamation otherwise; no
        /// message appears when the delegate gave no text.
        /// </summary>
        public bool CreateSlaveInfoAndCoeDataFromMewtocol(out string filePathSlaveInfo, out string filePathCoeData)
        {
            filePathSlaveInfo = null;
            filePathCoeData = null;
            EcFuncs.CreateWorkFolderForTempFiles();

            string filenameSlaveInfo;
            string filenameCoeData;
            string errMessage;
            List<UInt16> slaveIds;
            int result = MainDialogVm.DelegateGetSlaveAndCoeFile(out slaveIds, out filenameSlaveInfo, out filenameCoeData, out errMessage);
            if (result != 0)
            {
                MessageBoxImage msgBoxImage = MessageBoxImage.None;
                if (result == 3)
                {
                    msgBoxImage = MessageBoxImage.Asterisk;
                }
                else
                {
                    msgBoxImage = MessageBoxImage.Exclamation;
                }

                if (!string.IsNullOrEmpty(errMessage))
                {
                    System.Windows.MessageBox.Show(errMessage,
                    MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK,
                    msgBoxImage);
                }
                return false;
            }
            if (string.IsNullOrEmpty(filenameSlaveInfo))
            {
                System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }
            // With a non-empty slave id list the CoE file name is required. An empty or null id
            // list is rejected just below with text 25014.
            if (slaveIds != null && slaveIds.Count > 0 && string.IsNullOrEmpty(filenameCoeData))
            {
                System.Windows.MessageBox.Show(LangMan[25015].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }

            if (slaveIds == null || slaveIds.Count == 0)
            {
                System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }

            // Paths are built by plain concatenation with a backslash. For example, the name
            // "a.bin" becomes TEMP_DIRECTORY_UPLOAD_PATH + "\a.bin".
            if (!string.IsNullOrEmpty(filenameSlaveInfo) && !string.IsNullOrEmpty(filenameCoeData))
            {
                filePathSlaveInfo = EcFuncs.TEMP_DIRECTORY_UPLOAD_PATH + "\\" + filenameSlaveInfo;
                filePathCoeData = EcFuncs.TEMP_DIRECTORY_UPLOAD_PATH + "\\" + filenameCoeData;
                return true;
            }

            System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            return false;
        }

        /// <summary>
        /// Same flow as CreateSlaveInfoAndCoeDataFromMewtocol but for the slave-information file
        /// alone, and the id list is not checked. The work folder is created before the delegate
        /// writes into it and is left for the caller to delete.
        /// </summary>
        public bool CreateSlaveInfoFromMewtocol(out string filePathSlaveInfo)
        {
            filePathSlaveInfo = null;
            EcFuncs.CreateWorkFolderForTempFiles();

            string filenameSlaveInfo;
            string errMessage;
            List<UInt16> slaveIds;
            int result = MainDialogVm.DelegateGetOnlySlave(out slaveIds, out filenameSlaveInfo, out errMessage);
            if (result != 0)
            {
                MessageBoxImage msgBoxImage = MessageBoxImage.None;
                if (result == 3)
                {
                    msgBoxImage = MessageBoxImage.Asterisk;
                }
                else
                {
                    msgBoxImage = MessageBoxImage.Exclamation;
                }

                if (!string.IsNullOrEmpty(errMessage))
                {
                    System.Windows.MessageBox.Show(errMessage,
                    MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK,
                    msgBoxImage);
                }
                return false;
            }
            if (string.IsNullOrEmpty(filenameSlaveInfo))
            {
                System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }

            if (!string.IsNullOrEmpty(filenameSlaveInfo))
            {
                filePathSlaveInfo = EcFuncs.TEMP_DIRECTORY_UPLOAD_PATH + "\\" + filenameSlaveInfo;
                return true;
            }

            System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            return false;
        }

        /// <summary>
        /// Rebuilds the whole slave tree from the binary slave-information file: a 2-byte header
        /// followed by one 53-word big-endian record per slave. Record 0 becomes the master; every
        /// later record is attached under the master or under an earlier slave, following the id in
        /// its first port word. The existing tree is removed only after every record produced a
        /// slave and found its parent.
        /// </summary>
        public bool SetSlaveDataFromMewtocol(string filePathSlaveInfo)
        {
            // SlaveInfoの読込み
            //----------------------------------------------

            byte[] binarySlaveInfo;

            // master and masterId come from record 0. slaveList holds every later slave in file
            // order, recvId holds the slaveList positions of slaves whose first port points at the
            // master, and slaveInfo maps record ids to slaves so parents can be found.
            EcSlave master = null;
            List<EcSlave> slaveList = new List<EcSlave>();
            ushort masterId = 0;
            var sendId = new List<ushort>();
            var recvId = new List<ushort>();
            var slaveInfo = new List<TSlaveList>();


            if (!ReadSlaveInfo(filePathSlaveInfo, out binarySlaveInfo))
            {
                // The work folder is deleted on both paths, because the file is held in memory
                // once it has been read.
                EcFuncs.DeleteWorkFolderForTempFiles();
                return false;
            }

            int slaveCount = EcFuncs.GetSlaveCountFromBinarySlaveInfo(binarySlaveInfo);

            EcFuncs.DeleteWorkFolderForTempFiles();

            // The buffer must hold the header word plus 53 words per slave. For 3 slaves that is
            // (53*3+1)*2 = 320 bytes. A shorter buffer is rejected before any record is parsed.
            if ((binarySlaveInfo.Length < ((53 * slaveCount + 1) * 2)))
            {
                System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }

            //SlaveInfoのパース
            //-------------------------------------------------------

            bool isSlaveNotFound = false;
            string msg = String.Empty;
            ushort errcount = 0;
            ushort MAX_ERRCNT = 5;

            for (int i = 0; i < slaveCount; i++)
            {
                ushort[] slaveInfoValue = new ushort[53];

                //スレーブ情報読込み
                for (int j = 0; j < slaveInfoValue.Length; j++)
                {
                    // Word j of record i is stored big-endian at byte offset i*106 + 2 + 2j. For
                    // example, record 1, word 14 reads byte 136 as the high byte and byte 137 as
                    // the low byte.
                    slaveInfoValue[j] = (ushort)((binarySlaveInfo[i * slaveInfoValue.Length * 2 + 2 + j * 2] << 8) +
                                                   binarySlaveInfo[i * slaveInfoValue.Length * 2 + 3 + j * 2]);
                }

                //スレーブ情報からデバイスパラメータ作成＆スレーブ生成
                uint vendorId = ((uint)slaveInfoValue[15] << 16) + slaveInfoValue[14];
                // Each 32-bit value is split over two words, low word first: the vendor in words
                // 14/15, the product code in 16/17 and the revision in 18/19. Word 15 = 0x0001 and
                // word 14 = 0x2345 give 0x00012345.
                uint productCode = ((uint)slaveInfoValue[17] << 16) + slaveInfoValue[16];
                uint revisionNo = ((uint)slaveInfoValue[19] << 16) + slaveInfoValue[18];
                // Word 28 becomes the slave's station address. Word 0 serves as the record's id,
                // and words 2, 4, 6 and 8 hold the ids found on ports 0 to 3.
                uint phsyAddress = slaveInfoValue[28];

                ushort recv = slaveInfoValue[0];
                ushort[] portSlaveIds = new ushort[4];
                portSlaveIds[0] = slaveInfoValue[2];
                portSlaveIds[1] = slaveInfoValue[4];
                portSlaveIds[2] = slaveInfoValue[6];
                portSlaveIds[3] = slaveInfoValue[8];

                // A null result means no device description matched the three identifiers. The
                // record is then counted as a failure and skipped.
                var slave = Device.Device.CreateSlave(vendorId, productCode, revisionNo);

                if (slave == null)
                {
                    // At most five failures are described in the message. The sixth adds "and
                    // more..." and any further ones add nothing, so seven failures give five
                    // entries plus that suffix.
                    if (errcount < MAX_ERRCNT)
                        { msg += string.Format(LangMan[25025].Text, phsyAddress, vendorId, productCode, revisionNo); }
                    else if(errcount == MAX_ERRCNT)
                        { msg += "and more..."; }
                    ++errcount;
                    isSlaveNotFound = true;
                    continue;
                }
                // After one failure, later records are still looked up so they can be listed, but
                // no further slave is wired in; the method ends with the error message below the
                // loop.
                if (isSlaveNotFound)
                    continue;

                slave.Address = (ushort)phsyAddress;

                //OCD3,5のDC設定を変更
                if (EcFuncs.isLorvolinA5B_A6B(vendorId, productCode))
                {

                    // For slaves matched by isLorvolinA5B_A6B, the DC operation mode named "DC
                    // SYNC0" is chosen, or the first listed mode when no mode has that name, and
                    // the DC data is written back at once.
                    slave.DcData.Settings.OpMode = slave.DcData.OpModes.FirstOrDefault(x => x.Name == "DC SYNC0");
                    if (slave.DcData.Settings.OpMode == null)
                    {
                        slave.DcData.Settings.OpMode = slave.DcData.OpModes[0];
                    }
                    slave.DcData.Write();
                }

                // Record 0 is always taken as the master and never placed in slaveList. Its id is
                // the value that top-level records carry in their first port word.
                if (i == 0)
                {
                    master = slave;
                    masterId = recv;
                    continue;
                }

                // Each later record is registered by id before it is wired, so records that follow
                // can name it as their parent.
                sendId.Add(recv);
                TSlaveList tmpSlaveInfo;
                tmpSlaveInfo.slaveId = recv;
                tmpSlaveInfo.slave = slave;
                slaveInfo.Add(tmpSlaveInfo);


                // A first port that points at the master id marks a top-level slave. Its slaveList
                // position is remembered so it can be appended to the master once the old tree is
                // gone. Any other id except ushort.MaxValue names an earlier record, which gets
                // this slave appended; MaxValue ends the method with an error.
                if (portSlaveIds[0] == masterId)
                {
                    slaveList.Add(slave);
                    recvId.Add((ushort)(slaveList.Count() - 1));
                    continue;
                }
                if (portSlaveIds[0] != ushort.MaxValue)
                {
                    slaveList.Add(slave);
                    // The parent must appear earlier in the file, because slaveInfo contains only
                    // the records read so far.
                    slaveInfo.Find(x => x.slaveId == portSlaveIds[0]).slave.AppendSlave(slave);
                    continue;
                }

                System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }

            if (isSlaveNotFound)
            {
                System.Windows.MessageBox.Show(LangMan[25024].Text + "\r" + msg, MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);

                return false;
            }


            // Delete present configuration.
            foreach (TreeViewSubItemViewModel child in this.Children.ToList())
            {
                ((SlaveViewModel)child).Remove(true);
            }

            // Build tree.
            bool slaveAdded = Device.Device.AddSlave(master);

            // Top-level slaves are appended to the master in file order. Deeper slaves were
            // already linked to their parents while the records were parsed.
            if (slaveList.Count > 0)
            {
                for (int i = 0; i < recvId.Count; i++)
                {
                    master.AppendSlave(slaveList[recvId[i]]);
                }
            }

            // The tree view models are rebuilt and the tree view refreshed before PDO defaults are
            // applied.
            UpdateChildren();
            MainDialogVm.CallTreeViewUpdated();

            //ドメインの数で1回ずつ実行
            if (MainDialogVm.TopSlaves.Count > 0)
            {
                // Each entry of MainDialogVm.TopSlaves is cast to SlaveViewModel, and its slave is
                // passed to SetPdosDefaultValue.
                for (int i = 0; i < Math.Abs(MainDialogVm.TopSlaves.Count); i++)
                {
                    EcSlave madMasterVM = ((SlaveViewModel)MainDialogVm.TopSlaves[i]).Slave;
                    SlaveSelectDialogViewModel.SetPdosDefaultValue(ref madMasterVM);
                }
            }

            // A failed AddSlave only shows a message. The method still returns true, because the
            // old configuration was already removed and the new tree built.
            if (!slaveAdded)
            {
                System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Returns false only when the comparison itself failed. isMatch is true when no row of the
        /// diff list is red, and any missing, extra or differing slave produces a red row.
        /// </summary>
        public bool CompareCongifAndSlave(string filePathSlaveInfo, out bool isMatch)
        {
            isMatch = false;

            List<MasterDiffDialogItem> differenceList = null;
            if (!CheckMismatch(filePathSlaveInfo, out differenceList))
                return false;

            if (differenceList.Exists(x => x.Color == Brushes.Red))
                isMatch = false;
            else
                isMatch = true;

            return true;
        }

        /// <summary>
        /// Builds a configured list from the device's slaves and a bus list from the file records,
        /// then compares them position by position up to the larger count. Every row starts fully
        /// red and turns black only when vendor (together with station address), product and
        /// revision all pass. Rows without a configured slave keep an empty name and stay red.
        /// </summary>
        public bool CheckMismatch(string filePathSlaveInfo, out List<MasterDiffDialogItem> differenceList)
        {
            differenceList = null;

            List<MasterDiffDialogItem> retList = new List<MasterDiffDialogItem>();

            Brush redColor = Brushes.Red;
            Brush blackColor = Brushes.Black;

            int maxSlaveCount = 0;

            byte[] binarySlaveInfo;

            if (!ReadSlaveInfo(filePathSlaveInfo, out binarySlaveInfo))
            {
                EcFuncs.DeleteWorkFolderForTempFiles();
                return false;
            }
            EcFuncs.DeleteWorkFolderForTempFiles();

            int slaveCount = EcFuncs.GetSlaveCountFromBinarySlaveInfo(binarySlaveInfo);
            // The row count is the larger of both counts. For example, 4 configured slaves and 6
            // bus slaves give 6 rows, and the last two are red.
            if (slaveCount > Device.Device.Slaves.Count)
            {
                maxSlaveCount = slaveCount;
            }
            else
            {
                maxSlaveCount = Device.Device.Slaves.Count;
            }


            var eniManager = EcEniEngine.EcEsiManager.Create(MainDialogVm.AppInstance.EniEngine);

            // Full config mode
            var isSlaveForNodeAddressDiscriminationIsFollowSetting = MainDialogVm.IsSlaveForNodeAddressDiscriminationIsFollowSetting;

            List<TSlaveInfo> cfgSlaveInfo = new List<TSlaveInfo>();
            foreach (EcSlave slave in Device.Device.Slaves)
            {
                TSlaveInfo tmpSlaveInfo;
                tmpSlaveInfo.stationAddress = (ushort)slave.Address;
                tmpSlaveInfo.vendorId = slave.VendorId;
                tmpSlaveInfo.productCode = slave.ProductCode;
                tmpSlaveInfo.revisionNumber = slave.RevisionNo;
                tmpSlaveInfo.dispSlaveName = slave.DisplayName;
                tmpSlaveInfo.description = slave.Description;
                tmpSlaveInfo.useExid = false; 

                // ① Search to use slave configuration and set 0 or the configured value
                // Search for node address setting
                foreach (SlaveViewModel line in MainDialogVm.TopMaster.Children)
                {
                    // A configured slave uses ExID when the tree view model with the same physical
                    // address is set to ByExID. A match on a top-level entry ends the whole
                    // search. A match among that entry's children ends only the inner scan, so the
                    // outer loop continues with the next top-level entry.
                    if (slave.Address == line.PhysAddr)
                    {
                        if (line.NodeAddressDiscrimination != SlaveViewModel.EnumNodeAddressDiscrimination.ByExID)
                            break;

                        tmpSlaveInfo.useExid = true;
                        break;
                    }
                    foreach (SlaveViewModel slave2 in line.Children)
                    {
                        if (slave.Address == slave2.PhysAddr)
                        {
                            if (slave2.NodeAddressDiscrimination != SlaveViewModel.EnumNodeAddressDiscrimination.ByExID)
                                break;

                            tmpSlaveInfo.useExid = true;
                            break;
                        }
                    }
                }
                cfgSlaveInfo.Add(tmpSlaveInfo);
            }

            // ③ See the slave information of the slave analyzed from the ENI file 
            //       and generate slave information (order and slave information) of the actual bus state.
            // Bus configuration list
            List<TSlaveInfo> busSlaveInfo = new List<TSlaveInfo>();
            for (int i = 0; i < slaveCount; i++)
            {
                TSlaveInfo tmpSlaveInfo = new TSlaveInfo();

                ushort[] slaveInfoValue = new ushort[53];

                //スレーブ情報読込み
                for (int j = 0; j < slaveInfoValue.Length; j++)
                {
                    slaveInfoValue[j] = (ushort)((binarySlaveInfo[i * slaveInfoValue.Length * 2 + 2 + j * 2] << 8) +
                                                   binarySlaveInfo[i * slaveInfoValue.Length * 2 + 3 + j * 2]);
                }

                // Without the follow-setting flag the bus address is word 28 as it stands. With
                // the flag, bus rows that have a configured row at the same index take either the
                // ExID translation of word 28 or word 29. Bus rows beyond the configured count get
                // 0.
                if (isSlaveForNodeAddressDiscriminationIsFollowSetting == false)
                {
                    tmpSlaveInfo.stationAddress = slaveInfoValue[28];
                }
                else if (cfgSlaveInfo.Count > i)
                {
                    if (cfgSlaveInfo[i].useExid == true)
                    {
                        ushort useExidValue = (ushort)slaveInfoValue[28];
                        ushort destinationValue;
                        string tmpMessage;

                        // DelegateGetEcExid maps the raw value to a station address. A result of
                        // -1 aborts the whole comparison with text 914, leaving differenceList
                        // null.
                        if (MainDialogVm.DelegateGetEcExid(useExidValue, out destinationValue, out tmpMessage, true, true) == -1)
                        {
                            System.Windows.MessageBox.Show(LangMan[914].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                            return false;
                        }
                        tmpSlaveInfo.stationAddress = destinationValue;
                    }
                    else
                    {
                        tmpSlaveInfo.stationAddress = slaveInfoValue[29];
                    }
                }
                else
                {
                    tmpSlaveInfo.stationAddress = 0;
                }

                tmpSlaveInfo.vendorId = ((uint)slaveInfoValue[15] << 16) + slaveInfoValue[14];
                tmpSlaveInfo.productCode = ((uint)slaveInfoValue[17] << 16) + slaveInfoValue[16];
                tmpSlaveInfo.revisionNumber = ((uint)slaveInfoValue[19] << 16) + slaveInfoValue[18];
                tmpSlaveInfo.dispSlaveName = String.Empty;

                // The description comes from the ESI cache by vendor, product and revision. Text
                // 25017 is used when no entry matches.
                var deviceDescriptionRow = eniManager.FindFirstDevice(tmpSlaveInfo.vendorId, tmpSlaveInfo.productCode, tmpSlaveInfo.revisionNumber);
                if (deviceDescriptionRow != null)
                {
                    tmpSlaveInfo.description = deviceDescriptionRow.Description;
                }
                else
                {
                    tmpSlaveInfo.description = LangMan[25017].Text;
                }

                // CE-34 2015/06/23 Add output of module display 
                bool IsAnyDeviceSet;
                bool IsSubDevice;
                uint subDeviceProductCode;
                uint subDeviceRevisionNo;
                getSubDeviceInfoFromESIFile(tmpSlaveInfo.vendorId, tmpSlaveInfo.productCode, tmpSlaveInfo.revisionNumber, out IsAnyDeviceSet, out IsSubDevice, out subDeviceProductCode, out subDeviceRevisionNo);
                busSlaveInfo.Add(tmpSlaveInfo);
            }

            
            // ④ Check from 0 to the number of slaves to see if the slave information matches.
            for (int i = 0; i < maxSlaveCount; i++)
            {
                MasterDiffDialogItem addItem = new MasterDiffDialogItem();
                addItem.Name = string.Empty;
                addItem.CfgSlave = string.Empty;
                addItem.CfgSlaveVendor = string.Empty;
                addItem.CfgSlaveProduct = string.Empty;
                addItem.CfgSlaveRev = string.Empty;
                addItem.BusSlave = string.Empty;
                addItem.BusSlaveVendor = string.Empty;
                addItem.BusSlaveProduct = string.Empty;
                addItem.BusSlaveRev = string.Empty;
                addItem.Color = redColor;
                addItem.VendorColor = redColor;
                addItem.ProductColor = redColor;
                addItem.RevisionColor = redColor;

                uint vendor = 0;
                uint product = 0;
                uint revision = 0;
                uint busVendor = 0;
                uint busProduct = 0;
                uint busRevision = 0;
                UInt16 cfgStationAddress = 0;
                UInt16 busStationAddress = 0;

                // Configured side for row i. Vendor texts use at least three hex digits and
                // include the station address, so vendor 2 at address 1001 gives "0x002 [1001]".
                // Product and revision use eight digits.
                if (i < cfgSlaveInfo.Count)
                {
                    vendor = cfgSlaveInfo[i].vendorId;
                    product = cfgSlaveInfo[i].productCode;
                    revision = cfgSlaveInfo[i].revisionNumber;
                    cfgStationAddress = cfgSlaveInfo[i].stationAddress;
                    addItem.Name = cfgSlaveInfo[i].dispSlaveName;
                    addItem.CfgSlave = cfgSlaveInfo[i].description + " [" + cfgSlaveInfo[i].stationAddress + "]";
                    addItem.CfgSlaveVendor = "0x" + cfgSlaveInfo[i].vendorId.ToString("X3") + " [" + cfgSlaveInfo[i].stationAddress + "]";
                    addItem.CfgSlaveProduct = "0x" + cfgSlaveInfo[i].productCode.ToString("X8");
                    addItem.CfgSlaveRev = "0x" + cfgSlaveInfo[i].revisionNumber.ToString("X8");
                }

                // Bus side for row i, formatted the same way. When one side has no row, its
                // numbers stay 0 and its texts stay empty.
                if (i < slaveCount && busSlaveInfo.Count() > i)
                {
                    busVendor = busSlaveInfo[i].vendorId;
                    busProduct = busSlaveInfo[i].productCode;
                    busRevision = busSlaveInfo[i].revisionNumber;
                    busStationAddress = busSlaveInfo[i].stationAddress;
                    addItem.BusSlave = busSlaveInfo[i].description + " [" + busSlaveInfo[i].stationAddress + "]";
                    addItem.BusSlaveVendor = "0x" + busSlaveInfo[i].vendorId.ToString("X3") + " [" + busSlaveInfo[i].stationAddress + "]";
                    addItem.BusSlaveProduct = "0x" + busSlaveInfo[i].productCode.ToString("X8");
                    addItem.BusSlaveRev = "0x" + busSlaveInfo[i].revisionNumber.ToString("X8");
                }

                // Only rows with a configured slave are coloured further. A row that exists only
                // on the bus keeps its red colours and its empty name.
                if (!string.IsNullOrEmpty(addItem.Name))
                {
                    if (vendor == busVendor && cfgStationAddress == busStationAddress && 
                        product == busProduct && revision == busRevision)
                    {
                        addItem.Color = blackColor;
                    }


                    // An all-zero identity on either side means that side has no slave, so every
                    // colour stays red.
                    if (vendor == 0 && product == 0 && revision == 0)
                    {
                        addItem.Color = redColor;
                        addItem.VendorColor = redColor;
                        addItem.ProductColor = redColor;
                        addItem.RevisionColor = redColor;
                    }
                    else if (busVendor == 0 && busProduct == 0 && busRevision == 0)
                    {
                        addItem.Color = redColor;
                        addItem.VendorColor = redColor;
                        addItem.ProductColor = redColor;
                        addItem.RevisionColor = redColor;
                    }
                    else
                    {
                        // Vendor turns black only when vendor and station address both agree.
                        // Product only needs equal codes.
                        if (vendor == busVendor && cfgStationAddress == busStationAddress)
                        {
                            addItem.VendorColor = blackColor;
                        }

                        if (product == busProduct)
                        {
                            addItem.ProductColor = blackColor;
                        }

                        // The revision rule comes from the configured slave with the same station
                        // address. When there is no such slave, or it has no settings, the
                        // revision counts as matching.
                        var slaveList = Device.Device.Slaves.Where(x => x.Address == cfgStationAddress);
                        EcSlave slave = slaveList.FirstOrDefault();
                        if (slave != null && slave.SettingsData != null)
                        {
                            // Both revisions are rendered as eight uppercase hex digits. MajorOnly
                            // compares the first four, MinorOnly the last four: 0x00120005 against
                            // 0x00120007 passes MajorOnly ("0012" on both sides) and fails
                            // MinorOnly ("0005" vs "0007"). A check type not listed below leaves
                            // the revision red.
                            string revText = string.Format("{0,0:X8}", revision);
                            string busRevText = string.Format("{0,0:X8}", busRevision); switch (slave.SettingsData.CheckRevisionNo)
                            {
                                case EcSlaveSettings.CheckType.ECheckOff:
                                    addItem.RevisionColor = blackColor;
                                    break;
                                case EcSlaveSettings.CheckType.ECheckAll:
                                    if (revision == busRevision)
                                        addItem.RevisionColor = blackColor;
                                    break;
                                case EcSlaveSettings.CheckType.ECheckMajorOnly:
                                    if (revText.Substring(0, 4) == busRevText.Substring(0, 4))
                                        addItem.RevisionColor = blackColor;
                                    break;
                                case EcSlaveSettings.CheckType.ECheckMinorOnly:
                                    if (revText.Substring(4, 4) == busRevText.Substring(4, 4))
                                        addItem.RevisionColor = blackColor;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            addItem.RevisionColor = blackColor;
                        }
                    }

                    // When all matches are blacked out
                    if (addItem.VendorColor == blackColor &&
                        addItem.ProductColor == blackColor &&
                        addItem.RevisionColor == blackColor)
                    {
                        // This final rule sets Color for every coloured row and overrides the
                        // earlier test that combined all four fields.
                        addItem.Color = blackColor;
                    }
                    else
                    {
                        addItem.Color = redColor;
                    }
                }

                retList.Add(addItem);
            }

            if (retList == null)
            {
                System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }

            differenceList = retList;
            if (differenceList != null)
                return true;
            System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            return false;
        }

        // CE-34 2015/06/23 Add output of module display 
        // Get display information of slave module from ESI file
        private bool getSubDeviceInfoFromESIFile(uint p_VendorId, uint p_ProductCode, uint p_RevisionNo
                    ,out bool p_IsAnyDeviceSet, out bool p_IsSubDevice, out uint p_subDeviceProductCode, out uint p_subDeviceRevisionNo)
        {
            // Only the first sub-device row is examined. A missing product code or revision there
            // sets p_IsSubDevice; otherwise that row's product code and revision are returned. The
            // method returns false only when no device matches, and all outputs then keep their
            // zero or false defaults.
            p_subDeviceProductCode = 0;
            p_subDeviceRevisionNo = 0;
            p_IsAnyDeviceSet = false;
            p_IsSubDevice = false;

            var eniManager = EcEniEngine.EcEsiManager.Create(MainDialogVm.AppInstance.EniEngine);
            var tgtDevice = eniManager.FindFirstDevice(p_VendorId, p_ProductCode, p_RevisionNo);
            if (tgtDevice == null)
                return false;

            var tgtSubDevice = tgtDevice.GetSubDeviceRows();

            if (tgtSubDevice.Count() == 0)
            {
                p_IsAnyDeviceSet = false;
            }
            else
            {
                p_IsAnyDeviceSet = true;
                if (tgtSubDevice[0].IsProductCodeNull() || tgtSubDevice[0].IsRevisionNoNull())
                {
                    p_IsSubDevice = true;
                }
                else
                {
                    p_IsSubDevice = false;
                    p_subDeviceProductCode = tgtSubDevice[0].ProductCode;
                    p_subDeviceRevisionNo = tgtSubDevice[0].RevisionNo;
                }
            }

            return true;
        }


        /// <summary>
        /// Checks if there is another slave to build the fabric with.
        /// </summary>
        /// <param name="slavesToAdd"></param>
        /// <returns></returns>
        public bool CheckMaxSlaveCount(int slavesToAdd, bool ignoreCurrentCount = false)
        {
            // MaxSlaveCount comes from the unit description as text and must parse as an integer,
            // or Int32.Parse throws. Zero or less means no limit. With a limit of 16, 10 slaves
            // present and 7 to add, 17 > 16, so a message appears and false is returned; with
            // ignoreCurrentCount, 7 is checked against 16 and passes.
            int maxSlaveCount = Int32.Parse(Device.Emi.MasterGrp["MaxSlaveCount"].Value);

            if (maxSlaveCount <= 0)
                return true;

            int currSlaves = ignoreCurrentCount ? 0 : Device.Device.Slaves.Count;
            if (currSlaves + slavesToAdd > maxSlaveCount)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                    String.Format(LangMan[334].Text, maxSlaveCount),
                    EcDefaultSettings.ProductName, MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Displays a message box with the specified reason.
        /// </summary>
        /// <param name="msgId">The message ID.</param>
        public void ShowMasterError(int msgId)
        {
            // Uses the core device's last error text and code.
            ShowMasterError(msgId, Device.Device.LastErrorText, Device.Device.LastErrorCode);
        }

        /// <summary>
        /// Displays an error message box with the specified reason, error text and error code.
        /// </summary>
        /// <param name="msgId">The message ID.</param>
        /// <param name="errorText">Text of the error.</param>
        /// <param name="errorCode">The error code.</param>
        public void ShowMasterError(int msgId, string errorText, UInt32 errorCode)
        {
            MessageBoxImage image = MessageBoxImage.Hand;

            // Text msgId is a format string with {0} for the error text and {1} for the code. A
            // zero code replaces both with "Internal Error" and a fixed code. For ids 320 and 321,
            // the specific codes tested below swap in a different language entry.
            string message = String.Format(LangMan[msgId].Text, errorText, errorCode);

            if (errorCode == 0)
            {
                message = String.Format(LangMan[msgId].Text, "Internal Error", 0x97930000);
            }

            if (msgId == 320 && errorCode == 0x97930016)
            {
                message = LangMan[345].Text;
            }

            if (msgId == 320 && errorCode == 0x97930191)
            {
                message = LangMan[345].Text;
            }

            if (msgId == 320 && errorCode == 0x97930008)
            {
                message = LangMan[5600].Text;
            }

            if (msgId == 321 && errorCode == 0x9793010E)
            {
                message = LangMan[346].Text;
            }

            if (msgId == 321 && errorCode == 0x97930010)
            {
                message = LangMan[346].Text;
            }

            if (msgId == 321 && errorCode == 0x9793002D)
            {
                message = LangMan[5610].Text;
                image = MessageBoxImage.Exclamation;
            }

            // These message ids use the Exclamation icon instead of Hand.
            if (msgId == 3612 || msgId == 3112 || msgId == 2229 || msgId == 5609 || msgId == 5619 || msgId == 4112)
            {
                image = MessageBoxImage.Exclamation;
            }

            ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                message, EcDefaultSettings.ProductName,
                MessageBoxButton.OK, image);
        }


        /// <summary>
        /// Result of ConfigureMaster, which returns ESuccess, EFailed or EGenEniFailed.
        /// </summary>
        public enum EConfigureMasterError
        {
            ESuccess,
            EFailed,
            EGenEniFailed,
            ERemoteConfiguration,
            ERemoteDiagnosis,
            EScanBus,
            ESwitchToDiagMode
        }

        /// <summary>
        /// Chooses the input or the output set of objects and the sync manager in setPdos.
        /// </summary>
        enum PdoType
        {
            Input = 0,
            Output = 1,
        }

        #region Read slave information and CoE files

        /// <summary>
        /// Reads the whole file into memory. A read error shows text 25014 with the exception
        /// message and returns false. Callers delete the work folder themselves.
        /// </summary>
        private bool ReadSlaveInfo(string filePathSlaveInfo, out byte[] binarySlaveInfo)
        {
            binarySlaveInfo = null;
            byte[] tmpSlaveInfo = null;

            try
            {
                tmpSlaveInfo = System.IO.File.ReadAllBytes(filePathSlaveInfo);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(LangMan[25014].Text + "\n\n" + ex.Message,
                    MainDialogViewModel.EC_APPLICATION_TITLE,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }

            if (tmpSlaveInfo != null)
            {
                binarySlaveInfo = tmpSlaveInfo;
                return true;
            }

            System.Windows.MessageBox.Show(LangMan[25014].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            return false;
        }

        /// <summary>
        /// Each slave has two part files named path_NNN_MM, with a 1-based three-digit slave number
        /// and a two-digit part number; slave index 0 uses path_001_01 and path_001_02. Every
        /// file's presence is checked before any file is read. Then each slave's two parts are
        /// joined into one array, and list index equals slave index.
        /// </summary>
        private bool ReadCoeData(string filePathCoeData, int slaveCount, out List<byte[]> binaryCoeDataList)
        {
            binaryCoeDataList = null;

            for (int i = 0; i < slaveCount; i++)
            {
                bool existCoeData = true;
                for (int j = 1; j <= 2; j++)
                {
                    existCoeData = existCoeData && System.IO.File.Exists(filePathCoeData + "_" + (i + 1).ToString("000") + "_" + j.ToString("00"));
                }

                if (!existCoeData)
                {
                    System.Windows.MessageBox.Show(LangMan[25016].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return false;
                }
            }


            List<byte[]> tmpBinaryCoeDataList = new List<byte[]>();
            for (int i = 0; i < slaveCount; i++)
            {
                List<byte> tmpCoeData = new List<byte>();

                try
                {
                    for (int j = 1; j <= 2; j++)
                    {
                        byte[] temp = System.IO.File.ReadAllBytes(filePathCoeData + "_" + (i + 1).ToString("000") + "_" + j.ToString("00"));
                        tmpCoeData.AddRange(temp);
                    }
                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show(LangMan[25016].Text + "\n\n" + ex.Message, MainDialogViewModel.EC_APPLICATION_TITLE,
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return false;
                }

                tmpBinaryCoeDataList.Add(tmpCoeData.ToArray());
            }

            if (tmpBinaryCoeDataList != null)
            {
                binaryCoeDataList = tmpBinaryCoeDataList;
                return true;
            }

            System.Windows.MessageBox.Show(LangMan[25016].Text, MainDialogViewModel.EC_APPLICATION_TITLE,
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            return false;
        }

        /// <summary>
        /// CoE項目のデータを確認する
        /// </summary>
        /// <param name="coeDataList"></param>
        /// <returns></returns>
        private bool CheckCoeData(EcResources.ObjectDictionaryList coeDataList)
        {
            // Collects the dictionary entries that setPdos will read and then checks the type and
            // range of each. Indices are written in decimal here: 6656 to 6659 are 0x1A00 to
            // 0x1A03, 5632 to 5635 are 0x1600 to 0x1603, 7187 is 0x1C13 and 7186 is 0x1C12, the
            // objects setPdos reads.
            List<EcResources.ObjectDictionaryList.TObjects> coeDataCheckItemList = new List<EcResources.ObjectDictionaryList.TObjects>();
            coeDataCheckItemList.Add(coeDataList[7218, 3]);
            coeDataCheckItemList.Add(coeDataList[7218, 1]);
            coeDataCheckItemList.Add(coeDataList[7187, 0]);
            coeDataCheckItemList.Add(coeDataList[7186, 0]);
            for (int i = 0; i < 4; i++)
            {
                // Each mapping object's count in sub-index 0 must be at most 32, and sub-indices 1
                // to count are collected. For example, 0x1A01 with sub 0 = 3 adds subs 1, 2 and 3.
                coeDataCheckItemList.Add(coeDataList[(ushort)(6656 + i), 0]);

                if (coeDataList[(ushort)(6656 + i), 0].settingValue != null)
                {
                    byte pdoNum = (byte)coeDataList[(ushort)(6656 + i), 0].settingValue;
                    if (pdoNum < 0 || pdoNum > 32)
                    {
                        return false;
                    }

                    //0x1A00～1A03の確認
                    for (int j = 0; j < pdoNum; j++)
                    {
                        coeDataCheckItemList.Add(coeDataList[(ushort)(6656 + i), (byte)(1 + j)]);
                    }
                }

                //0x1C13の確認
                var settingValue = coeDataList[7187, 0].settingValue;
                // The assignment object's sub-index 0 must have a value. When it is a byte greater
                // than i, sub-index i+1 is collected, so 7187 sub 0 = 2 adds sub 1 on the first
                // pass and sub 2 on the second.
                if (settingValue == null)
                {
                    return false;
                }

                if (settingValue.GetType() == typeof(byte))
                {

                    if ((byte)settingValue > i)
                    {
                        coeDataCheckItemList.Add(coeDataList[7187, (byte)(1 + i)]);
                    }
                }
            }

            for (int i = 0; i < 4; i++)
            {
                coeDataCheckItemList.Add(coeDataList[(ushort)(5632 + i), 0]);

                if (coeDataList[(ushort)(5632 + i), 0].settingValue != null)
                {
                    byte pdoNum = (byte)coeDataList[(ushort)(5632 + i), 0].settingValue;
                    if (pdoNum < 0 || pdoNum > 32)
                    {
                        return false;
                    }

                    for (int j = 0; j < pdoNum; j++)
                    {
                        coeDataCheckItemList.Add(coeDataList[(ushort)(5632 + i), (byte)(1 + j)]);
                    }
                }

                //0x1C12の確認
                var settingValue = coeDataList[7186, 0].settingValue;
                if (settingValue == null)
                {
                    return false;
                }

                if (settingValue.GetType() == typeof(byte))
                {

                    if ((byte)settingValue > i)
                    {
                        coeDataCheckItemList.Add(coeDataList[7186, (byte)(1 + i)]);
                    }
                }
            }

            // Any collected entry without a value fails the whole check.
            for (int i = 0; i < coeDataCheckItemList.Count; i++)
            {
                if (coeDataCheckItemList[i].settingValue == null)
                {
                    return false;
                }

                object settingValue = coeDataCheckItemList[i].settingValue;
                ushort index = coeDataCheckItemList[i].index;
                ushort subIndex = coeDataCheckItemList[i].subIndex;

                // Each entry must hold exactly the expected runtime type: ushort for 7218 sub 1,
                // uint for 7218 sub 3 and for mapping entries, byte for counts. Counts may be 0 to
                // 32 for mapping objects and 0 to 4 for 7187 and 7186. Assignment entries must
                // name a mapping object of the same direction, so 7187 sub 1 must be a ushort from
                // 6656 to 6659.
                if (index == 7218 && subIndex == 1)
                {
                    if (settingValue.GetType() != typeof(ushort) ||
                        ((ushort)settingValue < 0 || (ushort)settingValue > 65535))
                    {
                        return false;
                    }
                }
                else if (index == 7218 && subIndex == 3)
                {
                    if (settingValue.GetType() != typeof(uint) ||
                        ((uint)settingValue < 0 || (uint)settingValue > 4294967295))
                    {
                        return false;
                    }
                }
                else if ((index >= 6656 && index < 6660) && subIndex == 0)
                {
                    if (settingValue.GetType() != typeof(byte) ||
                        ((byte)settingValue < 0 || (byte)settingValue > 32))
                    {
                        return false;
                    }
                }
                else if ((index >= 6656 && index < 6660) && (subIndex >= 1 && subIndex < 33))
                {
                    if (settingValue.GetType() != typeof(uint) ||
                        ((uint)settingValue < 0 || (uint)settingValue > 4294967295))
                    {
                        return false;
                    }
                }
                else if (index == 7187 && subIndex == 0)
                {
                    if (settingValue.GetType() != typeof(byte) ||
                        ((byte)settingValue < 0 || (byte)settingValue > 4))
                    {
                        return false;
                    }
                }
                else if (index == 7187 && (subIndex >= 1 && subIndex < 4))
                {
                    if (settingValue.GetType() != typeof(ushort) ||
                        ((ushort)settingValue < 6656 || (ushort)settingValue >= 6660))
                    {
                        return false;
                    }
                }
                else if ((index >= 5632 && index < 5636) && subIndex == 0)
                {
                    if (settingValue.GetType() != typeof(byte) ||
                        ((byte)settingValue < 0 || (byte)settingValue > 32))
                    {
                        return false;
                    }
                }
                else if ((index >= 5632 && index < 5636) && (subIndex >= 1 && subIndex < 33))
                {
                    if (settingValue.GetType() != typeof(uint) ||
                        ((uint)settingValue < 0 || (uint)settingValue > 4294967295))
                    {
                        return false;
                    }
                }
                else if (index == 7186 && subIndex == 0)
                {
                    if (settingValue.GetType() != typeof(byte) ||
                        ((byte)settingValue < 0 || (byte)settingValue > 4))
                    {
                        return false;
                    }
                }
                else if (index == 7186 && (subIndex >= 1 && subIndex < 4))
                {
                    if (settingValue.GetType() != typeof(ushort) ||
                        ((ushort)settingValue < 5632 || (ushort)settingValue >= 5636))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Rewrites four PDOs of one direction from a CoE object dictionary. Inputs use mapping
        /// objects 0x1A00 to 0x1A03, assignment object 0x1C13 and sync manager 3; outputs use
        /// 0x1600 to 0x1603, 0x1C12 and sync manager 2. The slave needs at least four PDOs of that
        /// direction, each with at least one entry, because pdoList[i] and PdoEntries[0] are
        /// indexed directly.
        /// </summary>
        private void setPdos(EcResources.ObjectDictionaryList coeDataList, PdoType pdoType, EcSlave slave)
        {
            List<EcSlavePdo.Pdo> pdoList = null;
            int pdoLoopNum = 0;
            ushort pdoMainIndex = 0;
            byte pdoNumSubIndex = 0;
            byte pdoItemStartSubIndex = 0;
            ushort pdoMasterObjMainIndex = 0;
            byte pdoMasterObjNumSubIndex = 0;
            byte pdoMasterObjItemStartSubIndex = 0;
            uint pdoSmIndex = 0;
            if (pdoType == PdoType.Input)
            {
                pdoList = slave.PdosData.InputPdos.ToList();
                pdoLoopNum = 4;
                pdoMainIndex = 0x1A00;
                pdoNumSubIndex = 0x00;
                pdoItemStartSubIndex = 0x01;
                pdoMasterObjMainIndex = 0x1C13;
                pdoMasterObjNumSubIndex = 0x00;
                pdoMasterObjItemStartSubIndex = 0x01;
                pdoSmIndex = 3;
            }
            else
            {
                pdoList = slave.PdosData.OutputPdos.ToList();
                pdoLoopNum = 4;
                pdoMainIndex = 0x1600;
                pdoNumSubIndex = 0x00;
                pdoItemStartSubIndex = 0x01;
                pdoMasterObjMainIndex = 0x1C12;
                pdoMasterObjNumSubIndex = 0x00;
                pdoMasterObjItemStartSubIndex = 0x01;
                pdoSmIndex = 2;
            }

            //数分だけループ
            for (int i = 0; i < pdoLoopNum; i++)
            {
                // Works on a clone whose sync manager is cleared. It is set again only if the
                // assignment object lists this PDO.
                EcSlavePdo.Pdo tmpPdo = pdoList[i].Clone();
                tmpPdo.Sm = null;

                List<EcSlavePdo.PdoEntry> alEntries = new List<EcSlavePdo.PdoEntry>();
                {
                    //要素数
                    int itemNum = (int)Convert.ChangeType(coeDataList[(ushort)(pdoMainIndex + i),
                        pdoNumSubIndex].settingValue, typeof(int));

                    //数分だけループ
                    for (int j = 0; j < itemNum; j++)
                    {
                        EcSlavePdo.PdoEntry tmpEntry = tmpPdo.PdoEntries[0].Clone();

                        tmpEntry.EcPdoEntry = new EcEniEngine.EcInfoPdoEntry();

                        UInt16 targetMainIndex = (ushort)(pdoMainIndex + i);
                        byte targetSubIndex = (byte)(pdoItemStartSubIndex + j);

                        // A mapping entry packs index, sub-index and bit length into 32 bits.
                        // 0x60410010 gives index 0x6041, sub-index 0x00 and a length of 16 bits.
                        // The entry's name is then looked up in the same dictionary at that index
                        // and sub-index.
                        UInt32 parseValue = (uint)coeDataList[targetMainIndex, targetSubIndex].settingValue;
                        UInt32 tmpHValue = (UInt32)(parseValue >> 16);
                        UInt32 tmpLValue = (UInt32)(parseValue & 0xFFFF);
                        tmpEntry.Index = (uint)tmpHValue;
                        tmpEntry.Subindex = (uint)(tmpLValue >> 8);
                        tmpEntry.BitLen = (uint)(tmpLValue & 0x00FF);

                        tmpEntry.Name = coeDataList[(ushort)tmpEntry.Index, (byte)tmpEntry.Subindex.Value].name;

                        alEntries.Add(tmpEntry);
                    }
                }


                // Searches the assignment list for this PDO's index. For example, 0x1C13 sub 0 = 1
                // with sub 1 = 0x1A00 assigns only the first input PDO to sync manager 3.
                byte settingValue = (byte)coeDataList[pdoMasterObjMainIndex, pdoMasterObjNumSubIndex].settingValue;
                for (int j = 0; j < settingValue; j++)
                {
                    if ((ushort)coeDataList[pdoMasterObjMainIndex, 
                        (byte)(pdoMasterObjItemStartSubIndex + j)].settingValue ==
                        (ushort)(pdoMainIndex + i))
                    {
                        tmpPdo.Sm = pdoSmIndex;
                        break;
                    }
                }

                List<UInt32> errPdosList = new List<uint>();

                // Write receives the rebuilt entries together with a fresh error list for this
                // PDO.
                slave.PdosData.Write(tmpPdo, errPdosList, alEntries);
            }
        }
        #endregion

        #region Master Configuration

        /// <summary>
        /// Accepts only local bus coupler or remote configuration mode; any other mode shows text
        /// 327 and returns false.
        /// </summary>
        private bool VerifyNetworkSelection()
        {
            if (CurrentMode != EcDevice.MasterMode.ELocalBusCoupler &&
                CurrentMode != EcDevice.MasterMode.ERemoteConfiguration)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                    LangMan[327].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works only in local bus coupler or remote configuration mode. It connects when needed
        /// and disconnects afterwards only if it connected here. busScanned is true outside local
        /// mode and is passed to ConfigureMasterForPreopWithProgress as genPreopEni, so remote mode
        /// uses ConfigureMasterForGenPreopEni while local mode configures the master by generating
        /// a full ENI.
        /// </summary>
        public bool PdoOrMdpScan(EcSlave slave, bool pdoScan)
        {
            if (CurrentMode != EcDevice.MasterMode.ELocalBusCoupler &&
                CurrentMode != EcDevice.MasterMode.ERemoteConfiguration)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                    LangMan[327].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            bool connectedHere = false;
            if (!Device.Device.IsConnected)
            {
                if (!Connect())
                    return false;

                connectedHere = true;
            }

            bool result = false;
            bool wasCanceled = false;
            bool busScanned = !(CurrentMode == EcDevice.MasterMode.ELocalBusCoupler);

            if (ConfigureMasterForPreopWithProgress(busScanned))
            {
                if (pdoScan)
                {
                    if (!ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[1055].Text,
                        () => result = Device.Device.PdoScan(slave, busScanned), true))
                    {
                        wasCanceled = true;
                    }
                }
                else if (!ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[1063].Text,
                        () => result = Device.Device.ScanModulesAndUpdate(slave, busScanned), true))
                {
                    wasCanceled = true;
                }

                // Dependencies are updated only after a scan that finished and succeeded.
                if (!wasCanceled && result)
                {
                    Device.UpdateDependencies();
                }
            }

            if (connectedHere)
                Disconnect();

            // Text 5607 is shown only for failed scans in local mode that were not cancelled.
            // Other failures return false without a message.
            if (!result && !wasCanceled &&
                CurrentMode == EcDevice.MasterMode.ELocalBusCoupler && !busScanned)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                    LangMan[5607].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Configures the master in one of three ways: with ConfigureMasterForGenPreopEni, with the
        /// local ENI file in analyser mode, or by generating an ENI into memory and handing its
        /// bytes to the master, with the remote flag set in remote configuration mode.
        /// </summary>
        private EConfigureMasterError ConfigureMaster(bool genPreopEni)
        {
            if (genPreopEni)
            {
                if (!Device.Device.ConfigureMasterForGenPreopEni())
                    return EConfigureMasterError.EFailed;

                return EConfigureMasterError.ESuccess;
            }

            // analyser mode: the master runs the local ENI file chosen on the device tab
            if (ViewModelSettings.UseEcLyserMode)
                return ConfigureMasterWithLocalEniFile() ? EConfigureMasterError.ESuccess : EConfigureMasterError.EFailed;

            var eniStream = new MemoryStream();
            if (!Device.Device.GenerateEni(eniStream, false))
                return EConfigureMasterError.EGenEniFailed;

            // A new MemoryStream over ToArray starts at position 0, so the master reads the
            // generated data from its beginning.
            if (!Device.Device.ConfigureMaster(new MemoryStream(eniStream.ToArray()),
                CurrentMode == EcDevice.MasterMode.ERemoteConfiguration))
                return EConfigureMasterError.EFailed;

            return EConfigureMasterError.ESuccess;
        }

        /// <summary>
        /// Returns false when the file does not exist. The master is always configured with the
        /// remote flag set to false.
        /// </summary>
        private bool ConfigureMasterWithLocalEniFile()
        {
            if (!File.Exists(Device.Device.SettingsData.LocalEniFile))
                return false;

            byte[] eniData = File.ReadAllBytes(Device.Device.SettingsData.LocalEniFile);
            return Device.Device.ConfigureMaster(new MemoryStream(eniData), false);
        }

        /// <summary>
        /// The progress dialog here cannot be cancelled. result stays EFailed if ConfigureMaster
        /// never runs.
        /// </summary>
        private EConfigureMasterError ConfigureMasterWithProgress(bool genPreopEni)
        {
            EConfigureMasterError result = EConfigureMasterError.EFailed;

            ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[1056].Text,
                () => result = ConfigureMaster(genPreopEni), false);

            return result;
        }

        /// <summary>
        /// Below PreOperational the master is configured first and then verified; at PreOperational
        /// or above it is only verified. A failed configuration is logged as fatal with the last
        /// error text and code.
        /// </summary>
        private bool ConfigureMasterForPreopWithProgress(bool genPreopEni)
        {
            if (Device.Device.GetMasterStateNoCache() < EcEtherCatState.PreOperational)
            {
                if (ConfigureMasterWithProgress(genPreopEni) == EConfigureMasterError.ESuccess)
                    return Device.Device.VerifyMasterIsInPreop();

                Logger.LogMsg(LogLevel.EFatal, String.Format(
                    "ConfigureMasterForGenPreopEni(GenPreopENI) failed: {0} (ErrCode: 0x{1:X})",
                    Device.Device.LastErrorText, Device.Device.LastErrorCode));
                return false;
            }

            return Device.Device.VerifyMasterIsInPreop();
        }

        #endregion

        #region Slave Editing

        /// <summary>
        /// Append, paste and insert forward to RootSlaveVm, which holds the actual rules; here they
        /// only add the disposal and null checks.
        /// </summary>
        private bool CanAppend
        {
            get
            {
                if (isDisposing)
                    return false;

                return RootSlaveVm != null && RootSlaveVm.CanAppend;
            }
        }

        public void Append()
        {
            if (isDisposing)
                return;

            if (RootSlaveVm != null)
                RootSlaveVm.Append();
        }

        private bool CanPasteAppend
        {
            get
            {
                if (isDisposing)
                    return false;

                return RootSlaveVm != null && RootSlaveVm.CanPasteAppend;
            }
        }

        public void PasteAppend()
        {
            if (isDisposing)
                return;

            if (RootSlaveVm != null)
                RootSlaveVm.PasteAppend();
        }

        private bool CanInsert
        {
            get
            {
                if (isDisposing)
                    return false;

                return RootSlaveVm != null && RootSlaveVm.CanInsert;
            }
        }

        public void Insert()
        {
            if (RootSlaveVm != null)
                RootSlaveVm.Insert();
        }

        private bool CanRemove
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Device.Device is read before Dispose, which sets Device to null. The core device is
        /// cleaned up and removed from the I/O device list, the main tree is rebuilt, saving is
        /// re-evaluated and the first device selected, and this view model is disposed last.
        /// </summary>
        public void Remove()
        {
            var ioDevices = Device.Device.AppInstance.IoDevices;

            Device.Device.Cleanup();
            ioDevices.RemoveDevice(Device.Device);

            MainDialogVm.UpdateTreeView();
            MainDialogVm.CanSavePropertyChanged();
            MainDialogVm.SelectFirstDevice();

            Dispose();
        }

        #endregion

        #endregion

        #region NetworkChangeCallback

        /// <summary>
        /// Checks whether WinPcap (version 4 or newer) is installed.
        /// </summary>
        public static bool IsWinPcapInstalled()
        {
            // Looks for wpcap.dll in the system directory and accepts a copy whose file major
            // version is 4 or higher. Several enable checks call it on each evaluation, so every
            // evaluation touches the file system.
            foreach (string file in Directory.GetFiles(Environment.SystemDirectory, "wpcap.dll"))
            {
                if (System.Diagnostics.FileVersionInfo.GetVersionInfo(file).FileMajorPart >= 4)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Called when an network address changed is detected.
        /// </summary>
        private void NetworkChangedCallback(object sender, EventArgs e)
        {
            // Network address events can arrive on another thread. The handler calls itself again
            // on the icon's dispatcher, so the property changes are raised on that dispatcher's
            // thread.
            if (Icon != null && Icon.Dispatcher != null && !Icon.Dispatcher.CheckAccess())
            {
                Icon.Dispatcher.Invoke(new NetworkAddressChangedEventHandler(NetworkChangedCallback), sender, e);
                return;
            }

            // While connected, the adapter list is read again at once, and nothing is announced if
            // that fails. While disconnected, the list is only marked dirty before the change is
            // announced.
            if (Device.Device != null)
            {
                if (Device.Device.IsConnected)
                {
                    if (!Device.Device.UpdateNetworkAdapterList(false))
                        return;
                }
                else
                {
                    Device.Device.NetworkAdapterListIsDirty = true;
                }

                OnPropertyChanged("NetworkAdapters");
                OnPropertyChanged("SelectedNetworkAdapter");
            }
        }
        #endregion

        #region Device Handling

        /// <summary>
        /// Called when [device changed].
        /// </summary>
        public void GenericNotificationHandler(NotificationCode code,
            object data, string[] msgs)
        {
            // Runs for every device notification. In configuration mode it keeps plug-in
            // dependencies and custom properties current and moves the tree selection to the item
            // a change affected. In diagnosis mode it refreshes state icons and handles
            // invalid-state and bus-scan signals. In every mode the notification ends up at each
            // sub view model and at the root slave.
            if (MainDialogVm == null)
                return;

            if (MainDialogVm.CurrOpMode == OperationMode.EConfig)
            {
                if (code == NotificationCode.UpdatedEniStructure)
                {
                    MainDialogVm.PluginManager.OnVerifyDependencies(Device.Device);
                }

                if (code == NotificationCode.UpdatedDeviceState &&
                    data is List<EcSlave>)
                {
                    MainDialogVm.PluginManager.EditCustomProperties(Device.Device, true);
                }

                if (code == NotificationCode.AddedSlave)
                {
                    UpdateChildren();
                }

                if (code == NotificationCode.AddRemoveSlavesCompleted)
                {
                    MainDialogVm.SelectedTreeNode = this;
                }

                // After a PDO is added, the view model of the first slave in the data is selected.
                if (code == NotificationCode.AddedPdo)
                {
                    List<EcSlave> slaveList = data as List<EcSlave>;
                    if (slaveList != null && slaveList.Count > 0)
                    {
                        var slaveVm = FindViewModel(slaveList.First());
                        if (slaveVm != null)
                        {
                            MainDialogVm.SelectedTreeNode = slaveVm;
                        }
                    }
                }

                // After a PDO is removed, the selection moves to the parent of the first slave, or
                // to this device node when that slave has no parent or its parent is the root
                // slave.
                if (code == NotificationCode.RemovedPdo)
                {
                    List<EcSlave> slaveList = data as List<EcSlave>;
                    if (slaveList != null && slaveList.Count > 0)
                    {
                        if (slaveList[0].Parent != null && !slaveList[0].Parent.IsRootSlave)
                        {
                            SlaveViewModel slaveVm = FindViewModel(slaveList[0].Parent);
                            if (slaveVm != null)
                            {
                                MainDialogVm.SelectedTreeNode = slaveVm;
                            }
                        }
                        else
                        {
                            MainDialogVm.SelectedTreeNode = this;
                        }
                    }
                }

                if (code == NotificationCode.AddedMdpSlot ||
                    code == NotificationCode.ResetMdpSlot)
                {
                    // Slot events move the selection only while a slot node is currently selected.
                    EcMdpSlotEntry mdpEntry = data as EcMdpSlotEntry;
                    if (mdpEntry != null &&
                        MainDialogVm.SelectedTreeNode is MdpSlotViewModel)
                    {
                        EcSlaveMdp.Slot slot = mdpEntry.Slave.MdpData.FindSlot(mdpEntry.SlotNr);
                        if (slot != null)
                        {
                            var slaveVm = FindViewModel(slot);
                            if (slaveVm != null)
                            {
                                MainDialogVm.SelectedTreeNode = slaveVm;
                            }
                        }
                    }
                }

                if (code == NotificationCode.AddedDfdSlot ||
                    code == NotificationCode.RemovedMdpSlot)
                {
                    EcMdpSlotEntry mdpEntry = data as EcMdpSlotEntry;
                    if (mdpEntry != null &&
                        MainDialogVm.SelectedTreeNode is MdpSlotViewModel)
                    {
                        EcSlaveMdp.Slot slot = mdpEntry.Slave.MdpData.FindSlot(mdpEntry.SlotNr);
                        if (slot != null)
                        {
                            // Selects the slot before the affected one. For a slot at position 3,
                            // that is Children[2] under the slot's parent view model. When the
                            // affected slot is the first one (slotIndex -1), the owning slave's
                            // node is selected instead.
                            int slotIndex = (mdpEntry.Slave.MdpData.Slots.IndexOf(slot)) - 1;
                            if (slotIndex != -1)
                            {
                                var slaveVm = FindViewModel(mdpEntry.Slave.MdpData.Slots[slotIndex]);
                                if (slaveVm != null)
                                {
                                    MainDialogVm.SelectedTreeNode = ((slotIndex) >= 0) ? slaveVm.ParentVm.Children[slotIndex] : slaveVm.ParentVm;
                                }
                            }
                            else
                            {
                                var slaveVm = FindViewModel(slot.Parent.Slave);
                                if (slaveVm != null)
                                {
                                    MainDialogVm.SelectedTreeNode = slaveVm;
                                }
                            }
                        }
                    }
                }

                // Update dialogs
                if (code == NotificationCode.AddRemoveSlavesCompleted ||
                    code == NotificationCode.AddedSlave ||
                    code == NotificationCode.AddedPdo ||
                    code == NotificationCode.RemovedPdo ||
                    code == NotificationCode.RemovedSlave ||
                    code == NotificationCode.AddedMdpSlot ||
                    code == NotificationCode.AddedDfdSlot ||
                    code == NotificationCode.ResetMdpSlot ||
                    code == NotificationCode.RemovedMdpSlot ||
                    code == NotificationCode.AddedDfdItem ||
                    code == NotificationCode.RemovedDfdItem
                    )
                {
                    // Custom properties are edited again with false for every structural change in
                    // this list; the UpdatedDeviceState case above passes true.
                    MainDialogVm.PluginManager.EditCustomProperties(Device.Device, false);
                }
            }

            if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                if (code == NotificationCode.UpdateMasterState ||
                    code == NotificationCode.UpdateSlaveState ||
                    code == NotificationCode.UpdatePortState)
                {
                    // UpdateChildrenState assigns icons, so it runs only once the icon has a
                    // dispatcher.
                    if (Icon != null && Icon.Dispatcher != null)
                    {
                        UpdateChildrenState();
                    }
                }

                // Ignored while the master unit is still initialising. Otherwise the user sees
                // text 1054 and the application returns to configuration mode.
                if (code == NotificationCode.SetDeviceToInvalidState &&
                    Device.State != EcMasterUnitState.EInitialising)
                {
                    ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                        LangMan[1054].Text,
                        EcDefaultSettings.ProductName, MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);

                    // revert to configuration mode
                    MainDialogVm.SetMode(OperationMode.EConfig);
                }

                if (code == NotificationCode.SignalJapanCfgBusScan)
                {
                    // Initialises the cache, then runs ScanWithProgress with scanBus false and
                    // rasIsConfigured true, and finally forces a refresh of the main dialog.
                    EcViewModel.DialogsVM.ProgressDialogViewModelHelper.Show(MainDialogVm,
                        LangMan[1059].Text,
                        () => Device.Device.InitCache(),
                        false);
                    ScanWithProgress(false, true, false);

                    MainDialogVm.ForceRefresh(false);
                }

                if (code == NotificationCode.UpdatedDeviceState ||
                    code == NotificationCode.AddedSlave)
                {
                    // Dependencies are verified both before and after the plug-ins edit the custom
                    // properties.
                    Device.VerifyUpdateDependencies();
                    MainDialogVm.PluginManager.EditCustomProperties(Device.Device, true);

                    Device.VerifyUpdateDependencies();
                }
            }

            foreach (var viewModel in ViewModels)
                viewModel.Value.OnGenericDeviceNotification(code, data, msgs);

            RootSlaveVm.NotifyGenericDeviceNotification(code, data, msgs);
        }

        /// <summary>
        /// The device icon follows the state reported by the "General" sub view model. Any state
        /// other than PreOperational, SafeOperational and Operational uses the init icon. In
        /// diagnosis mode the text takes the warning colour when the core device reports a bus
        /// mismatch. The topology view and every descendant's state are refreshed afterwards.
        /// </summary>
        public void UpdateChildrenState()
        {
            BitmapImage icon;

            if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                switch (((DiagGeneralViewModel)ViewModels["General"]).CurrentStateAsEnum)
                {
                    case EcEtherCatState.PreOperational:
                        icon = DIAG_DEVICE_PRE_OP_ICON;
                        break;
                    case EcEtherCatState.SafeOperational:
                        icon = DIAG_DEVICE_SAFE_OP_ICON;
                        break;
                    case EcEtherCatState.Operational:
                        icon = DIAG_DEVICE_OP_ICON;
                        break;
                    default:
                        icon = DIAG_DEVICE_INIT_ICON;
                        break;
                }
            }
            else
            {
                icon = DEFAULT_IMG;
            }

            Icon = icon;
            ImageData = ImageData;
            TextColor = (MainDialogVm.CurrOpMode == OperationMode.EDiagnose) ?
                (Device.Device.IsBusMisMatch) ? DIAG_DEVICE_WARN_COLOR : DIAG_DEVICE_DEFAULT_COLOR : DIAG_DEVICE_DEFAULT_COLOR;

            MainDialogVm.UpdateTopologyView(this, true);
            UpdateChildrenState(this);
        }

        /// <summary>
        /// Depth-first: each node updates its own state before its children do.
        /// </summary>
        public void UpdateChildrenState(TreeViewSubItemViewModel slave)
        {
            slave.UpdateSlaveState();

            foreach (TreeViewSubItemViewModel child in slave.Children)
            {
                UpdateChildrenState(child);
            }
        }
        #endregion

        #region ContextMenu

        /// <summary>
        /// Both builders only append, so the templates must be empty before a call.
        /// UpdateContextMenus clears them first; the constructor starts with empty templates.
        /// </summary>
        private void BuildContextMenu()
        {
            BuildCfgModeContextMenu();
            BuildDiagModeContextMenu();
        }

        /// <summary>
        /// Rebuilds the configuration and diagnosis context menus, whose entries depend on state that
        /// changes after construction (plug-in menu entries, the EniBuilder and ESI2C export switches,
        /// the clipboard), and shows the menu of the current operation mode again.
        /// </summary>
        /// <param name="propertyName">Property to announce afterwards; empty announces all of them.</param>
        public void UpdateContextMenus(string propertyName)
        {
            _CFG_CONTEXT_MENU.MenuItems.Clear();
            _DIAG_CONTEXT_MENU.MenuItems.Clear();

            BuildContextMenu();
            OnOperationModeSwitch(MainDialogVm.CurrOpMode);
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Creates fresh items on each call. The submenu's OpenCommand runs ToggleCfgExpertMenu,
        /// which shows or hides the submenu and its separator together.
        /// </summary>
        private void BuildCfgExpertMenu()
        {
            n_cfgExpertMenuSeparator = new MenuItemViewModel
            {
                IsSeperator = true
            };

            n_cfgExpertMenu = new MenuItemViewModel
            {
                FallbackText = "Expert",
                LanguageId = 240,
                MenuIconFromRessources = "bug.png",
                MenuItems =
                {
                    new MenuItemViewModel
                    {
                        FallbackText = "Export ENI (Compressed)",
                        MenuIconFromRessources = "export.png",
                        Command = ExportEniCompressedCommand
                    },
                    new MenuItemViewModel
                    {
                        FallbackText = "Add all slaves",
                        MenuIconFromRessources = "append.png",
                        Command = AddAllSlavesCommand
                    }
                },
                OpenCommand = new RelayCommand((param) => this.ToggleCfgExpertMenu())
            };

            _CFG_CONTEXT_MENU.MenuItems.Add(n_cfgExpertMenuSeparator);
            _CFG_CONTEXT_MENU.MenuItems.Add(n_cfgExpertMenu);
        }

        /// <summary>
        /// Built-in diagnosis entries come first; the plug-in manager can then add its own entries
        /// to the same template.
        /// </summary>
        private void BuildDiagModeContextMenu()
        {
            _DIAG_CONTEXT_MENU.MenuItems.Add(new MenuItemViewModel
            {
                FallbackText = "Clear Error Counters",
                LanguageId = 52,
                Command = ClearErrorCountersCommand
            });
            _DIAG_CONTEXT_MENU.MenuItems.Add(new MenuItemViewModel { FallbackText = "Show Master Diff", Command = ShowMasterDiffCommand });
            n_diagPerfMonitoringMenu.FallbackText = "Performance Monitoring";
            n_diagPerfMonitoringMenu.IsCheckable = true;
            n_diagPerfMonitoringMenu.Command = EnablePerfMonitoringCommand;
            _DIAG_CONTEXT_MENU.MenuItems.Add(n_diagPerfMonitoringMenu);

            MainDialogVm.PluginManager.UpdateMenu(
                EcViewPlugin.EcViewPluginBase.EMenuType.EDiagDevice, _DIAG_CONTEXT_MENU);
        }

        /// <summary>
        /// Entries are added in a fixed order. Plug-in entries come last, after the expert submenu.
        /// </summary>
        private void BuildCfgModeContextMenu()
        {
            var entries = _CFG_CONTEXT_MENU.MenuItems;

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Scan EtherCAT Bus",
                LanguageId = 200,
                MenuIconFromRessources = "scan.png",
                Command = ScanCommand
            });

            entries.Add(MenuItemViewModel.Separator);

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Append Slave",
                LanguageId = 201,
                MenuIconFromRessources = "append.png",
                Command = AppendCommand
            });

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Insert Slave",
                LanguageId = 202,
                MenuIconFromRessources = "insert.png",
                Command = InsertCommand
            });

            entries.Add(MenuItemViewModel.Separator);

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Paste Append Slave",
                LanguageId = 215,
                MenuIconFromRessources = "new.png",
                Command = Paste2Command
            });

            entries.Add(MenuItemViewModel.Separator);

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Export ENI",
                LanguageId = 204,
                MenuIconFromRessources = "export.png",
                Command = GenerateEniCommand
            });

            // The EniBuilder and ESI2C exports are added only when Root is set and the matching
            // MainDialogVm switch is on.
            if (Root != null)
            {
                if (MainDialogVm.EnableEniBuilderSupport || MainDialogVm.EnableEsi2CSupport)
                {
                    if (MainDialogVm.EnableEniBuilderSupport)
                    {
                        entries.Add(new MenuItemViewModel
                        {
                            FallbackText = "Export EniBuilder Configuration",
                            LanguageId = 206,
                            MenuIconFromRessources = "export.png",
                            Command = ExportEniBuilderConfigCommand
                        });
                    }

                    if (MainDialogVm.EnableEsi2CSupport)
                    {
                        entries.Add(new MenuItemViewModel
                        {
                            FallbackText = "Export ESI2C C-Header",
                            LanguageId = 247,
                            MenuIconFromRessources = "export.png",
                            Command = ExportEsi2CHeaderCommand
                        });
                    }
                }
            }

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Import ENI",
                LanguageId = 245,
                MenuIconFromRessources = "open.png",
                Command = ImportEniCommand
            });

            entries.Add(MenuItemViewModel.Separator);
            entries.Add(new MenuItemViewModel { FallbackText = "Change Master Unit", Command = ChangeMasterUnitCommand });
            entries.Add(new MenuItemViewModel { FallbackText = "Reset ESI Data", Command = ResetEsiDataCommand });
            entries.Add(new MenuItemViewModel { FallbackText = "Remove Master", MenuIconFromRessources = "remove.png", Command = RemoveCommand });
            BuildCfgExpertMenu();

            this.MainDialogVm.PluginManager.UpdateMenu(
                EcViewPlugin.EcViewPluginBase.EMenuType.EConfigDevice, _CFG_CONTEXT_MENU);
        }

        /// <summary>
        /// After the expert items are set, the whole context menu is collapsed when none of its
        /// entries is visible.
        /// </summary>
        private void ToggleCfgExpertMenu()
        {
            bool isExpertModeOn = MainDialogVm.IsExpertModeOn;

            n_cfgExpertMenu.Visibility = isExpertModeOn ? Visibility.Visible : Visibility.Collapsed;
            n_cfgExpertMenuSeparator.Visibility = n_cfgExpertMenu.Visibility;

            ContextMenu.Visibility = ContextMenu.MenuItems.Any(menuItem =>
                menuItem.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Children

        /// <summary>
        /// Rebuilds the direct children from the device's flat or classic slave tree. Existing view
        /// models, found through GetViewModelMapping, are reused, so their state is kept. For the
        /// top master, axis numbers and display names are saved by SlaveName before clearing and
        /// restored afterwards; SlaveName must be unique among the children, because Dictionary.Add
        /// throws on a repeated key.
        /// </summary>
        public void UpdateChildren(bool onChangeTreeStyle = false)
        {
            Device.VerifyUpdateDependencies();
            Dictionary<EcSlave, SlaveViewModel> myViewModel = this.GetViewModelMapping();

            Dictionary<string, int> axisNoDic = null;
            Dictionary<string, string> dispSlaveNames = null;
            if (this.MainDialogVm.TopMaster == this)
            {
                axisNoDic = new Dictionary<string, int>();
                dispSlaveNames = new Dictionary<string, string>();

                for (int i = 0; i < this.Children.Count; i++)
                {
                    var tmp = ((SlaveViewModel)this.Children[i]);
                    axisNoDic.Add(tmp.SlaveName, tmp.AxisNo);
                    dispSlaveNames.Add(tmp.SlaveName, tmp.DispSlaveName);
                }
            }

            Children.Clear();

            var root = (TreeStyle == ETreeStyle.EFlatMode) ?
                Device.SlavesAsFlatView :
                Device.SlavesAsClassicView;

            int num = 0;
            foreach (SlaveTreeNode node in root.Children)
            {
                SlaveViewModel slave;

                EcSlave tmpS = node.Slave;
                // A new slave gets an MDP view model when it supports the mailbox gateway feature
                // and a plain slave view model otherwise. Update then refreshes either kind from
                // its node.
                if (myViewModel == null || !myViewModel.ContainsKey(tmpS))
                {
                    slave = tmpS.IsSupported(EcSlave.EFeature.EMailboxGateway) ?
                        MdpSlaveViewModel.Create(node, this) :
                        SlaveViewModel.Create(node, this);
                }
                else
                {
                    slave = myViewModel[tmpS];
                }

                slave.Update(node, this, myViewModel);

                // Only the first top-level child is expanded.
                if (num == 0)
                    slave.IsExpanded = true;

                this.Children.Add(slave);

                num++;
            }

            if (axisNoDic != null && dispSlaveNames != null)
            {
                for (int i = 0; i < this.Children.Count; i++)
                {
                    var tmp = ((SlaveViewModel)this.Children[i]);

                    if (axisNoDic.Keys.ToList().Contains(tmp.SlaveName))
                    {
                        // slaveNameを上書きしとかないと、PortNameにAxisNumが反映されないので注意。
                        tmp.AxisNo = axisNoDic[tmp.SlaveName];
                        tmp.DispSlaveName = dispSlaveNames[tmp.SlaveName];
                        tmp.RaisePortNameChanged();
                    }
                    else
                    {
                        // A slave without a saved entry counts as new only while MainDialogVm
                        // flags a slave creation. It gets an empty axis number, and an
                        // isLorvolinA5B_A6B slave that has a "Dc" view model is switched to "DC
                        // SYNC0", with MasterCycleTimeInCMI as its shift time and cycle time.
                        if (MainDialogVm.IsDuringCreateNewSlave == true)
                        {
                            MainDialogVm.SetEmptyAxisNoToSlave(tmp);
                            if (EcFuncs.isLorvolinA5B_A6B(tmp.Slave.VendorId, tmp.Slave.ProductCode))
                            {
                                // In case of update by refresh button
                                if (tmp.ViewModels != null && tmp.ViewModels.ContainsKey("Dc") )
                                {
                                    var SyncOpMode = tmp.Slave.DcData.OpModes.FirstOrDefault(x => x.Name == "DC SYNC0");
                                    if (SyncOpMode != null)
                                    {
                                        // DcData is written both before and after the new settings
                                        // are assigned.
                                        tmp.Slave.DcData.Write();

                                        tmp.Slave.DcData.Settings.OpMode = SyncOpMode;
                                        tmp.Slave.DcData.Settings.ShiftTime0 = Convert.ToInt32(MainDialogVm.MasterCycleTimeInCMI);
                                        tmp.Slave.DcData.Settings.UseSyncUnits = true;
                                        tmp.Slave.DcData.Settings.UseSyncUnit0 = true;

                                        tmp.Slave.DcData.Settings.CycleTime0UserDef = MainDialogVm.MasterCycleTimeInCMI;
                                        tmp.Slave.DcData.Write();
                                    }
                                }

                            }
                        }
                    }
                }
            }

            // The creation flag is cleared on every call, so only the first rebuild after a
            // creation applies the defaults above.
            MainDialogVm.IsDuringCreateNewSlave = false;

            // A caller passing true, as the tree-style setter does, skips the topology refresh.
            // The status bar is refreshed in every case.
            if (!onChangeTreeStyle)
                MainDialogVm.UpdateTopologyView();

            MainDialogVm.UpdateStatusBar();
        }

        #endregion

        #region Methods/Commands

        #region EniMenu

        #region GenEni

        /// <summary>
        /// Writes the ENI uncompressed and without a .nam file.
        /// </summary>
        public bool GenerateOnlyEni(string filename)
        {
            return GenerateEni(filename, false, false);
        }

        /// <summary>
        /// Creates or truncates the file, optionally writes a name file next to it (out.xml gets
        /// out.xml.nam), and generates into it. During generation the core device name is the unit
        /// description. The finally block restores MasterName and closes the stream on every path,
        /// including exceptions, which are logged and give false.
        /// </summary>
        public bool GenerateEni(string filename, bool compress = false, bool isCreateNam = true)
        {
            Stream outStream = null;
            try
            {
                outStream = File.Open(filename, FileMode.Create, FileAccess.Write);
                if (isCreateNam)
                {
                    MainDialogVm.CreateNameFile(filename + ".nam");
                }

                Device.Device.Name = Device.Emi.Description;
                return GenerateEni(outStream, filename, compress);
            }
            catch (Exception e)
            {
                Logger.LogMsg(LogMsg.EEniFileAccessFailed, e.Message);
                return false;
            }
            finally
            {
                Device.Device.Name = MainDialogVm.MasterName;

                if (outStream != null)
                    outStream.Close();
            }
        }

        /// <summary>
        /// Verifies dependencies first so the error-state count is current. Any positive count
        /// blocks the export with text 344.
        /// </summary>
        public bool CheckErrorStates()
        {
            Device.VerifyUpdateDependencies();

            if (Device.Device.ConfigDevice.ErrorStates.Get() > 0)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                    LangMan[344].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs success or failure under the given name. The stream is left open for the caller.
        /// </summary>
        public bool GenerateEni(Stream outStream, string eniName, bool compress = false)
        {
            if (Device.Device.GenerateEni(outStream, compress))
            {
                Logger.LogMsg(LogMsg.EEniGenerated, eniName);
                return true;
            }

            Logger.LogMsg(LogMsg.EEniGenerationFailed, eniName);
            return false;
        }

        /// <summary>
        /// Needs a GUI device, a core device and at least one child node.
        /// </summary>
        public bool CanGenerateEni
        {
            get
            {
                if (Device == null || (Device.Device == null))
                    return false;

                if (Children == null || (Children.Count == 0))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// CheckDuplicateSlaveDataShowMessage returns true when it found duplicates, and then no
        /// export takes place.
        /// </summary>
        public void CheckBeforeGenerateEni(bool compress = false)
        {
            if (this.MainDialogVm.CheckDuplicateSlaveDataShowMessage())
                return;

            this.GenerateEni(compress);
        }

        /// <summary>
        /// Proposes a file name from the last ENI written or, before the first export, from the
        /// project file; the default is "eni". A project file line1.abc proposes line1.xml, or
        /// line1.xml.gz when compressed. A successful save records the path and writes the
        /// accompanying NAD file. The device name is restored to MasterName on every exit.
        /// </summary>
        public void GenerateEni(bool compress = false)
        {
            string eniFileName = "eni";
            //Sets the Description
            Device.Device.Name = Device.Emi.Description;

            if (string.IsNullOrEmpty(n_lastEniFileName))
            {
                var currentFilename = this.MainDialogVm.IoDevicesVm.CurrentFilename;
                if (!string.IsNullOrEmpty(currentFilename))
                {
                    eniFileName = Path.GetFileNameWithoutExtension(currentFilename);
                }
            }
            else
            {
                eniFileName = Path.GetFileNameWithoutExtension(n_lastEniFileName);
            }

            if (!CheckErrorStates())
            {
                Device.Device.Name = MainDialogVm.MasterName;
                return;
            }

            var saveFileDialog = new SaveFileDialogViewModel
                                            {
                                                FileName = compress ? eniFileName + ".xml.gz" : eniFileName + ".xml",
                                                Filter = String.Format(LangMan[342].Text, compress ? "xml.gz" : "xml"),
                                                Title = LangMan[343].Text
                                            };

            bool result = ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(MainDialogVm, saveFileDialog);

            if (result && GenerateEni(saveFileDialog.FileName, compress))
            {
                n_lastEniFileName = saveFileDialog.FileName;
                MainDialogVm.SaveEcNadFile(saveFileDialog.FileName);
            }

            //Sets the Description
            Device.Device.Name = MainDialogVm.MasterName;
        }

        #endregion

        #region ExportEniBuilderConfig

        public bool CanExportEniBuilderConfig
        {
            get
            {
                if (Device.Device == null)
                    return false;

                if (Children == null || (Children.Count == 0))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Checks the error states before the save dialog appears. The generator then writes
        /// straight to the chosen path.
        /// </summary>
        public void ExportEniBuilderConfig()
        {
            var saveFileDialog = new SaveFileDialogViewModel
            {
                FileName = "enibuilder.xml",
                Filter = "EniBuilder Configuration (*.xml)|*.xml",
                Title = LangMan[206].Text
            };

            if (!CheckErrorStates())
                return;

            if (!ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(MainDialogVm, saveFileDialog))
                return;

            EcCore.EcEniEngineConfigGenerator.Generate(Device.Device, saveFileDialog.FileName);
        }

        #endregion

        #region ExportEsi2CHeader

        public bool CanExportEsi2CHeader
        {
            get
            {
                if (Device.Device == null)
                    return false;

                if (Children == null || (Children.Count == 0))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Same flow as the EniBuilder export, writing a C header through EcEsiToCGenerator.
        /// </summary>
        public void ExportEsi2CHeader()
        {
            var saveFileDialog = new SaveFileDialogViewModel
            {
                FileName = "esi.h",
                Filter = "ESI2C C-Header (*.h)|*.h",
                Title = LangMan[247].Text
            };

            if (!CheckErrorStates())
                return;

            if (!ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(MainDialogVm, saveFileDialog))
                return;

            EcCore.EcEsiToCGenerator.Generate(Device.Device, saveFileDialog.FileName);
        }

        #endregion

        #region ImportEni

        public bool CanImportEni
        {
            get
            {
                if (MainDialogVm == null)
                    return false;

                return MainDialogVm.CurrOpMode == OperationMode.EConfig;
            }
        }

        /// <summary>
        /// Replacing existing slaves needs a Yes to text 5620. The import runs in a progress dialog
        /// that cannot be cancelled, and a failure shows MainDialogVm.LastErrorMessage. After
        /// success the tree is rebuilt, the .nam and NAD files next to the ENI are loaded, the cut
        /// clipboard is cleared, revision checks are reset and the first device is selected.
        /// </summary>
        public void ImportEni()
        {
            IDialogService dialogService = ServiceLocator.Resolve<IDialogService>();

            if (Device.Device.Slaves.Count > 0)
            {
                if (dialogService.ShowMessageBox(MainDialogVm,
                    LangMan[5620].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.YesNo, MessageBoxImage.Question)
                    != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            var openFileDialog = new OpenFileDialogViewModel
            {
                FileName = "eni.xml",
                Filter = String.Format(LangMan[342].Text, "xml"),
                Title = LangMan[5613].Text
            };

            if (!dialogService.ShowOpenFileDialog(MainDialogVm, openFileDialog))
                return;

            bool imported = false;
            ProgressDialogViewModelHelper
                .Show(MainDialogVm, LangMan[5621].Text,
                () => imported = Device.Device.ImportEni(openFileDialog.FileName), false);

            if (!imported)
            {
                dialogService.ShowMessageBox(MainDialogVm, MainDialogVm.LastErrorMessage,
                    EcDefaultSettings.ProductName, MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                return;
            }

            UpdateChildren();

            // After the .nam file next to the ENI has been loaded, MainDialogVm's master name and
            // description are copied to the top master.
            MainDialogVm.LoadNameFile(openFileDialog.FileName + ".nam");
            MainDialogVm.TopMaster.DispDeviceName = MainDialogVm.MasterName;
            MainDialogVm.TopMaster.Device.Emi.Description = MainDialogVm.MasterDescription;


            MainDialogVm.LoadEcNadFile(openFileDialog.FileName);

            SlaveViewModel.EcClipboard.ClearCutClipboard();

            MainDialogVm.InitAllRevCheck();
            MainDialogVm.SelectFirstDevice();
        }

        /// <summary>
        /// Imports without loading a .nam file. Configure uses it for the ENI fetched from the
        /// unit.
        /// </summary>
        public bool ImportOnlyEni(string filePath, out string errorMessage)
        {
            return ImportEni(filePath, out errorMessage, false);
        }

        /// <summary>
        /// Non-interactive variant: no confirmation, no progress dialog, no NAD file and no
        /// selection change. On failure errorMessage holds MainDialogVm.LastErrorMessage and
        /// nothing else has changed.
        /// </summary>
        public bool ImportEni(string filePath, out string errorMessage, bool isLoadNAM = true)
        {
            bool retVal = false;
            errorMessage = String.Empty;
            retVal = Device.Device.ImportEni(filePath);
            if (!retVal)
            {
                errorMessage = MainDialogVm.LastErrorMessage;
                return retVal;
            }

            UpdateChildren();

            SlaveViewModel.EcClipboard.ClearCutClipboard();

            if (isLoadNAM)
            {
                MainDialogVm.LoadNameFile(filePath + ".nam");
            }
            MainDialogVm.TopMaster.DispDeviceName = MainDialogVm.MasterName;
            MainDialogVm.TopMaster.Device.Emi.Description = MainDialogVm.MasterDescription;

            return retVal;
        }

        #endregion

        #region ExportCompressed

        private bool CanExportEniCompressed
        {
            get
            {
                return true;
            }
        }

        public void ExportEniCompressed()
        {
            GenerateEni(true);
        }

        #endregion

        #region AddAllSlaves

        private bool CanAddAllSlaves
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Runs the build in a cancellable progress dialog. Dependencies are then updated and
        /// verified and the tree refreshed, whether or not the build was cancelled.
        /// </summary>
        public void AddAllSlaves()
        {
            ProgressDialogViewModelHelper.Show(MainDialogVm,
                "Adding all slaves from ESI cache ...",
                AddAllSlavesInternal,
                true);

            Device.UpdateDependencies();
            Device.VerifyUpdateDependencies();

            MainDialogVm.UpdateTreeView();
        }

        /// <summary>
        /// Builds a test tree from the ESI cache. The chain on the root's ECATVP port is detached,
        /// slaves are created for the device rows of vendor id 2, and each is connected to the
        /// first placed slave that has a compatible free port. The progress range counts every
        /// cached device, with one step per processed row, and a cancelled step stops reading that
        /// vendor's rows.
        /// </summary>
        private void AddAllSlavesInternal()
        {
            EcBaseProgress currentProgress = EcBaseProgress.Current;
            EcEniEngine.EcEsiManager cacheManager = EcEniEngine.EcEsiManager.Create(Device.Device.ConfigDevice.EniEngine);

            if (currentProgress != null)
                currentProgress.UseProgress(0, cacheManager.GetAllDevices().Length);

            var firstPort = Device.Device.RootSlave.Ports.FirstOrDefault((port) => port.Name == EcSlave.SlavePort.PortName.ECATVP);
            if (firstPort == null)
                return;

            firstPort.ConnectedSlave = null;

            List<EcSlave> scannedSlavesList = new List<EcSlave>();

            int lpCommProgress = 0;

            foreach (var vendorRow in cacheManager.GetAllVendors())
            {
                var slavesBanks = new List<EcSlave>();
                var slavesCoE = new List<EcSlave>();

                // Only vendor id 2 is processed. Rows of other vendors advance neither the tree
                // nor the progress.
                if (vendorRow.Id == 2)
                {
                    var devices = cacheManager.GetDevicesByVendorId(vendorRow.Id);
                    foreach (var deviceRow in devices)
                    {
                        // Skip groups
                        if (deviceRow.ProductCode == 0)
                        {
                            if (currentProgress != null)
                                if (!currentProgress.SetProgress(lpCommProgress++))
                                    break;
                            continue;
                        }

                        EcSlave slave = Device.Device.CreateSlave(deviceRow.VendorId,
                            deviceRow.ProductCode, deviceRow.RevisionNo);

                        // Safety slaves and slaves without an input port are skipped. When a slave
                        // has an output port of type Ebus, an Ebus input puts it in slavesCoE and
                        // a MailboxCoE input in slavesBanks; without such an output port every
                        // slave goes to slavesBanks.
                        if (slave != null && !slave.IsSafetySlave)
                        {
                            var port = slave.Ports.FirstOrDefault(
                                (p) => !p.IsOutput);

                            if (port != null)
                            {
                                var en = slave.Ports.FirstOrDefault((p) => p.IsOutput &&
                                    p.Type == EcSlave.SlavePort.PortType.Ebus);

                                if (en != null)
                                {
                                    if (port.Type == EcSlave.SlavePort.PortType.Ebus)
                                        slavesCoE.Add(slave);
                                    else if (port.Type == EcSlave.SlavePort.PortType.MailboxCoE)
                                        slavesBanks.Add(slave);
                                }
                                else
                                {
                                    slavesBanks.Add(slave);
                                }
                            }
                        }

                        if (currentProgress != null)
                            if (!currentProgress.SetProgress(lpCommProgress++))
                                break;
                    }

                    // Handle unconnected slaves
                    var umatched = new List<EcSlave>();

                    // The first slavesCoE slave takes the root port. Each later one, and then each
                    // slavesBanks slave, is linked to the first placed slave, in placement order,
                    // that has a compatible free port. Slaves that fit nowhere stay out of the
                    // tree.
                    foreach (var slave in slavesCoE)
                    {
                        if (firstPort.ConnectedSlave != null)
                        {
                            bool found = false;

                            foreach (var scannedSlave in scannedSlavesList)
                            {
                                var port = EcDevice.GetFirstCompatibleAndFreePort(scannedSlave, slave);
                                if (port != null)
                                {
                                    port.ConnectedSlave = slave;
                                    scannedSlavesList.Add(slave);
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                                umatched.Add(slave);
                        }
                        else
                        {
                            firstPort.ConnectedSlave = slave;
                            scannedSlavesList.Add(slave);
                        }
                    }

                    foreach (var slave in slavesBanks)
                    {
                        bool found = false;

                        foreach (var scannedSlave in scannedSlavesList)
                        {
                            var port = EcDevice.GetFirstCompatibleAndFreePort(scannedSlave, slave);
                            if (port != null)
                            {
                                port.ConnectedSlave = slave;
                                scannedSlavesList.Add(slave);
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            umatched.Add(slave);
                    }
                }
            }

            // Build final views
            Device.Device.BuildTree(scannedSlavesList, true, true);
        }

        #endregion

        #endregion //EniMenu

        #region ConfigurationMenu

        #region ResetEsiData

        public bool CanResetEsiData
        {
            get
            {
                if (Device.Device == null)
                    return false;

                if (Children == null || (Children.Count == 0))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// When slaves with MDP support exist, the user chooses: Yes also resets MDP data, No keeps
        /// it, Cancel stops. A wait cursor is shown while the reset runs and cleared after the
        /// first device is selected.
        /// </summary>
        public void ResetEsiData()
        {
            bool resetMDPData = false;
            if (EcDevice.CountSlavesWithMdpSupport(Device.Device.Slaves) > 0)
            {
                MessageBoxResult mmr = ServiceLocator.Resolve<IDialogService>().
                    ShowMessageBox(MainDialogVm, LangMan[5614].Text,
                    EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question);

                if (mmr == MessageBoxResult.Cancel)
                    return;

                resetMDPData = mmr == MessageBoxResult.Yes;
            }

            Mouse.OverrideCursor = Cursors.Wait;

            Device.Device.ResetEsiData(resetMDPData);
            MainDialogVm.SelectFirstDevice();
            Mouse.OverrideCursor = null;
        }

        #endregion

        #region ChangeMasterUnit

        public bool CanChangeMasterUnit
        {
            get
            {
                if (Device.Device == null)
                    return false;

                if (Children == null || (Children.Count == 0))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Nothing changes when the dialog is closed without OK.
        /// </summary>
        public void ChangeMasterUnit()
        {
            var dialogModel = new SelectMasterUnitDialogViewModel();
            ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialogModel);
            if (!dialogModel.OkPressed)
                return;

            EcEmi selectedEmi = dialogModel.GetSelectedEmi();
            ChangeMasterUnitWithProgress(selectedEmi);
        }

        /// <summary>
        /// The change runs in a progress dialog that cannot be cancelled. Afterwards the main tree
        /// is rebuilt and the first top node selected.
        /// </summary>
        public void ChangeMasterUnitWithProgress(EcEmi emi)
        {
            ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[244].Text,
                () => ChangeMasterUnit(emi), false);

            MainDialogVm.UpdateTreeView();
            MainDialogVm.SelectedTreeNode = MainDialogVm.TreeViewModelCollection[0];
        }

        private void ChangeMasterUnit(EcEmi emi)
        {
            // Create new master device with selected emi entry
            EcDevice newDevice = EcGuiDevice.CreateDefaultDevice(Device.Device.AppInstance, emi);

            // Copy all slaves into new master device
            if (!EcDevice.CopySlaves(Device.Device, newDevice))
                return;

            // Create new view model 
            EcGuiDevice newGuiDevice = new EcGuiDevice(MainDialogVm, newDevice,
                                            Dispatcher.CurrentDispatcher);
            // If copying the slaves fails, the method has already returned and the old device
            // stays. The handler is attached to the new GUI device before the swap.
            // OnRemoveFromDevice then runs while Device still refers to the old one, so it
            // detaches the old device's handler; it also ends this view model's network-change
            // subscription.
            newGuiDevice.GenericNotificationEvent += GenericNotificationHandler;

            // Replace device in data model
            Device.Device.AppInstance.IoDevices.ReplaceDevice(Device.Device, newDevice);
            OnRemoveFromDevice();
            Device = newGuiDevice;
        }

        #endregion

        #region MasterDiff

        /// <summary>
        /// Enabled only in diagnosis mode.
        /// </summary>
        public bool CanShowMasterDiff
        {
            get
            {
                if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Shows nothing while disposing or when no core device is attached.
        /// </summary>
        public void ShowMasterDiff()
        {
            if (this.isDisposing)
                return;

            if (Device.Device != null)
            {
                MasterDiffDialogViewModel dialogModel = MasterDiffDialogViewModel.Create(MainDialogVm, Device.Device);
                ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialogModel);
            }
        }

        #endregion

        #region ShowEoeEndpoint

        /// <summary>
        /// Configuration mode with local bus coupler mode in the core settings.
        /// </summary>
        public bool CanShowEoeEndpoint
        {
            get
            {
                return (MainDialogVm.CurrOpMode == OperationMode.EConfig &&
                        Device.Device.ConfigDevice.Settings.Mode == MasterMode.ELocalBusCoupler);
            }
        }

        /// <summary>
        /// When TAP adapters exist, the dialog is pre-filled with the adapter whose id equals
        /// EoeConnectionName, or with the first adapter when none matches. Only an OK result writes
        /// the driver flag and the adapter id back.
        /// </summary>
        public void ShowEoeEndpoint()
        {
            if (this.isDisposing)
                return;

            if (Device.Device != null)
            {
                var dialogModel = new EoeEndpointDialogViewModel();
                IDialogService dialogService = ServiceLocator.Resolve<IDialogService>();

                if (Device.Device.TapNetworkAdapters.Count > 0)
                {
                    dialogModel.Installed = true;
                    dialogModel.UseEoeEndpoint = Device.Device.EoeUseEndPointDriver;
                    dialogModel.NetworkAdapters = Device.Device.TapNetworkAdapters;
                    dialogModel.AssignedNetworkAdapter = Device.Device.TapNetworkAdapters[0];

                    foreach (var entry in Device.Device.TapNetworkAdapters)
                    {
                        if (entry.NetworkAdapter.Id.Equals(Device.Device.EoeConnectionName))
                        {
                            dialogModel.AssignedNetworkAdapter = entry;
                            break;
                        }
                    }
                }

                dialogService.ShowDialog(MainDialogVm, dialogModel);
                if (dialogModel.DialogResult != DialogResult.EOk)
                    return;

                Device.Device.EoeUseEndPointDriver = dialogModel.UseEoeEndpoint;
                Device.Device.EoeConnectionName = dialogModel.AssignedNetworkAdapter.NetworkAdapter.Id;
            }
        }

        #endregion

        #region ClearErrorCounters

        public bool CanClearErrorCounters
        {
            get
            {
                return (MainDialogVm.CurrOpMode == OperationMode.EDiagnose && Device.Device != null);
            }
        }

        /// <summary>
        /// MainDialogVm's background worker is cancelled and waited for, with DoEvents pumping
        /// window messages, before the clear request is sent, and it is waited for again
        /// afterwards. A missing worker at either point is reported as error 336. The worker is
        /// restarted before retVal is checked, so it runs again even when clearing failed.
        /// </summary>
        public void ClearErrorCounters()
        {
            if (this.isDisposing)
                return;

            int retVal = 0;
            string errMessage = string.Empty;

            if (this.MainDialogVm.Worker != null)
            {
                this.MainDialogVm.Worker.CancelAsync();

                while (this.MainDialogVm.Worker != null && this.MainDialogVm.Worker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }

            if (this.MainDialogVm.Worker == null)
            {
                // Display as internal error
                ShowMasterError(336);
                return;
            }

            
            retVal = this.MainDialogVm.DelegateExecuteErrorCounterClear(0, out errMessage, false);

            while (this.MainDialogVm.Worker != null && this.MainDialogVm.Worker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            if (this.MainDialogVm.Worker == null)
            {
                // Display as internal error
                ShowMasterError(336);
                return;
            }

            if (this.MainDialogVm.Worker != null)
            {
                this.MainDialogVm.Worker.RunWorkerAsync();
            }

            if (retVal != 0)
            {
                ShowMasterError(336);
                return;
            }

            ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                LangMan[335].Text, EcDefaultSettings.ProductName,
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #endregion

        #region EnablePerfMonitoring

        /// <summary>
        /// Enabled only in diagnosis mode and never while disposing.
        /// </summary>
        public bool CanEnablePerfMonitoring
        {
            get
            {
                if (this.isDisposing)
                    return false;
                return (MainDialogVm.CurrOpMode == OperationMode.EDiagnose);
            }
        }

        #endregion

        #region UseLocalFile

        /// <summary>
        /// Follows IsUseLocalEniFileEnabled and returns false while disposing.
        /// </summary>
        public bool CanBrowseLocalEniFile
        {
            get
            {
                if (this.isDisposing)
                    return false;

                return IsUseLocalEniFileEnabled;
            }
        }

        /// <summary>
        /// Passes the menu entry's checked state to the core device, so the same command switches
        /// monitoring on and off.
        /// </summary>
        public void EnablePerfMonitoring()
        {
            if (!CanEnablePerfMonitoring)
                return;

            if (Device.Device != null &&
                n_diagPerfMonitoringMenu != null)
            {
                Device.Device.PerformanceMonitoring(n_diagPerfMonitoringMenu.IsChecked);
            }
        }

        /// <summary>
        /// A chosen non-empty path goes through LocalEniFile, which stores it in the device
        /// settings and pushes them to the device.
        /// </summary>
        public void BrowseLocalEniFile()
        {
            IOpenFileDialog openFileDialog = new OpenFileDialogViewModel();

            openFileDialog.FileName = String.Empty;
            openFileDialog.Title = LangMan[5615].Text;
            openFileDialog.Filter = String.Format(LangMan[342].Text, "xml");
            openFileDialog.Multiselect = false;

            if (ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(MainDialogVm, openFileDialog))
            {
                if (!string.IsNullOrEmpty(openFileDialog.FileName))
                {
                    LocalEniFile = openFileDialog.FileName;
                }
            }
        }

        #endregion

        #endregion //ConfigurationMenu

        #region ConnectionMenu

        #region Connect

        /// <summary>
        /// Returns true at once when already connected and false outside local or remote mode. On
        /// success the mode selection is locked and the connected suffix is appended to the tree
        /// text. A cancel or a failure leaves both unchanged.
        /// </summary>
        public bool Connect()
        {
            if (Device.Device == null)
                return false;

            if (Device.Device.IsConnected)
                return true;

            if (CurrentMode != EcDevice.MasterMode.ELocalBusCoupler &&
                CurrentMode != EcDevice.MasterMode.ERemoteConfiguration)
                return false;

            bool wasCanceled;
            if (ConnectWithProgress(out wasCanceled))
            {
                ModeSelectionEnabled = false;
                ConnectedString = String.Format(" <{0}>", LangMan[1052].Text);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The progress dialog is cancellable. A cancel returns false with wasCancelPressed set;
        /// otherwise the GUI device's Connect result is returned.
        /// </summary>
        private bool ConnectWithProgress(out bool wasCancelPressed)
        {
            wasCancelPressed = false;

            bool success = false;
            if (!ProgressDialogViewModelHelper.Show(MainDialogVm,
                LangMan[1051].Text, () => success = Device.Connect(), true))
            {
                wasCancelPressed = true;
                return false;
            }
            return success;
        }

        #endregion

        #region Disconnect

        /// <summary>
        /// Always returns true. Outside offline mode it disconnects in a progress dialog that
        /// cannot be cancelled, unlocks mode selection and clears the suffix. CurrentMode itself
        /// stays as it is.
        /// </summary>
        public bool Disconnect()
        {
            if (CurrentMode != EcDevice.MasterMode.EOffline)
            {
                ProgressDialogViewModelHelper.Show(MainDialogVm,
                    LangMan[1057].Text, () => Device.Disconnect(), false);

                ModeSelectionEnabled = true;
                ConnectedString = string.Empty;
            }

            return true;
        }

        #endregion

        #endregion //ConnectionMenu

        #region DiagMenu

        #region SetStateTo

        /// <summary>
        /// Prepares diagnosis through MainDialogVm's delegates. It checks that no other tool
        /// communication is running, starts diagnosis mode and sends a stop command file; when the
        /// user agreed to text 328, it also sends a parameter-upload command file. The ENI is then
        /// fetched from the unit and imported without a .nam file. A failed parameter upload is
        /// reported and logged but does not end the sequence; every other failure returns false.
        /// </summary>
        public bool Configure()
        {
            string errMessage = string.Empty;
            int retVal = 0;

            IDialogService dialogService =
                ServiceLocator.Resolve<IDialogService>();

            string filepath = string.Empty;

            //Confirm Parameter Upload Dial.
            if (dialogService.ShowMessageBox(MainDialogVm,
                    LangMan[328].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // A true result ends the sequence, showing the delegate's message if it gave one.
                if (MainDialogVm.DelegateCheckIsCommunicatingToolCommForEcDiagnosisMode(
                                            10, 100, out retVal, out errMessage, true))
                {
                    if (!string.IsNullOrEmpty(errMessage))
                    {
                        System.Windows.MessageBox.Show(errMessage, MainDialogViewModel.EC_APPLICATION_TITLE,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }

                    return false;
                }

                retVal = MainDialogVm.DelegateEcDiagnosisModeStart(out errMessage);
                if (retVal != 0)
                {
                    if (!string.IsNullOrEmpty(errMessage))
                    {
                        System.Windows.MessageBox.Show(errMessage, MainDialogViewModel.EC_APPLICATION_TITLE,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }

                    return false;
                }

                //---Make command file(stop)
                EcFuncs.MewCommMakeFileName(21, out filepath);
                // Each command file is created under a freshly generated name and sent from
                // TEMP_DIRECTORY_DOWNLOAD_PATH. filepath is reused for every file and finally
                // receives the name of the fetched ENI.
                EcFuncs.makeToolCommEsmDataDownloadFile(filepath, EcFuncs.EsmOperation.ESMOP_ECCONFIG_STOP);

                retVal = MainDialogVm.DelegateWriteEcESM(0,
                                                    Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, filepath), out errMessage, true);

                if (retVal != 0)
                {
                    dialogService.ShowMessageBox(MainDialogVm,
                        LangMan[5631].Text, EcDefaultSettings.ProductName,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return false;
                }

                //---Make command file(parameter upload)
                EcFuncs.MewCommMakeFileName(21, out filepath);
                EcFuncs.makeToolCommEsmDataDownloadFile(filepath, EcFuncs.EsmOperation.ESMOP_PARAM_UPLOAD);

                retVal = MainDialogVm.DelegateWriteEcESM(0,
                                                    Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, filepath), out errMessage, true);
                if (retVal != 0)
                {
                    dialogService.ShowMessageBox(MainDialogVm,
                        LangMan[5631].Text, EcDefaultSettings.ProductName,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    EcFuncs.writeErrorLog("【ERROR!!】DelegateWriteEcESM!!" + EcFuncs.EsmOperation.ESMOP_PARAM_UPLOAD.ToString() + "(" + errMessage + ")");
                }

                // HasStateChangeDiagMode is set once the stop command has been sent, in both
                // branches.
                MainDialogViewModel.HasStateChangeDiagMode = true;
            }
            else
            {
                if (MainDialogVm.DelegateCheckIsCommunicatingToolCommForEcDiagnosisMode(
                                            10, 100, out retVal, out errMessage, true))
                {
                    if (!string.IsNullOrEmpty(errMessage))
                    {
                        System.Windows.MessageBox.Show(errMessage, MainDialogViewModel.EC_APPLICATION_TITLE,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }
                    return false;
                }

                retVal = MainDialogVm.DelegateEcDiagnosisModeStart(out errMessage);
                if (retVal != 0)
                {
                    if (!string.IsNullOrEmpty(errMessage))
                    {
                        System.Windows.MessageBox.Show(errMessage, MainDialogViewModel.EC_APPLICATION_TITLE,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }

                    return false;
                }

                //---Make command file(stop)
                EcFuncs.MewCommMakeFileName(21, out filepath);
                EcFuncs.makeToolCommEsmDataDownloadFile(filepath, EcFuncs.EsmOperation.ESMOP_ECCONFIG_STOP);
                retVal = MainDialogVm.DelegateWriteEcESM(0,
                                                    Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, filepath), out errMessage, true);

                if (retVal != 0)
                {
                    dialogService.ShowMessageBox(MainDialogVm,
                        LangMan[5631].Text, EcDefaultSettings.ProductName,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return false;
                }

                MainDialogViewModel.HasStateChangeDiagMode = true;
            }

            //---Upload Eni from plc
            retVal = MainDialogVm.DelegateGetEcENI(out filepath, out errMessage, false);
            if (retVal != 0)
            {
                dialogService.ShowMessageBox(MainDialogVm, errMessage,
                    EcDefaultSettings.ProductName, MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                return false;
            }
            // The fetched ENI's name is kept in DiagEniFilePath before the import, so it stays set
            // even when the import then fails.
            MainDialogViewModel.DiagEniFilePath = filepath;
            //Import Eni
            if (!ImportOnlyEni(Path.Combine(EcFuncs.TEMP_DIRECTORY_UPLOAD_PATH, filepath), out errMessage))
            {
                dialogService.ShowMessageBox(MainDialogVm, errMessage,
                    EcDefaultSettings.ProductName, MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The progress dialog cannot be cancelled. A failure is logged with the last error text
        /// and code and the requested state, and false is returned.
        /// </summary>
        public bool SetMasterStateWithProgress(EcEtherCatState newState)
        {
            bool success = false;
            ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[3360].Text,
                () => success = Device.Device.SetMasterState(newState), false);

            if (!success)
            {
                Logger.LogMsg(LogLevel.EError, String.Format(LangMan[1061].Text,
                    Device.Device.LastErrorText, Device.Device.LastErrorCode,
                    newState));
            }

            return success;
        }

        /// <summary>
        /// Stores the requested mode and acts on it. Each acting branch sets the mode back to EOff,
        /// so the later checks see EOff and at most one action runs. Other modes, such as
        /// ERemoteConfiguration, are only stored.
        /// </summary>
        public void CheckWelcomePageMode(EWelcomePageMode mode)
        {
            DeviceWelcomePageMode = mode;

            // Select offline
            if (DeviceWelcomePageMode == EWelcomePageMode.EOfflineConfiguration)
            {
                Append();
                DeviceWelcomePageMode = EWelcomePageMode.EOff;
            }

            // Select online
            if (DeviceWelcomePageMode == EWelcomePageMode.EScanBus)
            {
                Scan();
                DeviceWelcomePageMode = EWelcomePageMode.EOff;
            }

            // Select oper 
            if (DeviceWelcomePageMode == EWelcomePageMode.ESwitchToDiagMode)
            {
                MainDialogVm.SetMode(OperationMode.EDiagnose);
                DeviceWelcomePageMode = EWelcomePageMode.EOff;
            }
        }

        #endregion

        #endregion //DiagMenu
        
        #endregion

        /// <summary>
        /// Collects the key-value pairs of a subtree.
        /// </summary>
        /// <param name="tvm">The TreeViewModel.</param>
        /// <param name="mapping">The mapping.</param>
        private void GetViewModelMapping(TreeViewSubItemViewModel tvm,
            Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            // Depth-first. When two view models hold the same slave, the first one reached is
            // kept.
            var slaveVm = tvm as SlaveViewModel;

            if (slaveVm != null && !mapping.ContainsKey(slaveVm.Slave))
                mapping.Add(slaveVm.Slave, slaveVm);

            foreach (var child in tvm.Children)
            {
                GetViewModelMapping(child, mapping);
            }
        }

        /// <summary>
        /// Collects the key-value pairs of all ViewModels.
        /// </summary>
        /// <returns></returns>
        public Dictionary<EcSlave, SlaveViewModel> GetViewModelMapping()
        {
            var dic = new Dictionary<EcSlave, SlaveViewModel>();

            GetViewModelMapping(this, dic);

            return dic;
        }

        /// <summary>
        /// Searches for a ViewModel associated with the specified slave.
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <returns>The matching ViewModel or null.</returns>
        public SlaveViewModel FindViewModel(EcSlave slave)
        {
            // Builds the full mapping on every call, so the cost grows with the size of the tree.
            Dictionary<EcSlave, SlaveViewModel> dic = new Dictionary<EcSlave, SlaveViewModel>();
            GetViewModelMapping(this, dic);

            if (dic.ContainsKey(slave))
                return dic[slave];

            return null;
        }

        public MdpSlotViewModel FindViewModel(EcSlaveMdp.Slot slot)
        {
            // Finds the owning slave's view model and lets it locate the slot. Returns null when
            // that view model is not an MDP slave view model.
            var mdpSlaveVm = FindViewModel(slot.Parent.Slave)
                as MdpSlaveViewModel;

            if (mdpSlaveVm == null)
                return null;

            return mdpSlaveVm.FindViewModel(slot);
        }
    }
}
