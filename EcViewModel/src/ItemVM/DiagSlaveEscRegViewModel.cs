/*
 * Shows and edits the ESC registers of one slave as rows with bit-field sub-rows, over an address
 * range set by EscRegOffset and EscRegLength. The structure comes from the static register map
 * (ReadSlaveEsc, then CreateItems); live values are read from the slave and merged into the shown
 * rows by UpdateESCValue, which reuses existing row objects where it can. Edits flow from a row's
 * or sub-row's UpdateCommand into WriteItemValue, which builds a download file and writes it
 * through the main dialog view model. Both the read path and the write path cancel the main
 * dialog's background worker, spin the message loop until it is idle, do their device access, and
 * then restart it. The shared state is the Items collection, the isProcessing flag and the job
 * handle used to gate notification-driven reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using EcCore;
using EcResources;
using EcBase;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// EcEsc情報表示ビューモデル
    /// </summary>
    public class DiagSlaveEscRegViewModel : ViewModelBase
    {
        /// <summary>
        /// メインウインドウVM
        /// </summary>
        readonly MainDialogViewModel _MAIN_VM;

        /// <summary>
        /// デバイスVM
        /// </summary>
        readonly DeviceViewModel _DEVICE_VM;

        /// <summary>
        /// スレーブオブジェクト
        /// </summary>
        readonly EcSlave _SLAVE;

        /// <summary>
        /// アイテム
        /// </summary>
        private ObservableCollection<DiagSlaveEscRegViewModelItem> n_items;

        /// <summary>
        /// アイテム
        /// </summary>
        public ObservableCollection<DiagSlaveEscRegViewModelItem> Items
        {
            get
            {
                return this.n_items;
            }
            set
            {
                // Only a different collection instance raises the change notification; merges that
                // overwrite values inside the current rows never pass through here.
                if (this.n_items != value)
                {
                    this.n_items = value;
                    this.OnPropertyChanged("Items");
                }
            }
        }

        /// <summary>
        /// EscRegOffset
        /// </summary>
        ushort n_escRegOffset;
        /// <summary>
        /// EscRegOffset
        /// </summary>
        public ushort EscRegOffset
        {
            get
            {
                return n_escRegOffset;
            }
            set
            {
                // An equal value does nothing; any new offset triggers a full reload through
                // Update, so a binding that writes on every keystroke reloads each time.
                if (value != n_escRegOffset)
                {
                    n_escRegOffset = value;
                    Update();
                }
            }
        }
        /// <summary>
        /// EscRegLength
        /// </summary>
        ushort n_escRegLength;
        /// <summary>
        /// EscRegLength
        /// </summary>
        public ushort EscRegLength
        {
            get
            {
                return n_escRegLength;
            }
            set
            {
                // A length of 0 is allowed: ReadSlaveEsc then builds no entries and UpdateESCValue
                // returns before any device read.
                if (value != n_escRegLength)
                {
                    n_escRegLength = value;
                    Update();
                }
            }
        }
        /// <summary>
        /// EscRegCompact
        /// </summary>
        bool n_escRegCompact;
        /// <summary>
        /// EscRegCompact
        /// </summary>
        public bool EscRegCompact
        {
            get
            {
                return n_escRegCompact;
            }
            set
            {
                // In this class the flag is read nowhere else; changing it only triggers a reload.
                if (n_escRegCompact != value)
                {
                    n_escRegCompact = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Ecデバイスジョブオブジェクト
        /// </summary>
        private readonly object _JOB = EcGuiDevice.JobMonitor.Create("DiagSlaveEscRegViewModel");

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mainVm">MainDialogViewModelオブジェクト</param>
        /// <param name="deviceVm">DeviceViewModelオブジェクト</param>
        /// <param name="slave">Ec通信対象ビューオブジェクト</param>
        public DiagSlaveEscRegViewModel(MainDialogViewModel mainVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            _MAIN_VM = mainVm;
            _DEVICE_VM = deviceVm;
            _SLAVE = slave;
            // Defaults cover 1024 addresses from 0, so the map is filtered to keys 0x0000 through
            // 0x03FF.
            n_escRegOffset = 0;
            n_escRegLength = 1024;
            n_escRegCompact = true;
        }

        /// <summary>
        /// アクティベーション
        /// </summary>
        public override void OnActivation()
        {
            base.OnActivation();

            // Loads only when nothing is shown yet, so switching back to this view keeps existing
            // rows. BeginInvoke queues Update on the current thread's dispatcher instead of
            // running it inside activation.
            if (Items == null || Items.Count == 0)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(Update));
            }
        }

        /// <summary>
        /// リフレッシュ
        /// </summary>
        public override void OnRefresh()
        {
            // A refresh always rebuilds from the register map and rereads values, even when rows
            // already exist.
            Update();
        }

        /// <summary>
        /// Re-entrance guard for Update. It is set for the whole run and cleared at the end, so it
        /// only drops calls that arrive while an Update is still running, such as a property setter
        /// fired during the progress dialog.
        /// </summary>
        public volatile bool isProcessing = false;
        /// <summary>
        /// アイテム更新
        /// </summary>
        public void Update()
        {
            if (isProcessing)
            {
                return;
            }

            // The read runs inside the progress dialog helper. The parameter array's first element
            // is a flag that ReadItemsInBackground does not read.
            isProcessing = true;
            // 進捗ダイアログの表示
            ProgressDialogViewModelHelper.Show(_MAIN_VM, LangMan[3113].Text, () =>
            {
                // バックグラウンドでアイテムを読み込む
                ReadItemsInBackground(new object[] { false });
            }, false);

            // 全ラベルを更新する
            if (Items != null)
            {
                // ToList takes a snapshot, so the loop is unaffected if Items is replaced while
                // the rows are refreshed.
                Items.ToList().ForEach(item =>
                {
                    item.Refresh();
                });
            }

            isProcessing = false;
        }

        /// <summary>
        /// 値を書き込む
        /// </summary>
        /// <param name="escRegItem">EscReg表示対象オブジェクト</param>
        /// <param name="newValue">値</param>
        public bool WriteItemValue(object escRegItem, string newValue)
        {
            // ESCレジスタデータを生成
            EcSlaveEscReg.Create(_SLAVE);

            // These locals are captured by the progress-dialog lambdas below, which set
            // dstFileName, outErrorMessage and resultCode for the checks after the dialog.
            string dstFileName = string.Empty;
            string outErrorMessage = string.Empty;
            int resultCode = 0;

            // ECワーカーを停止して終了を待つ
            if (null != _DEVICE_VM.MainDialogVm.Worker)
            {
                // The worker is cancelled and awaited before touching the ESC, because it accesses
                // the device too. DoEvents keeps the UI pumping while IsBusy is polled.
                _DEVICE_VM.MainDialogVm.Worker.CancelAsync();
            }
            while (null != _DEVICE_VM.MainDialogVm.Worker && _DEVICE_VM.MainDialogVm.Worker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            // ECワーカー立ち上げ確認
            if (null == _DEVICE_VM.MainDialogVm.Worker)
            {
                // Without a worker nothing is written and the call reports failure.
                return false;
            }

            // ファイル名生成
            EcFuncs.MewCommMakeFileName(EcFuncs.CommEsmAccessMode.DataDownload, out dstFileName);
            // The item is either a whole register (Entry) or one bit field (SubEntry). The else
            // branch casts to SubEntry unconditionally, so any other type throws.
            if (escRegItem is EcSlaveEscReg.Entry)
            {
                // エントリ名の場合
                EcFuncs.TEscRegisterData tgtRegister;
                // Loads the register definition for the entry's offset; if it is unknown, the
                // method returns false at this point.
                if (false == EcFuncs.createEscRegisterData((UInt16)((EcSlaveEscReg.Entry)escRegItem).Offset, out tgtRegister))
                {
                    return false;
                }
                // Copies the currently shown sub-entry values into the definition's sub-tables,
                // matched by description text. Each modified element is assigned back so the list
                // holds the update. Sub-tables with no matching name keep the definition's values.
                for (int tableIndex = 0; tableIndex < tgtRegister.subTables.Count(); ++tableIndex)
                {
                    //値確定
                    EcFuncs.TEscTableData escTableData = tgtRegister.subTables[tableIndex];
                    var item = ((EcSlaveEscReg.Entry)escRegItem).SubEntries
                               .Where(x => x.Name == tgtRegister.subTables[tableIndex].description)
                               .FirstOrDefault();
                    if (item != null)
                    {
                        escTableData.value = item.Value;
                        escTableData.valueString = item.ValueAsString;
                        // Also stores the value as little-endian bytes next to the numeric and
                        // string forms.
                        escTableData.valueBytes = EcFuncs.NumGetByte(item.Value, EcFuncs.Endian.Little);
                        tgtRegister.subTables[tableIndex] = escTableData;
                    }
                }

                //値変更
                ProgressDialogViewModelHelper.Show(_DEVICE_VM.MainDialogVm, LangMan[3114].Text, () =>
                {
                    // Builds the download file from the whole register plus the new value. The
                    // write then uses the entry's offset as both start and end address.
                    EcFuncs.makeToolCommEscDataDownloadFileByRegisterWithValue(
                        dstFileName,
                        tgtRegister,
                        newValue);

                    // ダウンロードファイルを作成しESCに書き込む
                    resultCode = _DEVICE_VM.MainDialogVm.DelegateWriteEcESC((ushort)_SLAVE.Address,
                                           (UInt16)((EcSlaveEscReg.Entry)escRegItem).Offset,
                                           (UInt16)((EcSlaveEscReg.Entry)escRegItem).Offset,
                                           System.IO.Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, dstFileName),
                                           out outErrorMessage,
                                           false);
                }
                , false);
            }
            else
            {
                // エントリ配下のサブ項目名の場合
                DiagSlaveEscRegViewModelItem slaveEscItemVm = n_items.Where(x => x.Index == EcFuncs.ConvHexStr(((EcSlaveEscReg.SubEntry)escRegItem).Parent.Offset, 4, "0x"))
                                               .FirstOrDefault();
                // The parent row is found by its Index text, so ConvHexStr with 4 digits and a
                // "0x" prefix must produce the same text as the "0x{0:X4}" format CreateItems
                // uses. For example, offset 0x0120 must give "0x0120". With no match, nothing is
                // written.
                if (slaveEscItemVm == null)
                {
                    return false;
                }

                // The parent row's current value goes into the file together with the bit spec and
                // new value, so a sub-field write needs a value that has already been read.
                object registerValue = slaveEscItemVm.Value;
                if (registerValue == null)
                {
                    return false;
                }

                ProgressDialogViewModelHelper.Show(_DEVICE_VM.MainDialogVm, LangMan[3114].Text, () =>
                {

                    // Builds the file from the parent offset, the sub-entry's Bits text such as
                    // "7:4", the new value and the register's current value.
                    EcFuncs.makeToolCommEscDataDownloadFileBySubTable(dstFileName, (UInt16)((EcSlaveEscReg.SubEntry)escRegItem).Parent.Offset,
                                                                  ((EcSlaveEscReg.SubEntry)escRegItem).Bits, newValue, registerValue);

                    // ESCに書き込む
                    resultCode = _DEVICE_VM.MainDialogVm.DelegateWriteEcESC((ushort)_SLAVE.Address,
                                           (UInt16)((EcSlaveEscReg.SubEntry)escRegItem).Parent.Offset,
                                           (UInt16)((EcSlaveEscReg.SubEntry)escRegItem).Parent.Offset,
                                           System.IO.Path.Combine(EcFuncs.TEMP_DIRECTORY_DOWNLOAD_PATH, dstFileName),
                                           out outErrorMessage,
                                           false);
                }, false);
            }

            // ECワーカー終了待ち
            while (null != _DEVICE_VM.MainDialogVm.Worker && _DEVICE_VM.MainDialogVm.Worker.IsBusy)
            {
                // Waits for any worker activity started during the write before restarting it, so
                // RunWorkerAsync is not called on a busy worker.
                System.Windows.Forms.Application.DoEvents();
            }

            if (null == _DEVICE_VM.MainDialogVm.Worker)
            {
                return false;
            }

            if (null != _DEVICE_VM.MainDialogVm.Worker)
            {
                // The worker is restarted before resultCode is checked, so it resumes after both
                // successful and failed writes.
                _DEVICE_VM.MainDialogVm.Worker.RunWorkerAsync();
            }

            // 伝送失敗したらエラー
            if (resultCode != 0)
            {
                // エラー表示
                _DEVICE_VM.ShowMasterError(3150);
                // The message comes from the write call's out parameter, which the lambda set.
                EcFuncs.writeErrorLog("【ERROR!!】DelegateWriteEcESC_Error!!(" + outErrorMessage + ")");
                return false;
            }

            // After a successful write everything is reread, so the display shows what the slave
            // now holds rather than the typed value.
            Update();
            return true;
        }

        /// <summary>
        /// Only DataFileReceived is handled; other codes are ignored.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            switch (code)
            {
                case NotificationCode.DataFileReceived:

                    // The scheduled read happens only when this view is the active one, no
                    // progress display is running, and the job monitor reports this view's job as
                    // stopped for the given argument. Start marks the job as running before the
                    // action is scheduled.
                    if (_MAIN_VM.IsActiveView(this)
                        && !EcBaseProgress.IsRunning()
                        && _DEVICE_VM.Device.JobMon.IsStopped(_JOB, 5))
                    {
                        _DEVICE_VM.Device.JobMon.Start(_JOB);
                        _DEVICE_VM.Device.ScheduleAction(false, ReadItemsInBackground, true);
                    }

                    break;
            }
        }

        /// <summary>
        /// バックグラウンドスレッド
        /// </summary>
        /// <param name="paramList">パラメーターリスト(使用しない)</param>
        private void ReadItemsInBackground(object[] paramList)
        {
            // Each read starts from a new register container, so entries from earlier ranges do
            // not accumulate.
            EcSlaveEscReg escRegisters = EcSlaveEscReg.Create(_SLAVE);
            // レジスタデータを読む
            if (ReadSlaveEsc(this.EscRegOffset, this.EscRegLength, ref escRegisters))
            {
                // アイテムを作る
                var items = CreateItems(this, escRegisters);
                // CreateItems never returns null, so the merge step is reached whenever the map
                // read succeeds.
                if (items != null)
                {
                    // デバイス通信処理中に同じデータにアクセスするため、ワーカースレッドが残っている場合は待つ。
                    if (null != _DEVICE_VM.MainDialogVm.Worker)
                    {
                        // The worker is paused around UpdateESCValue because UpdateESCValue also
                        // reads from the device.
                        _DEVICE_VM.MainDialogVm.Worker.CancelAsync();
                    }
                    while (null != _DEVICE_VM.MainDialogVm.Worker && _DEVICE_VM.MainDialogVm.Worker.IsBusy)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }

                    // If the worker disappears while waiting, no values are read and the rows stay
                    // as they were.
                    if (null == _DEVICE_VM.MainDialogVm.Worker)
                    {
                        return;
                    }

                    //値更新
                    UpdateESCValue(items);

                    while (null != _DEVICE_VM.MainDialogVm.Worker && _DEVICE_VM.MainDialogVm.Worker.IsBusy)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }

                    // The worker restarts only after the value merge is done.
                    if (null != _DEVICE_VM.MainDialogVm.Worker)
                    {
                        _DEVICE_VM.MainDialogVm.Worker.RunWorkerAsync();
                    }

                }
            }
        }

        /// <summary>
        /// スレーブのESC値を取得
        /// </summary>
        /// <param name="offset">オフセット</param>
        /// <param name="length">サイズ</param>
        /// <param name="p_SlaveEscReg">スレーブESCレジスタ(out)</param>
        /// <returns>成功時はtrue</returns>
        bool ReadSlaveEsc(ushort offset, ushort length, ref EcSlaveEscReg p_SlaveEscReg)
        {
            // A zero length succeeds with no entries, so the caller builds an empty row
            // collection.
            if (length == 0)
            {
                return true;
            }

            // The length becomes an inclusive end address; for example, offset 0x0100 with length
            // 16 gives 0x010F. The ushort cast keeps only the low 16 bits, so an end beyond 0xFFFF
            // wraps to a low address.
            length = (ushort)(offset + (length - 1));

            // ESCレジスタマップデータを取得
            var values = EcFuncs.GetescRegisterMap()
                         .Where(x => x.Key >= offset && x.Key <= length);
            // No map key falls in the range, so the read reports failure and no rows are created.
            if (values == null || values.Count() == 0)
            {
                return false;
            }

            // From each map entry this uses Item1 as the name, Item3 as the type text and Item4 as
            // the bit-field tables; Item2 is not used here.
            foreach (KeyValuePair<ushort, Tuple<string, ushort, string, List<EcFuncs.TEscTableData>>> value in values)
            {
                EcSlaveEscReg.Entry escRegDataItem = new EcSlaveEscReg.Entry();
                escRegDataItem.Parent = p_SlaveEscReg;

                escRegDataItem.Offset = value.Key;
                escRegDataItem.Name = value.Value.Item1;
                escRegDataItem.Type = value.Value.Item3;
                // Placeholder zero typed by the type text: BYTE gives byte, USINT and UINT give
                // ushort, and anything else gives ulong. Real values arrive later through
                // UpdateESCValue.
                escRegDataItem.Value = (escRegDataItem.Type == "BYTE" ? ((byte)0) : (escRegDataItem.Type == "USINT" || escRegDataItem.Type == "UINT" ? ((ushort)0) : ((ulong)0)));
                // USINT is shown with 2 hex digits and UINT with 4. Every other type, BYTE
                // included, uses 8, so a UINT zero reads "0 (0x0000)".
                escRegDataItem.ValueAsString = escRegDataItem.Type == "USINT" ? string.Format("{0} (0x{0:X2})", escRegDataItem.Value)
                                            : escRegDataItem.Type == "UINT" ? string.Format("{0} (0x{0:X4})", escRegDataItem.Value)
                                            : string.Format("{0} (0x{0:X8})", escRegDataItem.Value);
                p_SlaveEscReg.Entries.Add(escRegDataItem);

                //テーブル
                foreach (var table in value.Value.Item4)
                {
                    // Each table's enum choices are copied into model EnumEntry objects; a table
                    // without choices gets an empty list, not null.
                    List<EcSlaveEscReg.EnumEntry> enumValues = new List<EcSlaveEscReg.EnumEntry>();
                    if (table.enumValues != null)
                    {
                        foreach (var enumValue in table.enumValues)
                        {
                            EcSlaveEscReg.EnumEntry enumEntry = new EcSlaveEscReg.EnumEntry();
                            enumEntry.Name = enumValue.name;
                            enumEntry.Value = enumValue.value;
                            enumValues.Add(enumEntry);
                        }
                    }
                    EcSlaveEscReg.SubEntry escRegDataSubItem = new EcSlaveEscReg.SubEntry();
                    escRegDataSubItem.Parent = escRegDataItem;
                    // A single-bit field gets one number, such as "3". A wider field lists the end
                    // bit first, so startBit 4 and endBit 7 give "7:4". CreateItems and
                    // getEnumValueIndex match on this text against the definition's bitsString.
                    if (table.startBit == table.endBit)
                    {
                        escRegDataSubItem.Bits = string.Format("{0}", table.startBit);
                    }
                    else
                    {
                        escRegDataSubItem.Bits = string.Format("{0}:{1}", table.endBit, table.startBit);
                    }

                    escRegDataSubItem.Name = table.description;
                    escRegDataSubItem.Type = table.typeString;
                    // Same typed-zero rule and text format as the register entry above.
                    escRegDataSubItem.Value = (escRegDataSubItem.Type == "BYTE" ? ((byte)0) : (escRegDataSubItem.Type == "USINT" || escRegDataSubItem.Type == "UINT" ? ((ushort)0) : ((ulong)0)));
                    escRegDataSubItem.ValueAsString = escRegDataSubItem.Type == "USINT" ? string.Format("{0} (0x{0:X2})", escRegDataSubItem.Value)
                                                    : escRegDataSubItem.Type == "UINT" ? string.Format("{0} (0x{0:X4})", escRegDataSubItem.Value)
                                                    : string.Format("{0} (0x{0:X8})", escRegDataSubItem.Value);
                    escRegDataSubItem.EnumValues = enumValues;
                    escRegDataItem.SubEntries.Add(escRegDataSubItem);
                }
            }
            return true;
        }

        /// <summary>
        /// エントリ情報からアイテムオブジェクトのコレクションを作成
        /// </summary>
        /// <param name="vm">DiagSlaveEscRegViewModelオブジェクト</param>
        /// <param name="escRegisters">EscReg情報</param>
        /// <returns>作成アイテムオブジェクト</returns>
        public static ObservableCollection<DiagSlaveEscRegViewModelItem> CreateItems(DiagSlaveEscRegViewModel vm, EcSlaveEscReg escRegisters)
        {
            // A null register set yields an empty collection, not null.
            var items = new ObservableCollection<DiagSlaveEscRegViewModelItem>();
            if (null == escRegisters)
            {
                return items;
            }

            foreach (EcSlaveEscReg.Entry escRegItem in escRegisters.Entries)
            {
                //ESCレジスタマップデータを取得
                EcFuncs.TEscRegisterData escRegisterData;
                // If the definition for any entry is missing, the rows built so far are returned
                // and the remaining entries are dropped.
                if (EcFuncs.createEscRegisterData((UInt16)escRegItem.Offset, out escRegisterData) == false)
                {
                    return items;
                }
                // Index is "0x" plus 4 uppercase hex digits, e.g. offset 288 gives "0x0120";
                // WriteItemValue and UpdateESCValue parse or match this text. Rows get null
                // EnumValues, and ValueToWrite starts equal to Value.
                DiagSlaveEscRegViewModelItem itemVm = new DiagSlaveEscRegViewModelItem()
                {
                    Parent = vm,
                    Item = escRegItem,
                    Index = string.Format("0x{0:X4}", escRegItem.Offset),
                    Name = escRegItem.Name,
                    Value = escRegItem.Value,
                    ValueToWrite = escRegItem.Value,
                    EnumValues = null,
                    ValueAsString = escRegItem.ValueAsString,
                    Type = escRegItem.Type,
                    SubItems = new System.Collections.ObjectModel.ObservableCollection<DiagSlaveEscRegViewModelSubItem>()
                };
                items.Add(itemVm);

                //テーブル
                foreach (var escRegDataSubItem in escRegItem.SubEntries)
                {
                    // Sub-entries are matched to definition tables by bit text. A description of
                    // null means no table matched and FirstOrDefault returned the default element,
                    // so building stops with a partial result.
                    var table = escRegisterData.subTables
                                .Where(x => x.bitsString == escRegDataSubItem.Bits)
                                .FirstOrDefault();
                    if (table.description == null)
                    {
                        return items;
                    }

                    List<EcSlaveEscReg.EnumEntry> enumValues = new List<EcSlaveEscReg.EnumEntry>();
                    if (table.enumValues != null)
                    {
                        foreach (var enumValue in table.enumValues)
                        {
                            EcSlaveEscReg.EnumEntry enumEntry = new EcSlaveEscReg.EnumEntry();
                            enumEntry.Name = enumValue.name;
                            enumEntry.Value = enumValue.value;
                            enumValues.Add(enumEntry);
                        }
                    }
                    DiagSlaveEscRegViewModelSubItem itemSubVm = new DiagSlaveEscRegViewModelSubItem()
                    {
                        Parent = vm,
                        SubItem = escRegDataSubItem,
                        Bits = escRegDataSubItem.Bits,
                        Name = escRegDataSubItem.Name,
                        Value = escRegDataSubItem.Value,
                        ValueToWrite = escRegDataSubItem.Value,
                        EnumValues = enumValues,
                        ValueAsString = escRegDataSubItem.ValueAsString,
                        Type = escRegDataSubItem.Type
                    };
                    // The same enum list is also stored on the model sub-entry, so the sub-row and
                    // its model share one list.
                    itemSubVm.SubItem.EnumValues = enumValues;
                    itemVm.SubItems.Add(itemSubVm);
                }
            }
            return items;
        }

        /// <summary>
        /// バックグラウンドスレッドからコールされるアイテム一覧を変更する
        /// </summary>
        /// <param name="paramList">パラメーターリスト[0]:停止フラグ,[1]アイテムコレクション</param>
        private void UpdateItemsIfChanged(object[] paramList)
        {
            // The first element is the flag that decides whether to stop this view's job; it is
            // checked on every exit path. The second element must be the new row collection.
            bool stopFlag = (bool)paramList[0];
            var items = (ObservableCollection<DiagSlaveEscRegViewModelItem>)paramList[1];

            // With no rows yet, the new collection is installed as is.
            if (n_items == null)
            {
                this.Items = items;
                if (stopFlag)
                {
                    _DEVICE_VM.Device.JobMon.Stop(_JOB);
                }
                return;
            }

            // A structural difference (row count here; index or sub-row count below) replaces the
            // whole collection. Otherwise only changed values are copied, so existing row objects
            // and their bindings survive.
            if (n_items.Count != items.Count)
            {
                // アイテムの数が異なる
                this.Items = items;
                if (stopFlag)
                {
                    _DEVICE_VM.Device.JobMon.Stop(_JOB);
                }
                return;
            }
            for (int i = 0; i < n_items.Count; i++)
            {
                var oldItem = n_items[i];
                var newItem = items[i];
                if (oldItem.Index != newItem.Index)
                {
                    // アイテムが異なる
                    this.Items = items;
                    if (stopFlag)
                    {
                        _DEVICE_VM.Device.JobMon.Stop(_JOB);
                    }
                    return;
                }
                // Only the value fields are copied; name, type and enum list of the old row are
                // kept.
                if (oldItem.ValueAsString.Equals(newItem.ValueAsString) == false)
                {
                    // VALUE値が異なる　--> 値を上書きするだけ
                    oldItem.Value = newItem.Value;
                    oldItem.ValueToWrite = newItem.ValueToWrite;
                    oldItem.ValueAsString = newItem.ValueAsString;
                }

                if (oldItem.SubItems.Count != newItem.SubItems.Count)
                {
                    // サブアイテム数が異なる
                    this.Items = items;
                    if (stopFlag)
                    {
                        _DEVICE_VM.Device.JobMon.Stop(_JOB);
                    }
                    return;
                }
                for (int j = 0; j < oldItem.SubItems.Count; j++)
                {
                    // Sub-rows are compared by position, since the counts were checked equal just
                    // above.
                    if (oldItem.SubItems[j].ValueAsString.Equals(newItem.SubItems[j].ValueAsString) == false)
                    {
                        // SUB-VALUE値が異なる　--> 値を上書きするだけ
                        oldItem.SubItems[j].Value = newItem.SubItems[j].Value;
                        oldItem.SubItems[j].ValueToWrite = newItem.SubItems[j].ValueToWrite;
                        oldItem.SubItems[j].ValueAsString = newItem.SubItems[j].ValueAsString;
                    }
                }
            }
            if (stopFlag)
            {
                _DEVICE_VM.Device.JobMon.Stop(_JOB);
            }
        }

        /// <summary>
        /// ESC値取得処理
        /// </summary>
        /// <param name="p_items">表示Viewオブジェクト</param>
        /// <returns>確定時はtrue</returns>
        public bool UpdateESCValue(ObservableCollection<DiagSlaveEscRegViewModelItem> p_items)
        {
            string readFileName = string.Empty;
            string errorMessage = string.Empty;
            UInt16 retStartIndex = 0;
            UInt16 retEndIndex = 0;
            // Filled by convertToolCommEscData with one element per register read, each with its
            // sub-tables in order.
            List<EcFuncs.TEscRegisterData> escRegisterData = new List<EcFuncs.TEscRegisterData>();

            // 初期化時の値
            if (Items == null)
            {
                this.Items = p_items;
            }

            // 画面上でレジスタ読み出しの指定がない時・・・終了
            // ⇒値0はありえないので、ヘッダーエリアと同じエラー値で対応
            if (this.EscRegLength == 0)
            {
                // With nothing to read the new rows are shown as built, with their zero
                // placeholders.
                this.Items = p_items;
                return true;
            }

            // インデックスをアドレスに変換
            EcFuncs.convEscIndexToAddress(this.EscRegOffset, (UInt16)(this.EscRegOffset + (this.EscRegLength - 1)), out retStartIndex, out retEndIndex);
            // The range end is made inclusive as in ReadSlaveEsc, and convEscIndexToAddress turns
            // the range into the address span to read. The read's result is not checked here; a
            // failed read shows up as empty data below.
            _MAIN_VM.DelegateGetEcESC((ushort)_SLAVE.Address, retStartIndex, retEndIndex, out readFileName, out errorMessage, false);
            // ファイルからデータを取得
            EcFuncs.convertToolCommEscData(readFileName, retStartIndex, retEndIndex, out escRegisterData);

            // No data leaves the rows unchanged and still reports success.
            if (escRegisterData.Count == 0)
            {
                return true; //エラー発生時も変更なし
            }

            // 現在の表示項目数とESCから取得したデータの数が異なる場合は、アイテムを置き換える。
            if (n_items.Count != escRegisterData.Count)
            {
                // A count mismatch installs the newly built rows, which still hold zero
                // placeholders, and the loop below then fills them.
                this.Items = p_items;
            }

            // Rows and read data are paired by position, up to the shorter of the two lists.
            for (int i = 0; i < n_items.Count && i < escRegisterData.Count; i++)
            {
                var itemVm = n_items[i];
                var oldItem = escRegisterData[i];
                // Convert.ToUInt16 with base 16 accepts the "0x" prefix, so "0x0120" parses to
                // 288. A mismatch stops the merge, keeping any rows already updated.
                if (Convert.ToUInt16(itemVm.Index, 16) != oldItem.index)
                {
                    return true; //エラー発生時も変更なし
                }
                if (itemVm.ValueAsString.Equals(oldItem.valueString) == false)
                {
                    // ValueToWrite is set along with Value so the edit box shows the value read,
                    // not a stale edit.
                    itemVm.ValueToWrite = oldItem.value;
                    itemVm.Value = oldItem.value;
                    itemVm.ValueAsString = oldItem.valueString;
                }

                // A row whose sub-field count differs from the read data ends the merge; rows
                // before it keep their new values.
                if (itemVm.SubItems.Count != oldItem.subTables.Count)
                {
                    return true; //エラー発生時も変更なし
                }
                for (int j = 0; j < itemVm.SubItems.Count; j++)
                {
                    // Sub-fields must match by description text in the same order, otherwise the
                    // merge stops.
                    if (itemVm.SubItems[j].Name != oldItem.subTables[j].description)
                    {
                        return true; //エラー発生時も変更なし
                    }

                    if (itemVm.SubItems[j].ValueAsString.Equals(oldItem.subTables[j].valueString) == false)
                    {
                        itemVm.SubItems[j].ValueAsString = oldItem.subTables[j].valueString;
                        // Sub-fields with enum choices store the index of the matching choice, not
                        // the raw value, so a selector can bind to it. The index is -1 when no
                        // choice matches.
                        if (null != itemVm.SubItems[j].EnumValues && itemVm.SubItems[j].EnumValues.Count() > 0)
                        {
                            // The "0x" prefix is removed before parsing the register address.
                            int index = getEnumValueIndex(Convert.ToUInt16(itemVm.Index.Replace("0x", string.Empty), 16), itemVm.SubItems[j].Bits, itemVm.SubItems[j].EnumValues, oldItem.subTables[j].value);
                            itemVm.SubItems[j].Value = index;
                            itemVm.SubItems[j].ValueToWrite = index;
                        }
                        else
                        {
                            // Sub-fields without choices take the raw read value.
                            itemVm.SubItems[j].Value = oldItem.subTables[j].value;
                            itemVm.SubItems[j].ValueToWrite = oldItem.subTables[j].value;
                        }
                    }
                }
            }

            return true;//成功確認
        }

        /// <summary>
        /// Enum値取得
        /// </summary>
        /// <param name="p_escRegisterIndex">ESCレジスタインデックス</param>
        /// <param name="p_escTableBits">ビット指定</param>
        /// <param name="p_enumValues">Enumリスト</param>
        /// <param name="p_Value">値</param>
        /// <returns>インデックス</returns>
        private int getEnumValueIndex(UInt16 p_escRegisterIndex, string p_escTableBits, List<EcSlaveEscReg.EnumEntry> p_enumValues, object p_Value)
        {
            // A missing key gives the default key-value pair, whose Value is null, hence the -1
            // below.
            var registerMap = EcFuncs.GetescRegisterMap()
                              .Where(x => x.Key == p_escRegisterIndex)
                              .FirstOrDefault();
            if (null == registerMap.Value)
            {
                return -1;
            }

            var table = registerMap.Value.Item4
                        .Where(x => x.bitsString == p_escTableBits)
                        .FirstOrDefault();
            // A null description means no table has this bit text.
            if (table.description == null)
            {
                return -1;
            }

            string searchValueString = string.Empty;
            // Fields narrower than a byte are compared as binary text without leading zeros, e.g.
            // 5 becomes "101", so enum entries must store that form. The cast unboxes, so p_Value
            // must be a boxed byte here. Wider fields use the value's ToString text.
            if (table.bitLength < EcFuncs.TBITSIZE.BYTE)
            {
                searchValueString = Convert.ToString((Byte)p_Value, 2);
            }
            else
            {
                searchValueString = p_Value.ToString();
            }
            EcSlaveEscReg.EnumEntry enumValue = p_enumValues
                                                .Where(x => x.Value == searchValueString)
                                                .FirstOrDefault();
            if (null != enumValue)
            {
                // Returns the position of the first choice whose Value text equals the search
                // text.
                return p_enumValues.IndexOf(enumValue);
            }
            return -1;
        }
    }

    /// <summary>
    /// 診断スレーブESC情報ビューモデルアイテムベース
    /// </summary>
    public class DiagSlaveEscRegViewModelItemBase : ViewModelBase
    {
        /// <summary>
        /// 値確定コマンド
        /// </summary>
        private RelayCommand n_updateCommand;
        /// <summary>
        /// 値確定コマンド
        /// </summary>
        public System.Windows.Input.ICommand UpdateCommand
        {
            get
            {
                // The command is created on first access and reused. Its can-execute check is
                // always true.
                return n_updateCommand
                    ?? (n_updateCommand = new RelayCommand(param => Update(), param => this.CanUpdate));
            }
        }
        /// <summary>
        /// 値確定コマンド実行可能判定
        /// </summary>
        /// <returns>実行可能な時はtrue</returns>
        public bool CanUpdate
        {
            get { return true; }
        }

        /// <summary>
        /// 値
        /// </summary>
        object n_value;
        /// <summary>
        /// 値
        /// </summary>
        public object Value
        {
            get
            {
                return n_value;
            }
            set
            {
                // This compares object references, so assigning a newly boxed copy of an equal
                // number still raises the change notification.
                if (n_value != value)
                {
                    n_value = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// 値(文字列)
        /// </summary>
        string n_valueAsString;
        /// <summary>
        /// 値(文字列)
        /// </summary>
        public string ValueAsString
        {
            get
            {
                return n_valueAsString;
            }
            set
            {
                // String comparison is by content, so an unchanged text raises no notification.
                if (n_valueAsString != value)
                {
                    n_valueAsString = value;
                    this.OnPropertyChanged("ValueAsString");
                }
            }
        }

        /// <summary>
        /// 値(書き込み用)
        /// </summary>
        protected object n_valueToWrite;
        /// <summary>
        /// 値(書き込み用)
        /// </summary>
        public object ValueToWrite
        {
            get
            {
                return n_valueToWrite;
            }
            set
            {
                // Reference comparison on boxed values, as with Value.
                if (n_valueToWrite != value)
                {
                    n_valueToWrite = value;
                    this.OnPropertyChanged("ValueToWrite");
                }
            }
        }

        /// <summary>
        /// 取りうる値のリスト
        /// </summary>
        public List<EcSlaveEscReg.EnumEntry> n_enumValues;
        /// <summary>
        /// 取りうる値のリスト
        /// </summary>
        public List<EcSlaveEscReg.EnumEntry> EnumValues
        {
            get
            {
                return n_enumValues;
            }
            set
            {
                // Only a different list instance raises the change notification.
                if (this.n_enumValues != value)
                {
                    this.n_enumValues = value;
                    this.OnPropertyChanged("EnumValues");
                }
            }
        }

        /// <summary>
        /// 名前
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// タイプ
        /// </summary>
        public String Type { get; set; }

        /// <summary>
        /// 親
        /// </summary>
        public DiagSlaveEscRegViewModel Parent { get; set; }

        /// <summary>
        /// 更新時の内部処理(継承先でオーバーライド)
        /// </summary>
        protected virtual void Update()
        {
        }
    }

    /// <summary>
    /// 診断スレーブESC情報ビューモデルサブアイテム
    /// </summary>
    public class DiagSlaveEscRegViewModelSubItem : DiagSlaveEscRegViewModelItemBase
    {
        /// <summary>
        /// ビット指定
        /// </summary>
        public string Bits { get; set; }

        /// <summary>
        /// 直接表示サブアイテム
        /// </summary>
        public EcSlaveEscReg.SubEntry SubItem { get; set; }

        /// <summary>
        /// 標準値変更要求
        /// </summary>
        protected override void Update()
        {
            // 書き込みが要求されている。
            String valueWrite = n_valueToWrite.ToString();
            // An int ValueToWrite on a sub-row with choices is taken as an index into the list. A
            // negative index, such as the -1 from a failed enum lookup, skips the write. Otherwise
            // the value's ToString text is written, so a null ValueToWrite throws at the line
            // above.
            if (EnumValues != null && n_valueToWrite is int)
            {
                // Enumの場合
                if ((int)n_valueToWrite < 0)
                {
                    return;
                }
                // The chosen entry's Value text is sent, e.g. a binary string for fields under a
                // byte.
                valueWrite = EnumValues[(int)n_valueToWrite].Value;
            }
            // The model sub-entry, not this view model, is passed, so WriteItemValue takes its
            // sub-field branch.
            Parent.WriteItemValue(this.SubItem, valueWrite);
        }
    }

    /// <summary>
    /// 診断スレーブESC情報ビューモデルアイテム
    /// </summary>
    public class DiagSlaveEscRegViewModelItem : DiagSlaveEscRegViewModelItemBase
    {
        /// <summary>
        /// インデックス
        /// </summary>
        public string Index { get; set; }

        /// <summary>
        /// サブアイテムリスト
        /// </summary>
        public ObservableCollection<DiagSlaveEscRegViewModelSubItem> SubItems { get; set; }

        /// <summary>
        /// 直接表示アイテム
        /// </summary>
        public EcSlaveEscReg.Entry Item { get; set; }

        /// <summary>
        /// 標準値変更要求
        /// </summary>
        protected override void Update()
        {
            // 書き込みが要求されている。
            String valueWrite = n_valueToWrite.ToString();
            // No negative-index check here. CreateItems gives rows null EnumValues, so this branch
            // applies only if a list is assigned later.
            if (EnumValues != null && n_valueToWrite is int)
            {
                // Enumの場合
                valueWrite = EnumValues[(int)n_valueToWrite].Value;
            }
            // Passing the Entry selects WriteItemValue's whole-register branch.
            Parent.WriteItemValue(this.Item, valueWrite);
        }
    }
}
