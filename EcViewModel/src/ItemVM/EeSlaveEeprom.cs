/*
 * Shows and edits a slave's EEPROM in two forms: a raw hex dump and a table of named entries.
 * DiagSlaveEepromHexViewModel gets bytes in one of three ways: by reading the device from offset
 * 0, by loading a binary file, or by building an image from a slave chosen in a dialog. Every path
 * goes through ConvertByteArrayToHexView, which also stores the bytes in n_lastBytes, and Download
 * and Save then write those bytes. DiagSlaveEepromViewModel builds its rows from
 * EcFuncs.GetEepromData and fills their values through MainDialogVm.DelegateGetEcEEPROM. Around
 * each device access it cancels the main dialog's Worker, pumps messages until the Worker is idle,
 * and then restarts it. Each DiagSlaveEepromViewModelItem row sends an edited value to
 * Parent.WriteItemValue, which writes it and then rereads the table with Update.
 */
using EcBase;
using EcCore;
using EcResources;

namespace EcViewModel.ItemVM
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using DialogService;
    using DialogsVM;
    using EcViewPlugin;
    using TreeVM;

    /*-------------------------------------------------------------------------
     *
     *                          スレーブ EEPROM の16進ビュー
     *
     *-----------------------------------------------------------------------*/

    /// <summary>
    /// スレーブ EEPROM の16進ビューのクラス
    /// </summary>
    public class DiagSlaveEepromHexViewModel : ViewModelBase
    {
        #region 変数

        /// <summary>
        /// デバイスのビューモデル
        /// </summary>
        private readonly DeviceViewModel _DEVICEVM;

        /// <summary>
        /// スレーブ
        /// </summary>
        private readonly EcSlave _SLAVE;

        /// <summary>
        /// ファイルの内容
        /// </summary>
        private string n_fileContent;

        /// <summary>
        /// タイムアウト時間 [ms]
        /// </summary>
        private uint n_timeout;

        /// <summary>
        /// サイズ
        /// </summary>
        private uint n_dataSize;

        /// <summary>
        /// ダウンロード用に最後に処理したバイト列
        /// </summary>
        private byte[] n_lastBytes;

        /// <summary>
        /// アップロードコマンド
        /// </summary>
        private RelayCommand n_uploadCommand;

        /// <summary>
        /// ダウンロードコマンド
        /// </summary>
        private RelayCommand n_downloadCommand;

        /// <summary>
        /// ファイル読み込みコマンド
        /// </summary>
        private RelayCommand n_loadCommand;

        /// <summary>
        /// ファイル保存コマンド
        /// </summary>
        private RelayCommand n_saveCommand;

        /// <summary>
        /// 作成コマンド
        /// </summary>
        private RelayCommand n_createCommand;

        #endregion

        #region プロパティ

        /*--------------------------------------------------
         *
         *                  基本プロパティ
         *
         *------------------------------------------------*/

        /// <summary>
        /// ファイルの内容
        /// </summary>
        public string FileContent
        {
            get { return n_fileContent; }
            set
            {
                // Setting a different value raises FileContent. CanDownload and CanSave test this
                // text, so both commands stay disabled while it is null or empty.
                if (n_fileContent != value)
                {
                    n_fileContent = value;
                    OnPropertyChanged("FileContent");
                }
            }
        }

        /// <summary>
        /// タイムアウト時間
        /// </summary>
        public uint Timeout
        {
            get { return n_timeout; }
            set
            {
                if (n_timeout != value)
                {
                    n_timeout = value;
                    OnPropertyChanged("Timeout");
                }
            }
        }

        /// <summary>
        /// サイズ
        /// </summary>
        public uint DataSize
        {
            get { return n_dataSize; }
            set
            {
                if (n_dataSize != value)
                {
                    n_dataSize = value;
                    OnPropertyChanged("DataSize");
                }
            }
        }

        /// <summary>
        /// アップロードできるか
        /// </summary>
        private bool CanUpload
        {
            // Upload has no precondition, so its command is always enabled.
            get { return true; }
        }

        /// <summary>
        /// ダウンロードできるか
        /// </summary>
        private bool CanDownload
        {
            // This checks only that the text is non-empty. Download writes n_lastBytes, so edits
            // to the displayed text never change the bytes sent to the slave.
            get { return !String.IsNullOrEmpty(FileContent); }
        }

        /// <summary>
        /// ファイル読み込みできるか
        /// </summary>
        private bool CanLoad
        {
            get { return true; }
        }

        /// <summary>
        /// ファイル保存できるか
        /// </summary>
        private bool CanSave
        {
            get { return !String.IsNullOrEmpty(FileContent); }
        }

        /// <summary>
        /// 作成できるか
        /// </summary>
        private bool CanCreate
        {
            get
            {                
                return true;
            }
        }
        /// <summary>
        /// 作成ボタンを表示するか
        /// </summary>
        public bool ShowCreateButton
        {
            // The create button is hidden when ViewModelSettings.UseEcLyserMode is true and shown
            // otherwise.
            get { return (ViewModelSettings.UseEcLyserMode)?(false) : true; }
        }
        #endregion

        #region コンストラクタ

        /// <summary>
        /// ビューモデルを作成する
        /// </summary>
        /// <param name="deviceVm">デバイスのビューモデル</param>
        /// <param name="slave">スレーブ</param>
        public DiagSlaveEepromHexViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            _DEVICEVM = deviceVm;
            _SLAVE = slave;
            // This default timeout of 10000 ms is passed to both ReadSlaveEeprom and
            // WriteSlaveEeprom.
            Timeout = 10000;
            // DataSize starts at the slave's configured EEPROM size, and Upload reads exactly this
            // many bytes from offset 0.
            DataSize = _SLAVE.SettingsData.EepromSize;
        }

        #endregion
        #region コマンド

        /// <summary>
        /// アップロードコマンド
        /// </summary>
        public ICommand UploadCommand
        {
            get
            {
                // The command is created on first access and kept in the field, so every later get
                // returns the same instance.
                return n_uploadCommand ?? (n_uploadCommand =
                    new RelayCommand(param => Upload(), param => CanUpload));
            }
        }

        /// <summary>
        /// ダウンロードコマンド
        /// </summary>
        public ICommand DownloadCommand
        {
            get
            {
                return n_downloadCommand ?? (n_downloadCommand =
                    new RelayCommand(param => Download(), param => CanDownload));
            }
        }

        /// <summary>
        /// ファイル読み込みコマンド
        /// </summary>
        public ICommand LoadCommand
        {
            get
            {
                return n_loadCommand ?? (n_loadCommand =
                    new RelayCommand(param => Load(), param => CanLoad));
            }
        }

        /// <summary>
        /// ファイル保存コマンド
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return n_saveCommand ?? (n_saveCommand =
                    new RelayCommand(param => Save(), param => CanSave));
            }
        }

        /// <summary>
        /// 作成コマンド
        /// </summary>
        public ICommand CreateCommand
        {
            get
            {
                return n_createCommand ?? (n_createCommand =
                    new RelayCommand(param => Create(), param => CanCreate));
            }
        }

        #endregion

        #region メソッド

        /*--------------------------------------------------
         *
         *                  コマンドに対する処理
         *
         *------------------------------------------------*/

        /// <summary>
        /// アップロードを実行する
        /// </summary>
        private void Upload()
        {
            // The lambda assigns data, and the check below reads it after Show returns. A null
            // left here means the read reported failure.
            byte[] data = null;

            ProgressDialogViewModelHelper.Show(
                _DEVICEVM.MainDialogVm, LangMan[3837].Text,
                () =>
                {
                    data = DoUpload();
                });

            if (data != null)
            {
                // A successful read replaces the displayed text and, through the conversion,
                // n_lastBytes as well.
                FileContent = ConvertByteArrayToHexView(data);
            }
            else
            {
                // A failed read leaves FileContent and n_lastBytes unchanged and shows master
                // error 3830.
                _DEVICEVM.ShowMasterError(3830);
            }
        }

        /// <summary>
        /// アップロードを行う
        /// </summary>
        /// <returns>データ、実行できなかった場合は null</returns>
        private byte[] DoUpload()
        {
            byte[] data;

            // Reads DataSize bytes starting at EEPROM offset 0 and waits at most Timeout ms. A
            // false return is turned into null for Upload.
            if (EcSlaveEeprom.ReadSlaveEeprom(_SLAVE, 0, DataSize, out data, Timeout))
            {
                return data;
            }

            return null;
        }

        /// <summary>
        /// ダウンロードを実行する
        /// </summary>
        private void Download()
        {
            // The bytes written are the array last passed to ConvertByteArrayToHexView, whether it
            // came from Upload, Load or Create. Before any conversion this is null and Download
            // does nothing.
            byte[] data = n_lastBytes;
            if (data == null)
            {
                return;
            }

            var service = ServiceLocator.Resolve<IDialogService>();

            // Nothing is written unless the user answers Yes to message 3834.
            if (service.ShowMessageBox(
                _DEVICEVM.MainDialogVm, LangMan[3834].Text, EcDefaultSettings.ProductName,
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            bool result = false;

            ProgressDialogViewModelHelper.Show(
                _DEVICEVM.MainDialogVm, LangMan[3838].Text,
                () =>
                {
                    result = DoDownload(data);
                });

            if (result)
            {
                service.ShowMessageBox(
                    _DEVICEVM.MainDialogVm, LangMan[3836].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                _DEVICEVM.ShowMasterError(3835);
            }
        }

        /// <summary>
        /// ダウンロードを実行する
        /// </summary>
        /// <param name="data">ダウンロードするデータ</param>
        /// <returns>成功したら true</returns>
        private bool DoDownload(byte[] data)
        {
            // The whole array is written starting at offset 0, so its length decides how much of
            // the EEPROM is overwritten.
            return EcSlaveEeprom.WriteSlaveEeprom(_SLAVE, 0, data, Timeout);
        }

        /// <summary>
        /// ファイル読み込みを実行する
        /// </summary>
        private void Load()
        {
            IOpenFileDialog dialog = new OpenFileDialogViewModel();
            dialog.FileName = string.Empty;
            dialog.Title = LangMan[3833].Text;
            // Load and Save use the same filter text, 3832.
            dialog.Filter = LangMan[3832].Text;

            var service = ServiceLocator.Resolve<IDialogService>();

            // If the dialog is cancelled or returns an empty name, the current content is kept
            // unchanged.
            if (!service.ShowOpenFileDialog(_DEVICEVM.MainDialogVm, dialog) ||
                String.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }

            string data = null;

            ProgressDialogViewModelHelper.Show(
                _DEVICEVM.MainDialogVm, LangMan[3827].Text,
                () =>
                {
                    data = DoLoad(dialog.FileName);
                });

            if (data != null)
            {
                FileContent = data;
            }
            else
            {
                service.ShowMessageBox(
                    _DEVICEVM.MainDialogVm, LangMan[3824].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// ファイルを読み込む
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>表示用の文字列、ダメなら null</returns>
        private string DoLoad(string fileName)
        {
            FileStream fs = null;

            try
            {
                // Any exception from opening, sizing or reading the file is swallowed below and
                // turns into a null result.
                fs = File.OpenRead(fileName);
                var data = new byte[fs.Length];
                // The buffer is sized to the whole file. Convert.ToInt32 throws OverflowException
                // for lengths above int.MaxValue, and that case also ends as null.
                fs.Read(data, 0, Convert.ToInt32(fs.Length));

                // The conversion also sets n_lastBytes, so a loaded file becomes the data that
                // Download and Save use.
                return ConvertByteArrayToHexView(data);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (fs != null)
                {
                    // The stream is closed in every case, including after a caught exception.
                    fs.Close();
                }
            }

            // This is reached only when an exception was caught. Load then shows error message
            // 3824.
            return null;
        }

        /// <summary>
        /// ファイル保存を実行する
        /// </summary>
        private void Save()
        {
            ISaveFileDialog dialog = new SaveFileDialogViewModel();
            // The suggested file name is the slave's Name with ".bin" appended.
            dialog.FileName = _SLAVE.Name + ".bin";
            dialog.Title = LangMan[3831].Text;
            dialog.Filter = LangMan[3832].Text;

            var service = ServiceLocator.Resolve<IDialogService>();

            if (!service.ShowSaveFileDialog(_DEVICEVM.MainDialogVm, dialog) ||
                String.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }

            bool saved = false;

            ProgressDialogViewModelHelper.Show(
                _DEVICEVM.MainDialogVm, LangMan[3828].Text,
                () =>
                {
                    saved = DoSave(dialog.FileName);
                });

            if (saved)
            {
                service.ShowMessageBox(
                    _DEVICEVM.MainDialogVm, LangMan[3826].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                service.ShowMessageBox(
                    _DEVICEVM.MainDialogVm, LangMan[3825].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// ファイルを保存する
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>成功したら true</returns>
        private bool DoSave(string fileName)
        {
            FileStream fs = null;

            try
            {
                // File.Create creates the file or empties an existing one before anything is
                // written.
                fs = File.Create(fileName);
                // Save writes the raw n_lastBytes, not the hex text. If n_lastBytes is null, the
                // file is left created but empty and false is returned.
                byte[] data = n_lastBytes;
                if (data != null)
                {
                    fs.Write(data, 0, data.Length);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// 作成を実行する
        /// </summary>
        private void Create()
        {
            //スレーブを作成する
            EcSlave slave =  _DEVICEVM.Device.Device.CreateSlave(2, 0x44C2C52,0x110000);
            // The slave built just above is handed to a selection dialog that uses the EniEngine
            // and is put in EEPROM-select mode. Mode and Slave are both set before Init is called.
            SlaveSelectDialogViewModel vm = new SlaveSelectDialogViewModel(_DEVICEVM.MainDialogVm.AppInstance.EniEngine);
            vm.Mode = SlaveSelectDialogViewModel.EMode.EEepromSelect;

            vm.Slave = slave;
            vm.Init();

            //入力ポートを選択
            EcSlave.SlavePort oldSlavePort = _SLAVE.Ports.FirstOrDefault(p => p.Name == EcSlave.SlavePort.PortName.A);
            // The output port is chosen to match this view's slave. If its port A is MII, the
            // first MII output is chosen; otherwise, including when there is no port A, the first
            // EBUS output is. FirstOrDefault leaves null when nothing matches.
            if ((oldSlavePort != null) && oldSlavePort.Type == EcSlave.SlavePort.PortType.MII)
            {
                vm.SelectedOutputPort = vm.OutputPorts.FirstOrDefault(o => o.Port.Type == EcSlave.SlavePort.PortType.MII);
            }
            else
            {
                vm.SelectedOutputPort = vm.OutputPorts.FirstOrDefault(o => o.Port.Type == EcSlave.SlavePort.PortType.EBUS);
            }

            //ベンダーを選択
            SlaveSelectDialogViewModel.SlaveSelectDialogVendor vendor
                = vm.Vendors.FirstOrDefault(v => (v.VendorId == _SLAVE.VendorId));
            // A vendor is preselected only if the list has one with the current slave's VendorId;
            // otherwise the dialog's own choice stays.
            if (vendor != null)
            {
                vm.SelectedVendor = vendor;
            }

            var service = ServiceLocator.Resolve<IDialogService>();

            service.ShowDialog(_DEVICEVM.MainDialogVm, vm);

            // Any result other than EOk leaves the displayed content unchanged.
            if (vm.DialogResult != DialogResult.EOk)
            {
                return;
            }

            List<EcSlave> slaves = vm.GetSelectedSlaves();
            if (slaves.Count > 0)
            {
                // Only the first selected slave is used. If none is selected, nothing happens; if
                // no image can be built, error 3841 is shown.
                byte[] data = EcEsiToEeprom.CreateFromSlave(slaves[0]);
                if (data != null)
                {
                    FileContent = ConvertByteArrayToHexView(data);
                }
                else
                {
                    service.ShowMessageBox(
                        _DEVICEVM.MainDialogVm, LangMan[3841].Text, EcDefaultSettings.ProductName,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /*--------------------------------------------------
         *
         *                      その他
         *
         *------------------------------------------------*/

        /// <summary>
        /// バイト配列を表示用の文字列に変換する
        /// </summary>
        /// <param name="data">データ</param>
        /// <returns>表示用の文字列</returns>
        private string ConvertByteArrayToHexView(byte[] data)
        {
            // n_lastBytes is cleared first and set again only at the end. If data is null,
            // data.Length throws and n_lastBytes stays null.
            n_lastBytes = null;

            // Each fragment of the output is added to this list, and the list is joined with no
            // separator at the end.
            var lines = new List<string>();

            var rightLine = string.Empty;
            // offsetValue counts bytes from 0 and drives every layout decision: a new row every 16
            // bytes and a gap every 8.
            uint offsetValue = 0;
            for (var idx = 0; idx < data.Length; ++idx)
            {
                byte ch = data[idx];

                // At the start of each row after the first, the previous row's ASCII column is
                // flushed and a newline is added. This puts each row's text after its 16 hex
                // bytes.
                if ((offsetValue % 16 == 0) && (offsetValue != 0))
                {
                    lines.Add(rightLine);
                    rightLine = string.Empty;
                    lines.Add(Environment.NewLine);
                }

                if (offsetValue % 16 == 0)
                {
                    // The row offset is printed as at least four upper-case hex digits plus a
                    // colon, for example "0010:" for the second row.
                    lines.Add(offsetValue.ToString("X04") + ":");
                }

                // An extra space goes in at positions 0 and 8 of each row, in both the hex part
                // and the ASCII part, which splits every row into two halves of eight.
                if (offsetValue % 8 == 0)
                {
                    lines.Add(" ");
                    rightLine += " ";
                }

                // Each byte takes three characters: two hex digits here and a trailing space added
                // below.
                lines.Add(ch.ToString("X2"));

                // Bytes below 0x21 (which includes the space 0x20) or above 0x7E are shown as '.'.
                // For example, 0x41 appears as 'A' and 0x0A appears as '.'.
                if ((ch < 0x21) || (ch > 0x7E))
                {
                    rightLine += ".";
                }
                else
                {
                    var ch1 = Convert.ToChar(ch);
                    rightLine += ch1.ToString();
                }

                lines.Add(" ");

                ++offsetValue;
            }

            // The loop flushes a row's ASCII only when the next row starts, so the last row's text
            // is added here. Empty input leaves rightLine empty and the result is "".
            if (rightLine.Length > 0)
            {
                // 最後の行のスペース調整
                var index = data.Length % 16;
                // The padding lines up a short last row's ASCII with the full rows. Each missing
                // byte lost three characters, and a row ending in its first half also lost the
                // second half's gap. With 5 bytes this gives (16-5)*3+1 = 34 spaces, with 10 bytes
                // (16-10)*3 = 18, and a full row gets none.
                if (index > 0)
                {
                    if (index <= 8) {
                        index = (16 - index) * 3 + 1;
                    }
                    else {
                        index = (16 - index) * 3;
                    }
                }

                var spaces = string.Empty;
                for (var cnt = 0; cnt < index; ++cnt)
                {
                    spaces += " ";
                }
                lines.Add(spaces + rightLine);
            }

            // The array itself is kept, not a copy, and it becomes the source for Download and
            // Save.
            n_lastBytes = data;

            return string.Join(string.Empty, lines);
        }
        #endregion
    }
    /*-------------------------------------------------------------------------
     *
     *                           スレーブ EEPROM ビュー
     *
     *-----------------------------------------------------------------------*/

    /// <summary>
    /// スレーブ EEPROM ビューのクラス
    /// </summary>
    public class DiagSlaveEepromViewModel : ViewModelBase
    {
        // EEPROM
        private const UInt16 _EEPROM_OFFSET = 0;    // 0x0000

        /// <summary>
        /// 0x7E + 8 evaluates to 0x86, or 134.
        /// </summary>
        private const UInt16 _EEPROM_LENGTH = 0x7E + 8;

        #region 変数

        /// <summary>
        /// <para>スレーブ</para>
        /// スレーブ
        /// </summary>
        private readonly EcSlave _SLAVE;

        /// <summary>
        /// <para>項目リスト</para>
        /// 項目リスト
        /// </summary>
        private ObservableCollection<DiagSlaveEepromViewModelItem> n_items;

        /// <summary>
        /// <para>更新中か</para>
        /// 更新中か。
        /// スレッドからも参照されるので volatile キーワードを付与した
        /// </summary>
        private volatile bool isProcessing;

        #endregion

        #region プロパティ

        /// <summary>
        /// <para>デバイスのビューモデル</para>
        /// デバイスのビューモデル
        /// </summary>
        public DeviceViewModel DeviceVm { get; private set; }

        /// <summary>
        /// <para>項目リスト</para>
        /// 項目リスト
        /// </summary>
        public ObservableCollection<DiagSlaveEepromViewModelItem> Items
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

        #endregion

        /// <summary>
        /// This is one job handle per instance, created under this class's name.
        /// OnGenericDeviceNotification uses it with JobMon to start the job, test whether it is
        /// stopped, and stop it after the background read.
        /// </summary>
        private readonly object _JOB = EcGuiDevice.JobMonitor.Create("DiagSlaveEepromViewModel");

        #region コンストラクタ

        /// <summary>
        /// <para>ビューモデルを作成する</para>
        /// ビューモデルを作成する
        /// </summary>
        /// <param name="deviceVm">デバイスのビューモデル</param>
        /// <param name="slave">スレーブのビューモデル</param>
        public DiagSlaveEepromViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            DeviceVm = deviceVm;
            // Construction reads nothing. Items stays null until the first Update, which
            // OnActivation queues.
            _SLAVE = slave;
        }

        #endregion

        #region メソッド

        /// <summary>
        /// <para>アクティブになった際に呼ばれる</para>
        /// アクティブになった際に呼ばれる
        /// </summary>
        public override void OnActivation()
        {
            base.OnActivation();
            // A read is queued only while no rows exist, so returning to a filled view does not
            // reread the device.
            if (Items == null || Items.Count == 0)
            {
                // BeginInvoke on the current thread's dispatcher runs Update later, after
                // OnActivation has returned.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(Update), null);
            }
        }

        /// <summary>
        /// <para>再描画する</para>
        /// 再描画する
        /// </summary>
        public override void OnRefresh()
        {
            // Unlike activation, a refresh rereads at once, even when rows already exist.
            Update();
        }

        /// <summary>
        /// <para>デバイスからの通知</para>
        /// データの値が変更された際に呼ばれる
        /// </summary>
        /// <param name="code">通知コード</param>
        /// <param name="data">データ</param>
        /// <param name="msg">メッセージ</param>
        public override void OnGenericDeviceNotification(EcCore.NotificationCode code, object data, string msg)
        {
            // Only equipment status changes start a read. The view must be active, no
            // EcBaseProgress may be running, and JobMon must report the job stopped.
            if (code == EcCore.NotificationCode.EquipmentStatusChange)
            {
                var isActive = DeviceVm.MainDialogVm.IsActiveView(this);
                var isRunning = EcBaseProgress.IsRunning();
                var isStopped = DeviceVm.Device.JobMon.IsStopped(_JOB, 5);
                if (isActive && !isRunning && isStopped)
                {
                    // The job is started before the read is scheduled. ReadItemsAndStopJob stops
                    // it in its finally block, so the IsStopped check above can pass again on a
                    // later notification.
                    DeviceVm.Device.JobMon.Start(_JOB);
                    
                    DeviceVm.Device.ScheduleAction(false, ReadItemsAndStopJob, true);
                }
            }
        }

        #region ◆全体項目の更新＆取得

        /// <summary>
        /// Reads the items in the background, then stops the job
        /// </summary>
        /// <param name="paramList">parameter list</param>
        private void ReadItemsAndStopJob(object[] paramList)
        {
            try
            {
                ReadItemsInBackground(paramList);
            }
            finally
            {
                // The job is stopped even when the read throws.
                DeviceVm.Device.JobMon.Stop(_JOB);
            }
        }

        /// <summary>
        /// バックグラウンドで項目を取得する
        /// </summary>
        /// <param name="paramList">パラメータリスト</param>
        private void ReadItemsInBackground(object[] paramList)
        {
            //スレーブEEPROMの読み込み
            EcSlaveEeprom slaveEeprom = EcSlaveEeprom.Create(_SLAVE);
            // Passing 66 as the length argument selects the table entries with keys 0 through 66
            // inclusive. If none match, nothing is changed.
            Boolean result = ReadSlaveEeprom(_EEPROM_OFFSET, 66, ref slaveEeprom);
            
            if (result == false) return;

            // CreateItems gives one row per entry, each holding the placeholder zero value that
            // ReadSlaveEeprom assigned.
            ObservableCollection<DiagSlaveEepromViewModelItem> items = CreateItems(this, slaveEeprom);
            if (items != null)
            {
                //MainDialog 処理してたら終わるまで待つ
                if (DeviceVm.MainDialogVm.Worker != null)
                {
                    // The main dialog's Worker is asked to cancel so that it does not use the
                    // device while the EEPROM is read.
                    DeviceVm.MainDialogVm.Worker.CancelAsync();
                }
                // This loop pumps the WinForms message queue until the Worker is no longer busy,
                // so the UI keeps processing messages while it waits.
                while (DeviceVm.MainDialogVm.Worker != null && DeviceVm.MainDialogVm.Worker.IsBusy) { System.Windows.Forms.Application.DoEvents(); }

                // If the Worker has become null, the method returns without reading values and
                // without restarting anything.
                if (DeviceVm.MainDialogVm.Worker == null) return;

                // The real values are read here, while the Worker is idle.
                UpdateEEPROMValue(items);

                while (DeviceVm.MainDialogVm.Worker != null && DeviceVm.MainDialogVm.Worker.IsBusy) { System.Windows.Forms.Application.DoEvents(); }
                if (DeviceVm.MainDialogVm.Worker != null)
                {
                    // The Worker is restarted only after it has been seen idle again.
                    // BackgroundWorker.RunWorkerAsync throws InvalidOperationException if it is
                    // still busy.
                    DeviceVm.MainDialogVm.Worker.RunWorkerAsync();
                }
            }
        }
        #endregion

        #region ◆全体項目の更新＆取得

        /// <summary>
        /// 	スレーブEEPROM情報を読み込みEeprom情報を返す
        /// </summary>
        /// <param name="offset">開始オフセット</param>
        /// <param name="length">終了オフセット</param>
        /// <param name="p_SlaveEeprom">Eeprom情報の格納先</param>
        /// <returns>読み込めたら true</returns>
        private bool ReadSlaveEeprom(ushort offset,UInt32 length,ref EcSlaveEeprom p_SlaveEeprom)
        {
            // Each key is an EEPROM offset. The tuple holds the name (Item1), length (Item2), type
            // text (Item3) and access text (Item4).
            var Eeprom = EcFuncs.GetEepromData();

            // The length parameter is used as an inclusive end offset: offset 0 with length 66
            // keeps keys 0 to 66.
            var readEeprom = Eeprom.Where(x => (x.Key >= offset) && (x.Key <= length));

            // When no key falls in the range, the method returns false and p_SlaveEeprom is left
            // untouched.
            if ((readEeprom == null) || (readEeprom.Count() == 0))
            {
                return false;
            }
            p_SlaveEeprom.Offset = offset;
            p_SlaveEeprom.Length = length;

            foreach (var kvp in readEeprom)
            {
                EcSlaveEeprom.Entry _Entry = new EcSlaveEeprom.Entry();
                _Entry.Parent = p_SlaveEeprom;
                _Entry.Offset = kvp.Key; 
                _Entry.Name = kvp.Value.Item1;
                _Entry.Length = kvp.Value.Item2;
                _Entry.Type = kvp.Value.Item3;
                // An entry is read-only only when Item4 is exactly "r". CanUpdate on each row
                // depends on this.
                _Entry.ReadOnly = (kvp.Value.Item4 == "r"); //ReadOnly
                // Both branches give 0, so every entry starts at zero whatever its type. The
                // device values are filled in later by UpdateEEPROMValue.
                _Entry.Value = (ulong)((_Entry.Type == "UINT") ? 0L : 0L);
                // A zero UINT shows as "0 (0x0000)"; any other type shows as "0 (0x00000000)".
                _Entry.ValueAsString = (_Entry.Type == "UINT") ? string.Format("{0} (0x{0:X4})", _Entry.Value) : string.Format("{0} (0x{0:X8})", _Entry.Value) ;

                // Entries keep the filtered table's order. UpdateEEPROMValue pairs rows with
                // device data by position, so this order has to match the order of the device
                // data.
                p_SlaveEeprom.Entries.Add(_Entry);
            }
            return true;
        }
        #endregion

        #region ◆全体項目の更新＆取得

        /// <summary>
        /// Eeepromの要素値を格納
        /// </summary>
        /// <param name="vm">親ビューモデル</param>
        /// <param name="eepromData">Eepromの情報</param>
        /// <returns>分類した項目リスト</returns>
        public static ObservableCollection<DiagSlaveEepromViewModelItem> CreateItems(
            DiagSlaveEepromViewModel vm, EcSlaveEeprom eepromData)
        {
            var items = new ObservableCollection<DiagSlaveEepromViewModelItem>();

            // A null EEPROM gives an empty collection, never null.
            if (eepromData == null) {
                return items;
            }

            foreach (var epr in eepromData.Entries)
            {
                // Index is formatted as, for example, "0x0004" for offset 4. UpdateEEPROMValue
                // parses it back with base 16, and that parse accepts the "0x" prefix. Value and
                // ValueToWrite both start at the entry's value.
                var item = new DiagSlaveEepromViewModelItem
                {
                    Parent = vm,
                    Item = epr,
                    Index = string.Format("0x{0:X4}", epr.Offset),
                    Name = epr.Name,
                    Value = epr.Value,
                    ValueToWrite = epr.Value,
                    ValueAsString = epr.ValueAsString,
                    Type = epr.Type
                };
                
                items.Add(item);
            }

            return items;
        }

        #endregion

        #region 停止

        /// <summary>
        /// 変更された項目を更新する
        /// </summary>
        /// <param name="paramList">パラメータリスト(0..切断する, 1..項目リスト)</param>
        private void UpdateItemsIfChanged(object[] paramList)
        {
            // paramList must hold a bool at [0] and the new rows at [1]; otherwise these casts
            // throw.
            var isDetach = (bool) paramList[0];
            var items = (ObservableCollection<DiagSlaveEepromViewModelItem>) paramList[1];

            // On the first load, or when the row count changes, the whole collection is replaced.
            // Otherwise existing rows are updated in place so bound controls keep the same
            // objects.
            if (n_items == null)
            {
                Items = items;
                if (isDetach)
                {
                    DeviceVm.Device.JobMon.Stop(_JOB);
                }

                return;
            }

            if (n_items.Count != items.Count)
            {
                Items = items;
                if (isDetach)
                {
                    DeviceVm.Device.JobMon.Stop(_JOB);
                }

                return;
            }

            foreach (var itemOld in n_items)
            {
                foreach (var itemNew in items)
                {
                    // インデックスを比べて同一ならば生成したオブジェクトの値に差し替える
                    if (itemOld.Index != itemNew.Index)
                    {
                        continue;
                    }

                    // A row whose text is unchanged is skipped, so PropertyChanged is raised only
                    // for rows that actually differ.
                    if (itemOld.ValueAsString.Equals(itemNew.ValueAsString))
                    {
                        break;
                    }

                    itemOld.Value = itemNew.Value;
                    itemOld.ValueToWrite = itemNew.ValueToWrite;
                    itemOld.ValueAsString = itemNew.ValueAsString;
                    break;
                }
            }

            // When isDetach is true, the job is stopped on every path through this method.
            if (isDetach)
            {
                DeviceVm.Device.JobMon.Stop(_JOB);
            }
        }

        #endregion

        #region スレーブ EEPROM を書き込む

        /// <summary>
        /// スレーブ EEPROM を書き込む
        /// </summary>
        /// <param name="item">項目</param>
        /// <param name="newValue">新しい値</param>
        /// <returns>成功したら true</returns>
        public bool WriteItemValue(
            EcSlaveEeprom.Entry item, object newValue)
        {
            #region 停止

            var slaveEeprom = EcSlaveEeprom.Create(_SLAVE);
            var fileName = String.Empty;
            var errorMessage = String.Empty;
            var result = 0;

            // Unless IsEnablePIDSX_ENG is true, only offset 4 may be written. Any other offset
            // shows error 3451 and returns true without writing.
            if (DeviceVm.MainDialogVm.IsEnablePIDSX_ENG == false)
            {
                if (item.Offset != 4)         // ( 0x04 ) AL_Statusは除く
                {
                    var service = ServiceLocator.Resolve<IDialogService>();
                    DeviceVm.ShowMasterError(3451);
                    return true;
                }
            }

            #endregion

            #region Main は呼ばないようにする

            //MainDialog 処理してたら終わるまで待つ
            if (DeviceVm.MainDialogVm.Worker != null)
            {
                // The same cancel-and-wait steps as in ReadItemsInBackground keep the main Worker
                // off the device during the write.
                DeviceVm.MainDialogVm.Worker.CancelAsync();
            }
            while (DeviceVm.MainDialogVm.Worker != null && DeviceVm.MainDialogVm.Worker.IsBusy) { System.Windows.Forms.Application.DoEvents(); }

            // A null Worker ends the method here with false, before anything is written.
            if (DeviceVm.MainDialogVm.Worker == null) return false;     //MainDialog からこの画面に遷移時に何らかの原因で MainWorker がぬるぽ or 同期を取るのに時間が掛かりすぎてる可能性あり

            #endregion

            // 書き込みする
            ProgressDialogViewModelHelper.Show(
                DeviceVm.MainDialogVm, LangMan[3413].Text,
                () =>
                {
                    // Code 23 is passed to MewCommMakeFileName, which produces the file name.
                    EcFuncs.MewCommMakeFileName(23, out fileName);
                    // The value and offset are written into the download file first, because the
                    // device write below reads them from that file.
                    EcFuncs.makeToolCommEepromDataDownloadFile(fileName, (ushort)item.Offset, (object)newValue);
                    
                    // The offset is passed as both the start and the end, so only this one entry
                    // is written. The file path is built under TEMP_DIRECTORY_DOWNLOAD_PATH, and 0
                    // in result means success.
                    result = DeviceVm.MainDialogVm.DelegateWriteEcEEPROM((UInt16)_SLAVE.Address, (ushort)item.Offset, (ushort)item.Offset, Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, fileName), out errorMessage, false);
                });

            //MainDialog 処理してたら終わるまで待つ
            while (DeviceVm.MainDialogVm.Worker != null && DeviceVm.MainDialogVm.Worker.IsBusy) { System.Windows.Forms.Application.DoEvents(); }

            // If the Worker has become null, the method returns false without checking result.
            if (DeviceVm.MainDialogVm.Worker == null) return false;     //MainDialog からこの画面に遷移時に何らかの原因で MainWorker がぬるぽ or 同期を取るのに時間が掛かりすぎてる可能性あり
            if (DeviceVm.MainDialogVm.Worker != null)
            {
                // The Worker is restarted before result is checked, so it resumes whether the
                // write succeeded or failed.
                DeviceVm.MainDialogVm.Worker.RunWorkerAsync();
            }

            if (result != 0) //0:正常終了
            {
                // On failure the device's error text is logged, error 3450 is shown, and no reread
                // happens.
                EcFuncs.writeErrorLog("【ERROR!!】DelegateWriteEcEEPROM_Error!!(" + errorMessage + ")");
                DeviceVm.ShowMasterError(3450);

                return false;
            }

            // After a successful write, the table is reread so each row shows the value now stored
            // on the slave.
            Update();
            return true;
        }

        #endregion
        
        #region スレーブ EEPROM を更新する

        /// <summary>
        /// スレーブ EEPROM を更新する
        /// </summary>
        public void Update()
        {
            // A call made while another Update is running returns at once without reading.
            if (isProcessing)
            {
                return;
            }
            isProcessing = true; //update中

            ProgressDialogViewModelHelper.Show(
                DeviceVm.MainDialogVm,LangMan[3412].Text,
                () =>
                {
                    // The read runs inside the progress dialog's action. ReadItemsInBackground
                    // pauses and restarts the main Worker itself.
                    ReadItemsInBackground(new object[] { false });
                });

            // The flag is cleared only after Show returns.
            isProcessing = false; //update error時にfalseに戻らないから movedown to here
        }

        #endregion

        /// <summary>
        /// EEPROMの値を反映する
        /// </summary>
        /// <param name="p_items">表示形式の値セット</param>
        /// <returns>常に true</returns>
        public Boolean UpdateEEPROMValue(ObservableCollection<DiagSlaveEepromViewModelItem> p_items)
        {
            var ret = string.Empty;
            var errorMessage = string.Empty;
            var Eepromdata = new List<EcFuncs.TEEPROMData>();

            if (n_items == null)
            {
                // On the first call the new rows are adopted so n_items is not null below.
                Items = p_items;
            }
            
            //ret: 0オフセット～66(000～042) : 全体取得
            DeviceVm.MainDialogVm.DelegateGetEcEEPROM((UInt16)_SLAVE.Address, 0, 66, out ret, out errorMessage, false); //ret 型は文字列型 char型配列

            // ret holds the data for offsets 0 to 66 and becomes a list of TEEPROMData that is
            // compared with the rows by position.
            EcFuncs.convertToolCommEepromData(ret, 0, 66, out Eepromdata);

            if (Eepromdata.Count == 0)
            {
                // If nothing was decoded, the rows keep their current values.
                return true;
            }

            if (n_items.Count != Eepromdata.Count)
            {
                // A count mismatch replaces the table with p_items, and the loop then fills those
                // rows from the device data.
                Items = p_items;
            }

            for (int ii = 0; ii < n_items.Count && ii < Eepromdata.Count; ii++) //表示形式の件数分繰り返し
            {
                DiagSlaveEepromViewModelItem viewEeprom = n_items[ii];
                EcFuncs.TEEPROMData eepromValue = Eepromdata[ii];
                
                //ﾃﾞｰﾀの不整合防止
                if (Convert.ToUInt16(viewEeprom.Index,16) != eepromValue.index)
                {
                    return true;
                }

                // Values are copied only when the display text differs, so unchanged rows raise no
                // PropertyChanged.
                if (!viewEeprom.ValueAsString.Equals(eepromValue.valueString))
                {
                    viewEeprom.Value = eepromValue.value;
                    viewEeprom.ValueToWrite = eepromValue.value;
                    viewEeprom.ValueAsString = eepromValue.valueString;
                }

            }
            return true;
        }

        #endregion
    }

    /*-------------------------------------------------------------------------
     *
     *                       スレーブ EEPROM ビューの項目
     *
     *-----------------------------------------------------------------------*/

    /// <summary>
    /// スレーブ EEPROM ビューの項目のクラス
    /// </summary>
    public class DiagSlaveEepromViewModelItem : ViewModelBase
    {
        #region 変数

        /// <summary>
        /// <para>値</para>
        /// 値
        /// </summary>
        private object n_value;

        /// <summary>
        /// <para>値</para>
        /// 書き込む値
        /// </summary>
        private object n_valueToWrite;

        /// <summary>
        /// <para>値 (文字列)</para>
        /// 値 (文字列)
        /// </summary>
        private string n_valueAsString;

        /// <summary>
        /// <para>更新コマンド</para>
        /// 更新コマンド
        /// </summary>
        private RelayCommand n_updateCommand;

        #endregion

        #region プロパティ

        /// <summary>
        /// <para>更新できるか</para>
        /// 更新できるか
        /// </summary>
        public bool CanUpdate
        {
            get
            {
                // A row without an entry cannot be written. Otherwise it is writable unless the
                // table marked it "r".
                if (Item == null)
                {
                    return false;
                }

                return !Item.ReadOnly;
            }
        }

        /// <summary>
        /// <para>プロパティ名</para>
        /// プロパティ名
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// <para>プロパティ型</para>
        /// プロパティ型
        /// </summary>
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// <para>親ビューモデル</para>
        /// 親ビューモデル
        /// </summary>
        public DiagSlaveEepromViewModel Parent
        {
            get;
            set;
        }

        /// <summary>
        /// <para>インデックス</para>
        /// インデックス
        /// </summary>
        public string Index
        {
            get;
            set;
        }

        /// <summary>
        /// <para>項目</para>
        /// 項目
        /// </summary>
        public EcSlaveEeprom.Entry Item
        {
            get;
            set;
        }

        /// <summary>
        /// <para>値</para>
        /// 値
        /// </summary>
        public object Value
        {
            get { return n_value; }
            set
            {
                // The comparison is on object references, so a newly boxed number equal to the old
                // one still counts as a change and raises Value.
                if (n_value != value)
                {
                    n_value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// <para>値 (文字列)</para>
        /// 値 (文字列)
        /// </summary>
        public string ValueAsString
        {
            get { return n_valueAsString; }
            set
            {
                if (n_valueAsString != value)
                {
                    n_valueAsString = value;
                    OnPropertyChanged("ValueAsString");
                }
            }
        }

        /// <summary>
        /// <para>書き込む値</para>
        /// 書き込む値
        /// </summary>
        public object ValueToWrite
        {
            get { return n_valueToWrite; }
            set
            {
                if (n_valueToWrite != value)
                {
                    n_valueToWrite = value;
                    OnPropertyChanged("ValueToWrite");
                }
            }
        }

        /// <summary>
        /// <para>更新コマンド</para>
        /// 更新コマンド
        /// </summary>
        public ICommand UpdateCommand
        {
            get
            {
                // CanUpdate disables the command for read-only rows and for rows without an Item,
                // so Update runs only when Item is set.
                return n_updateCommand ?? (n_updateCommand =
                    new RelayCommand(param => Update(), param => CanUpdate));
            }
        }

        #endregion

        #region メソッド
        /// <summary>
        /// <para>更新を実行する</para>
        /// 更新を実行する
        /// </summary>
        private void Update()
        {
            // Offset 4 is written without asking. Any other offset needs a Yes answer to message
            // 3433.
            if (Item.Offset != 4)         // ( 0x04 ) AL_Statusは除く
            {
                var result = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(
                    Parent.DeviceVm.MainDialogVm, LangMan[3433].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result != MessageBoxResult.Yes)
                    return;
            }
            // The value written is ValueToWrite, not Value. WriteItemValue rereads the table
            // itself when the write succeeds.
            Parent.WriteItemValue(Item, n_valueToWrite);
        }

        #endregion
    }
}
