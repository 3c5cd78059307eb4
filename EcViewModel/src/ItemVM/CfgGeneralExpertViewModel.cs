/*
 * Exposes one slave's EcSlaveSettings as bindable properties for an expert configuration dialog,
 * and behaves differently when a device is supplied (master mode) than when only a slave is given.
 * Each property setter writes into the shared Settings object, raises notifications for the values
 * that depend on it, and calls UpdateSettings, which writes back to the slave at once only in
 * slave mode. In master mode, edits stay in Settings until Apply copies each tab whose Change*
 * flag is set onto every slave of the device. Apply then refreshes the device dependencies and
 * clears the flags. The constructor sets check defaults and calls InitRevCheck, which derives the
 * revision-check state from the main dialog's mode. Nested view models wrap the device's visible
 * Emi parameters for display and editing.
 */
using EcCore;
using EcResources;
using EcViewModel.DialogService;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Wrapper for the Expert dialog to bind to the UI with different functionality between master and slave.
    /// </summary>
    public class CfgGeneralExpertViewModel : ViewModelBase
    {
        /// <summary>
        /// Written into Multiplier whenever UseMultiplier is switched on, and used as the fallback
        /// multiplier in both millisecond texts when Multiplier is null.
        /// </summary>
        private const uint _DEFAULT_MULTIPLIER = 2498;
        /// <summary>
        /// Divisor that turns watchdog counts into the millisecond texts. For example, a watchdog
        /// of 1000 with the default multiplier gives 1000 * (2498 + 2) / 25000 = 100.000.
        /// </summary>
        private const double _DBL_MHZ_M_SEC_DIVIDER = 25000;
        private const string _EQ_STR = "==";
        private const string _HW_EQ_STR = "HW ==";
        private const string _LW_EQ_STR = "LW ==";
        /// <summary>
        /// The order matters: the VersionCheckType getter maps index 0, 1 and 2 to Enabled_Equal,
        /// Enabled_GreaterEqual and Enabled_LesserEqual. The same array is handed to the view
        /// unchanged through VersionCheckTypes.
        /// </summary>
        private readonly string[] _VER_CHK_TYPES = { _EQ_STR, _HW_EQ_STR, _LW_EQ_STR};
        /// <summary>
        /// Supplies CmiRevisionCheck to InitRevCheck and is passed as the owner of the confirmation
        /// message box in Apply.
        /// </summary>
        private readonly MainDialogViewModel _MAIN_DIALOG_VM;

        /// <summary>
        /// A non-null device means master mode. IsMasterMode, the mailbox availability getters,
        /// MasterProperties, UpdateSettings and Apply all branch on this field, and OnDispose
        /// clears it.
        /// </summary>
        private EcDevice n_device;
        private EcSlave n_slave;
        private MasterPropertiesViewModel n_masterPropertiesVm = null;

        /// <summary>
        /// One flag per dialog tab. CanApply ORs them and Apply uses them to pick which groups to
        /// copy. In this class they are written only through the Change* properties, by the
        /// constructor, and by Apply when it resets them.
        /// </summary>
        private bool n_changeStartupChecking = false;
        private bool n_changeTimeouts = false;
        private bool n_changeProcessData = false;
        private bool n_changeWatchdog = false;
        private bool n_changeMailbox = false;

        private RelayCommand n_applyCommand;

        public ICommand ApplyCommand
        {
            get
            {
                if (n_applyCommand == null)
                {
                    // The command is created on first access and then reused. It executes Apply,
                    // and its can-execute check returns CanApply.
                    n_applyCommand = new RelayCommand(param =>
                    {
                        Apply();
                    }, param =>
                    {
                        return CanApply;
                    });
                }
                return n_applyCommand;
            }
        }

        /// <summary>
        /// Assigned once in the constructor from the slave's SettingsData, after the check defaults
        /// have been written there. Every bound setting property reads and writes through it, and
        /// Apply uses it as the source for all slaves.
        /// </summary>
        private EcSlaveSettings Settings { get; set; }

        /// <summary>
        /// Returns true if a change has been made otherwise false.
        /// </summary>
        public bool CanApply
        {
            // In slave mode the constructor sets four of these flags, so CanApply starts out true
            // there.
            get { return n_changeStartupChecking || n_changeTimeouts || n_changeProcessData || n_changeWatchdog || n_changeMailbox; }
        }

        /// <summary>
        /// Set true to show the grayed out "Apply" button, otherwise false.
        /// </summary>
        public bool ChangeStartupChecking
        {
            get { return n_changeStartupChecking; }
            set
            {
                // Equal values return early, so rebinding the same value raises no notification.
                // The other Change* setters follow the same pattern.
                if (n_changeStartupChecking != value)
                {
                    n_changeStartupChecking = value;
                    OnPropertyChanged("ChangeStartupChecking");
                }
            }
        }

        public bool ChangeTimeouts
        {
            get { return n_changeTimeouts; }
            set
            {
                if (n_changeTimeouts != value)
                {
                    n_changeTimeouts = value;
                    OnPropertyChanged("ChangeTimeouts");
                }
            }
        }

        public bool ChangeProcessData
        {
            get { return n_changeProcessData; }
            set
            {
                if (n_changeProcessData != value)
                {
                    n_changeProcessData = value;
                    OnPropertyChanged("ChangeProcessData");
                }
            }
        }

        public bool ChangeWatchdog
        {
            get { return n_changeWatchdog; }
            set
            {
                if (n_changeWatchdog != value)
                {
                    n_changeWatchdog = value;
                    OnPropertyChanged("ChangeWatchdog");
                }
            }
        }

        public bool ChangeMailbox
        {
            get { return n_changeMailbox; }
            set
            {
                if (n_changeMailbox != value)
                {
                    n_changeMailbox = value;
                    OnPropertyChanged("ChangeMailbox");
                }
            }
        }

        /// <summary>
        /// Defines whether or not to use the LRD/LWR process data instructions.
        /// </summary>
        public bool UseLrdLwr
        {
            // Same pattern as the other setting properties: compare, store into Settings, let
            // UpdateSettings write through in slave mode, then notify.
            get { return Settings.UseLrdLwr; }
            set
            {
                if (Settings.UseLrdLwr != value)
                {
                    Settings.UseLrdLwr = value;
                    UpdateSettings();
                    OnPropertyChanged("UseLrdLwr");
                }
            }
        }

        /// <summary>
        /// Determines if the vendor ID should be checked or not.
        /// </summary>
        public bool CheckVendorId
        {
            get { return Settings.CheckVendorId; }
            set
            {
                if (Settings.CheckVendorId != value)
                {
                    Settings.CheckVendorId = value;
                    UpdateSettings();
                    OnPropertyChanged("CheckVendorId");
                }
            }
        }

        /// <summary>
        /// Determines if the product code should be checked or not.
        /// </summary>
        public bool CheckProductCode
        {
            get { return Settings.CheckProductCode; }
            set
            {
                if (Settings.CheckProductCode != value)
                {
                    Settings.CheckProductCode = value;
                    UpdateSettings();
                    OnPropertyChanged("CheckProductCode");
                }
            }
        }

        /// <summary>
        /// Determines if the revision number should be checked or not.
        /// </summary>
        public bool CheckRevNo
        {
            // Any enabled CheckType, whatever its comparison, counts as checked.
            get { return Settings.CheckRevisionNo != EcSlaveSettings.CheckType.Disabled; }
            set 
            {
                // This setter has no equality check. Setting true always resets the type to
                // Enabled_Equal, so a LesserEqual setting becomes "==" after CheckRevNo = true.
                // The two extra notifications are raised because both VersionCheckType and
                // IsCanChangeVersionCheckTypes are derived from CheckRevisionNo.
                Settings.CheckRevisionNo = value ? EcSlaveSettings.CheckType.Enabled_Equal : EcSlaveSettings.CheckType.Disabled; 
                UpdateSettings();
                OnPropertyChanged("CheckRevNo");
                OnPropertyChanged("VersionCheckType");
                OnPropertyChanged("IsCanChangeVersionCheckTypes");
            }
        }
        
        /// <summary>
        /// Defines whether or not to check the revision number of the slave in respect to the hardware/low-level revision. <br/>
        /// Available for every slave and the master. <br/>On master it is set once in Terminal Load
        /// </summary>
        public bool IsCanChangeCheckRevNo
        {
            get
            {
                return isCanChangeRevCheck;
            }
            set
            {
                if (isCanChangeRevCheck != value)
                {
                    isCanChangeRevCheck = value;
                    OnPropertyChanged("IsCanChangeCheckRevNo");
                }
            }
        }
        /// <summary>
        /// Starts false; InitRevCheck sets it according to the main dialog's revision mode.
        /// </summary>
        private bool isCanChangeRevCheck;

        /// <summary>
        /// Type of the Revision check.
        /// </summary>
        public string VersionCheckType
        {
            get 
            { 
                // Disabled falls into the default branch, so the combo box shows "==" even when no
                // revision check is active.
                switch (Settings.CheckRevisionNo)
                {
                    case EcSlaveSettings.CheckType.Enabled_Equal:
                        return _VER_CHK_TYPES[0];
                    case EcSlaveSettings.CheckType.Enabled_GreaterEqual:
                        return _VER_CHK_TYPES[1];
                    case EcSlaveSettings.CheckType.Enabled_LesserEqual:
                        return _VER_CHK_TYPES[2];
                    default:
                        return _VER_CHK_TYPES[0];
                }
            }
            set
            {
                EcSlaveSettings.CheckType newValue = EcSlaveSettings.CheckType.Disabled;

                // newValue starts as Disabled. That covers an unchecked revision and also any
                // string that is not one of the three entries, so an unknown string while checking
                // is enabled turns checking off.
                if (!CheckRevNo)
                {
                    newValue = EcSlaveSettings.CheckType.Disabled;
                }
                else if (value == _EQ_STR)
                {
                    newValue = EcSlaveSettings.CheckType.Enabled_Equal;
                }
                else if (value == _HW_EQ_STR)
                {
                    newValue = EcSlaveSettings.CheckType.Enabled_GreaterEqual;
                }
                else if (value == _LW_EQ_STR)
                {
                    newValue = EcSlaveSettings.CheckType.Enabled_LesserEqual;
                }

                // Only a real change is stored and written through.
                if (newValue != Settings.CheckRevisionNo)
                {
                    Settings.CheckRevisionNo = newValue;
                    UpdateSettings();
                    OnPropertyChanged("VersionCheckType");
                }
            }
        }
        private bool isCanChangeCheckType;
        
        /// <summary>
        /// Type of the revision number check described by CheckType enum.<br/>
        /// If Check revision no is false this property is disabled.
        /// </summary>
        public bool IsCanChangeVersionCheckTypes
        {
            // Both conditions must hold. After InitRevCheck's IndividualAxisSetting branch in
            // slave mode the flag is true, but the selector stays disabled until CheckRevNo
            // becomes true.
            get { return isCanChangeCheckType && CheckRevNo; }
            set
            {
                if (isCanChangeCheckType != value)
                {
                    isCanChangeCheckType = value;
                    OnPropertyChanged("IsCanChangeVersionCheckTypes");
                }
            }
        }

        /// <summary>
        /// List of version check strings to display in the expert config dialog in TermLoad mode.
        /// </summary>
        public string[] VersionCheckTypes
        {
            get { return _VER_CHK_TYPES; }
        }

        public bool MailboxAvailable
        {
            // In master mode this always reports true; otherwise it asks the slave whether the
            // Mailbox feature is supported. MailboxStateChangeAvailable below works the same way.
            get { if (n_device != null) return true; else return (n_slave.IsSupported(EcSlave.EFeature.Mailbox)); }
        }

        /// <summary>
        /// In some cases no mailbox state transitions are detected by the master (e.g. AM8122 without error reset).
        /// </summary>
        public bool MailboxStateChangeAvailable
        {
            get { if (n_device != null) return true; else return (n_slave.IsSupported(EcSlave.EFeature.MailboxStateChange)); }
        }

        public uint MailboxAccess
        {
            // The timeout properties from here to O2S map one-to-one onto the Settings timeout
            // fields. I2P maps to PreopTimeout, P2SorS2O to SafeopOpTimeout, Back2PorI to
            // BackToInitTimeout, and O2S to BackToSafeopTimeout.
            get { return Settings.MailboxAccessTimout; }
            set
            {
                if (Settings.MailboxAccessTimout != value)
                {
                    Settings.MailboxAccessTimout = value;
                    UpdateSettings();
                    OnPropertyChanged("MailboxAccess");
                }
            }
        }

        public uint I2P
        {
            get { return Settings.PreopTimeout; }
            set
            {
                if (Settings.PreopTimeout != value)
                {
                    Settings.PreopTimeout = value;
                    UpdateSettings();
                    OnPropertyChanged("I2P");
                }
            }
        }

        public uint P2SorS2O
        {
            get { return Settings.SafeopOpTimeout; }
            set
            {
                if (Settings.SafeopOpTimeout != value)
                {
                    Settings.SafeopOpTimeout = value;
                    UpdateSettings();
                    OnPropertyChanged("P2SorS2O");
                }
            }
        }

        public uint Back2PorI
        {
            get { return Settings.BackToInitTimeout; }
            set
            {
                if (Settings.BackToInitTimeout != value)
                {
                    Settings.BackToInitTimeout = value;
                    UpdateSettings();
                    OnPropertyChanged("Back2PorI");
                }
            }
        }

        public uint O2S
        {
            get { return Settings.BackToSafeopTimeout; }
            set
            {
                if (Settings.BackToSafeopTimeout != value)
                {
                    Settings.BackToSafeopTimeout = value;
                    UpdateSettings();
                    OnPropertyChanged("O2S");
                }
            }
        }

        /// <summary>
        /// The watchdog multiplier value
        /// </summary>
        public uint? Multiplier
        {
            // Null means no multiplier is configured. Both millisecond texts depend on it, so the
            // setter notifies them too.
            get { return Settings.WatchdogMultiplier; }
            set
            {
                uint? oldValue = Settings.WatchdogMultiplier;
                uint? newValue = value;
                if (oldValue != newValue)
                {
                    Settings.WatchdogMultiplier = value;
                    UpdateSettings();
                    OnPropertyChanged("Multiplier");
                    OnPropertyChanged("PdiWatchdogMs");
                    OnPropertyChanged("SmWatchdogMs");
                }
            }
        }

        /// <summary>
        /// Handles multiplier enable/disable by using "UseCheckBox"
        /// </summary>
        public bool UseMultiplier
        {
            get { return (Multiplier != null); }
            set
            {
                // Switching on always writes the default, so a custom multiplier is replaced by
                // 2498. Switching off stores null. The Multiplier setter does the write-through.
                Multiplier = value ? _DEFAULT_MULTIPLIER : ((uint?)null);
                OnPropertyChanged("UseMultiplier");
            }
        }

        /// <summary>
        /// The PDI watchdog value
        /// </summary>
        public uint? PdiWatchdog
        {
            get { return Settings.PdiWatchdog; }
            set
            {
                uint? oldValue = Settings.PdiWatchdog;
                uint? newValue = value;
                if (oldValue != newValue)
                {
                    Settings.PdiWatchdog = value;
                    UpdateSettings();
                    OnPropertyChanged("PdiWatchdog");
                    OnPropertyChanged("PdiWatchdogMs");
                }
            }
        }

        /// <summary>
        /// Handles PDI operation watchdog enable/disable by using "UseCheckBox"
        /// </summary>
        public bool UsePdiWatchdog
        {
            get { return (PdiWatchdog != null); }
            set
            {
                // Enabling starts from a count of 1000, and disabling stores null. With the
                // default multiplier, 1000 shows as 100.000 ms.
                PdiWatchdog = value ? 1000 : ((uint?)null);
                OnPropertyChanged("UsePdiWatchdog");
            }
        }

        /// <summary>
        /// The SyncManager watchdog value
        /// </summary>
        public uint? SmWatchdog
        {
            get { return Settings.SmWatchdog; }
            set
            {
                uint? oldValue = Settings.SmWatchdog;
                uint? newValue = value;
                if (oldValue != newValue)
                {
                    Settings.SmWatchdog = value;
                    UpdateSettings();
                    OnPropertyChanged("SmWatchdog");
                    OnPropertyChanged("SmWatchdogMs");
                }
            }
        }

        /// <summary>
        /// Handles SyncManager watchdog enable/disable by using "UseCheckBox"
        /// </summary>
        public bool UseSmWatchdog
        {
            get { return (SmWatchdog != null); }
            set
            {
                // Same on/off handling as UsePdiWatchdog, with 1000 as the starting count.
                SmWatchdog = value ? 1000 : ((uint?)null);
                OnPropertyChanged("UseSmWatchdog");
            }
        }

        public string PdiWatchdogMs
        {
            get
            {
                // An empty text is shown when the PDI watchdog is off, so the label disappears
                // rather than showing zero.
                if (Settings.PdiWatchdog == null)
                    return string.Empty;

                uint multiplier = (Multiplier ?? _DEFAULT_MULTIPLIER);
                // The product of the count and (multiplier + 2) is evaluated as uint before the
                // division by the double divisor. For example, a count of 500 with multiplier 998
                // gives 500 * 1000 / 25000 = 20.000.
                double pdiWdMs = (Settings.PdiWatchdog.Value * (multiplier + 2)) / _DBL_MHZ_M_SEC_DIVIDER;
                // The number is formatted with three decimals and inserted into the localized
                // Cnc_38 template.
                return string.Format(LangMan[LangRes.Cnc_38].Text, pdiWdMs.ToString("0.000"));
            }
        }

        public string SmWatchdogMs
        {
            get
            {
                if (Settings.SmWatchdog == null)
                    return string.Empty;

                uint multiplier = (Multiplier ?? _DEFAULT_MULTIPLIER);
                // Same formula as PdiWatchdogMs, applied to the SyncManager count and using the
                // same multiplier fallback.
                double smWdMs = (Settings.SmWatchdog.Value * (multiplier + 2)) / _DBL_MHZ_M_SEC_DIVIDER;
                return string.Format(LangMan[LangRes.Cnc_38].Text, smWdMs.ToString("0.000"));
            }
        }

        /// <summary>
        /// MailboxPollingMode and MailboxStateChangeMode are two views of one stored bool. Each
        /// setter therefore notifies both of them and the poll-period editor state.
        /// </summary>
        public bool MailboxPollingMode
        {
            get { return Settings.MailboxPollingMode; }
            set
            {
                if (Settings.MailboxPollingMode != value)
                {
                    Settings.MailboxPollingMode = value;
                    UpdateSettings();
                    OnPropertyChanged("MailboxPollingMode");
                    OnPropertyChanged("MailboxStateChangeMode");
                    OnPropertyChanged("MailboxPollPeriodEditorEnabled");
                }
            }
        }

        public bool MailboxStateChangeMode
        {
            get { return !Settings.MailboxPollingMode; }
            set
            {
                // value is inverted before storing. For example, selecting state-change mode
                // (true) stores MailboxPollingMode = false and disables the poll-period editor.
                if (Settings.MailboxPollingMode != !value)
                {
                    Settings.MailboxPollingMode = !value;
                    UpdateSettings();
                    OnPropertyChanged("MailboxStateChangeMode");
                    OnPropertyChanged("MailboxPollingMode");
                    OnPropertyChanged("MailboxPollPeriodEditorEnabled");
                }
            }
        }

        public bool MailboxPollPeriodEditorEnabled
        {
            // The period can be edited only while polling mode is selected.
            get { return Settings.MailboxPollingMode; }
        }

        public uint MailboxPollPeriod
        {
            get { return Settings.MailboxPollingPeriod; }
            set
            {
                if (Settings.MailboxPollingPeriod != value)
                {
                    Settings.MailboxPollingPeriod = value;
                    UpdateSettings();
                    OnPropertyChanged("MailboxPollPeriod");
                }
            }
        }

        public bool LrwAvailable
        {
            // Unlike the mailbox getters, this queries the slave's Lrw feature in both modes.
            get { return n_slave.IsSupported(EcSlave.EFeature.Lrw); }
        }

        /// <summary>
        /// Returns true when the current device is a master otherwise indicating a slave device.
        /// </summary>
        public bool IsMasterMode
        {
            get { return n_device != null; }
        }

        public MasterPropertiesViewModel MasterProperties
        {
            get
            {
                // Returns null while the object is being disposed and in slave mode. Otherwise the
                // wrapper is built on first access and cached.
                if (this.isDisposing)
                {
                    return null;
                }
                else if (n_device == null)
                {
                    return null;
                }
                else
                {
                    return (n_masterPropertiesVm ?? (n_masterPropertiesVm = new MasterPropertiesViewModel(n_device)));
                }
            }
        }

        public uint InitCmdsRetries
        {
            get
            {
                // Slave mode reports 0 and has no device setting.
                if (n_device == null)
                { return 0; }
                else
                { return n_device.SettingsData.InitCmdsRetries; }
            }
            set
            {
                // The setter dereferences n_device, so it may only be used in master mode. It
                // writes straight to the device through SettingsUpdate, bypassing Settings, the
                // change flags and Apply.
                if (n_device.SettingsData.InitCmdsRetries != value)
                {
                    n_device.SettingsData.InitCmdsRetries = value;
                    n_device.SettingsUpdate(n_device.SettingsData, false);
                    OnPropertyChanged("InitCmdsRetries");
                }
            }
        }

        /// <summary>
        /// The slave must be non-null, because it is dereferenced in both modes. Vendor and product
        /// checks are forced on every time the view model is built, regardless of earlier values.
        /// UseLrdLwr defaults to true for a slave and false for the master. These defaults go into
        /// SettingsData before Settings is taken from it, and InitRevCheck needs Settings to be
        /// already assigned.
        /// </summary>
        public CfgGeneralExpertViewModel(MainDialogViewModel mainDialogVm, EcDevice device, EcSlave slave)
        {
            _MAIN_DIALOG_VM = mainDialogVm;
            n_device = device;
            n_slave = slave;

            n_slave.SettingsData.CheckVendorId = true;
            n_slave.SettingsData.CheckProductCode = true;

            if (IsMasterMode == false)
            {
                n_slave.SettingsData.UseLrdLwr = true;
            }
            else
            {
                n_slave.SettingsData.UseLrdLwr = false;
            }

            Settings = n_slave.SettingsData;

            InitRevCheck();


            // In slave mode four tabs start flagged as changed; the startup-checking flag stays
            // false.
            if (n_device == null)
            {
                n_changeTimeouts = true;
                n_changeProcessData = true;
                n_changeWatchdog = true;
                n_changeMailbox = true;
            }
        }

        protected override void OnDispose()
        {
            // The base disposal runs before the references are dropped. Afterwards IsMasterMode
            // reads false, and getters that dereference n_slave can no longer be used.
            base.OnDispose();
            n_device = null;
            n_slave = null;
        }

        /// <summary> Initializes the revision check settings from the main dialog's revision check mode.</summary>
        /// <remarks> TermLoad can behave differently according to Settings </remarks>
        public void InitRevCheck()
        {
            // Nothing happens if Settings or the slave's settings are missing.
            if (Settings == null || n_slave.SettingsData == null)
                return;

            // Both branches handle the four common modes identically and differ only for
            // IndividualAxisSetting. In master mode that mode disables and locks the check; in
            // slave mode it unlocks both controls and keeps the slave's own choice.
            if (IsMasterMode)
            {
                switch (_MAIN_DIALOG_VM.CmiRevisionCheck)
                {
                    case MainDialogViewModel.RevisionCheck.Disabled:
                        CheckRevNo = false;
                        IsCanChangeCheckRevNo = false;
                        IsCanChangeVersionCheckTypes = false;
                        Settings.CheckRevisionNo = EcSlaveSettings.CheckType.Disabled;
                        break;

                    case MainDialogViewModel.RevisionCheck.AllAxesCommonSettings_GreaterEqual:
                        // The order matters here. CheckRevNo = true first writes Enabled_Equal and
                        // calls UpdateSettings, and only the later explicit assignment leaves
                        // Enabled_GreaterEqual in Settings. The Equal and LesserEqual cases follow
                        // the same sequence.
                        CheckRevNo = true;
                        IsCanChangeCheckRevNo = false;
                        IsCanChangeVersionCheckTypes = false;
                        Settings.CheckRevisionNo = EcSlaveSettings.CheckType.Enabled_GreaterEqual;
                        break;

                    case MainDialogViewModel.RevisionCheck.AllAxesCommonSettings_Equal:
                        CheckRevNo = true;
                        IsCanChangeCheckRevNo = false;
                        IsCanChangeVersionCheckTypes = false;
                        Settings.CheckRevisionNo = EcSlaveSettings.CheckType.Enabled_Equal;
                        break;

                    case MainDialogViewModel.RevisionCheck.AllAxesCommonSettings_LesserEqual:
                        CheckRevNo = true;
                        IsCanChangeCheckRevNo = false;
                        IsCanChangeVersionCheckTypes = false;
                        Settings.CheckRevisionNo = EcSlaveSettings.CheckType.Enabled_LesserEqual;
                        break;

                    case MainDialogViewModel.RevisionCheck.IndividualAxisSetting:
                        CheckRevNo = false;
                        IsCanChangeCheckRevNo = false;
                        IsCanChangeVersionCheckTypes = false;
                        Settings.CheckRevisionNo = EcSlaveSettings.CheckType.Disabled;
                        break;
                }
            }
            else
            {
                switch (_MAIN_DIALOG_VM.CmiRevisionCheck)
                {
                    case MainDialogViewModel.RevisionCheck.Disabled:
                        CheckRevNo = false;
                        IsCanChangeCheckRevNo = false;
                        IsCanChangeVersionCheckTypes = false;
                        Settings.CheckRevisionNo = EcSlaveSettings.CheckType.Disabled;
                        break;

                    case MainDialogViewModel.RevisionCheck.AllAxesCommonSettings_GreaterEqual:
                        CheckRevNo = true;
                        IsCanChangeCheckRevNo = false;
                        IsCanChangeVersionCheckTypes = false;
                        Settings.CheckRevisionNo = EcSlaveSettings.CheckType.Enabled_GreaterEqual;
                        break;

                    case MainDialogViewModel.RevisionCheck.AllAxesCommonSettings_Equal:
                        CheckRevNo = true;
                        IsCanChangeCheckRevNo = false;
                        IsCanChangeVersionCheckTypes = false;
                        Settings.CheckRevisionNo = EcSlaveSettings.CheckType.Enabled_Equal;
                        break;

                    case MainDialogViewModel.RevisionCheck.AllAxesCommonSettings_LesserEqual:
                        CheckRevNo = true;
                        IsCanChangeCheckRevNo = false;
                        IsCanChangeVersionCheckTypes = false;
                        Settings.CheckRevisionNo = EcSlaveSettings.CheckType.Enabled_LesserEqual;
                        break;

                    case MainDialogViewModel.RevisionCheck.IndividualAxisSetting:
                        // The slave keeps its existing CheckRevisionNo here. Only a check that is
                        // already off is written as Disabled.
                        IsCanChangeCheckRevNo = true;
                        IsCanChangeVersionCheckTypes = true;
                        if (!CheckRevNo)
                        {
                            Settings.CheckRevisionNo = EcSlaveSettings.CheckType.Disabled;
                        }
                        break;
                }
            }
            // This final write stores the chosen CheckRevisionNo in both modes, including master
            // mode, where UpdateSettings does not write anything.
            n_slave.SettingsData.Write(Settings, false);
        }

        public void Apply()
        {
            // Slave mode does nothing here, because its setters already wrote through.
            if (n_device == null)
                return;

            // Each slave of the device receives only the groups whose tab flag is set. Ungrouped
            // and unflagged values on that slave keep their current values.
            foreach (var slave in n_device.Slaves)
            {
                var settings = slave.SettingsData;

                // tab startup checks
                if (n_changeStartupChecking)
                {
                    settings.CheckVendorId = Settings.CheckVendorId;
                    settings.CheckProductCode = Settings.CheckProductCode;
                    settings.CheckRevisionNo = Settings.CheckRevisionNo;
                }

                // tab timeouts
                if (n_changeTimeouts)
                {
                    settings.MailboxAccessTimout = Settings.MailboxAccessTimout;
                    settings.PreopTimeout = Settings.PreopTimeout;
                    settings.SafeopOpTimeout = Settings.SafeopOpTimeout;
                    settings.BackToInitTimeout = Settings.BackToInitTimeout;
                    settings.BackToSafeopTimeout = Settings.BackToSafeopTimeout;
                }

                // tab process data
                if (n_changeProcessData)
                {
                    // only set when supported to avoid wrongly setting the Settings default
                    if (slave.IsSupported(EcSlave.EFeature.Lrw))
                        settings.UseLrdLwr = Settings.UseLrdLwr;
                }

                // tab watchdog
                if (n_changeWatchdog)
                {
                    settings.WatchdogMultiplier = Settings.WatchdogMultiplier;
                    settings.PdiWatchdog = Settings.PdiWatchdog;
                    settings.SmWatchdog = Settings.SmWatchdog;
                }

                // tab mailbox
                if (n_changeMailbox)
                {
                    // Slaves without the Mailbox feature keep their mailbox settings. A slave
                    // without state-change support is always set to polling. For example, choosing
                    // state-change mode still leaves such a slave with MailboxPollingMode = true.
                    if (slave.IsSupported(EcSlave.EFeature.Mailbox))
                    {
                        settings.MailboxPollingPeriod = Settings.MailboxPollingPeriod;
                        settings.MailboxPollingMode = (!slave.IsSupported(EcSlave.EFeature.MailboxStateChange)) ? true : Settings.MailboxPollingMode;
                    }
                }

                // write the new settings
                slave.SettingsData.Write(settings, true);
            }

            // Dependencies are refreshed once after all slaves are written. The flags are then
            // cleared through their properties, so the bindings are notified and CanApply becomes
            // false before the confirmation is shown.
            n_device.UpdateDependencies();
            ChangeStartupChecking = false;
            ChangeTimeouts = false;
            ChangeProcessData = false;
            ChangeWatchdog = false;
            ChangeMailbox = false;

            ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_MAIN_DIALOG_VM, LangMan[LangRes.Cmd_MainExpert_Info_Applied].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Updates the local settings on the slave. Used for EcAlias or set a different value then default.
        /// </summary>
        public void UpdateSettings()
        {
            if (n_device != null) // master and handled by Apply()-method
                return;

            // In slave mode every setting setter ends here, so each edit reaches the slave
            // immediately, with no Apply step.
            n_slave.SettingsData.Write(Settings, false);
        }

        #region Master Properties
        /// <summary>
        /// ViewModel wrapping the master's properties.
        /// </summary>
        public class MasterPropertiesViewModel : ViewModelBase
        {
            /// <summary>
            /// Filled once in the constructor and never changed afterwards; IsVisible reports
            /// whether it holds any entries.
            /// </summary>
            private readonly IList<MasterPropertyViewModel> _PROPERTIES = new List<MasterPropertyViewModel>();

            public MasterPropertiesViewModel(EcDevice device)
            {
                // iterate through Emi.ParamsGrp.Properties and wrap them
                foreach (var property in device.Emi.ParamsGrp.Properties)
                {
                    // Only visible Emi parameters are wrapped. If none are visible, IsVisible is
                    // false.
                    if (property.Value.Visible)
                    {
                        _PROPERTIES.Add(new MasterPropertyViewModel(device, property.Value));
                    }
                }
            }

            public IList<MasterPropertyViewModel> Properties
            {
                get { return _PROPERTIES; }
            }

            public bool IsVisible
            {
                get
                {
                    if (this.isDisposing)
                    {
                        return false;
                    }
                    return (_PROPERTIES.Count > 0);
                }
            }
        }

        /// <summary>
        /// ViewModel wrapping the EmiParamsGroup properties.
        /// </summary>
        public class MasterPropertyViewModel : ViewModelBase
        {
            private readonly EcDevice _DEVICE;
            private readonly EcEmiProperty _PROPERTY;

            public MasterPropertyViewModel(EcDevice device, EcEmiProperty property)
            {
                _DEVICE = device;
                _PROPERTY = property;
            }

            public string Description
            {
                get { return _PROPERTY.Description; }
            }

            public string Value
            {
                get { return _PROPERTY.Value; }
                set
                {
                    // Integer properties accept only text that parses as uint, so "abc" or "-5"
                    // are ignored. Even rejected input still refreshes the device dependencies and
                    // raises Value, which lets a binding re-read the unchanged value.
                    if (_PROPERTY.DataType == EcEmiProperty.EDataType.Integer)
                    {
                        uint re;
                        if (uint.TryParse(value, out re))
                        {
                            _PROPERTY.Value = value;
                        }
                    }
                    else
                    {
                        _PROPERTY.Value = value;
                    }

                    _DEVICE.UpdateDependencies();
                    OnPropertyChanged("Value");
                }
            }

            /// <summary>
            /// is the property of the Boolean format.
            /// </summary>
            public bool IsBoolean
            {
                // A missing property reads as not boolean instead of throwing.
                get { return (_PROPERTY == null) ? false : (_PROPERTY.DataType == EcEmiProperty.EDataType.Boolean); }
            }

            /// <summary>
            /// get or set the value as Boolean - function returns false if the property is not of format boolean.
            /// </summary>
            public bool IsChecked
            {
                // Non-boolean properties always read false. The setter ignores them and stores a
                // boolean as the text that bool.ToString gives, "True" or "False".
                get { return IsBoolean && _PROPERTY.GetAsBoolean(EcEmiProperty.EObject.Value); }
                set
                {
                    if (!IsBoolean)
                        return;
                    _PROPERTY.Value = value.ToString();
                    _DEVICE.UpdateDependencies();
                    OnPropertyChanged("IsChecked");
                }
            }
        }
        #endregion
    }
}
