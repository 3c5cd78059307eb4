/*
 * Shows one slave's error counters as strings for data binding, and offers a command that clears
 * those counters on the device. A single cached SlaveErr snapshot in n_errorData backs every
 * counter property, and each property falls back to "0" when the snapshot or its array is missing.
 * Update fills the snapshot from the slave object, but only while the device is in Operation
 * state. UpdatePortStatus fills it from a port-status reply parsed from text. Both compare the new
 * values with the cached ones and raise change notifications only for fields that differ. Clearing
 * pauses the main dialog's background worker, sends the clear request, then restarts the worker.
 */
using System;
using System.Linq;
using System.Windows.Input;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    #region class DiagSlaveExtendedViewModel

    public class DiagSlaveExtendedViewModel : ViewModelBase
    {
        /// <summary>
        /// Main dialog view model. It supplies the background Worker that ClearSlaveErrorCounters
        /// pauses and restarts, and the active-view check used by the notification handler.
        /// </summary>
        MainDialogViewModel _MAIN_DIALOG_VM;
        /// <summary>
        /// Device view model. Its Device.State gates Update, and its MainDialogVm carries out the
        /// port-status and counter-clear requests.
        /// </summary>
        DeviceViewModel _DEVICE_VM;

        /// <summary>
        /// Slave whose errors are shown. Its Address, cast to ushort, picks the target of each
        /// request, and it provides GetSlaveErrorInfo for Update.
        /// </summary>
        EcCore.EcSlave _SLAVE;
        /// <summary>
        /// Cached snapshot read by every counter property. It stays null until the first Update or
        /// UpdatePortStatus reaches its store step. After that, only its fields are replaced and
        /// the object itself is kept.
        /// </summary>
        EcCore.EcMasterUnit.SlaveErr n_errorData = null;

        /// <summary>
        /// Created on first access by ClearErrorCountersCommand, so every binding gets the same
        /// command instance.
        /// </summary>
        ICommand n_clearErrorCountersCommand = null;

        #region Properties

        /// <summary>
        /// Formats the processing-unit error count, or "0" while no snapshot has been stored.
        /// </summary>
        public string ProcUnitErrCntr
        {
            get
            {
                if (n_errorData != null)
                {
                    return n_errorData.ProcUnitErrCntr.ToString();
                }
                return "0";
            }
        }

        public string PdiErrorCntr
        {
            get
            {
                if (n_errorData != null)
                {
                    return n_errorData.PdiErrorCntr.ToString();
                }
                return "0";
            }
        }

        /// <summary>
        /// The length-of-four check guards each per-port getter, not only index 0. An array of
        /// length 3 makes ports 0 through 3 all show "0", even though indexes 0 to 2 exist. The
        /// suffix digit selects the array index.
        /// </summary>
        public string InvalidFrameCntr0
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.InvalidFrameCntr != null && 4 <= (n_errorData.InvalidFrameCntr).Length)
                {
                    return n_errorData.InvalidFrameCntr[0].ToString();
                }
                return "0";
            }
        }

        /// <summary>
        /// In UpdatePortStatus this array is replaced by the parsed lostLinkCounter array, so its
        /// length comes from the parser. If that array is shorter than four, all four LostLinkCntr
        /// properties show "0".
        /// </summary>
        public string LostLinkCntr0
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.LostLinkCntr != null && 4 <= (n_errorData.LostLinkCntr).Length)
                {
                    return n_errorData.LostLinkCntr[0].ToString();
                }
                return "0";
            }
        }

        /// <summary>
        /// Like LostLinkCntr, this array is taken directly from the parsed port status in
        /// UpdatePortStatus, so the length guard decides whether real values or "0" are shown.
        /// </summary>
        public string FwdRxErrCntr0
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.FwdRxErrCntr != null && 4 <= (n_errorData.FwdRxErrCntr).Length)
                {
                    return n_errorData.FwdRxErrCntr[0].ToString();
                }
                return "0";
            }
        }

        public string RxErrCntr0
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.RxErrCntr != null && 4 <= (n_errorData.RxErrCntr).Length)
                {
                    return n_errorData.RxErrCntr[0].ToString();
                }
                return "0";
            }
        }

        public string InvalidFrameCntr1
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.InvalidFrameCntr != null && 4 <= (n_errorData.InvalidFrameCntr).Length)
                {
                    return n_errorData.InvalidFrameCntr[1].ToString();
                }
                return "0";
            }
        }

        public string LostLinkCntr1
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.LostLinkCntr != null && 4 <= (n_errorData.LostLinkCntr).Length)
                {
                    return n_errorData.LostLinkCntr[1].ToString();
                }
                return "0";
            }
        }

        public string FwdRxErrCntr1
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.FwdRxErrCntr != null && 4 <= (n_errorData.FwdRxErrCntr).Length)
                {
                    return n_errorData.FwdRxErrCntr[1].ToString();
                }
                return "0";
            }
        }

        public string RxErrCntr1
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.RxErrCntr != null && 4 <= (n_errorData.RxErrCntr).Length)
                {
                    return n_errorData.RxErrCntr[1].ToString();
                }
                return "0";
            }
        }

        public string InvalidFrameCntr2
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.InvalidFrameCntr != null && 4 <= (n_errorData.InvalidFrameCntr).Length)
                {
                    return n_errorData.InvalidFrameCntr[2].ToString();
                }
                return "0";
            }
        }

        public string LostLinkCntr2
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.LostLinkCntr != null && 4 <= (n_errorData.LostLinkCntr).Length)
                {
                    return n_errorData.LostLinkCntr[2].ToString();
                }
                return "0";
            }
        }

        public string FwdRxErrCntr2
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.FwdRxErrCntr != null && 4 <= (n_errorData.FwdRxErrCntr).Length)
                {
                    return n_errorData.FwdRxErrCntr[2].ToString();
                }
                return "0";
            }
        }

        public string RxErrCntr2
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.RxErrCntr != null && 4 <= (n_errorData.RxErrCntr).Length)
                {
                    return n_errorData.RxErrCntr[2].ToString();
                }
                return "0";
            }
        }

        public string InvalidFrameCntr3
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.InvalidFrameCntr != null && 4 <= (n_errorData.InvalidFrameCntr).Length)
                {
                    return n_errorData.InvalidFrameCntr[3].ToString();
                }
                return "0";
            }
        }

        public string LostLinkCntr3
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.LostLinkCntr != null && 4 <= (n_errorData.LostLinkCntr).Length)
                {
                    return n_errorData.LostLinkCntr[3].ToString();
                }
                return "0";
            }
        }

        public string FwdRxErrCntr3
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.FwdRxErrCntr != null && 4 <= (n_errorData.FwdRxErrCntr).Length)
                {
                    return n_errorData.FwdRxErrCntr[3].ToString();
                }
                return "0";
            }
        }

        public string RxErrCntr3
        {
            get
            {
                if (n_errorData != null &&
                    n_errorData.RxErrCntr != null && 4 <= (n_errorData.RxErrCntr).Length)
                {
                    return n_errorData.RxErrCntr[3].ToString();
                }
                return "0";
            }
        }

        /// <summary>
        /// Always true, so the command built in ClearErrorCountersCommand is never disabled,
        /// whatever the device state.
        /// </summary>
        public bool CanClearErrorCounters
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Rejects null dependencies, then calls Update once. Counters load immediately if the
        /// device is already in Operation; otherwise the properties show "0" until a later update.
        /// </summary>
        public DiagSlaveExtendedViewModel(
            MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcCore.EcSlave slave)
        {
            if (mainDialogVm == null) throw new ArgumentNullException("mainDialogVm");
            if (deviceVm == null) throw new ArgumentNullException("deviceVm");
            if (slave == null) throw new ArgumentNullException("slave");

            _MAIN_DIALOG_VM = mainDialogVm;
            _DEVICE_VM = deviceVm;
            _SLAVE = slave;

            Update();
        }

        public ICommand ClearErrorCountersCommand
        {
            get
            {
                if (n_clearErrorCountersCommand == null)
                {
                    // Execute ignores its parameter and runs ClearErrorCounters; CanExecute reads
                    // CanClearErrorCounters.
                    n_clearErrorCountersCommand = new RelayCommand(
                        param => this.ClearErrorCounters(),
                        param => this.CanClearErrorCounters
                        );
                }
                return n_clearErrorCountersCommand;
            }
        }

        #endregion // Properties

        #region Public Methods

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <remarks>
        /// マスタが operation 状態であることを確認したうえでマスタの内部データと照
        /// 合しマスタからデータを取得する。
        /// </remarks>
        public void Update()
        {
            // master on operation state ?
            if (_DEVICE_VM.Device.State == EcCore.EcMasterUnitState.Operation)
            {
                // get error conter from master
                EcCore.EcMasterUnit.SlaveErr slaveErr;
                // If the slave cannot supply its error info, a zeroed snapshot with four-byte
                // arrays is used instead. A failed read therefore drives the shown counters to 0
                // rather than leaving them unchanged.
                if (!_SLAVE.GetSlaveErrorInfo(out slaveErr))
                {
                    slaveErr = new EcCore.EcMasterUnit.SlaveErr();
                    slaveErr.InvalidFrameCntr = new byte[4];
                    slaveErr.LostLinkCntr = new byte[4];
                    slaveErr.FwdRxErrCntr = new byte[4];
                    slaveErr.RxErrCntr = new byte[4];
                }

                // Compare master data, set notify
                if (this.n_errorData != null)
                {
                    // Scalar fields are copied into the cached object one at a time and announced
                    // separately, so an unchanged field raises no notification.
                    if (this.n_errorData.ProcUnitErrCntr != slaveErr.ProcUnitErrCntr)
                    {
                        this.n_errorData.ProcUnitErrCntr = slaveErr.ProcUnitErrCntr;
                        OnPropertyChanged("ProcUnitErrCntr");
                    }

                    if (this.n_errorData.PdiErrorCntr != slaveErr.PdiErrorCntr)
                    {
                        this.n_errorData.PdiErrorCntr = slaveErr.PdiErrorCntr;
                        OnPropertyChanged("PdiErrorCntr");
                    }

                    // Arrays are compared element by element. On a difference, the new array
                    // reference is adopted and all four per-port properties are announced
                    // together. Example: cached {0,0,0,0} against new {0,2,0,0} raises
                    // InvalidFrameCntr0 through InvalidFrameCntr3. If either array is null, the
                    // comparison is skipped and the cached array stays as it is.
                    if (this.n_errorData.InvalidFrameCntr != null && slaveErr.InvalidFrameCntr != null &&
                        !this.n_errorData.InvalidFrameCntr.SequenceEqual(slaveErr.InvalidFrameCntr))
                    {
                        this.n_errorData.InvalidFrameCntr = slaveErr.InvalidFrameCntr;
                        OnPropertyChanged("InvalidFrameCntr0");
                        OnPropertyChanged("InvalidFrameCntr1");
                        OnPropertyChanged("InvalidFrameCntr2");
                        OnPropertyChanged("InvalidFrameCntr3");
                    }

                    if (this.n_errorData.LostLinkCntr != null && slaveErr.LostLinkCntr != null &&
                        !this.n_errorData.LostLinkCntr.SequenceEqual(slaveErr.LostLinkCntr))
                    {
                        this.n_errorData.LostLinkCntr = slaveErr.LostLinkCntr;
                        OnPropertyChanged("LostLinkCntr0");
                        OnPropertyChanged("LostLinkCntr1");
                        OnPropertyChanged("LostLinkCntr2");
                        OnPropertyChanged("LostLinkCntr3");
                    }

                    if (this.n_errorData.FwdRxErrCntr != null && slaveErr.FwdRxErrCntr != null &&
                        !this.n_errorData.FwdRxErrCntr.SequenceEqual(slaveErr.FwdRxErrCntr))
                    {
                        this.n_errorData.FwdRxErrCntr = slaveErr.FwdRxErrCntr;
                        OnPropertyChanged("FwdRxErrCntr0");
                        OnPropertyChanged("FwdRxErrCntr1");
                        OnPropertyChanged("FwdRxErrCntr2");
                        OnPropertyChanged("FwdRxErrCntr3");
                    }

                    if (this.n_errorData.RxErrCntr != null && slaveErr.RxErrCntr != null &&
                        !this.n_errorData.RxErrCntr.SequenceEqual(slaveErr.RxErrCntr))
                    {
                        this.n_errorData.RxErrCntr = slaveErr.RxErrCntr;
                        OnPropertyChanged("RxErrCntr0");
                        OnPropertyChanged("RxErrCntr1");
                        OnPropertyChanged("RxErrCntr2");
                        OnPropertyChanged("RxErrCntr3");
                    }
                }
                else
                {
                    // First snapshot: the whole object is adopted, and one notification with an
                    // empty name is raised instead of naming each counter property.
                    this.n_errorData = slaveErr;
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// スレーブポート情報エラー取得
        /// </summary>
        /// <returns>true（固定値）</returns>
        public bool UpdatePortStatus()
        {
            // Does work only while this view is the main dialog's active view. Otherwise it goes
            // straight to the final return.
            string commError = String.Empty;
            string rBuf = String.Empty;
            if (_DEVICE_VM.MainDialogVm.IsActiveView(this))
            {
                // Requests this slave's port status as text in rBuf. A non-empty commError ends
                // the method before parsing, leaving the cached snapshot unchanged.
                _DEVICE_VM.MainDialogVm.DelegateGetEcPortStatus((ushort)_SLAVE.Address, out rBuf, out commError, false);
                if (!String.IsNullOrEmpty(commError))
                {
                    return true;
                }

                EcResources.EcFuncs.TPortStatusData portStatus;
                // Parses the reply text into the portStatus fields read below.
                EcResources.EcFuncs.convertToolCommPortStatusData(rBuf, out portStatus);

                // Builds a fresh snapshot with the same four-byte array shape as the fallback in
                // Update.
                EcCore.EcMasterUnit.SlaveErr slaveErr = new EcCore.EcMasterUnit.SlaveErr();
                slaveErr.InvalidFrameCntr = new byte[4];
                slaveErr.LostLinkCntr = new byte[4];
                slaveErr.FwdRxErrCntr = new byte[4];
                slaveErr.RxErrCntr = new byte[4];
                // Processing-unit and Pdi counters are cast to byte before storing, matching the
                // byte comparisons below.
                slaveErr.ProcUnitErrCntr = (byte)portStatus.procUnitErrorCounter;
                slaveErr.PdiErrorCntr = (byte)portStatus.pdiErrorCounter;
                // Invalid-frame and receive-error counters are copied port by port into the
                // four-byte arrays. The lost-link and forwarded-receive arrays are instead
                // replaced by the parsed arrays themselves.
                slaveErr.InvalidFrameCntr[0] = portStatus.invalidFrameCounter_Port0;
                slaveErr.InvalidFrameCntr[1] = portStatus.invalidFrameCounter_Port1;
                slaveErr.InvalidFrameCntr[2] = portStatus.invalidFrameCounter_Port2;
                slaveErr.InvalidFrameCntr[3] = portStatus.invalidFrameCounter_Port3;
                slaveErr.LostLinkCntr = portStatus.lostLinkCounter;
                slaveErr.FwdRxErrCntr = portStatus.fwdRxCounter;
                slaveErr.RxErrCntr[0] = portStatus.rxErrorCounter_Port0;
                slaveErr.RxErrCntr[1] = portStatus.rxErrorCounter_Port1;
                slaveErr.RxErrCntr[2] = portStatus.rxErrorCounter_Port2;
                slaveErr.RxErrCntr[3] = portStatus.rxErrorCounter_Port3;
                // Compare master data, set notify
                if (this.n_errorData != null)
                {
                    // Same compare-and-notify sequence as in Update, so only fields whose values
                    // differ raise notifications.
                    if (this.n_errorData.ProcUnitErrCntr != slaveErr.ProcUnitErrCntr)
                    {
                        this.n_errorData.ProcUnitErrCntr = slaveErr.ProcUnitErrCntr;
                        OnPropertyChanged("ProcUnitErrCntr");
                    }

                    if (this.n_errorData.PdiErrorCntr != slaveErr.PdiErrorCntr)
                    {
                        this.n_errorData.PdiErrorCntr = slaveErr.PdiErrorCntr;
                        OnPropertyChanged("PdiErrorCntr");
                    }

                    if (this.n_errorData.InvalidFrameCntr != null && slaveErr.InvalidFrameCntr != null &&
                        !this.n_errorData.InvalidFrameCntr.SequenceEqual(slaveErr.InvalidFrameCntr))
                    {
                        this.n_errorData.InvalidFrameCntr = slaveErr.InvalidFrameCntr;
                        OnPropertyChanged("InvalidFrameCntr0");
                        OnPropertyChanged("InvalidFrameCntr1");
                        OnPropertyChanged("InvalidFrameCntr2");
                        OnPropertyChanged("InvalidFrameCntr3");
                    }

                    if (this.n_errorData.LostLinkCntr != null && slaveErr.LostLinkCntr != null &&
                        !this.n_errorData.LostLinkCntr.SequenceEqual(slaveErr.LostLinkCntr))
                    {
                        this.n_errorData.LostLinkCntr = slaveErr.LostLinkCntr;
                        OnPropertyChanged("LostLinkCntr0");
                        OnPropertyChanged("LostLinkCntr1");
                        OnPropertyChanged("LostLinkCntr2");
                        OnPropertyChanged("LostLinkCntr3");
                    }

                    if (this.n_errorData.FwdRxErrCntr != null && slaveErr.FwdRxErrCntr != null &&
                        !this.n_errorData.FwdRxErrCntr.SequenceEqual(slaveErr.FwdRxErrCntr))
                    {
                        this.n_errorData.FwdRxErrCntr = slaveErr.FwdRxErrCntr;
                        OnPropertyChanged("FwdRxErrCntr0");
                        OnPropertyChanged("FwdRxErrCntr1");
                        OnPropertyChanged("FwdRxErrCntr2");
                        OnPropertyChanged("FwdRxErrCntr3");
                    }

                    if (this.n_errorData.RxErrCntr != null && slaveErr.RxErrCntr != null &&
                        !this.n_errorData.RxErrCntr.SequenceEqual(slaveErr.RxErrCntr))
                    {
                        this.n_errorData.RxErrCntr = slaveErr.RxErrCntr;
                        OnPropertyChanged("RxErrCntr0");
                        OnPropertyChanged("RxErrCntr1");
                        OnPropertyChanged("RxErrCntr2");
                        OnPropertyChanged("RxErrCntr3");
                    }
                }
                else
                {
                    // First snapshot on this path: the object is adopted and each of the eighteen
                    // counter properties is announced by name.
                    this.n_errorData = slaveErr;
                    OnPropertyChanged("ProcUnitErrCntr");
                    OnPropertyChanged("PdiErrorCntr");
                    OnPropertyChanged("InvalidFrameCntr0");
                    OnPropertyChanged("InvalidFrameCntr1");
                    OnPropertyChanged("InvalidFrameCntr2");
                    OnPropertyChanged("InvalidFrameCntr3");
                    OnPropertyChanged("LostLinkCntr0");
                    OnPropertyChanged("LostLinkCntr1");
                    OnPropertyChanged("LostLinkCntr2");
                    OnPropertyChanged("LostLinkCntr3");
                    OnPropertyChanged("FwdRxErrCntr0");
                    OnPropertyChanged("FwdRxErrCntr1");
                    OnPropertyChanged("FwdRxErrCntr2");
                    OnPropertyChanged("FwdRxErrCntr3");
                    OnPropertyChanged("RxErrCntr0");
                    OnPropertyChanged("RxErrCntr1");
                    OnPropertyChanged("RxErrCntr2");
                    OnPropertyChanged("RxErrCntr3");
                }
            }
            return true;
        }

        /// <summary>
        /// スレーブエラー情報クリア
        /// </summary>
        /// <returns>成功時 true、失敗時 false</returns>
        /// <remarks>
        /// エラーカウンタクリアコマンド経由でスレーブエラー情報をクリアする。
        /// </remarks>
        public bool ClearSlaveErrorCounters()
        {
            // When this view is not active, nothing is sent and the method reports success.
            string commError = String.Empty;
            if (_DEVICE_VM.MainDialogVm.IsActiveView(this))
            {
                if (_MAIN_DIALOG_VM.Worker != null)
                {
                    // Asks the background worker to stop, then pumps the message loop with
                    // DoEvents until the worker is no longer busy. The clear request is therefore
                    // sent only after the worker has finished.
                    _MAIN_DIALOG_VM.Worker.CancelAsync();
                }
                while (_MAIN_DIALOG_VM.Worker != null && _MAIN_DIALOG_VM.Worker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // Returns false before any request if the worker is null at this point. That
                // happens when there was no worker at the start, or when it became null while
                // waiting.
                if (_MAIN_DIALOG_VM.Worker == null) { return false; }

                // Sends the clear request for this slave's address. The check below treats any
                // non-zero ret as failure.
                int ret = _DEVICE_VM.MainDialogVm.DelegateExecuteErrorCounterClear((ushort)_SLAVE.Address, out commError, false);

                // Waits again until the worker is idle, then restarts it. The restart comes before
                // ret is checked, so the worker resumes even when the clear request failed.
                while (_MAIN_DIALOG_VM.Worker != null && _MAIN_DIALOG_VM.Worker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                if (_MAIN_DIALOG_VM.Worker == null) { return false; }
                if (_MAIN_DIALOG_VM.Worker != null)
                {
                    _MAIN_DIALOG_VM.Worker.RunWorkerAsync();
                }
                if (ret != 0) { return false; }
            }
            return true;
        }


        /// <summary>
        /// 共通デバイス通知ハンドラ
        /// </summary>
        public override void OnGenericDeviceNotification(
            EcCore.NotificationCode code, Object data, string msg)
        {
            // Handles only a master state-change notification, and only for the active view.
            // Update then rereads the counters if the device is in Operation. Other codes are
            // ignored.
            switch (code)
            {
                // 詳細情報ダイアログのリンクエラーカンプ表示情報保持を更新
                case EcCore.NotificationCode.NoticeMasterEtherCatStateChanged:
                    if (_MAIN_DIALOG_VM.IsActiveView(this))
                    {
                        Update();
                    }
                    break;

                default:
                    break;
            }
        }


        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// スレーブエラー情報クリア処理
        /// </summary>
        public void ClearErrorCounters()
        {
            // Shows a master error with code 336 when the clear reports false. A successful clear
            // does not refresh the counters here, so new values appear only on the next Update or
            // UpdatePortStatus.
            if (!ClearSlaveErrorCounters())
            {
                _DEVICE_VM.ShowMasterError(336);
            }
        }

        #endregion // Private Methods
    }

    #endregion // class DiagSlaveExtendedViewModel
}
