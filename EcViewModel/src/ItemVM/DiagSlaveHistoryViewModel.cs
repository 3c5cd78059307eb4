/*
 * Shows and controls the diagnosis message history of one slave. It reads the slave's CoE object
 * at index 0x10F3 through the main dialog's delegates and turns it into display rows, a mode text
 * and a list of offered tasks. When the user runs a task, it writes the change back to the same
 * object. Reads happen on activation when nothing is loaded yet, on refresh, and on UpdateSlave
 * notifications. Every device access first cancels the main dialog's background worker and pumps
 * window messages until the worker is idle, then restarts it afterwards. The Flags word that
 * UpdateHistory reads is the base that WriteCoeHistory edits and writes, so a read must come
 * before any write.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EcBase;
using EcCore;
using static EcViewModel.EcGuiDevice;
using EcResources;
using EcResources.Language;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;
using ObjectDictionaryList = EcResources.ObjectDictionaryList;

namespace EcViewModel.ItemVM
{
    public class DiagSlaveHistoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Actions offered in the task list. Their numeric order matters, because Task derives its
        /// display text index from it and ExecuteTask maps each enable/disable pair together.
        /// </summary>
        public enum EAction
        {
            ENone = 0,
            EEnableInfoMessages,
            EDisableInfoMessages,
            EEnableWarningMessages,
            EDisableWarningMessages,
            EEnableErrorMessages,
            EDisableErrorMessages,
            EEnableEmergencyMessages,
            EDisableEmergencyMessages,
            EEnableAcknowledgeMode,
            EDisableAcknowledgeMode,
            EClearAllMessages,
            EClearAcknowledgedMessages,
            EAcknowledgeAllMessages,
        }

        /// <summary>
        /// One selectable entry that pairs an action with its localized text; ToString returns that
        /// text so a list control can show it.
        /// </summary>
        public class Task
        {
            public EAction Action { get; private set; }

            public string Text { get; private set; }

            public Task(EAction action)
            {
                this.Action = action;
                // The text index is 5940 plus the enum value: ENone (0) reads 5940 and
                // EAcknowledgeAllMessages (13) reads 5953. Inserting or reordering enum members
                // therefore shifts every text.
                this.Text = EcLanguageManager.Instance[5940 + (int)action].Text;
            }

            public override string ToString()
            {
                return this.Text;
            }
        }

        private readonly MainDialogViewModel _MAIN_VM;
        private readonly DeviceViewModel _DEVICE_VM;
        private readonly EcSlave _SLAVE;

        /// <summary>
        /// Job monitor entry that marks a scheduled background read as running. It is started
        /// before scheduling and stopped when the read ends, and notifications are ignored while it
        /// is not stopped.
        /// </summary>
        private readonly object _JOB = JobMonitor.Create("DiagSlaveHistoryViewModel");

        private bool n_showInfoMessages;
        private bool n_showWarningMessages;
        private bool n_showErrorMessages;
        private bool n_showEmergencyMessages;
        private string n_mode;
        private string n_messageCount;

        private List<Task> n_tasks;
        private Task n_selectedTask;

        /// <summary>
        /// Current rows. This stays null until the first successful read, and the comparisons in
        /// UpdateHistory and UpdateItemsIfChanged treat null as "replace".
        /// </summary>
        private ObservableCollection<DiagSlaveHistoryViewModelItem> n_items;

        private RelayCommand n_executeTaskCommand = null;

        /// <summary>
        /// Set while Update is showing its progress dialog, so that a nested call returns at once.
        /// </summary>
        private volatile bool isProcessing;

        public DiagSlaveHistoryViewModel(MainDialogViewModel mainVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            this._MAIN_VM = mainVm;
            this._DEVICE_VM = deviceVm;
            this._SLAVE = slave;
            this.Mode = LangMan[5935].Text;
            // The list starts with only ENone, so CanExecuteTask stays false until a read builds
            // the full task list.
            this.Tasks = new List<Task>() { new Task(EAction.ENone) };
            this.SelectedTask = this.Tasks[0];
        }

        /// <summary>
        /// The command is created once, on first access; its CanExecute delegates to
        /// CanExecuteTask.
        /// </summary>
        public ICommand ExecuteTaskCommand
        {
            get
            {
                return this.n_executeTaskCommand ?? (this.n_executeTaskCommand = new RelayCommand(param =>
                {
                    this.ExecuteTask();
                }, param =>
                {
                    return this.CanExecuteTask;
                }));
            }
        }

        /// <summary>
        /// Returns false when nothing is selected or the list holds only the placeholder. It also
        /// returns false while the first entry (ENone) is selected, compared by reference.
        /// </summary>
        public bool CanExecuteTask
        {
            get
            {
                if (this.SelectedTask == null || this.Tasks == null || this.Tasks.Count <= 1)
                {
                    return false;
                }

                return this.SelectedTask != this.Tasks[0];
            }
        }

        /// <summary>
        /// The four Show properties mirror the slave's settings after each read. Their setters
        /// raise PropertyChanged only when the value actually changes.
        /// </summary>
        public bool ShowInfoMessages
        {
            get { return this.n_showInfoMessages; }
            set
            {
                if (this.n_showInfoMessages != value)
                {
                    this.n_showInfoMessages = value;
                    this.OnPropertyChanged("ShowInfoMessages");
                }
            }
        }

        public bool ShowWarningMessages
        {
            get { return this.n_showWarningMessages; }
            set
            {
                if (this.n_showWarningMessages != value)
                {
                    this.n_showWarningMessages = value;
                    this.OnPropertyChanged("ShowWarningMessages");
                }
            }
        }

        public bool ShowErrorMessages
        {
            get { return this.n_showErrorMessages; }
            set
            {
                if (this.n_showErrorMessages != value)
                {
                    this.n_showErrorMessages = value;
                    this.OnPropertyChanged("ShowErrorMessages");
                }
            }
        }

        public bool ShowEmergencyMessages
        {
            get { return this.n_showEmergencyMessages; }
            set
            {
                if (this.n_showEmergencyMessages != value)
                {
                    this.n_showEmergencyMessages = value;
                    this.OnPropertyChanged("ShowEmergencyMessages");
                }
            }
        }

        public string Mode
        {
            get { return this.n_mode; }
            set
            {
                if (this.n_mode != value)
                {
                    this.n_mode = value;
                    this.OnPropertyChanged("Mode");
                }
            }
        }

        public List<Task> Tasks
        {
            get { return this.n_tasks; }
            set
            {
                if (this.n_tasks != value)
                {
                    this.n_tasks = value;
                    this.OnPropertyChanged("Tasks");
                }
            }
        }

        public Task SelectedTask
        {
            get { return this.n_selectedTask; }
            set
            {
                if (this.n_selectedTask != value)
                {
                    this.n_selectedTask = value;
                    this.OnPropertyChanged("SelectedTask");
                }
            }
        }

        public ObservableCollection<DiagSlaveHistoryViewModelItem> Items
        {
            get { return this.n_items; }
            set
            {
                if (this.n_items != value)
                {
                    this.n_items = value;
                    this.OnPropertyChanged("Items");
                }
            }
        }

        public string MessageCount
        {
            get { return this.n_messageCount; }
            set
            {
                if (this.n_messageCount != value)
                {
                    this.n_messageCount = value;
                    this.OnPropertyChanged("MessageCount");
                }
            }
        }

        /// <summary>
        /// Raw flags word read from the slave by UpdateHistory. WriteCoeHistory edits a copy of it
        /// for each task, so it must be loaded before a task runs; otherwise the write starts from
        /// zero.
        /// </summary>
        public ushort Flags { get; set; }

        public override void OnActivation()
        {
            base.OnActivation();

            // Loads only when nothing is shown yet. BeginInvoke on the current thread's dispatcher
            // defers the read until activation has finished, instead of running it inside
            // OnActivation.
            if (this.Items == null || this.Items.Count == 0)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(this.Update));
            }
        }

        public override void OnRefresh()
        {
            this.Update();
        }

        /// <summary>
        /// Maps the selected action to a history task and a value, then writes it to the slave. On
        /// success it resets the selection and rereads the history; on failure it shows a master
        /// error.
        /// </summary>
        public void ExecuteTask()
        {
            Task task = this.SelectedTask;
            if (task == null || task.Action == EAction.ENone)
            {
                return;
            }

            EcSlaveDiagHistory.ETask etask = EcSlaveDiagHistory.ETask.None;
            bool value = false;

            // Each enable/disable pair shares one task and differs only in value (true for
            // Enable). The clear and acknowledge-all actions leave value false, since
            // WriteCoeHistory does not use it for them.
            switch (task.Action)
            {
                case EAction.EEnableInfoMessages:
                case EAction.EDisableInfoMessages:
                    etask = EcSlaveDiagHistory.ETask.ShowInfoMessages;
                    value = task.Action == EAction.EEnableInfoMessages;
                    break;
                case EAction.EEnableWarningMessages:
                case EAction.EDisableWarningMessages:
                    etask = EcSlaveDiagHistory.ETask.ShowWarningMessages;
                    value = task.Action == EAction.EEnableWarningMessages;
                    break;
                case EAction.EEnableErrorMessages:
                case EAction.EDisableErrorMessages:
                    etask = EcSlaveDiagHistory.ETask.ShowErrorMessages;
                    value = task.Action == EAction.EEnableErrorMessages;
                    break;
                case EAction.EEnableEmergencyMessages:
                case EAction.EDisableEmergencyMessages:
                    etask = EcSlaveDiagHistory.ETask.ShowEmergencyMessages;
                    value = task.Action == EAction.EEnableEmergencyMessages;
                    break;
                case EAction.EEnableAcknowledgeMode:
                case EAction.EDisableAcknowledgeMode:
                    etask = EcSlaveDiagHistory.ETask.AcknowledgeMode;
                    value = task.Action == EAction.EEnableAcknowledgeMode;
                    break;
                case EAction.EClearAllMessages:
                case EAction.EClearAcknowledgedMessages:
                    // Both clear actions map to the same task, so they produce the same write.
                    etask = EcSlaveDiagHistory.ETask.ModelChangedOrResetCritical;
                    break;
                case EAction.EAcknowledgeAllMessages:
                    etask = EcSlaveDiagHistory.ETask.AcknowledgeAllMessages;
                    break;
            }

            if (etask == EcSlaveDiagHistory.ETask.None)
            {
                return;
            }

            // With no slave, address 0 is passed.
            if (this.WriteCoeHistory(this._SLAVE != null ? (ushort)this._SLAVE.Address : (ushort)0, etask, value))
            {
                // Returning the selection to ENone disables the command until the user picks
                // another task.
                this.SelectedTask = this.Tasks[0];
                Update();
            }
            else
            {
                this._DEVICE_VM.ShowMasterError(5933);
            }
        }

        /// <summary>
        /// Builds a one-entry object list for index 0x10F3 and writes it to a temporary download
        /// file. It then asks the main dialog to download that file to the slave at
        /// slaveStationAddr, and returns true only if the download reports 0.
        /// </summary>
        public bool WriteCoeHistory(ushort slaveStationAddr, EcSlaveDiagHistory.ETask task, bool value)
        {
            string sResponse = string.Empty;

            var _CoebData = new List<ObjectDictionaryList.TObjects>();

            // The clear task writes an 8-bit zero to subindex 3. Every other task writes the
            // 16-bit flags word to subindex 5.
            if (task == EcSlaveDiagHistory.ETask.ModelChangedOrResetCritical)
            {
                ObjectDictionaryList.TObjects _TObjects = new ObjectDictionaryList.TObjects();
                _TObjects.dataTotalSize = 7;
                _TObjects.index = (ushort)0x10F3;
                _TObjects.subIndex = (ushort)3;
                _TObjects.atribute = (ushort)0;
                _TObjects.ecType = ObjectDictionaryList.ENUM_EC_TYPE.ECT_C2; // 8bit
                _TObjects.logicType = typeof(byte);
                _TObjects.bitLength = (ushort)8;
                _TObjects.nameSize = 0;
                _TObjects.name = string.Empty;
                _TObjects.settingValue = (byte)0;
                _TObjects.stringValue = string.Empty;
                _TObjects.rawValue = null;
                _CoebData.Add(_TObjects);
            }
            else
            {
                ObjectDictionaryList.TObjects _TObjects = new ObjectDictionaryList.TObjects();
                _TObjects.dataTotalSize = 7;
                _TObjects.index = (ushort)0x10F3;
                _TObjects.subIndex = (ushort)5;
                _TObjects.atribute = (ushort)0;
                _TObjects.ecType = ObjectDictionaryList.ENUM_EC_TYPE.ECT_U2;
                _TObjects.logicType = typeof(ushort);
                _TObjects.bitLength = (ushort)16;
                _TObjects.nameSize = 0;
                _TObjects.name = string.Empty;
                // Starts from the last read Flags, so untouched bits are written back as they
                // were. Tasks without a case here write Flags unchanged.
                int flags = this.Flags;
                switch (task)
                {
                    // Bit 0 is set to enable emergency messages. Bits 1 to 3 (info, warning,
                    // error) work the other way: they are cleared to enable and set to disable.
                    // For example, Flags 0x0006 with "enable warnings" gives 0x0006 & ~4 = 0x0002.
                    case EcSlaveDiagHistory.ETask.ShowEmergencyMessages:
                        if (!value)
                        {
                            flags &= ~1;
                        }
                        else
                        {
                            flags |= 1;
                        }

                        break;
                    case EcSlaveDiagHistory.ETask.ShowInfoMessages:
                        if (value)
                        {
                            flags &= ~2;
                        }
                        else
                        {
                            flags |= 2;
                        }

                        break;
                    case EcSlaveDiagHistory.ETask.ShowWarningMessages:
                        if (value)
                        {
                            flags &= ~4;
                        }
                        else
                        {
                            flags |= 4;
                        }

                        break;
                    case EcSlaveDiagHistory.ETask.ShowErrorMessages:
                        if (value)
                        {
                            flags &= ~8;
                        }
                        else
                        {
                            flags |= 8;
                        }

                        break;
                }

                _TObjects.settingValue = (ushort)flags;
                _TObjects.stringValue = string.Empty;
                _TObjects.rawValue = null;
                _CoebData.Add(_TObjects);
            }

            // The background worker is cancelled and waited for before the device is accessed,
            // pumping window messages meanwhile. If the worker becomes null, nothing is written
            // and false is returned.
            if(this._DEVICE_VM.MainDialogVm.Worker != null)
            {
                this._DEVICE_VM.MainDialogVm.Worker.CancelAsync();
            }
            while (this._DEVICE_VM.MainDialogVm.Worker != null && this._DEVICE_VM.MainDialogVm.Worker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            if (this._DEVICE_VM.MainDialogVm.Worker == null)
            {
                return false;
            }

            string sTempOutFileName;
            // 一時ファイル名を決定する
            EcFuncs.MewCommMakeFileName(9, out sTempOutFileName);
            // 一時ファイルを作成する
            EcFuncs.makeToolCommCoeDataDownloadFile(sTempOutFileName, _CoebData, 0x10F3, 0x10F3);

            // sResponse is used only for the error log below.
            int iReturn = this._DEVICE_VM.MainDialogVm.DelegateWriteEcCOE(slaveStationAddr, 0x10F3, 0x10F3, System.IO.Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, sTempOutFileName), out sResponse, false);

            // Waits for the worker again, then restarts it before iReturn is checked, so the
            // worker resumes whether or not the download succeeded.
            while (this._DEVICE_VM.MainDialogVm.Worker != null && this._DEVICE_VM.MainDialogVm.Worker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            if (this._DEVICE_VM.MainDialogVm.Worker == null)
            {
                return false;
            }

            if (this._DEVICE_VM.MainDialogVm.Worker != null)
            {
                this._DEVICE_VM.MainDialogVm.Worker.RunWorkerAsync();
            }

            // 実行エラー
            if (iReturn != 0)
            {
                EcFuncs.writeErrorLog("【ERROR!!】DelegateWriteEcCOE_Error!!(" + sResponse + ")");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs ReadItemsInBackground inside a progress dialog, passing false so no job monitor
        /// entry is stopped. A call that arrives before Show returns, for example through the
        /// message pumping in the read, is ignored.
        /// </summary>
        public void Update()
        {
            if (this.isProcessing)
            {
                return;
            }

            this.isProcessing = true;
            ProgressDialogViewModelHelper.Show(this._MAIN_VM, LangMan[5934].Text, () =>
            {
                this.ReadItemsInBackground(new object[] { false });
            }, false);
            this.isProcessing = false;
        }

        /// <summary>
        /// Only UpdateSlave notifications trigger a periodic read. The read runs only when this
        /// view is active, no progress dialog is running and the job entry is stopped. The job is
        /// started here and stopped by ReadItemsInBackground, because it passes true.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // 通信スレッドからの問い合わせ通知
            if (code == NotificationCode.UpdateSlave)
            {
                if (this._MAIN_VM.IsActiveView(this) && !EcBaseProgress.IsRunning() && this._DEVICE_VM.Device.JobMon.IsStopped(this._JOB, 5))
                {
                    this._DEVICE_VM.Device.JobMon.Start(this._JOB);
                    this._DEVICE_VM.Device.ScheduleAction(false, this.ReadItemsInBackground, new object[] { true });
                }
            }
        }

        /// <summary>
        /// paramList[0] is a bool that says whether to stop the job monitor entry on exit. The
        /// entry is stopped on both exit paths, so the next notification can start a new read.
        /// </summary>
        private void ReadItemsInBackground(object[] paramList)
        {
            if (this._DEVICE_VM.MainDialogVm.Worker != null)
            {
                this._DEVICE_VM.MainDialogVm.Worker.CancelAsync();
            }
            while (this._DEVICE_VM.MainDialogVm.Worker != null && this._DEVICE_VM.MainDialogVm.Worker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            // A null worker aborts the read without touching the display.
            if (this._DEVICE_VM.MainDialogVm.Worker == null)
            {
                if ((bool)paramList[0])
                {
                    this._DEVICE_VM.Device.JobMon.Stop(this._JOB);
                }
                return;
            }

            // 取得処理
            this.UpdateHistory();

            // The result of UpdateHistory is ignored; the worker is restarted whether or not the
            // read succeeded.
            while (this._DEVICE_VM.MainDialogVm.Worker != null && this._DEVICE_VM.MainDialogVm.Worker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            if (this._DEVICE_VM.MainDialogVm.Worker != null)
            {
                this._DEVICE_VM.MainDialogVm.Worker.RunWorkerAsync();
            }
            if ((bool)paramList[0])
            {
                this._DEVICE_VM.Device.JobMon.Stop(this._JOB);
            }
        }

        /// <summary>
        /// Converts parsed history entries into rows. A null history yields an empty collection,
        /// and any type other than Info or Warning is shown as an error.
        /// </summary>
        public static ObservableCollection<DiagSlaveHistoryViewModelItem> CreateItems(DiagSlaveHistoryViewModel vm, EcSlaveDiagHistory history)
        {
            ObservableCollection<DiagSlaveHistoryViewModelItem> result = new ObservableCollection<DiagSlaveHistoryViewModelItem>();

            if (history == null)
            {
                return result;
            }

            foreach (EcSlaveDiagHistory.Entry entry in history.Entries)
            {
                DiagSlaveHistoryViewModelItem item = new DiagSlaveHistoryViewModelItem();
                if (entry.Type == EcSlaveDiagHistory.EType.Info)
                {
                    item.Icon = ViewModelSettings.INFO_ICON;
                }
                else if (entry.Type == EcSlaveDiagHistory.EType.Warning)
                {
                    item.Icon = ViewModelSettings.WARN_ICON;
                }
                else
                {
                    item.Icon = ViewModelSettings.ERROR_ICON;
                }

                if (entry.Type == EcSlaveDiagHistory.EType.Info)
                {
                    item.Type = "INF";
                }
                else if (entry.Type == EcSlaveDiagHistory.EType.Warning)
                {
                    item.Type = "WRN";
                }
                else
                {
                    item.Type = "ERR";
                }

                // MsgId is zero-padded to three digits (7 gives "007"), and DiagCode is shown as
                // eight hex digits (0xABCD gives "0x0000ABCD").
                item.MsgId = string.Format("{0:D3}", entry.MsgId);
                item.DiagCode = string.Format("0x{0:X8}", entry.DiagCode);
                item.Acknowledged = EcLanguageManager.Instance[entry.Acknowledged ? 20017 : 20018].Text;
                item.Time = "-";
                item.Message = entry.Message;
                // Time stays "-" when zero. Otherwise it is divided by 1,000,000, added as
                // milliseconds to the base DateTime, and reduced by one day. For example,
                // 86,400,000,000,000 gives 86,400,000 ms, which is one day; AddDays(-1) cancels it
                // and leaves the base value. ToLocalTime treats the unspecified-kind result as
                // UTC.
                if (entry.Time > 0)
                {
                    var value = (long)(entry.Time / 1000000);
                    var d = new DateTime(2000, 1, 1);
                    d = d.AddMilliseconds(value);
                    d = d.AddDays(-1);
                    var d2 = d.ToLocalTime();
                    item.Time = d2.ToString();
                }

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// paramList holds [0] whether to stop the job, [1] the parsed history, and [2] rows built
        /// by CreateItems. The Show flags, mode and task list are updated first, and the job is
        /// stopped on every return path.
        /// </summary>
        private void UpdateItemsIfChanged(object[] paramList)
        {
            bool stopJob = (bool)paramList[0];
            EcSlaveDiagHistory history = (EcSlaveDiagHistory)paramList[1];
            ObservableCollection<DiagSlaveHistoryViewModelItem> items = (ObservableCollection<DiagSlaveHistoryViewModelItem>)paramList[2];

            this.ShowInfoMessages = history.ShowInfoMessages;
            this.ShowWarningMessages = history.ShowWarningMessages;
            this.ShowErrorMessages = history.ShowErrorMessages;
            this.ShowEmergencyMessages = history.ShowEmergencyMessages;
            // One of four mode texts is chosen from two flags: buffer overrun and acknowledge
            // mode.
            if (history.BufferOverrun)
            {
                this.Mode = (history.AcknowledgeMode ? LangMan[5913].Text : LangMan[5912].Text);
            }
            else
            {
                this.Mode = (history.AcknowledgeMode ? LangMan[5911].Text : LangMan[5910].Text);
            }

            List<Task> tasks = new List<Task>()
            {
                new Task(EAction.ENone),
                new Task(history.ShowInfoMessages ? EAction.EDisableInfoMessages : EAction.EEnableInfoMessages),
                new Task(history.ShowWarningMessages ? EAction.EDisableWarningMessages : EAction.EEnableWarningMessages),
                new Task(history.ShowErrorMessages ? EAction.EDisableErrorMessages : EAction.EEnableErrorMessages),
                new Task(history.ShowEmergencyMessages ? EAction.EDisableEmergencyMessages : EAction.EEnableEmergencyMessages),
            };
            // In acknowledge mode, acknowledge-all is offered. The clear task offered is "clear
            // acknowledged" only when NewestAckMessage is above zero, otherwise "clear all".
            if (!history.AcknowledgeMode)
            {
                tasks.Add(new Task(EAction.EClearAllMessages));
            }
            else
            {
                tasks.Add(new Task(EAction.EAcknowledgeAllMessages));
                tasks.Add(new Task(history.NewestAckMessage > 0 ? EAction.EClearAcknowledgedMessages : EAction.EClearAllMessages));
            }

            // The task list is replaced only when its count or any action differs, so an unchanged
            // list keeps the user's selection. A replacement resets the selection to ENone.
            bool tasksChanged = false;
            if (this.Tasks == null || this.Tasks.Count != tasks.Count)
            {
                tasksChanged = true;
            }
            else
            {
                if (this.Tasks.Where((t, i) => t.Action != tasks[i].Action).Any())
                {
                    tasksChanged = true;
                }
            }

            if (tasksChanged)
            {
                this.Tasks = tasks;
                this.SelectedTask = this.Tasks[0];
            }

            if (this.n_items == null)
            {
                this.Items = items;
                this.MessageCount = string.Format(LangMan[5927].Text, items.Count, history.MaximumMessages);
                if (stopJob)
                {
                    this._DEVICE_VM.Device.JobMon.Stop(this._JOB);
                }

                return;
            }

            if (this.n_items.Count != items.Count)
            {
                this.Items = items;
                this.MessageCount = string.Format(LangMan[5927].Text, items.Count, history.MaximumMessages);
                if (stopJob)
                {
                    this._DEVICE_VM.Device.JobMon.Stop(this._JOB);
                }

                return;
            }

            // Each old row is compared against every new row, not by position. The first pair
            // whose Time or Acknowledged text differs causes the whole list to be replaced.
            foreach (DiagSlaveHistoryViewModelItem i in this.n_items)
            {
                foreach (DiagSlaveHistoryViewModelItem j in items)
                {
                    if (!(i.Time.Equals(j.Time) && i.Acknowledged.Equals(j.Acknowledged)))
                    {
                        this.Items = items;
                        this.MessageCount = string.Format(LangMan[5927].Text, items.Count, history.MaximumMessages);
                        if (stopJob)
                        {
                            this._DEVICE_VM.Device.JobMon.Stop(this._JOB);
                        }

                        return;
                    }
                }
            }

            if (stopJob)
            {
                this._DEVICE_VM.Device.JobMon.Stop(this._JOB);
            }
        }


        /// <summary>
        /// Reads index 0x10F3 from the slave and parses it into the flags, mode, task list and
        /// rows, replacing Items only when they changed. Returns false on a parse failure and true
        /// otherwise, including when no object list comes back.
        /// </summary>
        public bool UpdateHistory()
        {
            // 引数用
            string sCOEResponse = string.Empty;
            string sEcResponse = string.Empty;

            // CoE保持
            ObjectDictionaryList _COEList = null;

            // 診断履歴
            EcFuncs.TDIAGNOSIS_HISTORY diagnosisHistory = new EcFuncs.TDIAGNOSIS_HISTORY();

            ObservableCollection<DiagSlaveHistoryViewModelItem> items = new ObservableCollection<DiagSlaveHistoryViewModelItem>();

            // COEの読み出し
            if (this._DEVICE_VM.MainDialogVm.DelegateGetEcCOE((ushort)this._SLAVE.Address, 0x10F3, 0x10F3, 0, out sCOEResponse, out sEcResponse, false, false) != 0)
            {
                // A failed read is only logged. Parsing still runs on sCOEResponse, and a parse
                // failure is what makes the method return false.
                EcFuncs.writeErrorLog("【ERROR!!】DelegateGetEcCOE<UpdateHistory>!!(" + sEcResponse + ")");
            }
            if (!EcFuncs.convertToolCommCoeData(sCOEResponse, out _COEList))
            {
                EcFuncs.writeErrorLog("【ERROR!!】convertToolCommCoeData<UpdateHistory>");
                return false;
            }

            // A successful parse that yields no list leaves the display unchanged and counts as
            // success.
            if (_COEList == null)
            {
                return true;
            }

            if (!EcFuncs.convDiagnosisHistory(_COEList, out diagnosisHistory))
            {
                EcFuncs.writeErrorLog("【ERROR!!】convDiagnosisHistory");
                return false;
            }

            // 表示
            this.Flags = diagnosisHistory.flags;
            // Flags, set on the line before, is what WriteCoeHistory later edits. The mode below
            // uses only two texts, chosen by currentMode.
            this.ShowInfoMessages = diagnosisHistory.showInfoMessage;
            this.ShowWarningMessages = diagnosisHistory.showWarningMessage;
            this.ShowErrorMessages = diagnosisHistory.showErrorMessage;
            this.ShowEmergencyMessages = diagnosisHistory.showEmergencyMessage;

            // 動作モードの表示
            this.Mode = (diagnosisHistory.currentMode) ? LangMan[5911].Text : LangMan[5910].Text;

            // 実行タスクの一覧
            List<Task> tasks = new List<Task>()
            {
                new Task(EAction.ENone),
                new Task(diagnosisHistory.showInfoMessage ? EAction.EDisableInfoMessages : EAction.EEnableInfoMessages),
                new Task(diagnosisHistory.showWarningMessage ? EAction.EDisableWarningMessages : EAction.EEnableWarningMessages),
                new Task(diagnosisHistory.showErrorMessage ? EAction.EDisableErrorMessages : EAction.EEnableErrorMessages),
                new Task(diagnosisHistory.showEmergencyMessage ? EAction.EDisableEmergencyMessages : EAction.EEnableEmergencyMessages),
                new Task(EAction.EClearAllMessages)
            };

            // Unlike UpdateItemsIfChanged, this list always has six entries, ends with
            // EClearAllMessages and offers no acknowledge tasks. It is replaced only when an
            // action differs, so the selection is kept otherwise.
            bool tasksChanged = false;
            if (this.Tasks == null || this.Tasks.Count != tasks.Count)
            {
                tasksChanged = true;
            }
            else
            {
                if (this.Tasks.Where((t, i) => t.Action != tasks[i].Action).Any())
                {
                    tasksChanged = true;
                }
            }

            if (tasksChanged)
            {
                this.Tasks = tasks;
                this.SelectedTask = this.Tasks[0];
            }

            // 診断履歴の表示
            int sIndex = 0;
            // Messages are filtered by the current Show settings: flags 0 is info, 1 is warning
            // and any other value is error. The emergency setting is not used as a filter here.
            foreach (EcFuncs.TDIAGNOSIS_HISTORY_DIGAMESSAGE diag in diagnosisHistory.diagMessages)
            {
                DiagSlaveHistoryViewModelItem item = new DiagSlaveHistoryViewModelItem();
                if (diag.flags == 0)
                {
                    if (!this.ShowInfoMessages)
                    {
                        continue;
                    }
                    item.Icon = ViewModelSettings.INFO_ICON;
                    item.Type = "INF";
                }
                else if (diag.flags == 1)
                {
                    if (!this.ShowWarningMessages)
                    {
                        continue;
                    }
                    item.Icon = ViewModelSettings.WARN_ICON;
                    item.Type = "WAR";
                }
                else
                {
                    if (!this.ShowErrorMessages)
                    {
                        continue;
                    }
                    item.Icon = ViewModelSettings.ERROR_ICON;
                    item.Type = "ERR";
                }

                // sIndex counts only the kept messages, so MsgId is the position among displayed
                // rows, shown with two digits (3 gives "03").
                item.MsgId = sIndex.ToString("00");
                item.DiagCode = string.Format("0x{0:X8}", diag.diagCode);
                item.Acknowledged = string.Empty;
                // The text is looked up by textId in the slave profile's diagnosis message table.
                // Any exception during that lookup falls back to showing the id in hex and
                // decimal, e.g. textId 0x0012 shows "(0x0012) TextId(18)".
                try
                {
                    item.Message = string.Format("({0}) {1}", "0x" + diag.textId.ToString("X4"), this._SLAVE.SlaveConfig.Settings.Profile.DiagMessages[(uint)diag.textId]);
                }
                catch
                {
                    item.Message = string.Format("({0}) TextId({1})", "0x" + diag.textId.ToString("X4"), diag.textId);
                }
                item.Time = "     -";
                // Same conversion as in CreateItems: the value divided by 1,000,000 is added as
                // milliseconds to the base date, one day is subtracted, and the result is
                // converted to local time. Zero keeps the placeholder.
                if (diag.timeStamp > 0)
                {
                    long value = (long)(diag.timeStamp / 1000000);
                    DateTime dateTime = new DateTime(2000, 1, 1);
                    dateTime = dateTime.AddMilliseconds((double)value);
                    dateTime = dateTime.AddDays(-1.0);
                    DateTime localTime = dateTime.ToLocalTime();
                    item.Time = localTime.ToString();
                }

                sIndex++;
                items.Add(item);
            }

            // Rows are reordered by parsed MsgId from highest to lowest, so the last kept message
            // comes first.
            items = new ObservableCollection<DiagSlaveHistoryViewModelItem>(items.OrderByDescending<DiagSlaveHistoryViewModelItem, int>((DiagSlaveHistoryViewModelItem n) => int.Parse(n.MsgId)));

            // A first load or a change in row count replaces the list outright and refreshes
            // MessageCount.
            if (this.n_items == null || this.n_items.Count != items.Count)
            {
                this.Items = items;
                this.MessageCount = string.Format(LangMan[5927].Text, items.Count, diagnosisHistory.maximumMessages);
                return true;
            }

            // Acknowledged is always empty here, so this position-by-position check in effect
            // compares only Time. MessageCount is refreshed only when Items is replaced.
            for (int k = 0; k < items.Count; k++)
            {
                DiagSlaveHistoryViewModelItem i = this.n_items[k];
                DiagSlaveHistoryViewModelItem j = items[k];
                if (!(i.Time.Equals(j.Time) && i.Acknowledged.Equals(j.Acknowledged)))
                {
                    this.MessageCount = string.Format(LangMan[5927].Text, items.Count, diagnosisHistory.maximumMessages);
                    this.Items = items;
                    break;
                }
            }

            return true;
        }
    }
}
