/*
 * Backs a tree view of a CoE object dictionary, either the device's own (master) dictionary when
 * no slave is given, or one slave's dictionary, built from CoeOdViewModelItem rows with
 * CoeOdViewModelSubItem children. The nested CoeOdHelper gets the data in one of three ways: from
 * the master device, from the slave's cached OdEntries when offline, or, when online, by reading
 * the slave's dictionary as text through DelegateGetEcCOE and parsing it into an
 * ObjectDictionaryList. The view model turns those entries into rows through ReadItemsCfg,
 * ReadItemsDiagCMI or ReadItemsDiag. Activation and refresh are queued on the dispatcher and gated
 * by n_isRefreshPending, while device notifications either mark a refresh as pending or schedule a
 * background read that is merged into the existing rows. Writes, file downloads and on-demand
 * sub-index reads first pause the main view model's background worker and pump the message loop
 * until it is idle, then talk to the device and restart the worker.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Linq;

using EcCore;
using EcViewModel.TreeVM;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcBase;
using EcResources;
using System.IO;
using System.Windows;
using System.Windows.Threading;


namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Holds one row tree for either a device or a single slave, depending on which constructor
    /// ran. A null _SLAVE selects the master branches in ReadItemsDiagCMI, downloadToSlave,
    /// OnActivationInternal, ReadItemsInBackground and the helper.
    /// </summary>
    public class CoeOdViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Job token registered with the device job monitor under this view model's name.
        /// MasterStateChanged starts it before scheduling a background read, and every exit of
        /// ReadItemsInBackground and UpdateItemsIfChanged stops it again when startedJob is true.
        /// The IsStopped check in MasterStateChanged therefore skips scheduling while a previous
        /// read still holds the token.
        /// </summary>
        private readonly object _JOB = EcGuiDevice.JobMonitor.Create("CoeOdViewModel");
        private readonly MainDialogViewModel _MAIN_VM;
        private readonly DeviceViewModel _DEVICE_VM;
        private readonly EcDevice _DEVICE;
        private readonly SlaveViewModel _SVM;
        private readonly EcSlave _SLAVE;
        /// <summary>
        /// Owns all dictionary data and device input/output for this view; it is created once, in
        /// master or slave mode matching the constructor used.
        /// </summary>
        private readonly CoeOdHelper _COE_OD_HELPER;

        /// <summary>
        /// Selects which objects FilterEntry keeps in the offline slave view. ENone disables
        /// filtering. ETx, ERx and ETxRx test the PDO mapping flags, and EReadOnly and EWriteOnly
        /// test the per-state read or write flags. EMaster has no branch in FilterEntry, so it
        /// keeps everything.
        /// </summary>
        public enum CoeOdFilter
        {
            ENone,
            EMaster,
            ETx,
            ERx,
            ETxRx,
            EReadOnly,
            EWriteOnly,
        };

        /// <summary>
        /// Master constructor. The helper reads the device's own dictionary, and _SLAVE and _SVM
        /// stay null. As a result, SearchInitCommand returns null and the ESM state comes from the
        /// single master status value instead of the per-slave array.
        /// </summary>
        public CoeOdViewModel(MainDialogViewModel mainVm, DeviceViewModel deviceVm, CoeOdFilter filter = CoeOdFilter.ENone)
            : base()
        {
            // The two localized texts for boolean values are built per instance in both
            // constructors, in the order LangMan[20015], then LangMan[20016].
            BoolEnumValues = new List<string> { LangMan[20015].Text, LangMan[20016].Text };
            _MAIN_VM = mainVm;
            _DEVICE_VM = deviceVm;
            _DEVICE = deviceVm.Device.Device;
            _SLAVE = null;
            _COE_OD_HELPER = new CoeOdHelper(_DEVICE, filter, _MAIN_VM);
            Online = false;                         // Assume offline
            n_isRefreshPending = true;              // Indicate initial startup
        }

        /// <summary>
        /// Slave constructor. _DEVICE is taken from the slave itself, the helper works on the
        /// slave's CoE data, and svm gives access to the slave's InitCmds view model.
        /// SearchInitCommand, NewInitCommand and DeleteInitCommand use that view model.
        /// </summary>
        public CoeOdViewModel(MainDialogViewModel mainVm, DeviceViewModel deviceVm, EcSlave slave, SlaveViewModel svm, CoeOdFilter filter = CoeOdFilter.ENone)
            : base()
        {
            BoolEnumValues = new List<string> { LangMan[20015].Text, LangMan[20016].Text };
            _MAIN_VM = mainVm;
            _SVM = svm;
            _DEVICE_VM = deviceVm;
            _DEVICE = slave.Device;
            _SLAVE = slave;
            _COE_OD_HELPER = new CoeOdHelper(slave, filter, _MAIN_VM);
            Online = false;                         // Assume offline
            n_isRefreshPending = true;              // Indicate initial startup
        }

        #endregion

        #region Data members

        /// <summary>
        /// Pairs an offline object entry with the subset of its sub-entries that FilterObjects
        /// kept. Index still refers to the whole entry, whose own SubEntries list is not filtered.
        /// </summary>
        public class Filtered
        {
            public EcSlaveCoe.CoeOdEntry Index { get; set; }
            public List<EcSlaveCoe.CoeOdSubEntry> SubEntries { get; set; }
            public Filtered()
            {
            }
        }

        /// <summary>
        /// Set by UpdateSubIndices after a row has been patched from a fresh read. The next
        /// SlaveEepromChanged notification or UpdateItemsIfChanged call finds it set, clears it and
        /// skips its own rebuild, so the same change is not applied twice.
        /// </summary>
        public bool ChangedItemValues { get; set; }

        /// <summary>
        /// True means the next OnActivationInternal run reloads. Both constructors, OnRefresh and
        /// several notifications set it. OnActivationInternal clears it on entry and sets it again
        /// when an online state read fails or the read produces no rows.
        /// </summary>
        public bool n_isRefreshPending;

        /// <summary>
        /// One-slot cache used by SearchInitCommand: the sub-entry last asked about (compared by
        /// reference) and the result found for it. n_lastInitCommandCount is the InitCmds item
        /// count seen at the last rebuild of that view model.
        /// </summary>
        private EcSlaveCoe.CoeOdSubEntry n_lastSearchedInitCommandCoeEntry = null;
        private int n_lastInitCommandCount = 0;
        private InitCmdsViewModelCoeItem n_lastSearchedInitCommand = null;

        /// <summary>
        /// Rows are loaded lazily on first expand only while online, which matches the
        /// OnFirstRowExpand setter doing no device work offline.
        /// </summary>
        public bool UseLoadOnFirstExpand
        {
            get
            {
                return Online;
            }
        }

        public Dictionary<uint, ObjectDictionaryList> CoeOdlistList { get; set; }

        /// <summary>
        /// Import and export controls are shown only while the main view model is in EDiagnose
        /// operation mode; in any other mode they collapse.
        /// </summary>
        public Visibility VisibilityImExport
        {
            get
            {
                if (_MAIN_VM.CurrOpMode == OperationMode.EDiagnose)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        #region Item

        private ObservableCollection<CoeOdViewModelItem> n_items;

        /// <summary>
        /// The setter raises a change notification only when a different collection is assigned.
        /// Code that clears n_items directly, as VendorDataChanged does, raises none.
        /// </summary>
        public ObservableCollection<CoeOdViewModelItem> Items
        {
            get { return n_items; }
            set
            {
                if (n_items != value)
                {
                    n_items = value;
                    OnPropertyChanged("Items");
                }
            }
        }

        private object n_onFirstRowExpand;

        /// <summary>
        /// Receives the row being expanded for the first time. Online, it asks the helper to
        /// re-read just that index with onFirstRowExpandOnly set, and on success rebuilds that one
        /// row through UpdateSubIndices. Offline, or for an object that is not a
        /// CoeOdViewModelItem, only the stored value and the change notification are updated.
        /// </summary>
        public object OnFirstRowExpand
        {
            get { return n_onFirstRowExpand; }
            set
            {
                if (n_onFirstRowExpand != value)
                {
                    n_onFirstRowExpand = value;
                    var item = n_onFirstRowExpand as CoeOdViewModelItem;
                    if (item != null)
                    {
                        if (Online)
                        {
                            // The wait cursor covers a synchronous device read, during which the
                            // helper pauses the background worker and pumps messages until the
                            // worker is idle.
                            Mouse.OverrideCursor = Cursors.Wait;
                            // Reading sub-indices on demand uses read kind 0 and may add a
                            // placeholder sub-entry, so the row gains a sub-row even for a single
                            // complete-access object.
                            if (_COE_OD_HELPER.UpdateSubIndices(item.Index, true))
                            {
                                UpdateSubIndices((int)item.Index);
                            }
                            Mouse.OverrideCursor = null;
                        }
                    }

                    OnPropertyChanged("OnFirstRowExpand");
                }
            }
        }

        private RelayCommand n_downloadToSlaveCommand;
        private RelayCommand n_saveToFileCommand;
        private RelayCommand n_loadFromFileCommand;

        #endregion

        #region Online

        /// <summary>
        /// Updated from ESM reads in downloadToSlave and OnActivationInternal and from state
        /// notifications. Newly built rows copy it, and downloadToSlave writes only in Op, Preop or
        /// Safeop.
        /// </summary>
        public EcEtherCatState State { get; set; }

        /// <summary>
        /// Set to false by both constructors and not changed anywhere in this class. When true,
        /// activation reads the device, and expanding a row reads its sub-indices on demand.
        /// </summary>
        public bool Online { get; set; }

        public List<string> BoolEnumValues { get; set; }

        /// <summary>
        /// Each command is created on first access and then cached. Its CanExecute property returns
        /// true unconditionally, so the commands themselves never disable.
        /// </summary>
        public ICommand DownloadToSlave
        {
            get { return n_downloadToSlaveCommand ?? (n_downloadToSlaveCommand = new RelayCommand(param => this.downloadToSlave(), param => this.CanDownloadToSlave)); }
        }

        public ICommand SaveToFile
        {
            get { return n_saveToFileCommand ?? (n_saveToFileCommand = new RelayCommand(param => this.saveToFile(), param => this.CanSaveToFile)); }
        }

        public ICommand LoadFromFile
        {
            get { return n_loadFromFileCommand ?? (n_loadFromFileCommand = new RelayCommand(param => this.loadFromFile(), param => this.CanLoadFromFile)); }
        }

        /// <summary>
        /// Writes the slave's whole dictionary, index range 0x1000 to 0xFFFF, using the current
        /// offline entries merged into a copy of CoeOdList. It pauses the background worker, reads
        /// the ESM state, and only in Op, Preop or Safeop builds a download file and sends it.
        /// Afterwards it restarts the worker and either reports the failure or re-reads the values.
        /// </summary>
        public void downloadToSlave()
        {
            ObjectDictionaryList downloadObjectDictionaryList = null;
            string dstFileName = string.Empty;
            string outErrorMessage = string.Empty;
            int resultCode = 0;

            // If an entry has a type that createObjectDictionaryList cannot encode, or building
            // throws, the method returns before touching the worker: nothing is sent and no
            // message appears.
            if (!_COE_OD_HELPER.createObjectDictionaryList(_COE_OD_HELPER.CoeOdList, out downloadObjectDictionaryList))
            {
                return;
            }

            // Cancels the worker, then pumps the message loop until it is no longer busy, so its
            // polling does not run while this method talks to the device. DoEvents keeps the UI
            // responsive during the wait, but it also lets other queued UI handlers run in
            // between.
            if (this._MAIN_VM.Worker != null)
            {
                this._MAIN_VM.Worker.CancelAsync();
            }
            while (this._MAIN_VM.Worker != null && this._MAIN_VM.Worker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            // A worker that is null after the wait leaves nothing to restart, so the method gives
            // up before reading the state.
            if (this._MAIN_VM.Worker == null)
            {
                return;
            }

            ushort esm_op = 0;
            ushort[] esm_arry;
            uint accessJudgeStatus = 0;
            uint p_esmSlvniitState = 0;
            // A nonzero result means the state read failed. That path logs, restarts the worker
            // itself and returns, because it skips the restart further down.
            resultCode = this._MAIN_VM.DelegateEcDiagnosisModeGetEsmNotification(out esm_op, out esm_arry, out accessJudgeStatus, out p_esmSlvniitState, out outErrorMessage);
            if (resultCode != 0)
            {
                EcFuncs.writeErrorLog("【ERROR!!】DelegateEcDiagnosisModeGetEsmNotification!!(" + outErrorMessage + ")");
                if (this._MAIN_VM.Worker != null) this._MAIN_VM.Worker.RunWorkerAsync();
                return;
            }

            // A master view takes the single status value. A slave view reads element Address - 1
            // of the per-slave array, so the slave at address 1 reads element 0.
            if (_SLAVE == null)
            {
                State = GetStateConvertESM((EcFuncs.EsmOperation)esm_op);
            }
            else
            {
                State = GetStateConvertESM((EcFuncs.EsmOperation)esm_arry[_SLAVE.Address - 1]);
            }

            // In Init or Invalid, which includes any unknown ESM value because GetStateConvertESM
            // maps it to Invalid, no file is built, nothing is written and no message appears.
            if (State == EcEtherCatState.Op || State == EcEtherCatState.Preop || State == EcEtherCatState.Safeop)
            {
                // The generated name is passed to the file builder and, combined with
                // TEMP_DIRECTORY_DOWNLOAD_PATH, to the write call. The state reaches the file
                // builder as its integer value.
                EcFuncs.MewCommMakeFileName(9, out dstFileName);
                resultCode = 0;
                // resultCode and outErrorMessage are assigned inside this action and read after
                // Show returns. resultCode is reset to 0 first, so a stale value from the state
                // read cannot leak into the final check.
                ProgressDialogViewModelHelper.Show(_DEVICE_VM.MainDialogVm, LangMan[3676].Text, () =>
                {
                    ushort startIndex = 0x1000;
                    ushort endIndex = 0xFFFF;

                    // ファイルを作成する
                    EcFuncs.makeToolCommCoeDataDownloadFileFromObjectDictionaryList(dstFileName, downloadObjectDictionaryList, startIndex, endIndex, (int)State, true);

                    // 作成したファイルをスレーブに送る
                    resultCode = _MAIN_VM.DelegateWriteEcCOE(
                        (ushort)_SLAVE.Address,
                        startIndex,
                        endIndex,
                        Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, dstFileName),
                        out outErrorMessage,
                        false);
                });
            }

            // Pumps messages until the worker is idle again, then restarts it before reporting,
            // whatever the write result was.
            while (this._MAIN_VM.Worker != null && this._MAIN_VM.Worker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            if (this._MAIN_VM.Worker == null)
            {
                return;
            }

            if (this._MAIN_VM.Worker != null)
            {
                this._MAIN_VM.Worker.RunWorkerAsync();
            }

            // スレーブに対して書込み
            if (State == EcEtherCatState.Op || State == EcEtherCatState.Preop || State == EcEtherCatState.Safeop)
            {
                var dlg = DialogService.ServiceLocator.Resolve<IDialogService>();
                // A nonzero write result shows a localized message, logs the error text returned
                // by DelegateWriteEcCOE and returns without refreshing the rows.
                if (resultCode != 0)
                {
                    dlg.ShowMessageBox(_DEVICE_VM.MainDialogVm, LangMan[3677].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    EcFuncs.writeErrorLog("【ERROR!!】downloadToSlave:DelegateWriteEcCOE_Error!!(" + outErrorMessage + ")");
                    return;
                }
                // 値を読み戻して画面を更新する
                OnRefresh();
            }
        }

        public bool CanDownloadToSlave
        {
            get { return true; }
        }

        /// <summary>
        /// Exports the slave's offline values to a file the user chooses. The suggested name is the
        /// slave name with a .coe extension. Cancelling the dialog or leaving the name empty ends
        /// the method silently. Otherwise xmlExportCoeOd runs under a progress dialog, and its
        /// result selects the success or the error message.
        /// </summary>
        public void saveToFile()
        {
            ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
            bool saved;
            var dlg = DialogService.ServiceLocator.Resolve<IDialogService>();

            saveFileDialog.FileName = _SLAVE.Name + ".coe";
            saveFileDialog.Title = LangMan[3679].Text;
            saveFileDialog.Filter = LangMan[3680].Text;
            if (!dlg.ShowSaveFileDialog(_DEVICE_VM.MainDialogVm, saveFileDialog) || String.IsNullOrEmpty(saveFileDialog.FileName))
            {
                return;
            }

            // XMLに保存する
            saved = false;
            // saved starts as false and is set inside the action, then checked after Show returns,
            // so the error message appears unless the export reported success.
            ProgressDialogViewModelHelper.Show(_DEVICE_VM.MainDialogVm, LangMan[3828].Text, () =>
            {
                saved = _COE_OD_HELPER.xmlExportCoeOd(saveFileDialog.FileName);
            });
            if (saved)
            {
                dlg.ShowMessageBox(_DEVICE_VM.MainDialogVm, LangMan[3681].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                dlg.ShowMessageBox(_DEVICE_VM.MainDialogVm, LangMan[3682].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public bool CanSaveToFile
        {
            get { return true; }
        }

        /// <summary>
        /// Replaces the slave's offline entries and CoeOdList from a file, using the same file
        /// filter text as saveToFile. On success the rows are rebuilt from the imported entries
        /// through ReadItemsDiagCMI(-1), so the tree shows the file's values whether or not the
        /// view is online.
        /// </summary>
        public void loadFromFile()
        {
            IOpenFileDialog openFileDialog = new OpenFileDialogViewModel();
            bool loaded;
            var dlg = DialogService.ServiceLocator.Resolve<IDialogService>();

            openFileDialog.FileName = string.Empty;
            openFileDialog.Title = LangMan[3683].Text;
            openFileDialog.Filter = LangMan[3680].Text;
            if (!dlg.ShowOpenFileDialog(_DEVICE_VM.MainDialogVm, openFileDialog) || String.IsNullOrEmpty(openFileDialog.FileName))
            {
                return;
            }

            // XMLから取り込む
            loaded = false;
            ProgressDialogViewModelHelper.Show(_DEVICE_VM.MainDialogVm, LangMan[3827].Text, () =>
            {
                loaded = _COE_OD_HELPER.xmlImportCoeOd(openFileDialog.FileName);
            });
            if (loaded)
            {
                // ReadItemsDiagCMI reads OdObjectsOffline, which xmlImportCoeOd has just pointed
                // at the imported entries.
                Items = ReadItemsDiagCMI(-1);
                dlg.ShowMessageBox(_DEVICE_VM.MainDialogVm, LangMan[3684].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                dlg.ShowMessageBox(_DEVICE_VM.MainDialogVm, LangMan[3685].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public bool CanLoadFromFile
        {
            get { return true; }
        }

        #endregion

        #endregion

        #region Commands

        /// <summary>
        /// Queues OnActivationInternal on the current thread's dispatcher instead of running it
        /// inline. The pending flag decides whether that call does anything, so an activation with
        /// no pending refresh costs only the queued call.
        /// </summary>
        public override void OnActivation()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(OnActivationInternal));
        }

        /// <summary>
        /// Drops the rows, which raises the Items change, marks a refresh as pending and queues the
        /// same work as activation. The reload therefore runs even when the view is already active.
        /// </summary>
        public override void OnRefresh()
        {
            Items = null;
            n_isRefreshPending = true;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(OnActivationInternal));
        }

        /// <summary>
        /// Runs at most once per pending refresh. Online, it pauses the worker, reads the ESM state
        /// into State, restarts the worker, then rebuilds the dictionary and rows. A failed state
        /// read or an empty row list leaves the refresh pending for the next activation. Offline,
        /// it rebuilds the rows from cached entries with force set.
        /// </summary>
        private void OnActivationInternal()
        {
            if (!n_isRefreshPending)
            {
                return;
            }
            // Cleared before any work, so a second queued call does nothing; the failure paths
            // below set it again.
            n_isRefreshPending = false;

            if (Online)
            {
                if (_MAIN_VM.Worker != null)
                {
                    _MAIN_VM.Worker.CancelAsync();
                }
                while (_MAIN_VM.Worker != null && _MAIN_VM.Worker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                // オンライン状態を取得する
                string err = string.Empty;
                ushort esm_op_status = 0;
                ushort[] esm_operation;
                uint AccessJudgeStatus;
                uint slvniitState;
                // A nonzero result means the ESM state could not be read. That path restarts the
                // worker itself, because the wait-and-restart below is skipped by the early
                // return.
                if (_MAIN_VM.DelegateEcDiagnosisModeGetEsmNotification(out esm_op_status, out esm_operation, out AccessJudgeStatus, out slvniitState, out err) != 0)
                {
                    EcFuncs.writeErrorLog("【ERROR!!】DelegateEcDiagnosisModeGetEsmNotification!!(" + err + ")");
                    if (_MAIN_VM.Worker != null) _MAIN_VM.Worker.RunWorkerAsync();
                    n_isRefreshPending = true;          // Try again later
                    return;
                }

                // After a successful state read, the worker is waited for and restarted here,
                // before the dictionary is read. CreateOd pauses it again on its own when it reads
                // the slave.
                while (_MAIN_VM.Worker != null && _MAIN_VM.Worker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                if (_MAIN_VM.Worker != null)
                {
                    _MAIN_VM.Worker.RunWorkerAsync();
                }

                if (_SLAVE == null)
                {
                    State = GetStateConvertESM((EcFuncs.EsmOperation)esm_op_status);
                }
                else
                {
                    // The slave's state comes from element _SLAVE.Address - 1, which needs an
                    // address of at least 1 that lies within the array returned by the
                    // notification call.
                    State = GetStateConvertESM((EcFuncs.EsmOperation)esm_operation[_SLAVE.Address - 1]);
                }
            }

            if (Online)
            {
                UpdateOds();
                Items = ReadItemsDiagCMI(-1);

                // A missing or empty row list keeps the refresh pending, for example when CreateOd
                // failed and no entries exist yet.
                if (Items == null || Items.Count == 0)
                {
                    n_isRefreshPending = true;          // Try again later
                    return;
                }
            }
            else
            {
                // Offline, the rebuild is forced, so rows left from an earlier online session are
                // replaced by the cached configuration even when Items is already set.
                UpdateOds(true);
            }
        }

        /// <summary>
        /// Maps the ESM operation codes one to one onto EcEtherCatState. O_NONE and any value
        /// outside the listed cases give Invalid, a state in which downloadToSlave writes nothing.
        /// </summary>
        private EcEtherCatState GetStateConvertESM(EcFuncs.EsmOperation p_EsmOperation)
        {
            EcEtherCatState outState = EcEtherCatState.Invalid;

            switch (p_EsmOperation)
            {
                case EcFuncs.EsmOperation.O_NONE:
                    outState = EcEtherCatState.Invalid;
                    break;
                case EcFuncs.EsmOperation.O_INIT:
                    outState = EcEtherCatState.Init;
                    break;
                case EcFuncs.EsmOperation.O_PREOP:
                    outState = EcEtherCatState.Preop;
                    break;
                case EcFuncs.EsmOperation.O_SAFEOP:
                    outState = EcEtherCatState.Safeop;
                    break;
                case EcFuncs.EsmOperation.O_OP:
                    outState = EcEtherCatState.Op;
                    break;
                default:
                    break;
            }
            return outState;
        }

        /// <summary>
        /// Reverse of GetStateConvertESM for the same five states; any other EcEtherCatState value
        /// gives O_NONE.
        /// </summary>
        private EcFuncs.EsmOperation GetStateConvertEcEtherCatState(EcEtherCatState p_EcEtherCatState)
        {
            EcFuncs.EsmOperation outState = EcFuncs.EsmOperation.O_NONE;

            switch (p_EcEtherCatState)
            {
                case EcEtherCatState.Invalid:
                    outState = EcFuncs.EsmOperation.O_NONE;
                    break;
                case EcEtherCatState.Init:
                    outState = EcFuncs.EsmOperation.O_INIT;
                    break;
                case EcEtherCatState.Preop:
                    outState = EcFuncs.EsmOperation.O_PREOP;
                    break;
                case EcEtherCatState.Safeop:
                    outState = EcFuncs.EsmOperation.O_SAFEOP;
                    break;
                case EcEtherCatState.Op:
                    outState = EcFuncs.EsmOperation.O_OP;
                    break;
                default:
                    break;
            }
            return outState;
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Reacts to device notifications by updating State, by marking a refresh as pending for
        /// the next activation or, for MasterStateChanged, by scheduling a background read. Rows
        /// are rebuilt here only while this view is active. When it is inactive, most cases just
        /// set n_isRefreshPending, and VendorDataChanged also drops the rows.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, String msg)
        {
            switch (code)
            {
                case EcCore.NotificationCode.SlaveEepromChanged:
                    // EEPROM change handler

                    // Note that this notification can occur while we are on the
                    // Information tab after successfully writing EEPROM
                    if (_MAIN_VM == null || !_MAIN_VM.IsActiveView(this))
                    {
                        n_isRefreshPending = true;              // Cause refresh on next activation
                        return;
                    }

                    // A set ChangedItemValues means UpdateSubIndices has just patched the rows.
                    // The flag is consumed and this notification is not used to rebuild.
                    if (ChangedItemValues)
                    {
                        ChangedItemValues = false;
                        return;
                    }

                    // Note that this message could be caused by the recent
                    // update from an EEPROM editor tab, so make sure the Items
                    // are updated from config.
                    if (_COE_OD_HELPER.IsSlaveOd)
                    {
                        // Rebuilds the rows from the slave's cached entries with CreateOd(false)
                        // and merges them through UpdateItemsIfChanged. startedJob is false
                        // because no job token was started on this path.
                        if (_COE_OD_HELPER.CreateOd(false))
                        {
                            ObservableCollection<CoeOdViewModelItem> items = ReadItemsCfg();
                            UpdateItemsIfChanged(false, items);
                        }
                    }
                    break;

                case NotificationCode.VendorDataChanged:
                    // While this view is active, or when there is no main view model, nothing
                    // happens. Otherwise the rows are dropped through the field, without a change
                    // notification, and reloaded on the next activation.
                    if (_MAIN_VM == null || _MAIN_VM.IsActiveView(this))
                    {
                        break;
                    }
                    n_isRefreshPending = true;              // Cause refresh on next activation
                    n_items = null;
                    break;

                case EcCore.NotificationCode.MasterState:
                    // State is reset to Invalid first and replaced by the master state only when
                    // the event reports an error status. Any other data, or a missing device view
                    // model, leaves it Invalid.
                    State = EcCore.EcEtherCatState.Invalid;
                    // マスタの状態が通知された場合、マスタのステートを更新する
                    MasterEventArgs masterEvArg = data as MasterEventArgs;
                    if (_DEVICE_VM != null && masterEvArg != null)
                    {
                        // Master error status change
                        if (masterEvArg.ErrorStatus == true)
                        {
                            State = _DEVICE_VM.Device.GetMasterState();
                        }
                    }

                    break;

                case NotificationCode.MasterOnlineStateChange:
                    State = EcCore.EcEtherCatState.Invalid;
                    break;

                case EcCore.NotificationCode.DeviceState:
                    if (_DEVICE == null)
                    {
                        break;
                    }
                    // data must be a boxed EcEtherCatState for this cast to succeed; any other
                    // type throws InvalidCastException.
                    EcEtherCatState state = (EcEtherCatState)data;

                    State = state;
                    break;

                case NotificationCode.SlaveState:
                    if (_SLAVE == null)
                    {
                        break;
                    }
                    // A refresh is marked pending only when rows exist and the cached slave
                    // state's underlying value is at or below Init. For example, Preop leaves the
                    // flag unchanged.
                    State = _SLAVE.GetSlaveStateByAddressFromCache();
                    if (Items == null || (int)State > (int)EcEtherCatState.Init)
                    {
                        break;
                    }

                    n_isRefreshPending = true;          // Close enough.
                    break;

                case NotificationCode.StartReport:
                    break;

                case NotificationCode.MasterStateChanged:
                    // Online/Offsline start/finish

                    if (!Online
                        || !_MAIN_VM.IsActiveView(this)
                        || _DEVICE_VM == null
                        || (int)State <= (int)EcEtherCatState.Init         // Offline
                        || EcBaseProgress.IsRunning()
                        || !_DEVICE_VM.Device.JobMon.IsStopped(_JOB, 30))
                    {
                        break;
                    }

                    // The guards above skip the read in several cases: offline, not the active
                    // view, at or below Init, while a progress operation is running, or while
                    // IsStopped with the argument 30 reports the job token as not stopped. The
                    // scheduled call receives true as startedJob, so it knows to stop the token
                    // when it finishes.
                    _DEVICE_VM.Device.JobMon.Start(_JOB);

                    _DEVICE_VM.Device.ScheduleAction(false, ReadItemsInBackground, new object[] { true });

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the read that MasterStateChanged scheduled. It reads the dictionary from the device
        /// (master view) or from the slave's CoE data and converts it with ReadItemsDiag. It then
        /// hands the rows to UpdateItemsIfChanged, which takes over stopping the job. If the read
        /// or the conversion gives nothing, the job is stopped here instead.
        /// </summary>
        private void ReadItemsInBackground(object[] paramList)
        {
            // paramList[0] must be a boxed bool; it is true when the caller started _JOB and
            // expects it to be stopped.
            bool startedJob = (bool)paramList[0];

            if (_DEVICE_VM == null)
            {
                return;
            }

            // Read 
            EcSlaveCoe.CoeOd entries = (_SLAVE == null) ? _DEVICE.ReadCoeOd() : _SLAVE.CoeData.ReadOd();
            if (entries != null)
            {
                // Convert to view model entries
                ObservableCollection<CoeOdViewModelItem> items = ReadItemsDiag(this, entries);

                if (items != null && _DEVICE_VM != null)
                {
                    UpdateItemsIfChanged(startedJob, items);
                    return;
                }
            }

            if (startedJob)
            {
                _DEVICE_VM.Device.JobMon.Stop(_JOB);
            }
            return;
        }

        /// <summary>
        /// Merges freshly read rows into Items. Rows are copied into the existing objects when the
        /// shape matches, and the whole collection is replaced only when the row count or a row's
        /// sub-item count differs. For example, 10 existing rows against 11 new ones are replaced;
        /// 10 against 10 with row 3 having 4 sub-items instead of 3 are also replaced; otherwise
        /// CopyItem runs for every pair. Every return stops the job when startedJob is true.
        /// </summary>
        private void UpdateItemsIfChanged(bool startedJob, ObservableCollection<CoeOdViewModelItem> items)
        {
            // When the view is not active, the read is discarded without touching Items.
            if (!_MAIN_VM.IsActiveView(this))
            {
                if (startedJob)
                {
                    _DEVICE_VM.Device.JobMon.Stop(_JOB);
                }
                return;
            }

            // A pending ChangedItemValues is consumed, and this merge is skipped because the rows
            // were just patched directly.
            if (ChangedItemValues)
            {
                ChangedItemValues = false;
                if (startedJob)
                {
                    _DEVICE_VM.Device.JobMon.Stop(_JOB);
                }
                return;
            }

            // Compare with existing this.Items
            if (Items == null || items == null)
            {
                // With no existing rows there is nothing to merge into. The background result is
                // dropped, and Items stays null until a refresh builds it.
                if (startedJob)
                {
                    _DEVICE_VM.Device.JobMon.Stop(_JOB);
                }
                return;
            }
            if (Items.Count != items.Count)
            {
                // Replace with entire new Items
                Items = items;
                if (startedJob)
                {
                    _DEVICE_VM.Device.JobMon.Stop(_JOB);
                }
                return;
            }
            // Rows are paired by position, not by Index, so both collections must list the entries
            // in the same order for CopyItem to reach the right row.
            for (int i = 0; i < items.Count; i++)
            {
                if (CoeOdViewModelItem.GetSubItemCount(items[i]) != CoeOdViewModelItem.GetSubItemCount(Items[i]))
                {
                    Items = items;
                    if (startedJob)
                    {
                        _DEVICE_VM.Device.JobMon.Stop(_JOB);
                    }
                    return;
                }
                CoeOdViewModelItem.CopyItem(items[i], Items[i]);
            }

            if (startedJob)
            {
                _DEVICE_VM.Device.JobMon.Stop(_JOB);
            }

            return;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// polling表示用
        /// </summary>
        public bool UpdateCoeOdValue()
        {
            // Polls every value of the slave from 0x1000 to 0xFFFF with read kind 1 and writes the
            // results into the existing rows and sub-rows; it never adds or removes rows. It
            // returns true without reading when no rows exist, and false when the read or the
            // parse of the result text fails.
            string resultString = string.Empty;
            string errorDetail = string.Empty;
            ObjectDictionaryList coeOdList = null;

            if (n_items == null)
            {
                return true;
            }

            if (_DEVICE_VM.MainDialogVm.DelegateGetEcCOE(
                                                                (ushort)_SLAVE.Address,         // USHORT usDevice,
                                                                0x1000,                         // USHORT usStartIndex,	
                                                                0xFFFF,                         // USHORT usEndIndex,		
                                                                1,                              // USHORT usReadKind		
                                                                out resultString,               // 返す値
                                                                out errorDetail,                // エラー詳細
                                                                false,						    // エラーチェック不要
                                                                false                                   // polling通信
                                                                ) != 0)
            {
                return false;
            }

            // Online
            if (!EcFuncs.convertToolCommCoeData(resultString, out coeOdList))
            {
                return false;
            }

            // Each row is looked up by index, and each sub-row by index and sub-index, in the
            // parsed list. Value and ValueToWrite both receive settingValue, so an unsent edit
            // held in ValueToWrite is replaced by the polled value.
            foreach (var item in n_items)
            {
                item.Value = coeOdList[item.Index].settingValue;
                item.ValueToWrite = coeOdList[item.Index].settingValue;
                item.ValueAsString = coeOdList[item.Index].stringValue;
                if (item.SubItems != null)
                {
                    foreach (var subItem in item.SubItems)
                    {
                        subItem.Value = coeOdList[(ushort)item.Index, (byte)subItem.SubIndex].settingValue;
                        subItem.ValueToWrite = coeOdList[(ushort)item.Index, (byte)subItem.SubIndex].settingValue;
                        subItem.ValueAsString = coeOdList[(ushort)item.Index, (byte)subItem.SubIndex].stringValue;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Overload without force: when offline, rows that already exist are kept.
        /// </summary>
        public void UpdateOds()
        {
            UpdateOds(false);
        }

        /// <summary>
        /// Online, CreateOd reads the dictionary (the master from the device, a slave through
        /// ReadOdCMI) and the rows are rebuilt every time. Offline, only a slave view rebuilds,
        /// from its cached OdEntries, and only when no rows exist yet or force is set. A master
        /// view that is offline leaves Items untouched.
        /// </summary>
        public void UpdateOds(bool force)
        {
            if (Online)
            {
                if (!_COE_OD_HELPER.CreateOd(Online))
                {
                    return;
                }

                // Get items to show in tree
                Items = ReadItemsDiagCMI(-1);
            }
            else
            {
                if (!_COE_OD_HELPER.IsSlaveOd || !_COE_OD_HELPER.CreateOd(Online))
                {
                    return;
                }

                if (n_items == null || force)
                {
                    // Get items to show in tree
                    Items = ReadItemsCfg();
                }
            }
        }

        /// <summary>
        /// True only when a device view model exists and its device reports itself as the local
        /// master. PatchDiagSubItem uses this to decide whether OEM data replaces the identity
        /// values.
        /// </summary>
        public bool IsLocaLMaster()
        {
            return _DEVICE_VM != null && _DEVICE_VM.Device.Device.IsLocalMaster();
        }

        /// <summary>
        /// Offline:メモリにキャッシュしている情報を使用して、Coe通信一覧画面を更新する
        /// </summary>
        /// <returns>メモリにキャッシュしている情報を使用して、Coe通信一覧画面に表示する項目一覧データ</returns>
        private ObservableCollection<CoeOdViewModelItem> ReadItemsCfg()
        {
            // Builds rows from the slave's cached entries after applying the view's filter. An
            // entry with several kept sub-entries becomes a row that shows the first sub-entry's
            // value, plus one sub-row for each remaining sub-entry. A single kept sub-entry fills
            // the row alone, and an entry with none is skipped. Values pass through
            // CoeOdViewModelCoeOdTypeHelper together with the matching init command from
            // SearchInitCommand, or null when there is none.
            ObservableCollection<CoeOdViewModelItem> items = new ObservableCollection<CoeOdViewModelItem>();

            // The device's dependencies are verified before any row is built, even when there turn
            // out to be no entries.
            _DEVICE.VerifyUpdateDependencies();

            // Convert to view model entries
            if (_COE_OD_HELPER.OdObjectsOffline == null)
            {
                // A null entry list gives an empty collection rather than null, so Items still
                // receives a valid value.
                return items;
            }

            foreach (var entry in _COE_OD_HELPER.FilteredOdObjectsOffline)
            {
                var objectEntry = entry.Index;
                var item = new CoeOdViewModelItem(_DEVICE_VM, this, objectEntry.Index, objectEntry.Name);
                if (entry.SubEntries.Count > 1)
                {
                    item.SubItems = new ObservableCollection<CoeOdViewModelSubItem>();
                    foreach (var subEntry in entry.SubEntries)
                    {
                        // The first sub-entry does not become a sub-row; its value, type and flags
                        // are shown on the parent row itself.
                        if (subEntry == entry.SubEntries[0])
                        {
                            var subEntryToDisplay = (EcSlaveCoe.CoeOdSubEntry)subEntry;
                            // SearchInitCommand is called several times with the same sub-entry.
                            // Its one-slot cache returns the stored result after the first call,
                            // so the InitCmds list is scanned once per sub-entry.
                            item.Value = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(subEntryToDisplay, SearchInitCommand(subEntryToDisplay));
                            item.ValueToWrite = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(subEntryToDisplay, SearchInitCommand(subEntryToDisplay));
                            item.EnumValues = subEntryToDisplay.EnumValues;
                            item.ValueAsString = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToString(subEntryToDisplay, SearchInitCommand(subEntryToDisplay));
                            item.TypeAsString = subEntryToDisplay.TypeAsString;
                            item.FontWeight = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToFontWeight(subEntryToDisplay, SearchInitCommand(subEntryToDisplay));
                            item.Online = Online;
                            item.State = State;
                            item.Flags = subEntryToDisplay.FlagsAsString;
                            item.Flags2 = subEntryToDisplay.Flags;
                            item.CoeEntry = subEntryToDisplay;
                            continue;
                        }
                        var subItem = new CoeOdViewModelSubItem(_DEVICE_VM, this);
                        // subItemVM refers to this same instance, so the calls made through it
                        // equal calling SearchInitCommand directly.
                        var subItemVM = this;
                        var subEntryToOd = (EcSlaveCoe.CoeOdSubEntry)subEntry;
                        subItem.SubIndex = subEntryToOd.SubIndex;
                        subItem.SubIndexAsString = string.Format("{0}", subEntryToOd.SubIndex);
                        subItem.Name = subEntryToOd.Name;
                        subItem.Value = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(subEntryToOd, subItemVM.SearchInitCommand(subEntryToOd));
                        subItem.ValueToWrite = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(subEntryToOd, subItemVM.SearchInitCommand(subEntryToOd));
                        subItem.EnumValues = subEntryToOd.EnumValues;
                        subItem.ValueAsString = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToString(subEntryToOd, subItemVM.SearchInitCommand(subEntryToOd));
                        subItem.TypeAsString = subEntryToOd.TypeAsString;
                        subItem.FontWeight = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToFontWeight(subEntryToOd, subItemVM.SearchInitCommand(subEntryToOd));
                        subItem.Online = Online;
                        subItem.State = State;
                        subItem.Flags = subEntryToOd.FlagsAsString;
                        subItem.Flags2 = subEntryToOd.Flags;
                        subItem.CoeEntry = subEntryToOd;
                        item.SubItems.Add(subItem);
                    }
                }
                else if (entry.SubEntries.Count != 0)
                {
                    var subEntry = entry.SubEntries[0];
                    item.Value = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(subEntry, SearchInitCommand(subEntry));
                    item.ValueToWrite = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(subEntry, SearchInitCommand(subEntry));
                    item.EnumValues = subEntry.EnumValues;
                    item.ValueAsString = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToString(subEntry, SearchInitCommand(subEntry));
                    item.TypeAsString = subEntry.TypeAsString;
                    item.FontWeight = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToFontWeight(subEntry, SearchInitCommand(subEntry));
                    item.Online = Online;
                    item.State = State;
                    item.Flags = subEntry.FlagsAsString;
                    item.Flags2 = subEntry.Flags;
                    item.CoeEntry = subEntry;
                }
                else
                {
                    continue;
                }
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Builds rows for the online view. A master view delegates to ReadItemsDiag on the
        /// helper's OdObjectsOnline. A slave view first converts OdObjectsOffline, which is filled
        /// by ReadOdCMI online or by a file import, into CoeOd entries, then builds rows without
        /// applying the view's filter. An indexOnly other than -1 keeps only the row with that
        /// index, and UpdateSubIndices relies on this to get exactly one row.
        /// </summary>
        private ObservableCollection<CoeOdViewModelItem> ReadItemsDiagCMI(int indexOnly = -1)
        {
            ObservableCollection<CoeOdViewModelItem> items = new ObservableCollection<CoeOdViewModelItem>();

            var odObjectsOnline = ConvertObjectsOnline(_COE_OD_HELPER.OdObjectsOffline);

            _DEVICE.VerifyUpdateDependencies();

            if (_SLAVE == null)
            {
                return ReadItemsDiag(this, _COE_OD_HELPER.OdObjectsOnline, indexOnly);
            }

            // A null or empty offline list converts to null, which gives an empty collection here.
            if (odObjectsOnline == null || odObjectsOnline.Entries == null)
            {
                return items;
            }

            foreach (var entry in odObjectsOnline.Entries)
            {
                if (indexOnly != -1 && entry.Index != indexOnly)
                {
                    continue;
                }

                // For slaves accepted by EcFuncs.isPIDSX_SC_GU3_03 by vendor ID and product code,
                // seven indexes get localized names instead of the names read from the device. The
                // names are written into the converted entries, which are rebuilt on every call,
                // so the cached offline entries keep their original names.
                if (EcResources.EcFuncs.isPIDSX_SC_GU3_03(_SLAVE.VendorId, _SLAVE.ProductCode))
                {
                    switch (entry.Index)
                    {
                        case 0x1600:
                            entry.Name = LangMan[3686].Text;
                            break;
                        case 0x1A00:
                            entry.Name = LangMan[3687].Text;
                            break;
                        case 0x1C00:
                            entry.Name = LangMan[3688].Text;
                            break;
                        case 0x1C12:
                            entry.Name = LangMan[3689].Text;
                            break;
                        case 0x1C13:
                            entry.Name = LangMan[3690].Text;
                            break;
                        case 0x6000:
                            entry.Name = LangMan[3691].Text;
                            break;
                        case 0x7000:
                            entry.Name = LangMan[3692].Text;
                            break;
                        default:
                            break;
                    }
                }

                // Convert to view model entries
                var item = new CoeOdViewModelItem(_DEVICE_VM, this, entry.Index, entry.Name);
                // Same row shape as ReadItemsCfg, but the values come straight from the converted
                // sub-entries, with no init command lookup, and the font weight is always Normal.
                if (entry.SubEntries.Count > 1)
                {
                    item.SubItems = new ObservableCollection<CoeOdViewModelSubItem>();
                    foreach (var subEntry in entry.SubEntries)
                    {
                        if (subEntry == entry.SubEntries[0])
                        {
                            var subEntryToDisplay = (EcSlaveCoe.CoeOd.SubEntry)subEntry;
                            item.Value = subEntryToDisplay.Value;
                            item.ValueToWrite = subEntryToDisplay.Value;
                            item.EnumValues = subEntryToDisplay.EnumValues;
                            item.ValueAsString = subEntryToDisplay.ValueAsString;
                            item.TypeAsString = subEntryToDisplay.TypeAsString;
                            item.FontWeight = System.Windows.FontWeights.Normal;
                            item.Online = Online;
                            item.State = State;
                            item.Flags = subEntryToDisplay.FlagsAsString;
                            item.Flags2 = subEntryToDisplay.Flags;
                            item.CoeEntry = subEntryToDisplay;
                            continue;
                        }
                        var subItem = new CoeOdViewModelSubItem(_DEVICE_VM, this);
                        var subEntryToOd = (EcSlaveCoe.CoeOd.SubEntry)subEntry;
                        subItem.SubIndex = subEntryToOd.SubIndex;
                        subItem.SubIndexAsString = string.Format("{0}", subEntryToOd.SubIndex);
                        subItem.Name = subEntryToOd.Name;
                        subItem.Value = subEntryToOd.Value;
                        subItem.ValueToWrite = subEntryToOd.Value;
                        subItem.EnumValues = subEntryToOd.EnumValues;
                        subItem.ValueAsString = subEntryToOd.ValueAsString;
                        subItem.TypeAsString = subEntryToOd.TypeAsString;
                        subItem.FontWeight = System.Windows.FontWeights.Normal;
                        subItem.Online = Online;
                        subItem.State = State;
                        subItem.Flags = subEntryToOd.FlagsAsString;
                        subItem.Flags2 = subEntryToOd.Flags;
                        subItem.CoeEntry = subEntryToOd;

                        item.SubItems.Add(subItem);
                    }
                }
                else if (entry.SubEntries.Count == 1)
                {
                    var subEntry = entry.SubEntries[0];
                    item.Value = subEntry.Value;
                    item.ValueToWrite = subEntry.Value;
                    item.EnumValues = subEntry.EnumValues;
                    item.ValueAsString = subEntry.ValueAsString;
                    item.TypeAsString = subEntry.TypeAsString;
                    item.FontWeight = System.Windows.FontWeights.Normal;
                    item.Online = Online;
                    item.State = State;
                    item.Flags = subEntry.FlagsAsString;
                    item.Flags2 = subEntry.Flags;
                    item.CoeEntry = subEntry;
                }
                else
                {
                    continue;
                }
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// ENIを小粒化した情報から、Online時に見えるCoeOdを再構成する
        /// </summary>
        /// <param name="coeOdEntryList">ENIを読み直した（小粒化した）情報</param>
        /// <returns>Onlineで見えるCoe情報</returns>
        private EcSlaveCoe.CoeOd ConvertObjectsOnline(List<EcSlaveCoe.CoeOdEntry> coeOdEntryList)
        {
            // Returns null for a null or empty list. Otherwise each entry is copied into a new
            // CoeOd with its Parent set to that CoeOd, and null entries are skipped.
            if (coeOdEntryList != null && coeOdEntryList.Count > 0)
            {
                EcSlaveCoe.CoeOd odObjectsOnline = new EcSlaveCoe.CoeOd();

                foreach (var item in coeOdEntryList)
                {
                    var entry = ConvertEntry(odObjectsOnline, item);
                    if (entry == null)
                        continue;

                    odObjectsOnline.Entries.Add(entry);
                }
                return odObjectsOnline;
            }
            return null;
        }

        /// <summary>
        /// Copies index and name, points Parent at the new CoeOd and converts each non-null
        /// sub-entry with Parent pointing at the new entry. Code such as UpdateEntryToSlave can
        /// then reach the index through subEntry.Parent.Index.
        /// </summary>
        private EcSlaveCoe.CoeOd.Entry ConvertEntry(EcSlaveCoe.CoeOd parent, EcSlaveCoe.CoeOdEntry coeOdEntry)
        {
            if (coeOdEntry != null)
            {
                EcSlaveCoe.CoeOd.Entry entry = new EcSlaveCoe.CoeOd.Entry();
                entry.Index = coeOdEntry.Index;
                entry.Name = coeOdEntry.Name;
                entry.Parent = parent;
                foreach (var subEntry in coeOdEntry.SubEntries)
                {
                    var subEntryOnline = ConvertSubEntry(entry, subEntry);
                    if (subEntryOnline == null)
                        continue;

                    entry.SubEntries.Add(subEntryOnline);
                }
                return entry;
            }
            return null;
        }
        // Convert CoeOdSubEntry to CoeOd.SubEntry
        private EcSlaveCoe.CoeOd.SubEntry ConvertSubEntry(EcSlaveCoe.CoeOd.Entry parent, EcSlaveCoe.CoeOdSubEntry coeOdSubEntry)
        {
            // Copies the descriptive fields and the value. The bit types eBIT1 to eBIT3 and STRING
            // keep their existing text. Every other type is shown as the value followed by
            // ConvHexStr of the same value in parentheses; for example, a value 5 shows as 5, a
            // space, then ConvHexStr(5) in brackets.
            if (coeOdSubEntry != null)
            {
                EcSlaveCoe.CoeOd.SubEntry subEntryOnline = new EcSlaveCoe.CoeOd.SubEntry();
                subEntryOnline.CoeOdObject = coeOdSubEntry.CoeOdObject;
                subEntryOnline.EnumValues = coeOdSubEntry.EnumValues;
                subEntryOnline.Flags = coeOdSubEntry.Flags;
                subEntryOnline.FlagsAsString = coeOdSubEntry.FlagsAsString;
                subEntryOnline.Name = coeOdSubEntry.Name;
                subEntryOnline.Parent = parent;
                subEntryOnline.SubIndex = coeOdSubEntry.SubIndex;
                subEntryOnline.TypeAsString = coeOdSubEntry.TypeAsString;
                subEntryOnline.Value = coeOdSubEntry.Value;
                if (coeOdSubEntry.Type == EcCoeOdDataType.eBIT1 || coeOdSubEntry.Type == EcCoeOdDataType.eBIT2 || coeOdSubEntry.Type == EcCoeOdDataType.eBIT3 || coeOdSubEntry.Type == EcCoeOdDataType.STRING)
                {
                    subEntryOnline.ValueAsString = coeOdSubEntry.ValueAsString;
                }
                else
                {
                    subEntryOnline.ValueAsString = string.Format("{0} ({1})", coeOdSubEntry.Value, EcFuncs.ConvHexStr(coeOdSubEntry.Value));
                }
                return subEntryOnline;
            }
            return null;
        }

        /// <summary>
        /// Static row builder for CoeOd data read from the device, used for the master view and for
        /// background reads. It uses the same row shape as ReadItemsDiagCMI, but also passes each
        /// row through PatchDiagSubItem: once per sub-row for rows with several sub-entries, and
        /// once with a null sub-row for single-entry rows. A null dictionary or entry list gives an
        /// empty collection.
        /// </summary>
        private static ObservableCollection<CoeOdViewModelItem> ReadItemsDiag(CoeOdViewModel vm, EcSlaveCoe.CoeOd coeOd, int indexOnly = -1)
        {
            ObservableCollection<CoeOdViewModelItem> items = new ObservableCollection<CoeOdViewModelItem>();

            if (coeOd == null || coeOd.Entries == null)
            {
                return items;
            }

            foreach (var entry in coeOd.Entries)
            {
                if (indexOnly != -1 && entry.Index != indexOnly)
                {
                    continue;
                }

                // Convert to view model entries
                var item = new CoeOdViewModelItem(vm._DEVICE_VM, vm, entry.Index, entry.Name);

                if (entry.SubEntries.Count > 1)
                {
                    item.SubItems = new ObservableCollection<CoeOdViewModelSubItem>();
                    foreach (var subEntry in entry.SubEntries)
                    {
                        if (subEntry == entry.SubEntries[0])
                        {
                            var subEntryToDisplay = (EcSlaveCoe.CoeOd.SubEntry)subEntry;
                            item.Value = subEntryToDisplay.Value;
                            item.ValueToWrite = subEntryToDisplay.Value;
                            item.EnumValues = subEntryToDisplay.EnumValues;
                            item.ValueAsString = subEntryToDisplay.ValueAsString;
                            item.TypeAsString = subEntryToDisplay.TypeAsString;
                            item.FontWeight = System.Windows.FontWeights.Normal;
                            item.Online = vm.Online;
                            item.State = vm.State;
                            item.Flags = subEntryToDisplay.FlagsAsString;
                            item.Flags2 = subEntryToDisplay.Flags;
                            item.CoeEntry = subEntryToDisplay;
                            continue;
                        }
                        var subItem = new CoeOdViewModelSubItem(vm._DEVICE_VM, vm);
                        var subEntryToOd = (EcSlaveCoe.CoeOd.SubEntry)subEntry;
                        subItem.SubIndex = subEntryToOd.SubIndex;
                        subItem.SubIndexAsString = string.Format("{0}", subEntryToOd.SubIndex);
                        subItem.Name = subEntryToOd.Name;
                        subItem.Value = subEntryToOd.Value;
                        subItem.ValueToWrite = subEntryToOd.Value;
                        subItem.EnumValues = subEntryToOd.EnumValues;
                        subItem.ValueAsString = subEntryToOd.ValueAsString;
                        subItem.TypeAsString = subEntryToOd.TypeAsString;
                        subItem.FontWeight = System.Windows.FontWeights.Normal;
                        subItem.Online = vm.Online;
                        subItem.State = vm.State;
                        subItem.Flags = subEntryToOd.FlagsAsString;
                        subItem.Flags2 = subEntryToOd.Flags;
                        subItem.CoeEntry = subEntryToOd;

                        PatchDiagSubItem(vm, item, subItem);

                        item.SubItems.Add(subItem);
                    }
                }
                else if (entry.SubEntries.Count == 1)
                {
                    var subEntry = entry.SubEntries[0];
                    item.Value = subEntry.Value;
                    item.ValueToWrite = subEntry.Value;
                    item.EnumValues = subEntry.EnumValues;
                    item.ValueAsString = subEntry.ValueAsString;
                    item.TypeAsString = subEntry.TypeAsString;
                    item.FontWeight = System.Windows.FontWeights.Normal;
                    item.Online = vm.Online;
                    item.State = vm.State;
                    item.Flags = subEntry.FlagsAsString;
                    item.Flags2 = subEntry.Flags;
                    item.CoeEntry = subEntry;

                    PatchDiagSubItem(vm, item, null);
                }
                else
                {
                    continue;
                }
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Replaces identity values shown for the local master with OEM data. At index 0x1008, when
        /// the text equals the fixed string in the code and the OEM DeviceName is not "-", the text
        /// is replaced and the type text recomputed; for example, "ABC" gives STRING(3). At index
        /// 0x1018, sub-index 1, when the sub-row shows the fixed text in the code, a VendorId that
        /// parses as a uint above 0 replaces it; 42 becomes "42 (0x002A)". Zero or non-numeric text
        /// leaves the value unchanged.
        /// </summary>
        private static void PatchDiagSubItem(CoeOdViewModel vm, CoeOdViewModelItem item, CoeOdViewModelSubItem subItem)
        {
            // デバイス名 (index: 1008 h, type: VISIBLE_STRING)
            if (vm.IsLocaLMaster() && item.Index == 0x1008 && item.ValueAsString.Equals("EC-Master") && !EcOemDataManager.Instance["DeviceName"].Equals("-"))
            {
                item.ValueAsString = EcOemDataManager.Instance["DeviceName"];
                item.TypeAsString = string.Format("STRING({0})", item.ValueAsString.Length);
            }
            // ベンダ情報設定 (index: 1018 h)
            if (subItem != null && vm.IsLocaLMaster() && item.Index == 0x1018 && subItem.SubIndex == 1 && subItem.ValueAsString.Equals("16724 (0x4154)"))
            {
                uint vendorId;
                if (uint.TryParse(EcOemDataManager.Instance["VendorId"], out vendorId) && vendorId > 0)
                {
                    subItem.ValueAsString = string.Format("{0} (0x{0:X4})", vendorId);
                }
            }
        }

        /// <summary>
        /// RawDataの更新処理
        /// </summary>
        /// <returns>Rawデータに対する書込み処理結果</returns>
        public bool UpdateEntryToSlave(EcSlaveCoe.CoeOd.SubEntry subEntry, object valueToWrite, out uint errorCode, out string errorText)
        {
            // Writes one value through the helper, then re-reads only the parent index and patches
            // that row through UpdateSubIndices, which also sets ChangedItemValues. If the re-read
            // fails, the method returns false even though the write itself succeeded.
            if (!_COE_OD_HELPER.UpdateEntryToSlave(subEntry, valueToWrite, out errorCode, out errorText))
            {
                return false;
            }

            // With onFirstRowExpandOnly false, the re-read replaces the index in the slave's
            // OdEntries only when that index is already present there.
            if (_COE_OD_HELPER.UpdateSubIndices(subEntry.Parent.Index, false))
            {
                UpdateSubIndices((int)subEntry.Parent.Index);
                return true;
            }

            return false;
        }

        #endregion

        #region InitCmds

        /// <summary>
        /// Search init command with index == parent index && subIndex == subEntry.SubIndex
        /// </summary>
        /// <returns>corresponding init command if exists, else return null</returns>
        public InitCmdsViewModelCoeItem SearchInitCommand(EcSlaveCoe.CoeOdSubEntry coeEntry)
        {
            // Without a slave view model, as in the master view, there is no InitCmds view to
            // search.
            if (_SVM == null)
            {
                return null;
            }

            if (coeEntry == null)
            {
                return null;
            }

            // A reference match with the last entry returns the cached result, including a cached
            // null, without rebuilding or scanning.
            if (n_lastSearchedInitCommandCoeEntry == coeEntry)
            {
                return n_lastSearchedInitCommand;
            }

            InitCmdsViewModel icvm = (InitCmdsViewModel)_SVM.ViewModels["InitCmds"];

            // The InitCmds view model is rebuilt when it has no items or when its item count
            // differs from the last count seen. Edits that keep the count unchanged reuse the
            // existing items.
            if (icvm.Items == null || n_lastInitCommandCount != icvm.Items.Count)
            {
                icvm.Update();
                n_lastInitCommandCount = icvm.Items.Count;
            }

            n_lastSearchedInitCommandCoeEntry = coeEntry;
            n_lastSearchedInitCommand = null;

            // Only editable CoE init commands that address a single sub-index qualify;
            // complete-access commands are skipped even when their index matches. The first match
            // by parent index and sub-index wins, and the cache keeps null when none is found.
            foreach (var item in icvm.Items)
            {
                if (!item.IsEditable)
                {
                    continue;
                }
                var coeItem = item as InitCmdsViewModelCoeItem;
                if (coeItem == null)
                {
                    continue;
                }
                var initCommand = item.InitCmdObject as EcSlaveCoe.InitCmd;
                if (initCommand == null)
                {
                    continue;
                }
                if (initCommand.CompleteAccess)
                {
                    continue;
                }

                if (coeEntry.Parent.Index == initCommand.Index && coeEntry.SubIndex == initCommand.SubIndex)
                {
                    n_lastSearchedInitCommand = coeItem;
                    break;
                }
            }
            return n_lastSearchedInitCommand;
        }

        /// <summary>
        /// Add an init command with index == parent index && subIndex == subEntry.SubIndex
        /// </summary>
        /// <returns>return newly created init command or null</returns>
        public InitCmdsViewModelCoeItem NewInitCommand(EcSlaveCoe.CoeOdSubEntry coeEntry)
        {
            // Creates a download init command for the entry's index and sub-index that runs on the
            // PreOp to SafeOp transition. It adds the command to the slave's CoE data and rebuilds
            // the InitCmds view model. Only usable for a slave view, because it uses _SLAVE and
            // _SVM. Clearing the cache makes the following search find the new item; the result is
            // null if that search finds nothing.
            EcSlaveCoe.InitCmd initCommand = new EcSlaveCoe.InitCmd()
            {
                Index = coeEntry.Parent.Index,
                SubIndex = coeEntry.SubIndex,
                Comment = "Download to " + coeEntry.Name,
            };
            initCommand.Transition.Add(EcSlaveCoe.InitCmd.ETransition.PreToSafeOperational);
            _SLAVE.CoeData.AddInitCmd(initCommand);
            ((InitCmdsViewModel)_SVM.ViewModels["InitCmds"]).Update();
            n_lastSearchedInitCommandCoeEntry = null;
            n_lastSearchedInitCommand = null;
            return SearchInitCommand(coeEntry);
        }

        /// <summary>
        /// Delete the init command with index == parent index && subIndex == subEntry.SubIndex
        /// </summary>
        public void DeleteInitCommand(EcSlaveCoe.CoeOdSubEntry coeEntry)
        {
            // Removes the init command that SearchInitCommand finds from the slave's CoE data,
            // then rebuilds the InitCmds view model. The cache is cleared afterwards, so a later
            // search does not return the removed item. Nothing happens when no matching editable
            // single-sub-index command exists.
            var coeItem = SearchInitCommand(coeEntry);
            if (coeItem == null)
            {
                return;
            }
            EcSlaveCoe.InitCmd initCommand = coeItem.InitCmdObject as EcSlaveCoe.InitCmd;
            if (initCommand != null)
            {
                _SLAVE.CoeData.RemoveInitCmd(initCommand);
                ((InitCmdsViewModel)_SVM.ViewModels["InitCmds"]).Update();
            }
            n_lastSearchedInitCommandCoeEntry = null;
            n_lastSearchedInitCommand = null;
        }

        #endregion

        #region Sub Indices

        /// <summary>
        /// Rebuilds just the row with the given index from the helper's current data and copies it
        /// into the existing row with the same index. It marks ChangedItemValues, so the next
        /// notification or background merge is skipped. If the build does not give exactly one row,
        /// nothing changes. If no existing row has that index, Items is replaced by the one-row
        /// collection.
        /// </summary>
        public void UpdateSubIndices(int index)
        {
            var items = ReadItemsDiagCMI(index);
            if (items == null || items.Count != 1)
            {
                return;
            }
            var itex = items[0];
            foreach (var it in Items)
            {
                if (it.Index == index)
                {
                    CoeOdViewModelItem.CopyItem(itex, it);
                    ChangedItemValues = true;
                    return;
                }
            }
            Items = items;
            ChangedItemValues = true;
        }

        #endregion

        #region Helper

        /// <summary>
        /// Owns the data behind the view model. The master view uses OdObjectsOnline. The slave
        /// view uses OdObjectsOffline, which is the slave's OdEntries list, and CoeOdList, the
        /// parsed ObjectDictionaryList used for writing, download and export. Master or slave mode
        /// is fixed by the constructor through _SLAVE.
        /// </summary>
        public class CoeOdHelper
        {
            private readonly EcDevice _DEVICE;
            private readonly EcSlave _SLAVE;
            private readonly CoeOdFilter _FILTER;
            private readonly MainDialogViewModel _MAIN_VM;

            public List<EcSlaveCoe.CoeOdEntry> OdObjectsOffline { get; private set; }

            /// <summary>
            /// Computed on every access: FilterObjects runs over the current OdObjectsOffline and
            /// returns a new list each time.
            /// </summary>
            public List<Filtered> FilteredOdObjectsOffline
            {
                get
                {
                    return FilterObjects(OdObjectsOffline);
                }
            }

            public EcSlaveCoe.CoeOd OdObjectsOnline { get; private set; }

            private bool IsMasterOd
            {
                get
                {
                    return _SLAVE == null;
                }
            }

            public bool IsSlaveOd
            {
                get
                {
                    return _SLAVE != null;
                }
            }

#region ANALYSIS_COE

            /// <summary>
            /// 読み出したCOEのオブジェクト辞書を保持しておく為のリスト
            /// </summary>
            public ObjectDictionaryList CoeOdList { get; set; }

#endregion

#region CONSTRUCTORS

            /// <summary>
            /// Master mode: _SLAVE stays null, so IsMasterOd is true and reads go through the
            /// device.
            /// </summary>
            public CoeOdHelper(EcDevice device, CoeOdFilter filter, MainDialogViewModel MainDialogVm)
            {
                _DEVICE = device;
                _SLAVE = null;
                _FILTER = filter;
                _MAIN_VM = MainDialogVm;
            }

            /// <summary>
            /// Slave mode: _DEVICE stays null, so every method reads and writes through the slave
            /// and the main view model's delegates.
            /// </summary>
            public CoeOdHelper(EcSlave slave, CoeOdFilter filter, MainDialogViewModel MainDialogVm)
            {
                _DEVICE = null;
                _SLAVE = slave;
                _FILTER = filter;
                _MAIN_VM = MainDialogVm;
            }

#endregion

            /// <summary>
            /// In master mode, it reads the device dictionary into OdObjectsOnline and ignores
            /// online. A slave online is read through ReadOdCMI, and the result is stored both in
            /// the slave's CoeData.OdEntries and in OdObjectsOffline, so later offline views show
            /// the last online read. A slave offline points OdObjectsOffline at the slave's
            /// existing list. It returns false when a read fails or gives no list.
            /// </summary>
            public bool CreateOd(bool online)
            {
                List<EcSlaveCoe.CoeOdEntry> entries;

                if (IsMasterOd)
                {
                    // マスタ

                    // Read entries from master
                    var myOd = _DEVICE.ReadCoeOd();
                    if (myOd == null)
                    {
                        return false;
                    }

                    OdObjectsOnline = myOd;
                    return true;
                }

                if (online)
                {
                    // ECM通信からOnline状態のOD情報を作る

                    // Online && Slave
                    if (ReadOdCMI(out entries))
                    {
                        if (entries != null)
                        {
                            _SLAVE.CoeData.OdEntries = entries;
                            OdObjectsOffline = entries;
                            return true;
                        }
                    }

                    return false;
                }
                else
                {
                    // Offline
                    OdObjectsOffline = _SLAVE.CoeData.OdEntries;
                    return true;
                }
            }

            /// <summary>
            /// Reads the slave's dictionary through DelegateGetEcCOE and converts the returned text
            /// into CoeOdEntry objects grouped by index. An indexOnly of -1 reads 0x1000 to 0xFFFF
            /// and replaces CoeOdList. Any other value reads just that index and adds its keys to
            /// CoeOdList only where they are missing, so existing keys keep their earlier objects.
            /// The background worker is paused for the call.
            /// </summary>
            public bool ReadOdCMI(out List<EcSlaveCoe.CoeOdEntry> odEntries, int indexOnly = -1, bool onFirstRowExpandOnly = false)
            {
                string resultString = string.Empty;
                string errorDetail = string.Empty;
                odEntries = new List<EcSlaveCoe.CoeOdEntry>();
                ObjectDictionaryList coeOdlist = null;

                List<EcSlaveCoe.CoeOdEntry> odEntriesDstTmp = new List<EcSlaveCoe.CoeOdEntry>();

                ushort startIndex = 0x1000;
                ushort endIndex = 0xFFFF;

                // 読出し範囲が指定されているとき
                if (indexOnly != -1)
                {
                    // A single index is read as a range of one; for example, an indexOnly of
                    // 0x1018 gives a start and end of 0x1018.
                    startIndex = (ushort)indexOnly;
                    endIndex = (ushort)indexOnly;
                }

                if (this._MAIN_VM.Worker != null)
                {
                    this._MAIN_VM.Worker.CancelAsync();
                }
                while (this._MAIN_VM.Worker != null && this._MAIN_VM.Worker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                // Without a worker the read is not attempted; false is returned and odEntries
                // stays empty.
                if (this._MAIN_VM.Worker == null)
                {
                    return false;
                }
                // Read kind is 1 only for a full read outside a first-row expand; an indexOnly of
                // 0x1018, or onFirstRowExpandOnly set, gives 0.
                ushort readKind = ((indexOnly == -1) && !onFirstRowExpandOnly ? (ushort)1 : (ushort)0);

                int result = _MAIN_VM.DelegateGetEcCOE(
                                                                (ushort)_SLAVE.Address, // USHORT usDevice,
                                                                startIndex,             // USHORT usStartIndex,	
                                                                endIndex,               // USHORT usEndIndex,		
                                                                readKind,               // USHORT usReadKind		
                                                                out resultString,       // 返す値
                                                                out errorDetail,        // エラー詳細
                                                                true,                   // エラーチェック要
                                                                true                    // CMI通信
                                                                );

                // The worker is restarted before the result is checked, so it runs again after
                // both a successful and a failed read.
                while (this._MAIN_VM.Worker != null && this._MAIN_VM.Worker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                if (this._MAIN_VM.Worker != null)
                {
                    this._MAIN_VM.Worker.RunWorkerAsync();
                }

                if (result != 0)
                {
                    EcFuncs.writeErrorLog("【ERROR!!】DelegateGetEcCOE_Error!!(" + errorDetail + ")");
                    return false;
                }

                if (!EcFuncs.convertToolCommCoeData(resultString, out coeOdlist))
                {
                    return false;
                }

                if (indexOnly == -1)
                {
                    // 全てを更新する場合は、初期値と入れ替える
                    CoeOdList = coeOdlist;
                }
                else
                {
                    // 指定インデックスのみ更新する場合は、初期値と差し替える
                    foreach (var item in coeOdlist.getList())
                    {
                        if (!CoeOdList.getList().ContainsKey(item.Key))
                        {
                            CoeOdList.getList().Add(item.Key, item.Value);
                        }
                    }
                }

                // Each distinct index in the parsed list becomes one entry, named after the first
                // object found with that index. The list is queried again for every index.
                var readIndexes = coeOdlist.getList().Select(x => x.Value.index).Distinct().ToList();

                foreach (ushort index in readIndexes)
                {
                    EcSlaveCoe.CoeOdEntry indexEntry = new EcSlaveCoe.CoeOdEntry();
                    indexEntry.Index = index;
                    indexEntry.Name = coeOdlist.getList().Where(x => (x.Value.index == index)).Select(y => y.Value.name).FirstOrDefault();

                    indexEntry.SubEntries = new List<EcSlaveCoe.CoeOdSubEntry>();

                    // 取得対象のオブジェクトを抽出
                    var targetValue = coeOdlist[index, 0];
                    // An index whose sub-index 0 object has no value (NOVALUE) is dropped
                    // entirely, including its other sub-indices.
                    if (targetValue.ecType == ObjectDictionaryList.ENUM_EC_TYPE.NOVALUE)
                    {
                        continue;
                    }

                    // targetNum counts the objects with this index. For example, objects at
                    // sub-indices 0, 1 and 2 give 3 and take the multi-object branch, where
                    // NOVALUE sub-objects are skipped one by one.
                    var targetNum = coeOdlist.getList().Where(x => x.Value.index == index).Count();

                    // オブジェクトが複数の場合
                    if (targetNum > 1)
                    {
                        var targetList = coeOdlist.getList().Where(x => x.Value.index == index);

                        indexEntry.SubEntries = new List<EcSlaveCoe.CoeOdSubEntry>();
                        foreach (var target in targetList)
                        {
                            if (target.Value.ecType == ObjectDictionaryList.ENUM_EC_TYPE.NOVALUE)
                            {
                                continue;
                            }

                            EcSlaveCoe.CoeOdSubEntry targetEntry = new EcSlaveCoe.CoeOdSubEntry();
                            targetEntry.SubIndex = (uint)target.Value.subIndex;
                            targetEntry.Name = target.Value.name;
                            targetEntry.Value = target.Value;

                            // Flags are converted element by element from the parsed flags into
                            // ECoeOdFlags, and the type text is rebuilt by GetTypeAsString from
                            // the type and bit length.
                            targetEntry.Flags = new List<EcSlaveCoe.ECoeOdFlags>();
                            if (target.Value.flags.Count != 0)
                            {
                                foreach (var flag in target.Value.flags)
                                {
                                    EcSlaveCoe.ECoeOdFlags flagCVT = new EcSlaveCoe.ECoeOdFlags();
                                    flagCVT = (EcSlaveCoe.ECoeOdFlags)flag;
                                    targetEntry.Flags.Add(flagCVT);
                                }
                            }
                            targetEntry.FlagsAsString = target.Value.flagsAsString;

                            targetEntry.Type = CoeOdViewModelCoeOdTypeHelper.ConvertEctypeToCoeOdDataType(target.Value.ecType);
                            targetEntry.TypeAsString = GetTypeAsString(target.Value);
                            targetEntry.Value = target.Value.settingValue;
                            targetEntry.ValueAsString = target.Value.stringValue;

                            targetEntry.Parent = indexEntry;
                            indexEntry.SubEntries.Add(targetEntry);
                        }
                    }
                    // オブジェクトが1つの場合
                    else if (targetNum == 1)
                    {
                        // A single object with the complete-access attribute flag becomes one
                        // sub-entry. For a first-row expand, a placeholder sub-entry at sub-index
                        // 1 with empty texts is added, so the entry has two sub-entries and the
                        // row builders create a sub-row for it.
                        if (EcFuncs.checkBitFlag(coeOdlist[index, 0].atribute, EcFuncs.Coe_Object_Flags.FLAGS_COMP_ACCESS))
                        {
                            // あるサブオブジェクトに対して読み込む場合 (Subindex = 0 が互換)
                            //
                            // 0に対するSubindex設定値を取得
                            var coeOdlistObject = coeOdlist.getList().Where(x => x.Value.index == index).
                                FirstOrDefault();

                            indexEntry.SubEntries = new List<EcSlaveCoe.CoeOdSubEntry>();

                            // 通常項目
                            EcSlaveCoe.CoeOdSubEntry subEntry = new EcSlaveCoe.CoeOdSubEntry();
                            subEntry.SubIndex = (uint)coeOdlistObject.Value.subIndex;
                            subEntry.Name = coeOdlistObject.Value.name;
                            subEntry.Value = coeOdlistObject.Value;

                            subEntry.Flags = new List<EcSlaveCoe.ECoeOdFlags>();
                            if (coeOdlistObject.Value.flags.Count != 0)
                            {
                                foreach (var flag in coeOdlistObject.Value.flags)
                                {
                                    EcSlaveCoe.ECoeOdFlags flagEnt = new EcSlaveCoe.ECoeOdFlags();
                                    flagEnt = (EcSlaveCoe.ECoeOdFlags)flag;
                                    subEntry.Flags.Add(flagEnt);
                                }
                            }
                            subEntry.FlagsAsString = coeOdlistObject.Value.flagsAsString;

                            subEntry.Type = CoeOdViewModelCoeOdTypeHelper.ConvertEctypeToCoeOdDataType(coeOdlistObject.Value.ecType);
                            subEntry.TypeAsString = GetTypeAsString(coeOdlistObject.Value);
                            subEntry.Value = coeOdlistObject.Value.settingValue;
                            subEntry.ValueAsString = coeOdlistObject.Value.stringValue;

                            subEntry.Parent = indexEntry;
                            indexEntry.SubEntries.Add(subEntry);

                            if (onFirstRowExpandOnly)
                            {
                                EcSlaveCoe.CoeOdSubEntry subEntrySi = new EcSlaveCoe.CoeOdSubEntry();
                                subEntrySi.SubIndex = 1;
                                subEntrySi.Name = "SuIndex 01";          // 展開すると「SuIndex 01」表示と見えるようにする
                                subEntrySi.Value = (uint)0;              // 更新による変更
                                subEntrySi.Flags = new List<EcSlaveCoe.ECoeOdFlags>();
                                subEntrySi.FlagsAsString = string.Empty;

                                subEntrySi.Type = CoeOdViewModelCoeOdTypeHelper.ConvertEctypeToCoeOdDataType(coeOdlistObject.Value.ecType);
                                subEntrySi.TypeAsString = string.Empty;
                                subEntrySi.Value = coeOdlistObject.Value.settingValue;
                                subEntrySi.ValueAsString = string.Empty;                        // 更新による変更

                                subEntrySi.Parent = indexEntry;
                                indexEntry.SubEntries.Add(subEntrySi);
                            }
                        }
                        else
                        {
                            // 単発オブジェクトの場合

                            // 0に対するSubindex設定値を取得
                            var coeOdlistObject = coeOdlist.getList().Where(x => x.Value.index == index).
                                FirstOrDefault();

                            indexEntry.SubEntries = new List<EcSlaveCoe.CoeOdSubEntry>();

                            EcSlaveCoe.CoeOdSubEntry subEntry = new EcSlaveCoe.CoeOdSubEntry();
                            subEntry.SubIndex = (uint)coeOdlistObject.Value.subIndex;
                            subEntry.Name = coeOdlistObject.Value.name;
                            subEntry.Value = coeOdlistObject.Value;

                            subEntry.Flags = new List<EcSlaveCoe.ECoeOdFlags>();
                            if (coeOdlistObject.Value.flags.Count != 0)
                            {
                                foreach (var flag in coeOdlistObject.Value.flags)
                                {
                                    EcSlaveCoe.ECoeOdFlags flagDisp = new EcSlaveCoe.ECoeOdFlags();
                                    flagDisp = (EcSlaveCoe.ECoeOdFlags)flag;
                                    subEntry.Flags.Add(flagDisp);
                                }
                            }
                            subEntry.FlagsAsString = coeOdlistObject.Value.flagsAsString;

                            subEntry.Type = CoeOdViewModelCoeOdTypeHelper.ConvertEctypeToCoeOdDataType(coeOdlistObject.Value.ecType);
                            subEntry.TypeAsString = GetTypeAsString(coeOdlistObject.Value);
                            subEntry.Value = coeOdlistObject.Value.settingValue;
                            subEntry.ValueAsString = coeOdlistObject.Value.stringValue;

                            subEntry.Parent = indexEntry;
                            indexEntry.SubEntries.Add(subEntry);
                        }
                    }
                    else
                    {
                        continue;
                    }

                    odEntriesDstTmp.Add(indexEntry);
                }

                // Only indexes that passed the NOVALUE check and have at least one object are
                // returned. odEntries is replaced only here, so the early returns above leave it
                // as the empty list created at the start.
                odEntries = odEntriesDstTmp;

                return true;
            }

            /// <summary>
            /// Parses the XML file into an ObjectDictionaryList, stores it as CoeOdList and groups
            /// it by index into entries as ReadOdCMI does. Unlike ReadOdCMI, it skips no NOVALUE
            /// objects and adds no complete-access placeholder. Every path in this method returns
            /// true.
            /// </summary>
            public bool ImportOdCMI(string p_srcXmlFileFullPath, out List<EcSlaveCoe.CoeOdEntry> odEntries)
            {
                string resultString = string.Empty;
                string errorDetail = string.Empty;
                odEntries = new List<EcSlaveCoe.CoeOdEntry>();

                ObjectDictionaryList objTypeMappin = new ObjectDictionaryList();
                List<EcSlaveCoe.CoeOdEntry> odEntriesDstTmp = new List<EcSlaveCoe.CoeOdEntry>();

                // XMLから正式な情報を取り込む。
                ObjectDictionaryList.xmlImport(p_srcXmlFileFullPath, out objTypeMappin);

                CoeOdList = objTypeMappin;

                var readIndexes = objTypeMappin.getList().Select(x => x.Value.index).Distinct().ToList();

                foreach (ushort index in readIndexes)
                {
                    EcSlaveCoe.CoeOdEntry indexEntry = new EcSlaveCoe.CoeOdEntry();
                    indexEntry.Index = index;
                    indexEntry.Name = objTypeMappin.getList().Where(x => (x.Value.index == index)).Select(y => y.Value.name).FirstOrDefault();

                    indexEntry.SubEntries = new List<EcSlaveCoe.CoeOdSubEntry>();

                    // 取得対象のオブジェクトを抽出
                    var targetNum = objTypeMappin.getList().Where(x => x.Value.index == index).Count();

                    // オブジェクトが複数の場合
                    if (targetNum > 1)
                    {
                        var targetList = objTypeMappin.getList().Where(x => x.Value.index == index);

                        indexEntry.SubEntries = new List<EcSlaveCoe.CoeOdSubEntry>();
                        foreach (var target in targetList)
                        {
                            EcSlaveCoe.CoeOdSubEntry targetEntry = new EcSlaveCoe.CoeOdSubEntry();
                            targetEntry.SubIndex = (uint)target.Value.subIndex;
                            targetEntry.Name = target.Value.name;
                            targetEntry.Value = target.Value;

                            targetEntry.Flags = new List<EcSlaveCoe.ECoeOdFlags>();
                            if (target.Value.flags.Count != 0)
                            {
                                foreach (var flag in target.Value.flags)
                                {
                                    EcSlaveCoe.ECoeOdFlags flagCVT = new EcSlaveCoe.ECoeOdFlags();
                                    flagCVT = (EcSlaveCoe.ECoeOdFlags)flag;
                                    targetEntry.Flags.Add(flagCVT);
                                }
                            }
                            targetEntry.FlagsAsString = target.Value.flagsAsString;

                            targetEntry.Type = CoeOdViewModelCoeOdTypeHelper.ConvertEctypeToCoeOdDataType(target.Value.ecType);
                            targetEntry.TypeAsString = GetTypeAsString(target.Value);
                            targetEntry.Value = target.Value.settingValue;
                            targetEntry.ValueAsString = target.Value.stringValue;

                            targetEntry.Parent = indexEntry;
                            indexEntry.SubEntries.Add(targetEntry);
                        }
                    }
                    // オブジェクトが1つの場合
                    else if (targetNum == 1)
                    {
                        // 0に対するSubindex設定値を取得
                        var targetList = objTypeMappin.getList().Where(x => x.Value.index == index).
                            FirstOrDefault();

                        indexEntry.SubEntries = new List<EcSlaveCoe.CoeOdSubEntry>();

                        // 通常項目
                        EcSlaveCoe.CoeOdSubEntry subEntry = new EcSlaveCoe.CoeOdSubEntry();
                        subEntry.SubIndex = (uint)targetList.Value.subIndex;
                        subEntry.Name = targetList.Value.name;
                        subEntry.Value = targetList.Value;

                        subEntry.Flags = new List<EcSlaveCoe.ECoeOdFlags>();
                        if (targetList.Value.flags.Count != 0)
                        {
                            foreach (var flag in targetList.Value.flags)
                            {
                                EcSlaveCoe.ECoeOdFlags flagEnt = new EcSlaveCoe.ECoeOdFlags();
                                flagEnt = (EcSlaveCoe.ECoeOdFlags)flag;
                                subEntry.Flags.Add(flagEnt);
                            }
                        }
                        subEntry.FlagsAsString = targetList.Value.flagsAsString;

                            subEntry.Type = CoeOdViewModelCoeOdTypeHelper.ConvertEctypeToCoeOdDataType(targetList.Value.ecType); 
                        subEntry.TypeAsString = GetTypeAsString(targetList.Value);
                        subEntry.Value = targetList.Value.settingValue;
                        subEntry.ValueAsString = targetList.Value.stringValue;

                        subEntry.Parent = indexEntry;
                        indexEntry.SubEntries.Add(subEntry);
                    }
                    else
                    {
                        continue;
                    }

                    odEntriesDstTmp.Add(indexEntry);
                }

                odEntries = odEntriesDstTmp;
                return true;
            }

            /// <summary>
            /// Re-reads a single index. In master mode the device updates its own dictionary and
            /// OdObjectsOnline is read again. In slave mode ReadOdCMI reads that index, and the new
            /// entry replaces the old one at the same position in the slave's OdEntries. With
            /// onFirstRowExpandOnly, an index not yet present is appended. Without it, an index not
            /// present is left out, and the method still returns true.
            /// </summary>
            public bool UpdateSubIndices(uint index, bool onFirstRowExpandOnly)
            {
                List<EcSlaveCoe.CoeOdEntry> coeOdEntries;

                if (IsMasterOd)
                {
                    // マスタ
                    if (!_DEVICE.CoeOdUpdateSubIndices(index, onFirstRowExpandOnly))
                    {
                        return false;
                    }

                    var myOd = _DEVICE.ReadCoeOd();
                    if (myOd == null)
                    {
                        return false;
                    }

                    OdObjectsOnline = myOd;
                    return true;
                }

                if (!ReadOdCMI(out coeOdEntries, (int)index, onFirstRowExpandOnly))
                {
                    return false;
                }

                if (coeOdEntries == null)
                {
                    return false;
                }

                if (onFirstRowExpandOnly)
                {
                    foreach (var entry in coeOdEntries)
                    {
                        if (_SLAVE.CoeData.OdEntries.Exists(i => i.Index == entry.Index))
                        {
                            var oldEntry = _SLAVE.CoeData.OdEntries.Where(x => x.Index == coeOdEntries[0].Index).FirstOrDefault();
                            int position = _SLAVE.CoeData.OdEntries.IndexOf(oldEntry);
                            _SLAVE.CoeData.OdEntries.Remove(oldEntry);
                            _SLAVE.CoeData.OdEntries.Insert(position, coeOdEntries[0]);
                        }
                        else
                        {
                            _SLAVE.CoeData.OdEntries.Add(entry);
                        }
                        OdObjectsOffline = _SLAVE.CoeData.OdEntries;
                    }
                }
                else if (coeOdEntries.Count > 0 && _SLAVE.CoeData.OdEntries.Exists(i => i.Index == coeOdEntries[0].Index))
                {
                    var oldEntry = _SLAVE.CoeData.OdEntries.Where(x => x.Index == coeOdEntries[0].Index).FirstOrDefault();
                    int position = _SLAVE.CoeData.OdEntries.IndexOf(oldEntry);
                    _SLAVE.CoeData.OdEntries.Remove(oldEntry);
                    _SLAVE.CoeData.OdEntries.Insert(position, coeOdEntries[0]);
                    OdObjectsOffline = _SLAVE.CoeData.OdEntries;
                }

                return true;
            }

            /// <summary>
            /// Writes one sub-entry's value to the slave. The matching object is taken from
            /// CoeOdList by parent index and sub-index, and its settingValue is replaced with
            /// valueToWrite. A download file covering only the parent index is then built and sent
            /// with DelegateWriteEcCOE. A null sub-entry, or a CoeOdList with no matching object,
            /// returns false before the worker is paused.
            /// </summary>
            public bool UpdateEntryToSlave(EcSlaveCoe.CoeOd.SubEntry subEntry, object valueToWrite, out uint errorCode, out string errorText)
            {
                string dstFileName = string.Empty;
                string outErrorMessage = string.Empty;
                List<ObjectDictionaryList.TObjects> writeObjects = new List<ObjectDictionaryList.TObjects>();
                errorCode = 0;
                errorText = string.Empty;

                if (subEntry == null)
                {
                    return false;
                }

                // 書込み対象のオブジェクトを抽出して、書込み値を設定する
                if (CoeOdList != null)
                {
                    writeObjects = CoeOdList.getTObjectsList();
                    writeObjects = writeObjects.Where(x => x.index == subEntry.Parent.Index && x.subIndex == subEntry.SubIndex).ToList();
                    if (writeObjects == null || writeObjects.Count == 0)
                    {
                        return false;
                    }

                    // The element is changed through a local variable and stored back, so the list
                    // holds the new value whether TObjects is a value type or a reference type.
                    var target = writeObjects[0];
                    target.settingValue = valueToWrite;
                    writeObjects[0] = target;
                }

                if (this._MAIN_VM.Worker != null)
                {
                    this._MAIN_VM.Worker.CancelAsync();
                }
                while (this._MAIN_VM.Worker != null && this._MAIN_VM.Worker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                if (this._MAIN_VM.Worker == null)
                {
                    return false;
                }

                // ファイルを作成して、スレーブに送る
                EcFuncs.MewCommMakeFileName(9, out dstFileName);
                // Start and end index are both the parent index, so only that object is covered by
                // the file and by the write.
                EcFuncs.makeToolCommCoeDataDownloadFile(dstFileName, writeObjects, (ushort)subEntry.Parent.Index, (ushort)subEntry.Parent.Index);
                int result = _MAIN_VM.DelegateWriteEcCOE(
                    (ushort)_SLAVE.Address,
                    (ushort)subEntry.Parent.Index,
                    (ushort)subEntry.Parent.Index,
                    Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, dstFileName),
                    out outErrorMessage,
                    false);

                while (this._MAIN_VM.Worker != null && this._MAIN_VM.Worker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                if (this._MAIN_VM.Worker == null)
                {
                    return false;
                }

                // The worker is restarted before the write result is checked, so it runs again
                // after both a successful and a failed write.
                if (this._MAIN_VM.Worker != null)
                {
                    this._MAIN_VM.Worker.RunWorkerAsync();
                }

                if (result != 0)
                {
                    EcFuncs.writeErrorLog("【ERROR!!】DelegateWriteEcCOE_Error!!(" + outErrorMessage + ")");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Builds a new ObjectDictionaryList from the slave's current OdEntries, for
            /// downloading or export. Each sub-entry is matched to the base list by index and
            /// sub-index. The base object is copied, its setting and string values are replaced,
            /// and its raw bytes are re-encoded from the new value. Sub-entries without a match are
            /// skipped. A type it cannot encode, or any exception, including one from a null base
            /// list, makes the whole call return false with a null result.
            /// </summary>
            public bool createObjectDictionaryList(ObjectDictionaryList p_baseObjectDictionaryList, out ObjectDictionaryList p_dstObjectDictionaryList)
            {
                p_dstObjectDictionaryList = null;

                try
                {
                    List<ObjectDictionaryList.TObjects> objList = new List<ObjectDictionaryList.TObjects>();
                    List<ObjectDictionaryList.TObjects> baseObjList = p_baseObjectDictionaryList.getTObjectsList();
                    foreach (var item in _SLAVE.CoeData.OdEntries)
                    {
                        ushort index = (ushort)item.Index;

                        foreach (var subEntry in item.SubEntries)
                        {
                            var tmpValue = baseObjList.FirstOrDefault(x => x.index == index && x.subIndex == subEntry.SubIndex);
                            // A match whose name is null counts as not found, and that sub-entry
                            // is left out of the result.
                            if (tmpValue.name == null)
                            {
                                continue;
                            }

                            ObjectDictionaryList.TObjects listTmpVal;
                            listTmpVal = new ObjectDictionaryList.TObjects();

                            listTmpVal = tmpValue;
                            listTmpVal.settingValue = subEntry.Value;
                            listTmpVal.stringValue = subEntry.ValueAsString;

                            // A non-null value must have one of the listed boolean, integer,
                            // unsigned or byte types. Its bytes are taken in big-endian order and
                            // converted to word order for rawValue. Any other type aborts the
                            // whole build.
                            if (subEntry.Value != null)
                            {
                                switch (tmpValue.ecType)
                                {
                                    case ObjectDictionaryList.ENUM_EC_TYPE.BOOLEAN:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.INTEGER8:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.INTEGER16:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.INTEGER32:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.UNSIGNED8:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.UNSIGNED16:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.UNSIGNED32:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.INTEGER24:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.INTEGER40:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.INTEGER48:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.INTEGER56:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.INTEGER64:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.UNSIGNED24:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.UNSIGNED40:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.UNSIGNED48:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.UNSIGNED56:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.UNSIGNED64:
                                    case ObjectDictionaryList.ENUM_EC_TYPE.BYTE:
                                        listTmpVal.rawValue = EcFuncs.NumGetByte(subEntry.Value, EcFuncs.Endian.BIG);
                                        break;
                                    default:
                                        return false;
                                }
                                listTmpVal.rawValue = EcFuncs.convByteOrderToWordOrder(EcFuncs.NumGetByte(subEntry.Value, EcFuncs.Endian.BIG));
                            }
                            else
                            {
                                // A null value is accepted only for NOVALUE, STRING and
                                // OCTETSTRING. The two string types are encoded from ValueAsString
                                // instead of Value, and NOVALUE keeps the base raw bytes.
                                switch (tmpValue.ecType)
                                {
                                    case ObjectDictionaryList.ENUM_EC_TYPE.NOVALUE:
                                        break;
                                    case ObjectDictionaryList.ENUM_EC_TYPE.STRING:
                                        // The string size in bytes is bitLength divided by
                                        // TBITSIZE.BYTE, plus one when it is not a multiple of the
                                        // bytes per word; with two bytes per word, 5 bytes become
                                        // 6. The ASCII bytes are converted to word order and then
                                        // reversed.
                                        var size = (uint)(tmpValue.bitLength / EcFuncs.TBITSIZE.BYTE);
                                        if ((size % (EcFuncs.TBITSIZE.WORD / EcFuncs.TBITSIZE.BYTE)) > 0)
                                        { size++; };
                                        var temp = EcFuncs.convByteOrderToWordOrder(EcFuncs.StringGetByteAscii(subEntry.ValueAsString, size, 0));
                                        Array.Reverse(temp);
                                        listTmpVal.rawValue = temp;
                                        break;
                                    case ObjectDictionaryList.ENUM_EC_TYPE.OCTETSTRING:
                                        // Octet strings are parsed from the space-separated hex
                                        // text, then converted to word order and reversed, as
                                        // strings are.
                                        var tmp = EcFuncs.convByteOrderToWordOrder(EcFuncs.HexStringGetByte(subEntry.ValueAsString, " ", string.Empty, string.Empty));
                                        Array.Reverse(tmp);
                                        listTmpVal.rawValue = tmp;
                                        break;
                                    default:
                                        return false;
                                }
                            }
                            objList.Add(listTmpVal);
                        }
                    }
                    p_dstObjectDictionaryList = new ObjectDictionaryList(objList);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Writes the merged dictionary from createObjectDictionaryList, so the file holds the
            /// offline values laid over the objects last stored in CoeOdList. It fails when merging
            /// fails or when xmlExport reports failure.
            /// </summary>
            public bool xmlExportCoeOd(string p_exportFileFullPathName)
            {
                ObjectDictionaryList exportSquareCoeOd = new ObjectDictionaryList();

                // ベースとなるObjectDictionaryListから、オフラインのCoE一覧の情報で置き換えたObjectDictionaryListを生成して、XMLに出力する
                if (!createObjectDictionaryList(CoeOdList, out exportSquareCoeOd))
                {
                    return false;
                }

                if (!ObjectDictionaryList.xmlExport(exportSquareCoeOd, p_exportFileFullPathName))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Parses the file once to check it and keep the resulting ObjectDictionaryList, then
            /// again through ImportOdCMI to build the entries. On success, the slave's OdEntries,
            /// OdObjectsOffline and CoeOdList all come from the file. CoeOdList ends up as the
            /// first parse, replacing the one ImportOdCMI stored.
            /// </summary>
            public bool xmlImportCoeOd(string p_importFileFullPathName)
            {
                ObjectDictionaryList importSquareCoeOd = new ObjectDictionaryList();

                // ビューモデルを生成する為のCOEObjectを再生成して、ObjectDictionaryListの生成
                if (!ObjectDictionaryList.xmlImport(p_importFileFullPathName, out importSquareCoeOd))
                {
                    return false;
                }

                // オフラインのCoE一覧表示に使用するデータを、XMLから置き換える
                List<EcSlaveCoe.CoeOdEntry> entries;
                if (ImportOdCMI(p_importFileFullPathName, out entries))
                {
                    if (entries == null)
                    {
                        return false;
                    }

                    _SLAVE.CoeData.OdEntries = entries;
                    OdObjectsOffline = entries;
                    CoeOdList = importSquareCoeOd;

                    return true;
                }
                return false;
            }

            /// <summary>
            /// COEのOffline表示一覧を、Subindex単位での値に纏め直す。
            /// </summary>
            /// <param name="coeOdObjects">COEのOffline表示一覧</param>
            private List<Filtered> FilterObjects(List<EcSlaveCoe.CoeOdEntry> coeOdObjects)
            {
                // Returns a new Filtered for each entry that FilterObject keeps. Within a kept
                // entry the first sub-entry is always kept, whatever its flags, and later
                // sub-entries are dropped when FilterEntry rejects them. Example with ERx:
                // sub-entry 0 without flags and sub-entry 1 with RxPdoMapping keep the entry,
                // because sub-entry 1 passes, and both are kept; with only sub-entry 0 the entry
                // is dropped.
                List<Filtered> filteredCoeOdObjects = new List<Filtered>();

                if (coeOdObjects == null)
                {
                    return filteredCoeOdObjects;
                }

                foreach (var coe in coeOdObjects)
                {
                    if (FilterObject(coe))
                    {
                        continue;
                    }

                    var fi = new Filtered();
                    fi.Index = coe;
                    fi.SubEntries = new List<EcSlaveCoe.CoeOdSubEntry>();
                    int count = 0;
                    foreach (var entry in coe.SubEntries)
                    {
                        if (count++ != 0 && FilterEntry(entry))
                        {
                            continue;
                        }
                        fi.SubEntries.Add(entry);
                    }
                    filteredCoeOdObjects.Add(fi);
                }

                return filteredCoeOdObjects;
            }
            /// <summary>
            /// COE Index単位でのParentInfoを見て、View用に振り分ける
            /// </summary>
            private bool FilterObject(EcSlaveCoe.CoeOdEntry coe)
            {
                // With ENone nothing is dropped. Otherwise an entry is dropped when none of its
                // sub-entries, the first one included, passes FilterEntry, so an entry without
                // sub-entries is dropped too.
                if (_FILTER != CoeOdFilter.ENone)
                {
                    bool hasSubEntries = false;
                    foreach (var subEntry in coe.SubEntries)
                    {
                        if (!FilterEntry(subEntry))
                        {
                            hasSubEntries = true;
                            break;
                        }
                    }
                    if (!hasSubEntries)
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// COE SubEntry単位でのParentInfoのFlagsを見て、View用に振り分ける
            /// </summary>
            /// <param name="entry">SubEntry単位でのFlag</param>
            private bool FilterEntry(EcSlaveCoe.CoeOdSubEntry entry)
            {
                // Returns true to drop a sub-entry. ETxRx keeps entries with either PDO mapping
                // flag, while ERx and ETx each need their own flag. EReadOnly keeps entries
                // readable in PreOp, SafeOp or Op, and EWriteOnly keeps entries writable in any of
                // them. ENone, and EMaster, which has no branch here, keep everything. Any filter
                // other than ENone and EMaster reads Flags, so the list must not be null.
                if (_FILTER != CoeOdFilter.ENone)
                {
                    if (_FILTER == CoeOdFilter.ETxRx)
                    {
                        if (!entry.Flags.Contains(EcSlaveCoe.ECoeOdFlags.RxPdoMapping) &&
                            !entry.Flags.Contains(EcSlaveCoe.ECoeOdFlags.TxPdoMapping))
                        {
                            return true;
                        }
                    }
                    else if (_FILTER == CoeOdFilter.ERx)
                    {
                        if (!entry.Flags.Contains(EcSlaveCoe.ECoeOdFlags.RxPdoMapping))
                        {
                            return true;
                        }
                    }
                    else if (_FILTER == CoeOdFilter.ETx)
                    {
                        if (!entry.Flags.Contains(EcSlaveCoe.ECoeOdFlags.TxPdoMapping))
                        {
                            return true;
                        }
                    }
                    else if (_FILTER == CoeOdFilter.EReadOnly)
                    {
                        if (entry.Flags.Contains(EcSlaveCoe.ECoeOdFlags.ReadPreop) ||
                            entry.Flags.Contains(EcSlaveCoe.ECoeOdFlags.ReadSafeop) ||
                            entry.Flags.Contains(EcSlaveCoe.ECoeOdFlags.ReadOp))
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (_FILTER == CoeOdFilter.EWriteOnly)
                    {
                        if (entry.Flags.Contains(EcSlaveCoe.ECoeOdFlags.WritePreop) ||
                            entry.Flags.Contains(EcSlaveCoe.ECoeOdFlags.WriteSafeop) ||
                            entry.Flags.Contains(EcSlaveCoe.ECoeOdFlags.WriteOp))
                        {
                            return false;
                        }
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// 離散化させた値に対して、Type情報の文字列を取得する。
            /// ※ strigが捨てられている為、入れ直す。
            /// </summary>
            private string GetTypeAsString(ObjectDictionaryList.TObjects value)
            {
                // Returns an empty string for types missing from ECTYPE_NAME_DICTIONARY. STRING
                // fills the format with bitLength divided by TBITSIZE.BYTE. OCTETSTRING fills it
                // with the rounded-up byte count minus one; a bit length worth 2.5 bytes gives 3 -
                // 1 = 2. Other types use the dictionary text unchanged.
                string typeAsString = string.Empty;

                if (ObjectDictionaryList.ECTYPE_NAME_DICTIONARY.ContainsKey(value.ecType))
                {
                    // strigの場合
                    if (value.ecType == ObjectDictionaryList.ENUM_EC_TYPE.STRING)
                    {
                        typeAsString = string.Format(ObjectDictionaryList.ECTYPE_NAME_DICTIONARY[value.ecType], (value.bitLength / EcFuncs.TBITSIZE.BYTE));
                    }
                    // octetstringの場合
                    else if (value.ecType == ObjectDictionaryList.ENUM_EC_TYPE.OCTETSTRING)
                    {
                        typeAsString = string.Format(ObjectDictionaryList.ECTYPE_NAME_DICTIONARY[value.ecType], (Math.Ceiling((Double)value.bitLength / EcFuncs.TBITSIZE.BYTE) - 1));
                    }
                    // それ以外
                    else
                    {
                        typeAsString = ObjectDictionaryList.ECTYPE_NAME_DICTIONARY[value.ecType];
                    }
                }
                return typeAsString;
            }
        }

        #endregion
    }
}
