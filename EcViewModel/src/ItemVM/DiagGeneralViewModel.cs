//===========================================================================
/// <summary>
/// 概要説明:診断タブ通信状態情報設定画面ビューモデルクラス。
/// </summary>
//===========================================================================
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using EcResources;
using EcCore;
using EcEniEngine;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// View model for the general diagnosis tab. It serves either the master, when no slave is
    /// given, or one slave. IsMasterMode (a null _SLAVE) picks the branch that every state rule,
    /// command and visibility rule takes. Data arrives two ways: OnGenericDeviceNotification
    /// handles device events, and UpdateMasterInfoCMI polls ESM and master or ESC data through the
    /// main dialog view model. State requests leave through ChangeState, which pauses the main
    /// dialog's worker around the ESM write.
    /// </summary>
    public class DiagGeneralViewModel : ViewModelBase
    {
        /// <summary>
        /// UpdateCableQuality compares these members by their integer values, so their order
        /// matters: EGood &lt; EConstricted &lt; EBad. A freshly created array element holds EGood.
        /// </summary>
        public enum ECableQuality
        {
            EGood,
            EConstricted,
            EBad,
        }

        /// <summary>
        /// Supplies the worker, the active-view check and the delegates that talk to the device. It
        /// is dereferenced without null checks throughout, so it is required even though the
        /// constructor does not test it.
        /// </summary>
        private readonly MainDialogViewModel _MAIN_DIALOG_VM = null;
        private readonly EcViewModel.TreeVM.DeviceViewModel _DEVICE_VM = null;
        /// <summary>
        /// Taken from deviceVm.Device.Device at construction. It is read only by
        /// FoeUpDownloadVisibility, which looks up the device's EMI "FoE" feature group.
        /// </summary>
        private readonly EcDevice _DEVICE = null;
        /// <summary>
        /// Null means this instance shows the master. Otherwise it shows this slave, and the
        /// slave's Address is used as Address - 1 to index the shared ESM notification array, so
        /// address 1 reads element 0.
        /// </summary>
        private readonly EcSlave _SLAVE = null;
        /// <summary>
        /// True only when the slave supports a mailbox. It gates nothing but the bootstrap command,
        /// so bootstrap is never offered in master mode.
        /// </summary>
        private readonly bool _ENABLE_BOOOTSTRAP = false;
        /// <summary>
        /// True only when the slave supports FoE. It feeds FoeUpDownloadVisibility only; the FoE
        /// commands' CanExecute does not check it.
        /// </summary>
        private readonly bool _ENABLE_FOE = false;

        /// <summary>
        /// Last known state, Unknown until a notification or a poll supplies one. CanChangeState
        /// and the FoE command guards read it.
        /// </summary>
        private EcEtherCatState n_currentState = EcEtherCatState.EEcEtherCatStateUnknown;
        /// <summary>
        /// ChangeState sets this to the requested target before writing, so the pending request
        /// shows at once. Most refresh paths then set it equal to n_currentState.
        /// </summary>
        private EcEtherCatState n_requestedState = EcEtherCatState.EEcEtherCatStateUnknown;
        /// <summary>
        /// Null until UpdateCableQuality first runs. After that it always holds four elements, one
        /// per port.
        /// </summary>
        private ECableQuality[] n_cableQuality = null;
        /// <summary>
        /// AL status code of the slave; 0 means no error is known. It is reset to 0 on master init,
        /// deinit and bus status notifications.
        /// </summary>
        private uint n_errorState;

        private RelayCommand n_changeStateToInitCommand;
        private RelayCommand n_changeStateToPreOpCommand;
        private RelayCommand n_changeStateToSafeOpCommand;
        private RelayCommand n_changeStateToOpCommand;
        private RelayCommand n_changeStateToBootStrapCommand;

        private RelayCommand n_foeDownloadCommand;
        private RelayCommand n_foeUploadCommand;

        /// <summary>
        /// Display texts for the master information fields. They are filled only by
        /// UpdateMasterInfo from n_masterInfo.
        /// </summary>
        private string n_numberOfBusSlaves;

        private string n_numberOfCfgSlaves;

        private string n_numberOfDcSlaves;

        private string n_dcInSync;

        private string n_topologyOk;

        private string n_linkConnected;

        private string n_slavesInMasterState;

        private string n_numberOfTxFrames;

        private string n_numberOfLostFrames;

        private string n_numberOfCyclicFrames;

        private string n_numberOfAcyclicFrames;

        private string n_foeFileName;

        /// <summary>
        /// Passed unchanged to both FoE transfers.
        /// </summary>
        private uint n_foePassword;

        /// <summary>
        /// Cast to uint and passed as the timeout of both FoE transfers. The constructor sets it to
        /// 60000.
        /// </summary>
        private int n_foeTimeout;

        /// <summary>
        /// Multiplied by 1024 before the upload call. The constructor default of 3000 becomes
        /// 3,072,000.
        /// </summary>
        private int n_foeMaxFileSize;
        
        /// <summary>
        /// Null until ReadMasterInfo or UpdateMasterInfoCMI supplies one. UpdateMasterInfo
        /// substitutes a fresh MasterInfo for null, and UpdateCableQuality skips normalisation for
        /// null.
        /// </summary>
        private EcMasterUnit.MasterInfo n_masterInfo;

        public DiagGeneralViewModel(MainDialogViewModel mainDialogVm, EcViewModel.TreeVM.DeviceViewModel deviceVm, EcSlave slave)
        {
            // Only deviceVm is checked because it is dereferenced immediately. A null slave is
            // valid and selects master mode.
            if (deviceVm == null)
            {
                throw new System.ArgumentNullException("deviceVm");
            }

            this._MAIN_DIALOG_VM = mainDialogVm;
            this._DEVICE_VM = deviceVm;
            this._DEVICE = deviceVm.Device.Device;
            this._SLAVE = slave;

            // Master mode keeps both features off; only the slave branch below turns them on.
            this._ENABLE_BOOOTSTRAP = false;
            this._ENABLE_FOE = false;

            // The initial FoE parameters go through the properties, so each raises its change
            // notification.
            this.FoeFileName = string.Empty;
            this.FoeTimeout = (int)60000;
            this.FoeMaxFileSize = (int)3000;

            // n_masterInfo is still null at this point, so the fields show the values of a fresh
            // MasterInfo. DcInSync shows "-" whenever that instance's DC slave count is 0.
            this.UpdateMasterInfo();

            if (this._SLAVE != null)
            {
                this._ENABLE_BOOOTSTRAP = this._SLAVE.IsSupported(EcSlave.EFeature.EMailBox);
                this._ENABLE_FOE = this._SLAVE.IsSupported(EcSlave.EFeature.EFileAccessOverEtherCat);
                
                // SlaveEsmNotification is a static array shared through MainDialogViewModel. While
                // it is null no notification has been read, and the state starts as Unknown. The
                // requested state starts equal to the current one.
                var state = (MainDialogViewModel.SlaveEsmNotification == null) ? EcEtherCatState.EEcEtherCatStateUnknown : GetStateConvertESM((EcFuncs.EsmOperation)(MainDialogViewModel.SlaveEsmNotification[this._SLAVE.Address - 1]));
                this.n_currentState = this.n_requestedState = state;
                this.n_errorState = 0;
                this.OnPropertyChanged("CurrentState");
                this.OnPropertyChanged("RequestedState");
            }
            else
            {
                // The master view converts the static MasterEsmNotification. The result stays
                // Unknown while SlaveEsmNotification is still null.
                var state = (MainDialogViewModel.SlaveEsmNotification == null) ? EcEtherCatState.EEcEtherCatStateUnknown : GetStateConvertESM((EcFuncs.EsmOperation)MainDialogViewModel.MasterEsmNotification);
                this.n_currentState = this.n_requestedState = state;
                this.n_errorState = 0;
                this.OnPropertyChanged("CurrentState");
                this.OnPropertyChanged("RequestedState");
            }
        }

        /// <summary>
        /// Raw state for callers that need the enum rather than the display text, such as the FoE
        /// guards.
        /// </summary>
        public EcEtherCatState CurrentStateAsEnum
        {
            get { return this.n_currentState; }
        }

        public string CurrentState
        {
            // The resource text is looked up at the state's integer value plus 31100. The resource
            // table therefore needs an entry for every EcEtherCatState value, Unknown included.
            get { return LangMan[(int)this.n_currentState + 31100].Text; }
        }

        public string RequestedState
        {
            // Same lookup as CurrentState, applied to the requested state.
            get { return LangMan[(int)this.n_requestedState + 31100].Text; }
        }

        public ECableQuality[] CableQuality
        {
            get { return this.n_cableQuality; }
            set
            {
                // Reference comparison. UpdateCableQuality always builds a new array, so every
                // call raises the notification even when the port qualities are unchanged.
                if (this.n_cableQuality != value)
                {
                    this.n_cableQuality = value;
                    this.OnPropertyChanged("CableQuality");
                }
            }
        }

        public uint ErrorState
        {
            get { return this.n_errorState; }
        }

        public string ErrorStateAsString
        {
            // The numeric AL status code is turned into text by EcSlave; ErrorState keeps the raw
            // number.
            get { return EcSlave.ConvertAlStatusCodeToString(this.n_errorState); }
        }

        public Visibility SlaveVisibility
        {
            // Slave-only parts of the view collapse in master mode; MasterVisibility is the exact
            // inverse.
            get { return (this.IsMasterMode()) ? Visibility.Collapsed : Visibility.Visible; }
        }

        public string FoeFileName
        {
            get { return this.n_foeFileName; }
            set
            {
                if (this.n_foeFileName != value)
                {
                    this.n_foeFileName = value;
                    this.OnPropertyChanged("FoeFileName");
                }
            }
        }

        public uint FoePassword
        {
            get { return this.n_foePassword; }
            set
            {
                if (this.n_foePassword != value)
                {
                    this.n_foePassword = value;
                    this.OnPropertyChanged("FoePassword");
                }
            }
        }

        public int FoeTimeout
        {
            get { return this.n_foeTimeout; }
            set
            {
                if (this.n_foeTimeout != value)
                {
                    this.n_foeTimeout = value;
                    this.OnPropertyChanged("FoeTimeout");
                }
            }
        }

        public int FoeMaxFileSize
        {
            get { return this.n_foeMaxFileSize; }
            set
            {
                if (this.n_foeMaxFileSize != value)
                {
                    this.n_foeMaxFileSize = value;
                    this.OnPropertyChanged("FoeMaxFileSize");
                }
            }
        }

        public Visibility FoeUpDownloadVisibility
        {
            // Visible only in slave mode, when the slave supports FoE and the device's EMI "FoE"
            // group allows up/download mode. The && chain stops before _DEVICE.Emi is read in
            // master mode.
            get { return ((!this.IsMasterMode() && this._ENABLE_FOE) && this._DEVICE.Emi.FeaturesGrp["FoE"].GetAsBoolean(EcEmiProperty.EObject.SupportUpDownloadMode)) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility MasterVisibility
        {
            get { return (this.IsMasterMode() ? Visibility.Visible : Visibility.Collapsed); }
        }

        public string NumberOfBusSlaves
        {
            get { return this.n_numberOfBusSlaves; }
            set
            {
                // A null backing field always takes the new value and raises the notification;
                // after that only a different string does. The same pattern is used by every text
                // property below.
                if (this.n_numberOfBusSlaves == null || !this.n_numberOfBusSlaves.Equals(value))
                {
                    this.n_numberOfBusSlaves = value;
                    this.OnPropertyChanged("NumberOfBusSlaves");
                }
            }
        }

        /// <summary>
        /// Read by UpdateCableQuality through the device's "General" view model to get the cyclic
        /// frame count.
        /// </summary>
        public EcMasterUnit.MasterInfo MasterInfo
        {
            get { return this.n_masterInfo; }
        }

        public string NumberOfCfgSlaves
        {
            get { return this.n_numberOfCfgSlaves; }
            set
            {
                if (this.n_numberOfCfgSlaves == null || !this.n_numberOfCfgSlaves.Equals(value))
                {
                    this.n_numberOfCfgSlaves = value;
                    this.OnPropertyChanged("NumberOfCfgSlaves");
                }
            }
        }

        public string NumberOfDcSlaves
        {
            get { return this.n_numberOfDcSlaves; }
            set
            {
                if (this.n_numberOfDcSlaves == null || !this.n_numberOfDcSlaves.Equals(value))
                {
                    this.n_numberOfDcSlaves = value;
                    this.OnPropertyChanged("NumberOfDcSlaves");
                }
            }
        }

        public string DcInSync
        {
            get { return this.n_dcInSync; }
            set
            {
                if (this.n_dcInSync == null || !this.n_dcInSync.Equals(value))
                {
                    this.n_dcInSync = value;
                    this.OnPropertyChanged("DcInSync");
                }
            }
        }

        public string TopologyOk
        {
            get { return this.n_topologyOk; }
            set
            {
                if (this.n_topologyOk == null || !this.n_topologyOk.Equals(value))
                {
                    this.n_topologyOk = value;
                    this.OnPropertyChanged("TopologyOk");
                }
            }
        }

        public string LinkConnected
        {
            get { return this.n_linkConnected; }
            set
            {
                if (this.n_linkConnected == null || !this.n_linkConnected.Equals(value))
                {
                    this.n_linkConnected = value;
                    this.OnPropertyChanged("LinkConnected");
                }
            }
        }

        public string SlavesInMasterState
        {
            get { return this.n_slavesInMasterState; }
            set
            {
                if (this.n_slavesInMasterState == null || !this.n_slavesInMasterState.Equals(value))
                {
                    this.n_slavesInMasterState = value;
                    this.OnPropertyChanged("SlavesInMasterState");
                }
            }
        }

        public string NumberOfTxFrames
        {
            get { return this.n_numberOfTxFrames; }
            set
            {
                if (this.n_numberOfTxFrames == null || !this.n_numberOfTxFrames.Equals(value))
                {
                    this.n_numberOfTxFrames = value;
                    this.OnPropertyChanged("NumberOfTxFrames");
                }
            }
        }

        public string NumberOfLostFrames
        {
            get { return this.n_numberOfLostFrames; }
            set
            {
                if (this.n_numberOfLostFrames == null || !this.n_numberOfLostFrames.Equals(value))
                {
                    this.n_numberOfLostFrames = value;
                    this.OnPropertyChanged("NumberOfLostFrames");
                }
            }
        }

        public string NumberOfCyclicFrames
        {
            get { return this.n_numberOfCyclicFrames; }
            set
            {
                if (this.n_numberOfCyclicFrames == null || !this.n_numberOfCyclicFrames.Equals(value))
                {
                    this.n_numberOfCyclicFrames = value;
                    this.OnPropertyChanged("NumberOfCyclicFrames");
                }
            }
        }

        public string NumberOfAcyclicFrames
        {
            get { return this.n_numberOfAcyclicFrames; }
            set
            {
                if (this.n_numberOfAcyclicFrames == null || !this.n_numberOfAcyclicFrames.Equals(value))
                {
                    this.n_numberOfAcyclicFrames = value;
                    this.OnPropertyChanged("NumberOfAcyclicFrames");
                }
            }
        }

        /// <summary>
        /// The four plain state guards all defer to CanChangeState with their own target.
        /// </summary>
        private bool CanChangeStateToInit
        {
            get { return this.CanChangeState(EcEtherCatState.EEcEtherCatStateInit); }
        }

        private bool CanChangeStateToPreOp
        {
            get { return this.CanChangeState(EcEtherCatState.EEcEtherCatStatePreOperational); }
        }

        private bool CanChangeStateToSafeOp
        {
            get { return this.CanChangeState(EcEtherCatState.EEcEtherCatStateSafeOperational); }
        }

        private bool CanChangeStateToOp
        {
            get { return this.CanChangeState(EcEtherCatState.EEcEtherCatStateOperational); }
        }

        private bool CanChangeStateToBootStrap
        {
            // Bootstrap also needs mailbox support, which is false in master mode. The master can
            // therefore never request bootstrap, even though CanChangeState alone would allow it.
            get { return (this._ENABLE_BOOOTSTRAP && this.CanChangeState(EcEtherCatState.EEcEtherCatStateBootstrap)); }
        }

        private bool CanFoeDownload
        {
            // FoE transfers are allowed in every state except Init, including Unknown. Upload uses
            // the same rule.
            get { return (this.CurrentStateAsEnum != EcEtherCatState.EEcEtherCatStateInit); }
        }

        private bool CanFoeUpload
        {
            get { return this.CanFoeDownload; }
        }

        public Visibility IsEnablePIDSX_ENG_Visibility
        {
            // Shown only while the main dialog's IsEnablePIDSX_ENG flag is true.
            get { return (!_MAIN_DIALOG_VM.IsEnablePIDSX_ENG) ? Visibility.Collapsed : Visibility.Visible; }
        }
        public ICommand ChangeStateToInitCommand
        {
            get
            {
                // Each command is created on first read and cached, so every binding gets the same
                // instance. Its CanExecute re-evaluates the state rule on every query.
                return (this.n_changeStateToInitCommand ?? (this.n_changeStateToInitCommand = new RelayCommand(
                    (object param) =>
                    {
                        this.ChangeStateToInit();
                    },
                    (object param) =>
                    {
                        return (this.CanChangeStateToInit);
                    })));
            }
        }

        public ICommand ChangeStateToPreOpCommand
        {
            get
            {
                return (this.n_changeStateToPreOpCommand ?? (this.n_changeStateToPreOpCommand = new RelayCommand(
                    (object param) =>
                    {
                        this.ChangeStateToPreOp();
                    },
                    (object param) =>
                    {
                        return (this.CanChangeStateToPreOp);
                    })));
            }
        }

        public ICommand ChangeStateToSafeOpCommand
        {
            get
            {
                return (this.n_changeStateToSafeOpCommand ?? (this.n_changeStateToSafeOpCommand = new RelayCommand(
                    (object param) =>
                    {
                        this.ChangeStateToSafeOp();
                    },
                    (object param) =>
                    {
                        return (this.CanChangeStateToSafeOp);
                    })));
            }
        }

        public ICommand ChangeStateToOpCommand
        {
            get
            {
                return (this.n_changeStateToOpCommand ?? (this.n_changeStateToOpCommand = new RelayCommand(
                    (object param) =>
                    {
                        this.ChangeStateToOp();
                    },
                    (object param) =>
                    {
                        return (this.CanChangeStateToOp);
                    })));
            }
        }

        public ICommand ChangeStateToBootStrapCommand
        {
            get
            {
                return (this.n_changeStateToBootStrapCommand ?? (this.n_changeStateToBootStrapCommand = new RelayCommand(
                    (object param) =>
                    {
                        this.ChangeStateToBootStrap();
                    },
                    (object param) =>
                    {
                        return (this.CanChangeStateToBootStrap);
                    })));
            }
        }

        public ICommand FoeDownloadCommand
        {
            get
            {
                return (this.n_foeDownloadCommand ?? (this.n_foeDownloadCommand = new RelayCommand(
                    (object param) =>
                    {
                        this.FoeDownload();
                    },
                    (object param) =>
                    {
                        return (this.CanFoeDownload);
                    })));
            }
        }

        public ICommand FoeUploadCommand
        {
            get
            {
                return (this.n_foeUploadCommand ?? (this.n_foeUploadCommand = new RelayCommand(
                    (object param) =>
                    {
                        this.FoeUpload();
                    },
                    (object param) =>
                    {
                        return (this.CanFoeUpload);
                    })));
            }
        }

        /// <summary>
        /// Events are handled in two stages. The first switch resets state for master lifecycle and
        /// bus events in both modes. The second switch, chosen by mode, refreshes the state from
        /// its source.
        /// </summary>
        public override void OnGenericDeviceNotification(EcCore.NotificationCode code, object data, string msg)
        {
            switch (code)
            {
                case EcCore.NotificationCode.NotifyMasterInit:
                case EcCore.NotificationCode.NotifyMasterDeinit:
                    {
                        this.n_currentState = EcEtherCatState.EEcEtherCatStateUnknown;
                        this.n_requestedState = EcEtherCatState.EEcEtherCatStateUnknown;
                        this.n_errorState = 0;

                        // When the event carries MasterEventArgs with ErrorStatus set, the state
                        // is read back from the device rather than left Unknown. The requested
                        // state mirrors it.
                        EcCore.MasterEventArgs masterData = data as EcCore.MasterEventArgs;
                        if (masterData != null)
                        {
                            if (masterData.ErrorStatus)
                            {
                                this.n_currentState = this._DEVICE_VM.Device.GetMasterState();
                                this.n_requestedState = n_currentState;
                            }
                        }
                        this.OnPropertyChanged("CurrentState");
                        this.OnPropertyChanged("RequestedState");
                        break;
                    }

                // A bus status change clears state and error, and also announces ErrorState.
                case EcCore.NotificationCode.NotifyMasterBusStatus:
                    {
                        this.n_currentState = EcEtherCatState.EEcEtherCatStateUnknown;
                        this.n_requestedState = EcEtherCatState.EEcEtherCatStateUnknown;
                        this.n_errorState = 0;
                        this.OnPropertyChanged("CurrentState");
                        this.OnPropertyChanged("RequestedState");
                        this.OnPropertyChanged("ErrorState");
                        break;
                    }
            }

            if (this.IsMasterMode())
            {
                switch (code)
                {
                    case EcCore.NotificationCode.NotifyMasterEsmDataUpdate:
                        {
                            // An Unknown conversion is ignored, so an unmapped ESM code does not
                            // erase a known master state.
                            var state = GetStateConvertESM((EcFuncs.EsmOperation)MainDialogViewModel.MasterEsmNotification);
                            if (state != EcEtherCatState.EEcEtherCatStateUnknown)
                            {
                                this.n_currentState = state;
                                this.OnPropertyChanged("CurrentState");

                                this.n_requestedState = state;
                                this.OnPropertyChanged("RequestedState");
                            }
                            break;
                        }

                    case EcCore.NotificationCode.NotifyMasterMasterInformation:
                        {
                            // Master info is reread only for the active view, and only when the
                            // device exists and is Ready.
                            if (!this._MAIN_DIALOG_VM.IsActiveView(this))
                                break;

                            var device = this._DEVICE_VM.Device;
                            if (device == null)
                                break;

                            if (device.State != EcMasterUnitState.Ready)
                                break;

                            // A failed read replaces the cached info with a fresh MasterInfo
                            // rather than keeping stale values. The display texts are then
                            // rebuilt.
                            if (!device.Device.ReadMasterInfo(out this.n_masterInfo))
                            {
                                this.n_masterInfo = new EcMasterUnit.MasterInfo();
                            }
                            this.UpdateMasterInfo();
                            break;
                        }

                    default:
                        break;
                }
            }
            else
            {       
                // In slave mode, Init and BusStatus reach this switch after the first switch has
                // reset the state to Unknown. The slave's error info and state are therefore read
                // again immediately.
                switch (code)
                {
                    case EcCore.NotificationCode.NotifyMasterInit:
                    case EcCore.NotificationCode.NotifyMasterBusStatus:
                    case EcCore.NotificationCode.NotifyMasterSlaveStateChange:
                        {
                            var device = this._DEVICE_VM.Device;
                            if (device == null)
                                break;

                            if (device.State != EcMasterUnitState.Ready)
                                break;

                            EcMasterUnit.SlaveErr slaveErrData;
                            // The error code and cable quality are refreshed only when the error
                            // info read succeeds; the state is refreshed in either case.
                            // UpdateCableQuality runs before UpdateStateMachineOfSlave, so after
                            // an Init or BusStatus reset the state is still Unknown and every port
                            // gets EGood.
                            if (this._SLAVE.GetSlaveErrorInfo(out slaveErrData))
                            {
                                uint errorState = slaveErrData.ErrCode;
                                if (errorState != this.n_errorState)
                                {
                                    this.n_errorState = errorState;
                                    this.OnPropertyChanged("ErrorState");
                                }

                                this.UpdateCableQuality(slaveErrData);
                            }

                            this.UpdateStateMachineOfSlave();
                            break;
                        }

                    case EcCore.NotificationCode.NotifyMasterEsmDataUpdate:
                        {
                            this.UpdateStateMachineOfSlave();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The state source depends on the slave kind. Unmanaged slaves are read from the cached
        /// slave state; managed slaves are read from the shared ESM notification array.
        /// </summary>
        private void UpdateStateMachineOfSlave()
        {
            if (this._SLAVE.IsSlaveUnmanaged())
            {
                EcEtherCatState state = EcEtherCatState.EEcEtherCatStateUnknown;
                EcEtherCatState reqState = EcEtherCatState.EEcEtherCatStateUnknown;
                // The cache reports current and requested state separately. Each one is announced
                // only when it changes. A failed cache read leaves both untouched.
                if (this._SLAVE.GetSlaveStateByAddressFromCache(ref state, ref reqState))
                {
                    if (state != this.n_currentState)
                    {
                        this.n_currentState = state;
                        this.OnPropertyChanged("CurrentState");
                    }

                    if (reqState != this.n_requestedState)
                    {
                        this.n_requestedState = reqState;
                        this.OnPropertyChanged("RequestedState");
                    }
                }
            }
            else
            {
                // GetStateConvertESM maps only four operations, so bootstrap and unmapped codes
                // give Unknown and are ignored here. The requested state is forced equal to the
                // current one.
                var state = (MainDialogViewModel.SlaveEsmNotification == null) ? EcEtherCatState.EEcEtherCatStateUnknown : GetStateConvertESM((EcFuncs.EsmOperation)(MainDialogViewModel.SlaveEsmNotification[this._SLAVE.Address - 1]));
                if ((state != EcEtherCatState.EEcEtherCatStateUnknown) && (state != this.n_currentState))
                {
                    this.n_currentState = state;
                    this.n_requestedState = n_currentState;
                    this.OnPropertyChanged("CurrentState");
                    this.OnPropertyChanged("RequestedState");
                }
            }
        }

        /// <summary>
        /// Grades each of the four ports from the slave error counters and publishes the result as
        /// a new array through CableQuality.
        /// </summary>
        public void UpdateCableQuality(EcMasterUnit.SlaveErr errorData)
        {
            // Elements default to EGood. In Unknown or Init the counters are not evaluated, and
            // all four ports report EGood.
            var cableQuality = new ECableQuality[4];

            if (this.n_currentState == EcEtherCatState.EEcEtherCatStateUnknown || this.n_currentState == EcEtherCatState.EEcEtherCatStateInit)
            {
                this.CableQuality = cableQuality;
                return;
            }

            uint numOfCyclics = 1;

            // The divisor comes from the device's "General" view model, and the cast requires that
            // entry to be a DiagGeneralViewModel. The divisor stays 1 when that model has no
            // master info or reports zero cyclic frames, so the division below never divides by
            // zero.
            if (this._DEVICE_VM != null)
            {
                var dia = (DiagGeneralViewModel)this._DEVICE_VM.ViewModels["General"];

                if (dia.MasterInfo != null)
                {
                    uint numOfCyclicFrames = dia.MasterInfo.NumOfCyclicFrames;
                    if (numOfCyclicFrames > 0)
                    {
                        numOfCyclics = numOfCyclicFrames;
                    }
                }
            }

            for (int portNo = 0; portNo < 4; portNo++)
            {
                byte lostLinkCntr = errorData.LostLinkCntr[portNo];
                // Counters are scaled to errors per million cyclic frames. For example, RxErrCntr
                // 3 with 1500 cyclic frames gives 3 / 1500 × 10^6 = 2000. The lost-link counter is
                // compared unscaled. The processing unit counter is not per port, so the same
                // value is tested for all four ports.
                double rxErrCntr = (errorData.RxErrCntr[portNo] / ((double)numOfCyclics)) * Math.Pow(10.0, 6.0);
                double invalidFrameCntr = (errorData.InvalidFrameCntr[portNo] / ((double)numOfCyclics)) * Math.Pow(10.0, 6.0);
                double procUnitErrCntr = (errorData.ProcUnitErrCntr / ((double)numOfCyclics)) * Math.Pow(10.0, 6.0);

                // Four checks run in sequence. An error threshold sets EBad. A warning threshold
                // raises the grade to at least EConstricted without lowering an earlier EBad. The
                // worst result therefore wins whatever the check order, e.g. a warning on rx
                // errors followed by an error on invalid frames yields EBad.
                var cq = ECableQuality.EGood;

                if (lostLinkCntr >= EcDefaultSettings.DiagGeneralErrorLvlLostLink)
                {
                    cq = ECableQuality.EBad;
                }
                else if (lostLinkCntr >= EcDefaultSettings.DiagGeneralWarningLvlLostLink)
                {
                    cq = ((int)cq > (int)ECableQuality.EConstricted) ? cq : ECableQuality.EConstricted;
                }

                if (rxErrCntr >= EcDefaultSettings.DiagGeneralErrLvlRxError)
                {
                    cq = ECableQuality.EBad;
                }
                else if (rxErrCntr >= EcDefaultSettings.DiagGeneralWarnLvlRxError)
                {
                    cq = ((int)cq > (int)ECableQuality.EConstricted) ? cq : ECableQuality.EConstricted;
                }

                if (invalidFrameCntr >= EcDefaultSettings.DiagGeneralErrLvlInvalidFrame)
                {
                    cq = ECableQuality.EBad;
                }
                else if (invalidFrameCntr >= EcDefaultSettings.DiagGeneralWarnLvlInvalidFrame)
                {
                    cq = ((int)cq > (int)ECableQuality.EConstricted) ? cq : ECableQuality.EConstricted;
                }

                if (procUnitErrCntr >= EcDefaultSettings.DiagGeneralErrLvlProcUnitErr)
                {
                    cq = ECableQuality.EBad;
                }
                else if (procUnitErrCntr >= EcDefaultSettings.DiagGeneralWarnLvlProcUnitErr)
                {
                    cq = ((int)cq > (int)ECableQuality.EConstricted) ? cq : ECableQuality.EConstricted;
                }

                cableQuality[portNo] = cq;
            }

            this.CableQuality = cableQuality;
        }


        /// <summary>
        /// Rebuilds every master information text from n_masterInfo. Each setter raises its
        /// notification only when the text changes.
        /// </summary>
        private void UpdateMasterInfo()
        {
            // A null cache is shown as a fresh MasterInfo, so the fields never stay unset.
            var temp = (this.n_masterInfo != null) ? this.n_masterInfo : new EcMasterUnit.MasterInfo();

            this.NumberOfBusSlaves = temp.NumOfBusSlaves.ToString();
            this.NumberOfCfgSlaves = temp.NumOfCfgSlaves.ToString();
            this.NumberOfDcSlaves = temp.NumOfDcSlaves.ToString();
            // DC sync is meaningful only with DC slaves; "-" is shown when the count is 0. The
            // boolean fields map to one of two resource texts.
            if (temp.NumOfDcSlaves > 0)
            {
                this.DcInSync = temp.DcInSync ? LangMan[20017].Text : LangMan[20018].Text;
            }
            else
            {
                this.DcInSync = "-";
            }
            this.TopologyOk = temp.TopologyOk ? LangMan[20017].Text : LangMan[20018].Text;
            this.LinkConnected = temp.LinkConnected ? LangMan[20017].Text : LangMan[20018].Text;
            this.SlavesInMasterState = temp.SlavesInMasterState ? LangMan[20017].Text : LangMan[20018].Text;
            this.NumberOfTxFrames = temp.NumOfTxFrames.ToString();
            this.NumberOfLostFrames = temp.NumOfLostFrames.ToString();
            this.NumberOfCyclicFrames = temp.NumOfCyclicFrames.ToString();
            this.NumberOfAcyclicFrames = temp.NumOfAcyclicFrames.ToString();
        }

        /// <summary>
        /// Polling path that refreshes state, error code and master counters through the main
        /// dialog's delegates. Every return in it yields true, so its result carries no failure
        /// information.
        /// </summary>
        public bool UpdateMasterInfoCMI()
        {
            var escData = String.Empty;
            var messageAll = String.Empty;
            UInt16 esmOpertaion = 0;
            UInt16[] esmOperationSlaveEachAddress;
            uint sentFrames = 0;
            uint receivedFrames = 0;
            var masterInfoAll = default(EcFuncs.TMasterInformationData);
            UInt16 inIdx = 0;
            UInt16 inSubIdx = 0;

            var escDatas = new List<EcFuncs.TEscRegisterData>();

            // Inactive views skip the poll entirely and keep their previous values.
            if (!this._MAIN_DIALOG_VM.IsActiveView(this))
                return true;

            // The snapshot is stored in static MainDialogViewModel fields. Every instance,
            // UpdateStateMachineOfSlave and CanChangeState then read the same ESM data.
            this._MAIN_DIALOG_VM.DelegateEcDiagnosisModeGetEsmNotification(out esmOpertaion, out esmOperationSlaveEachAddress, out sentFrames, out receivedFrames, out messageAll);
            MainDialogViewModel.SlaveEsmNotification = esmOperationSlaveEachAddress;
            MainDialogViewModel.MasterEsmNotification = esmOpertaion;
            this.OnPropertyChanged("CurrentState");

            if (this.IsMasterMode())
            {
                // Only the master reads master information. If conversion fails, masterInfoAll
                // stays at its default value.
                this._MAIN_DIALOG_VM.DelegateGetEcMasterInformation(out escData, out messageAll, false);

                if (!EcFuncs.convertToolCommMasterInformationData(escData, out masterInfoAll))
                {
                    //連続でReadしている影響でonGenericMOdeNotificationでDelegateGetEcMasterInformationが
                    //実行され前回見ていた情報表示するパターンがある為、エラー表示スルーする
                }
            }
            else
            {
                // A slave reads one ESC entry for its own address. escDatas stays empty in master
                // mode, which makes n_errorState 0 below.
                EcFuncs.convEscIndexToAddress(308, 308, out inIdx, out inSubIdx);
                this._MAIN_DIALOG_VM.DelegateGetEcESC((UInt16)this._SLAVE.Address, inIdx, inSubIdx, out escData, out messageAll, false);
                EcFuncs.convertToolCommEscData(escData, inIdx, inSubIdx, out escDatas);
            }

            if (this.n_masterInfo == null)
            {
                this.n_masterInfo = new EcMasterUnit.MasterInfo();
            }
			
            // In both modes the current and requested state are set to the same converted ESM
            // code.
            if (this.IsMasterMode())
            {
                this.n_currentState = GetStateConvertESM((EcFuncs.EsmOperation)esmOpertaion);
                this.n_requestedState = GetStateConvertESM((EcFuncs.EsmOperation)esmOpertaion);
            }
            else
            {
                // The slave's entry sits at Address - 1, so the array must cover this slave's
                // address.
                this.n_currentState = GetStateConvertESM((EcFuncs.EsmOperation)esmOperationSlaveEachAddress[(this._SLAVE.Address - 1)]);
                this.n_requestedState = GetStateConvertESM((EcFuncs.EsmOperation)esmOperationSlaveEachAddress[(this._SLAVE.Address - 1)]);
            }

            this.n_errorState = (escDatas.Count == 0) ? 0 : Convert.ToUInt32(escDatas[0].value);

            // Only the fields assigned here change. NumOfCyclicFrames and NumOfAcyclicFrames keep
            // whatever they held before. The configured slave count comes from the static
            // MainDialogViewModel value, not from the device.
            this.n_masterInfo.NumOfBusSlaves = masterInfoAll.nNumberOfFoundSlaves;
            this.n_masterInfo.NumOfCfgSlaves = MainDialogViewModel.NumberOfSlavesInConfig;
            this.n_masterInfo.NumOfDcSlaves = masterInfoAll.nNumberOfDCSlaves;
            this.n_masterInfo.DcInSync = masterInfoAll.bDcInSync;
            this.n_masterInfo.TopologyOk = masterInfoAll.bToporogyOk;
            this.n_masterInfo.LinkConnected = masterInfoAll.bLinkConnected;
            this.n_masterInfo.SlavesInMasterState = masterInfoAll.bSlavesInMasterState;
            this.n_masterInfo.NumOfTxFrames = sentFrames;
            // The absolute difference covers received exceeding sent. A gap of 3 or less is shown
            // as 0. For example, 1000 sent and 998 received shows 0, while 1000 sent and 996
            // received shows 4.
            uint lostFrames = (uint)Math.Abs((long)sentFrames - (long)receivedFrames);
            if (lostFrames <= 3) lostFrames = 0;
            this.n_masterInfo.NumOfLostFrames = lostFrames;


            // Pushes the updated cache into the display texts.
            this.UpdateMasterInfo();

            return true;
        }

        /// <summary>
        /// Each state handler forwards a fixed target to ChangeState. CanChangeState with the same
        /// target guards it through the command's CanExecute.
        /// </summary>
        private void ChangeStateToInit()
        {
            this.ChangeState(EcEtherCatState.EEcEtherCatStateInit);
        }

        private void ChangeStateToPreOp()
        {
            this.ChangeState(EcEtherCatState.EEcEtherCatStatePreOperational);
        }

        private void ChangeStateToSafeOp()
        {
            this.ChangeState(EcEtherCatState.EEcEtherCatStateSafeOperational);
        }

        private void ChangeStateToOp()
        {
            this.ChangeState(EcEtherCatState.EEcEtherCatStateOperational);
        }

        private void ChangeStateToBootStrap()
        {
            this.ChangeState(EcEtherCatState.EEcEtherCatStateBootstrap);
        }

        /// <summary>
        /// Downloads a user-chosen local file to the slave over FoE, using FoeFileName, FoePassword
        /// and FoeTimeout, inside a progress dialog.
        /// </summary>
        private void FoeDownload()
        {
            var dialog = new EcViewModel.DialogService.OpenFileDialogViewModel();
            dialog.FileName = String.Empty;
            dialog.Filter = LangMan[3354].Text;
            dialog.Title = LangMan[3353].Text;
            if (EcViewModel.DialogService.ServiceLocator.Resolve<EcViewModel.DialogService.IDialogService>().ShowOpenFileDialog(this._MAIN_DIALOG_VM, dialog))
            {
                String foeFile = dialog.FileName;
                bool success = false;
                // The lambda writes success, which is read after Show returns. It stays false
                // unless the slave reports a successful download, and false leads to the master
                // error message below.
                EcViewModel.DialogsVM.ProgressDialogViewModelHelper.Show(this._MAIN_DIALOG_VM, LangMan[3356].Text, () =>
                {
                    success = this._SLAVE.FoeDownload(foeFile, this.FoeFileName, this.FoePassword, (uint)this.n_foeTimeout);
                }, false);
                if (!success)
                {
                    this._DEVICE_VM.ShowMasterError(3358);
                }
            }
        }

        private void FoeUpload()
        {
            // Uploads from the slave over FoE into a user-chosen local file. The maximum size
            // comes from FoeMaxFileSize times 1024.
            var dialog = new EcViewModel.DialogService.SaveFileDialogViewModel();
            dialog.FileName = String.Empty;
            dialog.Filter = LangMan[3354].Text;
            dialog.Title = LangMan[3350].Text;
            if (EcViewModel.DialogService.ServiceLocator.Resolve<EcViewModel.DialogService.IDialogService>().ShowSaveFileDialog(this._MAIN_DIALOG_VM, dialog))
            {
                String foeFile = dialog.FileName;
                bool success = false;
                EcViewModel.DialogsVM.ProgressDialogViewModelHelper.Show(this._MAIN_DIALOG_VM, LangMan[3355].Text, () =>
                {
                    // With the default FoeMaxFileSize of 3000, the limit passed is 3,072,000.
                    success = this._SLAVE.FoeUpload(foeFile, this.FoeFileName, (uint)(this.n_foeMaxFileSize * 1024), this.FoePassword, (uint)this.n_foeTimeout);
                }, false);
                if (!success)
                {
                    this._DEVICE_VM.ShowMasterError(3357);
                }
            }
        }

        /// <summary>
        /// A null slave is the only thing that marks master mode.
        /// </summary>
        private bool IsMasterMode()
        {
           return (this._SLAVE == null);
        }

        /// <summary>
        /// The master may go to any state other than its current one. A slave must be managed and
        /// differ from the target. A slave leaves bootstrap only toward Init, and enters bootstrap
        /// only when both it and the master are in Init. Otherwise the target's integer value must
        /// not exceed that of the master's state.
        /// </summary>
        private bool CanChangeState(EcEtherCatState state)
        {
            if (this.IsMasterMode())
            {
                if (this.n_currentState != state)
                {
                    return true;
                }
            }
            else
            {
                // Unmanaged slaves are read-only here; all their state commands are disabled.
                if (this._SLAVE.IsSlaveUnmanaged())
                {
                    return false;
                }

                if (this.n_currentState != state)
                {
                    // Bootstrap exits only to Init.
                    if (this.n_currentState == EcEtherCatState.EEcEtherCatStateBootstrap)
                    {
                        if (state == EcEtherCatState.EEcEtherCatStateInit)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    if (state == EcEtherCatState.EEcEtherCatStateBootstrap)
                    {
                        // Entering bootstrap needs both this slave and the master's ESM state at
                        // Init.
                        if ((this.n_currentState == EcEtherCatState.EEcEtherCatStateInit) && (GetStateConvertESM((EcFuncs.EsmOperation)MainDialogViewModel.MasterEsmNotification) == EcEtherCatState.EEcEtherCatStateInit))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // The master's state comes from the shared ESM snapshot. A slave target whose
                    // integer value is above the master's state is refused.
                    if ((int)GetStateConvertESM((EcFuncs.EsmOperation)MainDialogViewModel.MasterEsmNotification) >= (int)state)
                    {
                        return true;
                    }
                }
            }
            // Same-state requests and every other refused case end here.
            return false;
        }

        /// <summary>
        /// Writes an ESM request for newState through the main dialog. It pauses the worker around
        /// the write, restarts it afterwards, and on success shows newState as the current state.
        /// </summary>
        private void ChangeState(EcEtherCatState newState)
        {
            // The request is shown before the write and stays shown even if the write fails.
            this.n_requestedState = newState;
            this.OnPropertyChanged("RequestedState");
            var escData = String.Empty;
            var message = String.Empty;
            int resultCode;
            if (this.IsMasterMode())
            {
                // The worker is cancelled, and the UI thread pumps messages with DoEvents until
                // the worker is idle, so the ESM write does not overlap its traffic. Without a
                // worker the loop ends at once.
                if (this._MAIN_DIALOG_VM.Worker != null)
                {
                    this._MAIN_DIALOG_VM.Worker.CancelAsync();
                }
                while (((this._MAIN_DIALOG_VM.Worker != null) && (this._MAIN_DIALOG_VM.Worker.IsBusy)))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // Builds the request file in the temporary download directory with the ESM
                // operation for newState. Address 0 sends it to the master.
                EcFuncs.MewCommMakeFileName(21, out escData);
                EcFuncs.makeToolCommEsmDataDownloadFile(escData, this.GetStateConvertEcEtherCatState(newState));
                resultCode = this._MAIN_DIALOG_VM.DelegateWriteEcESM(0, Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, escData), out message, true);
                // Waits again for the worker to go idle before restarting it, so polling resumes
                // after the write.
                while (((this._MAIN_DIALOG_VM.Worker != null) && (this._MAIN_DIALOG_VM.Worker.IsBusy)))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                if (this._MAIN_DIALOG_VM.Worker != null)
                {
                    this._MAIN_DIALOG_VM.Worker.RunWorkerAsync();
                }
                // On failure the current state is left unchanged, a message box appears and the
                // delegate's message goes to the error log.
                if (resultCode != 0)
                {
                    MessageBox.Show(LangMan[1064].Text, MainDialogViewModel.EC_APPLICATION_TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    EcFuncs.writeErrorLog("【ERROR!!】DelegateWriteEcESM_Error!!(" + message + ")");
                    return;
                }
                // The current state is updated after a 100 ms pause.
                System.Threading.Thread.Sleep(100);
                this.n_currentState = newState;
                this.OnPropertyChanged("CurrentState");
                return;
            }
            else
            {
                if (this._MAIN_DIALOG_VM.Worker != null)
                {
                    this._MAIN_DIALOG_VM.Worker.CancelAsync();
                }
                while (((this._MAIN_DIALOG_VM.Worker != null) && (this._MAIN_DIALOG_VM.Worker.IsBusy)))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // The slave path abandons the request without writing when no worker exists. The
                // requested state then stays at newState.
                if (this._MAIN_DIALOG_VM.Worker == null)
                {
                    return;
                }
                EcFuncs.MewCommMakeFileName(21, out escData);
                EcFuncs.makeToolCommEsmDataDownloadFile(escData, this.GetStateConvertEcEtherCatState(newState));
                // The slave's own address is the write target here, where the master path uses 0.
                resultCode = this._MAIN_DIALOG_VM.DelegateWriteEcESM((UInt16)this._SLAVE.Address, Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, escData), out message, true);
                while (((this._MAIN_DIALOG_VM.Worker != null) && (this._MAIN_DIALOG_VM.Worker.IsBusy)))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                if (this._MAIN_DIALOG_VM.Worker == null)
                {
                    return;
                }
                if (this._MAIN_DIALOG_VM.Worker != null)
                {
                    this._MAIN_DIALOG_VM.Worker.RunWorkerAsync();
                }
                if (resultCode != 0)
                {
                    MessageBox.Show(LangMan[1064].Text, MainDialogViewModel.EC_APPLICATION_TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    EcFuncs.writeErrorLog("【ERROR!!】DelegateWriteEcESM_Error!!(" + message + ")");
                    return;
                }
                // Marks the CoE object dictionary view of the selected slave node for refresh. The
                // cast requires its "CoeOd" entry to be a CoeOdViewModel.
                var treeVm = this._MAIN_DIALOG_VM.SelectedSlaveTreeNode;
                if (treeVm != null)
                {
                    ((ItemVM.CoeOdViewModel)treeVm.ViewModels["CoeOd"]).n_isRefreshPending = true;
                }
                this.n_currentState = newState;
                this.OnPropertyChanged("CurrentState");
            }
        }

        /// <summary>
        /// Only the four ESM operations listed map to states. Any other value, including bootstrap,
        /// returns Unknown, and several callers then ignore it.
        /// </summary>
        public static EcEtherCatState GetStateConvertESM(EcFuncs.EsmOperation p_EsmOperation)
        {
            var state = EcEtherCatState.EEcEtherCatStateUnknown;
            switch (p_EsmOperation)
            {
                case EcFuncs.EsmOperation.cESM_INIT:
                    state = EcEtherCatState.EEcEtherCatStateInit;
                    break;
                case EcFuncs.EsmOperation.cESM_PRE_OPERATION:
                    state = EcEtherCatState.EEcEtherCatStatePreOperational;
                    break;
                case EcFuncs.EsmOperation.cESM_SAFE_OPERATION:
                    state = EcEtherCatState.EEcEtherCatStateSafeOperational;
                    break;
                case EcFuncs.EsmOperation.cESM_OPERATION:
                    state = EcEtherCatState.EEcEtherCatStateOperational;
                    break;
            }
            return state;
        }

        /// <summary>
        /// Reverse mapping that adds bootstrap. Unknown and unlisted states fall through to
        /// default(EsmOperation), the enum's zero value.
        /// </summary>
        private EcFuncs.EsmOperation GetStateConvertEcEtherCatState(EcEtherCatState p_EcEtherCatState)
        {
            EcFuncs.EsmOperation esmOperation = default(EcFuncs.EsmOperation);
            switch (p_EcEtherCatState)
            {
                case EcEtherCatState.EEcEtherCatStateInit:
                    esmOperation = EcFuncs.EsmOperation.cESM_INIT;
                    break;
                case EcEtherCatState.EEcEtherCatStatePreOperational:
                    esmOperation = EcFuncs.EsmOperation.cESM_PRE_OPERATION;
                    break;
                case EcEtherCatState.EEcEtherCatStateSafeOperational:
                    esmOperation = EcFuncs.EsmOperation.cESM_SAFE_OPERATION;
                    break;
                case EcEtherCatState.EEcEtherCatStateOperational:
                    esmOperation = EcFuncs.EsmOperation.cESM_OPERATION;
                    break;
                case EcEtherCatState.EEcEtherCatStateBootstrap:
                    esmOperation = EcFuncs.EsmOperation.O_BOOT;
                    break;
            }
            return esmOperation;
        }
    }
}
