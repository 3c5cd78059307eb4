/*
 * Handles axis numbers, parameter index mapping (PIM) data and diagnosis-mode polling for the main
 * dialog view model. Static helpers convert a slave's PIM rows into the TPIM_DATA list passed on
 * when ENI data is entered, grouped by axis, and convert that list back into view rows. Four
 * instance checks walk TopSlaves against UsedAxisList or AxisIsEncorderList to find unassigned,
 * unusable, duplicated or encoder/resolver-mixed axis numbers; each gives a flag and a message
 * capped at eight entries. A BackgroundWorker loop polls the connection about every 100 ms, sets
 * change flags for the view, refreshes the active tab and closes the connection on the first
 * failure. A nested ToolBarViewModel holds three localized toolbar buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Threading;

using EcCore;
using EcResources;
using static EcResources.EcFuncs;
using EcEniEngine;
using EcViewModel.TreeVM;
using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;
using EcResources.Language;
using EcResources.LangItem;

namespace EcViewModel
{
    public partial class MainDialogViewModel : ViewModelBase
    {
        #region Private Field
        #region static filed 

        public static uint CMI_SLOT_NO = 0;

        public static string EC_APPLICATION_TITLE = "EtherCAT Configurator";

        /// <summary>
        /// フラグ。
        /// 
        /// 診断モードの場合に、定期リードを行うかどうか。
        /// </summary>
        public static bool iS_DIAGNOSIS_MODEON = false;

        /// <summary>
        /// 診断モード時の並行処理を行うためのワーカースレッド
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_worker = new System.ComponentModel.BackgroundWorker() { WorkerSupportsCancellation = true };
        /// <summary>
        /// Set when the DoWork loop ends through a break. It is static, so all instances share it,
        /// and auto-reset, so each Set releases a single waiter.
        /// </summary>
        private static AutoResetEvent m_evComplete = new AutoResetEvent(false);

        #endregion

        #endregion // Private Field

        #region Public Methods


        #region "PIM"
        /// <summary>
        /// PIM有りスレーブでEniデータ入力する際にEciにデータを受け渡すためのデータリストへの変換メソッド
        /// </summary>
        /// <param name="p_slave"></param>
        /// <param name="outPimData"></param>
        /// <returns></returns>
        public static bool convertPimDataList( SlaveViewModel p_slave, out List<TPIM_DATA> outPimData)
        {
            // Consecutive PIM rows with the same AxisOffset form one TPIM_DATA, whose axisNo is
            // the slave's AxisNo plus that offset. For offsets 0, 0, 1 on a slave with AxisNo 4,
            // the result holds axes 4 and 5. A later return to offset 0 would start a third entry
            // for axis 4, because only the previous row's offset is compared. A null mapping list
            // gives an empty result, and the method returns true in every case.
            List<TPIM_DATA> pimDataList = new List<TPIM_DATA>();

            SlaveViewModel slave = p_slave;

            if (slave.ParameterIndexMappingList != null)
            {
                //AxisNoが異なると1つのPimData(EciLib)にデータを整形する
                //最初はAxisNoが0から
                UInt16 checkAxisNo = 0;
                // firstFlag means no group is open yet, so the first row always starts one, even
                // when its offset equals the initial checkAxisNo of 0.
                bool firstFlag = true;
                TPIM_DATA pimData = new TPIM_DATA();
                List<TPIM_MAPPING_DATA> mapDatas = null;

                UInt16 mcounter = 0;

                foreach (PamameterIndexMappingItem pim in slave.ParameterIndexMappingList)
                {
                    //対象オフセットの算出
                    UInt16 offset = pim.AxisOffset;

                    if (firstFlag == true || checkAxisNo != offset)
                    {
                        //二回目以降のループの際。前ループで準備したpimData(EciLib)にmapDatsデータを入れる
                        if (firstFlag == false)
                        {
                            // The finished group of the previous axis is stored before pimData and
                            // mapDatas are replaced.
                            pimData.mappingDatas = mapDatas;
                            pimDataList.Add(pimData);
                        }
                        //新しいAxisNoのPIMなので、pimDataとmapDatasを準備しなおす。
                        pimData = new TPIM_DATA();
                        mapDatas = new List<TPIM_MAPPING_DATA>();
                        pimData.axisNo = (UInt16)(slave.AxisNo + pim.AxisOffset);
                        // Every group copies the same vendor, product and revision from the slave;
                        // only axisNo differs.
                        pimData.vendorId = slave.Slave.VendorId;
                        pimData.productCode = slave.Slave.ProductCode;
                        pimData.revisionNo = slave.Slave.RevisionNo;

                        firstFlag = false;
                    }
                    //オフセットの保存
                    checkAxisNo = offset;

                    //PIMマッピングのデータを準備
                    TPIM_MAPPING_DATA mapData = new TPIM_MAPPING_DATA();
                    mapData.name = pim.Name;
                    mapData.sourceIndex = pim.SourceIndex;
                    mapData.sourceSubIndex = pim.SourceSubIndex;
                    mapData.sourceUseBitPosition = pim.SourceUseBitPosition;
                    mapData.destinationIndex = pim.DestinationIndex;
                    mapData.destinationSubIndex = pim.DestinationSubIndex;
                    mapData.destinationUseBitPosition = pim.DestinationUseBitPosition;
                    mapData.byteLength = pim.ByteLength;
                    mapData.dataType = pim.DataType;
                    mapData.pdoSdoFlag = pim.PdoSdoFlag;
                    mapData.readWriteFlag = pim.ReadWriteFlag;
                    mapData.mappingFlag = pim.MappingFlag;
                    mapData.fixedValue = pim.FixedValue;
                    mapData.isEnableWhenEncorder = pim.IsEnableWhenEncorder;

                    // Rows flagged PMF_NA are left out of the mapping data but still count toward
                    // mcounter, so the last group is closed even when the final row is skipped.
                    if (pim.MappingFlag != PIM_MappingFlag.PMF_NA)
                    {
                        mapDatas.Add(mapData);
                    }

                    //ループ終端時にPimMapDatasを軸データに保存しPimDataリストに格納
                    mcounter = (UInt16)(++mcounter);
                    // The loop has no later offset change that would close the final group, so it
                    // is stored here after the last row; with three rows this fires when mcounter
                    // reaches 3.
                    if (mcounter >= slave.ParameterIndexMappingList.Count)
                    {
                        pimData.mappingDatas = mapDatas;
                        pimDataList.Add(pimData);
                    }
                }
            }

            outPimData = pimDataList;

            return true;
        }

        /// <summary>
        /// Pimデータ(EciLib->ViewModel)の変換メソッド　(Viewにデータを表示させるために)
        /// </summary>
        /// <param name="p_slave"></param>
        /// <param name="p_PimData"></param>
        /// <param name="outParameterIndexMappingList"></param>
        public static bool ConvertPimVMItemList( SlaveViewModel p_slave, List<TPIM_DATA> p_PimData, out ObservableCollection<PamameterIndexMappingItem> outParameterIndexMappingList)
        {
            // Rebuilds slave.ParameterIndexMappingList from the TPIM_DATA entries whose axisNo
            // equals AxisNo, AxisNo+1 and so on, for ConnectedAxesCount axes, adding display
            // strings from SettingPimDialogViewModel. The list is replaced only when AxisNo is
            // above 0 and an entry for the first axis exists; otherwise the existing list is
            // returned unchanged. Any exception gives a null list and false.
            try
            {
                SlaveViewModel slave = p_slave;
                if (slave.AxisNo > 0)
                {
                    // Query :軸番号 , オフセットで検索
                    TPIM_DATA query = p_PimData.FirstOrDefault(x => x.axisNo == (UInt16)slave.AxisNo);

                    // The code takes an axisNo of 0 as meaning no PIM data was found for this
                    // slave.
                    if (query.axisNo > 0)
                    {
                        // A ConnectedAxesCount of 0 or less runs no iterations and leaves an empty
                        // list.
                        int connectAxis = slave.ConnectedAxesCount;

                        slave.ParameterIndexMappingList = new ObservableCollection<PamameterIndexMappingItem>();

                        // Offset 0 reuses the lookup above, and each further axis looks up AxisNo
                        // plus its offset; for example, AxisNo 3 with two axes reads entries 3 and
                        // 4.
                        for (UInt16 loopConnectAxis = 0; loopConnectAxis < connectAxis; loopConnectAxis++)
                        {
                            // Query : 軸番号 , オフセットで検索
                            if (loopConnectAxis > 0)
                            {
                                // 接続軸数に応じて
                                query = p_PimData.FirstOrDefault(x => x.axisNo == (UInt16)(slave.AxisNo + loopConnectAxis));
                            }

                            // An axis without mapping data adds no rows but does not stop the
                            // remaining axes.
                            if (query.mappingDatas == null)
                            {
                                continue;
                            }

                            // 複数軸スレーブのSearch結果を収める。
                            foreach (TPIM_MAPPING_DATA mappingData in query.mappingDatas)
                            {
                                PamameterIndexMappingItem pim = new PamameterIndexMappingItem();

                                // ECL852 対策
                                pim.AxisOffset = loopConnectAxis;                  // AxisOffset
                                // AxisOffset is the loop index, the inverse of convertPimDataList,
                                // which adds the offset to AxisNo. Every row copies the slave's
                                // IsEncorder.
                                pim.IsEncorder = slave.IsEncorder;
                                pim.Name = mappingData.name;                      // Name
                                pim.IsEnableWhenEncorder = mappingData.isEnableWhenEncorder;
                                pim.ByteLength = mappingData.byteLength;            // ByteLength
                                pim.DataType = mappingData.dataType;              // DataType
                                pim.DataTypeAsString = SettingPimDialogViewModel.convPimDataTypeAsString(mappingData.dataType);     // DataTypeString
                                pim.PdoSdoAsString = SettingPimDialogViewModel.convPdoSdoFlagAsString(mappingData.pdoSdoFlag); // Pdo/SdoString
                                pim.PdoSdoFlag = mappingData.pdoSdoFlag;          // Pdo/Sdo
                                pim.ReadWriteAsString = SettingPimDialogViewModel.convEnumReadWriteFlagAsString(mappingData.readWriteFlag); // ReadWriteString
                                pim.ReadWriteFlag = mappingData.readWriteFlag;    // ReadWrite
                                pim.SourceIndex = mappingData.sourceIndex;        // SourceIndex
                                pim.SourceSubIndex = mappingData.sourceSubIndex;  // SourceSubIndex
                                pim.SourceUseBitPosition = mappingData.sourceUseBitPosition; // SourceBitPosition
                                pim.MappingFlag = mappingData.mappingFlag;        // MappingFlag
                                pim.DestinationIndex = mappingData.destinationIndex; // DestinationIndex
                                pim.DestinationSubIndex = mappingData.destinationSubIndex; // DestinationSubIndex
                                pim.DestinationUseBitPosition = mappingData.destinationUseBitPosition; // DestinationBitPosition
                                pim.FixedValue = mappingData.fixedValue;          // FixedValue
                                slave.ParameterIndexMappingList.Add(pim);
                            }
                        }
                    }
                }
                // When no list was rebuilt, this returns whatever list the slave already had,
                // which may be null.
                outParameterIndexMappingList = slave.ParameterIndexMappingList;

                return true;

            }
            catch (Exception)
            {
                outParameterIndexMappingList = null;
                return false;
            }
        }
        #endregion

        #region "Initialize Advance"

        /// <summary>
        /// Revチェック列の初期化
        /// </summary>
        public void InitAllRevCheck()
        {
            //マスタ用のRevチャックの初期化
            //Advancedタブ用のViewModelを取得
            CfgGeneralExpertViewModel mAdvancedItemVM = (CfgGeneralExpertViewModel)TopMaster.ViewModels["Advanced"];
            // The master's Advanced tab is reset first, then the Advanced tab of each top slave
            // whose view model is not null.
            mAdvancedItemVM.InitRevCheck();

            // スレーブ用のRevチェック初期化。
            if (TopSlaves.Count > 0)
            {
                for (int slaveIndex = 0; slaveIndex < TopSlaves.Count; slaveIndex++)
                {
                    CfgGeneralExpertViewModel slaveAdvancedItemVM = (CfgGeneralExpertViewModel)(TopSlaves[slaveIndex] as SlaveViewModel).ViewModels["Advanced"];
                    if(null != slaveAdvancedItemVM)
                    {
                        slaveAdvancedItemVM.InitRevCheck();
                    }
                }
            }
        }

        /// <summary>
        /// スレーブを登録する際に使えるAxisNoを設定済のスレーブのAxisNoから取得するメソッド
        /// </summary>
        /// <param name="slave"></param>
        public void SetEmptyAxisNoToSlave(SlaveViewModel slave)
        {
            //スレーブの持つ予約済のAxisNoをリストに格納
            List<int> reservedAxisNoList = new List<int>();
            // Only each slave's first axis number counts as reserved here, not the further axes of
            // multi-axis slaves. The first free entry in UsedAxisList order, or 0 when none is
            // free, is written to the slave.
            for (int index = 0; index < TopSlaves.Count; index++)
            {
                int axisNo = (TopSlaves[index] as SlaveViewModel).AxisNo;
                if (axisNo > 0)
                {
                    reservedAxisNoList.Add(axisNo);
                }
            }
            //使える軸を取得
            slave.AxisNo = GetEmptyAxisNo(reservedAxisNoList);
        }

        /// <summary>
        ///ESMから取得した軸リストとスレーブの軸予約状況との比較
        ///使えるAxisNoを返す
        /// </summary>
        private int GetEmptyAxisNo(List<int> reservedAxisNoList)
        {
            // Returns the first UsedAxisList entry that is not in the reserved list, or 0 when all
            // are taken or the list is empty. For example, UsedAxisList 1, 2, 3 with 1 and 3
            // reserved gives 2.
            int emptyAxisNo = 0;
            //UsedAxisList(順番に並べ済)に対して
            for (int axistCounter = 0; axistCounter < UsedAxisList.Count; axistCounter++)
            {
                int mAxisNo = UsedAxisList[axistCounter];
                if (!reservedAxisNoList.Contains(mAxisNo))
                {
                    emptyAxisNo = mAxisNo;
                    break;
                }
            }
            return emptyAxisNo;
        }

        #endregion


        #region "AssignedAxisCheck"

        /// <summary>
        /// 軸番号未割当状態のチェック
        /// EniOperationで利用する。
        /// 
        /// 各スレーブのAxisNoを取得し、全部の接続軸数に未設定(0以下)の軸がないかどうかチェックする
        /// </summary>
        /// <param name="p_ExistNoAssingNo">軸未割当のスレーブが存在するか。 true:存在する,false:しない</param>
        /// <param name="p_noAssingedAxisNumbers">エラー文章に利用する。軸未割当状態の軸のリスト</param>
        /// <returns>チェック成功、失敗</returns>
        public bool CheckExistNoAssingAxisNo(out bool p_ExistNoAssingNo, out string p_noAssingedAxisNumbers)
        {
            // Every axis of every slave with AxisNo above 0 counts as reserved, that is, AxisNo up
            // to AxisNo+ConnectedAxesCount-1. Each UsedAxisList number up to 100 outside that set
            // is reported. For UsedAxisList 1 to 4 and one slave at AxisNo 2 with two axes, axes 1
            // and 4 are unassigned. The method always returns true; the result is in the out
            // values.
            p_ExistNoAssingNo = false;
            p_noAssingedAxisNumbers = string.Empty;

            //使用軸リスト
            List<int> reservedAxisNoList = new List<int>();
            //未使用軸リスト
            List<UInt16> noAssingedAxisList = new List<UInt16>();

            {
                int nodeAxisNo = 0;

                //全てのスレーブの設定軸番号を取得
                for (int index = 0; index < TopSlaves.Count; index++)
                {//スレーブの全軸ループ
                    SlaveViewModel slvm = TopSlaves[index] as SlaveViewModel;
                    nodeAxisNo = slvm.AxisNo;
                    if (nodeAxisNo > 0)
                    {//使われてる軸ならば軸番リストに記録する
                        reservedAxisNoList.Add(nodeAxisNo);
                        // A slave at AxisNo 10 with three axes reserves 10, 11 and 12; a slave
                        // with one axis reserves only its AxisNo.
                        for (UInt16 slaveCounter = 1; slaveCounter < slvm.ConnectedAxesCount; slaveCounter++)
                        {//複数軸ならば連番で記録する
                            reservedAxisNoList.Add(nodeAxisNo + slaveCounter);
                        }
                    }
                }
            }

            //使われていない軸を収集する
            foreach (int usedAxisCount in UsedAxisList)
            {
                // Numbers above 100 are never reported as unassigned.
                if (usedAxisCount <= 100)
                {//使われてない軸番かつ、100番以下ならば
                    if (!reservedAxisNoList.Contains(usedAxisCount))
                    {
                        noAssingedAxisList.Add((UInt16)usedAxisCount);
                    }
                }
            }
            // The flag is set whenever any axis is unassigned, however many lines the message
            // shows.
            if (noAssingedAxisList.Count > 0)
            {// AssignFaildな軸番がある

                p_ExistNoAssingNo = true;

                if (noAssingedAxisList.Count > 0)
                {
                    // The text is a localized header with the count, followed by one line per
                    // axis; each line ends in a carriage return.
                    p_noAssingedAxisNumbers += string.Format("{0} [Count {1}]:\r", LangMan[EcLanguageID.IE_AXIS_NO_ASSIGNED].Text, noAssingedAxisList.Count);
                    for (int counter = 0; counter < noAssingedAxisList.Count; counter++)
                    {
                        p_noAssingedAxisNumbers += string.Format("  {0}\r", string.Format(LangMan[EcLanguageID.IE_AXIS_NO_ASSIGNED_DETAIL].Text, noAssingedAxisList[counter]));
                        // Listing stops after eight lines (counter 7) and adds "and more..." only
                        // when further entries remain. With exactly eight entries, all are shown
                        // with no suffix.
                        if (counter >= 7 && counter < noAssingedAxisList.Count - 1) //書き出し数制限＆表示出来る限界
                        {
                            p_noAssingedAxisNumbers += string.Format("and more...\r");
                            break;
                        }
                    }
                }
                
            }
            else
            {
                p_ExistNoAssingNo = false;
            }

            return true;
        }




        #endregion

        #region "AssignedNoUseAxisCheck"

        /// <summary>
        /// Finds multi-axis slaves whose further axes, AxisNo+1 up to AxisNo+ConnectedAxesCount-1,
        /// are missing from UsedAxisList; the first axis itself is not checked. Each missing number
        /// goes into the list, and the slave's name with all its axis numbers goes into the message
        /// once. For a slave at AxisNo 5 with three axes and a UsedAxisList without 7, the list is
        /// 7 and the message names the slave with axes 5, 6 and 7. Always returns true.
        /// </summary>
        public bool CheckExistAssignNoUseAxisNoForMultiAxesSlave(out bool p_ExistAssingNoUseAxisNo, out List<UInt16> p_assingNoUseAxisNoList, out string p_assignedNoUseAxisSlaves) 
        {

            p_assingNoUseAxisNoList = new List<UInt16>();
            p_assignedNoUseAxisSlaves = string.Empty;
            List<String> assingedNoUseAxisSlaveNames = new List<String>();

            p_ExistAssingNoUseAxisNo = false;

            for (int index = 0; index < TopSlaves.Count; index++)
            {//スレーブの全軸ループ
                SlaveViewModel slvm = TopSlaves[index] as SlaveViewModel;
                int nodeAxisNo = slvm.AxisNo;
                if (nodeAxisNo > 0)
                {//使われてる軸ならば軸番リストに記録する
                    // Runs only for slaves with more than one axis, starting at the second axis.
                    for (UInt16 slaveCounter = 1; slaveCounter < slvm.ConnectedAxesCount; slaveCounter++)
                    {
                        if (!UsedAxisList.Contains(nodeAxisNo + slaveCounter))
                        {
                            p_assingNoUseAxisNoList.Add((UInt16)(nodeAxisNo + slaveCounter));
                            p_ExistAssingNoUseAxisNo = true;
                            String slaveName = String.Empty;
                            slaveName = slvm.DisplayName;
                            if (slvm.ConnectedAxesCount > 1)
                            {
                                slaveName += "\r";
                                slaveName += "    " + LangMan[EcLanguageID.IE_AXIS_NUMBERS].Text + "[";
                                // Builds "[a,b,c]" from each axis number in the localized detail
                                // format; the Substring then drops the trailing comma.
                                for (int ii = 0; ii < slvm.ConnectedAxesCount; ii++)
                                {
                                    slaveName += string.Format(LangMan[EcLanguageID.IE_AXIS_NO_ASSIGNED_DETAIL].Text, slvm.AxisNo + ii) + ",";
                                }
                                slaveName = slaveName.Substring(0, slaveName.Length - 1);
                                slaveName += "]";
                            }
                            // One slave can miss several axes, so its name is added only once.
                            if (!assingedNoUseAxisSlaveNames.Contains(slaveName))
                            {
                                assingedNoUseAxisSlaveNames.Add(slaveName);
                            }
                        }
                    }
                }
            }

            // Same message layout and eight-line cap as the unassigned-axis check.
            if (assingedNoUseAxisSlaveNames.Count > 0)
            {
                if (assingedNoUseAxisSlaveNames.Count > 0)
                {
                    p_assignedNoUseAxisSlaves += string.Format("{0} [Count {1}]:\r", LangMan[EcLanguageID.IE_SLAVE_AXES_NUM_ERROR_USE_NO].Text, assingedNoUseAxisSlaveNames.Count);
                    for (int counter = 0; counter < assingedNoUseAxisSlaveNames.Count; counter++)
                    {
                        p_assignedNoUseAxisSlaves += string.Format("  {0}\r", assingedNoUseAxisSlaveNames[counter]);
                        if (counter >= 7 && counter < assingedNoUseAxisSlaveNames.Count - 1) //書き出し数制限＆表示出来る限界
                        {
                            p_assignedNoUseAxisSlaves += string.Format("and more...\r");
                            break;
                        }
                    }
                }
            }
            return true;
        }


        #endregion

        #region "AssignedAxisDuplicateCheck"

        /// <summary>
        /// 軸番号重複状態のチェック
        /// EniOperationで利用する。
        /// 
        /// 各スレーブのAxisNoを取得し、重複している軸がないかどうかチェックする。
        /// 複数軸スレーブの場合の接続軸数間の重複や、次以降のスレーブとの重複をチェックする。
        /// </summary>
        /// <param name="p_ExistDuplicateUsedAxisNo">Eni記載可能な軸番号(1～100)のスレーブで軸番号重複が存在するか。true:存在する,false:しない</param>
        /// <param name="p_duplicateAxisNolist">(参照の場合は利用しない) 軸番号重複が発生している軸番号のリスト</param>
        /// <param name="p_duplicateAxisNoSlaves">エラー文章に利用する。軸番号重複が発生しているスレーブ名のリスト</param>
        /// <returns>チェック成功、失敗</returns>
        public bool CheckExistDuplicateUsedAxisNo(out bool p_ExistDuplicateUsedAxisNo, out List<UInt16> p_duplicateAxisNolist, out string p_duplicateAxisNoSlaves)
        {
            // Slaves are walked in TopSlaves order, and every axis each one covers is checked
            // against the axes seen so far. The first claim to a number wins, and only later
            // slaves are reported. With slave A at AxisNo 3 with two axes (3, 4) and slave B at
            // AxisNo 4, axis 4 is listed and only B's name appears. Each repeat adds an entry to
            // the number list, so a number can appear more than once. Always returns true.
            p_duplicateAxisNolist = new List<UInt16>();
            p_duplicateAxisNoSlaves = string.Empty;

            //使われている軸一覧
            List<UInt16> usedAxisList = new List<UInt16>();
            //重複スレーブ一覧
            List<String> duplicateAxisSlaves = new List<String>();

            //全てのスレーブの軸番を取得して使われている軸一覧を作成する
            {
                //全てのスレーブの軸番を取得して使われている軸一覧を作成する
                for (int index = 0; index < TopSlaves.Count; index++)
                {//スレーブの全軸ループ
                    SlaveViewModel slvm = TopSlaves[index] as SlaveViewModel;
                    UInt16 nodeAxisNo = (UInt16)slvm.AxisNo;
                    if (nodeAxisNo > 0)
                    {//使われてる軸ならば


                        if (usedAxisList.Contains(nodeAxisNo))
                        {//既記録なら重複軸

                            p_duplicateAxisNolist.Add(nodeAxisNo);
                            String slaveName = String.Empty;
                            slaveName = slvm.DisplayName;
                            if (slvm.ConnectedAxesCount > 1)
                            {
                                slaveName += "\r";
                                slaveName += "    " + LangMan[EcLanguageID.IE_AXIS_NUMBERS].Text + "[";
                                for (int ii = 0; ii < slvm.ConnectedAxesCount; ii++)
                                {
                                    slaveName += string.Format(LangMan[EcLanguageID.IE_AXIS_NO_ASSIGNED_DETAIL].Text, slvm.AxisNo + ii) + ",";
                                }
                                slaveName = slaveName.Substring(0, slaveName.Length - 1);
                                slaveName += "]";
                            }
                            if (!duplicateAxisSlaves.Contains(slaveName))
                            {
                                duplicateAxisSlaves.Add(slaveName);
                            }
                        }
                        else
                        {
                            // Only first claims are recorded, so a number already reported is not
                            // added again, and a third claim to it is still caught.
                            usedAxisList.Add(nodeAxisNo);
                        }

                        for (UInt16 slaveCounter = 1; slaveCounter < slvm.ConnectedAxesCount; slaveCounter++)
                        {//複数軸ならば連番で記録する

                            // Further axes of a multi-axis slave are checked the same way, so an
                            // overlap of a slave's range with an earlier slave's axis is found
                            // too.
                            if (usedAxisList.Contains((UInt16)(nodeAxisNo + slaveCounter)))
                            {//既記録なら重複軸
                                p_duplicateAxisNolist.Add((UInt16)(nodeAxisNo + slaveCounter));

                                String slaveName = String.Empty;
                                slaveName = slvm.DisplayName;
                                if (slvm.ConnectedAxesCount > 1)
                                {
                                    slaveName += "\r";
                                    slaveName += "    " + LangMan[EcLanguageID.IE_AXIS_NUMBERS].Text + "[";
                                    for (int ii = 0; ii < slvm.ConnectedAxesCount; ii++)
                                    {
                                        slaveName += string.Format(LangMan[EcLanguageID.IE_AXIS_NO_ASSIGNED_DETAIL].Text, slvm.AxisNo + ii) + ",";
                                    }
                                    slaveName = slaveName.Substring(0, slaveName.Length - 1);
                                    slaveName += "]";
                                }
                                if (!duplicateAxisSlaves.Contains(slaveName))
                                {
                                    duplicateAxisSlaves.Add(slaveName);
                                }
                            }
                            else
                            {
                                usedAxisList.Add((UInt16)(nodeAxisNo + slaveCounter));
                            }
                        }
                    }
                }
            }

            //重複した軸の検出
            {
                if (p_duplicateAxisNolist.Count > 0)
                {
                    // The flag depends on the number list. The message uses the same layout and
                    // eight-line cap as the unassigned check and lists the slave names.
                    p_ExistDuplicateUsedAxisNo = true;
                    if(duplicateAxisSlaves.Count > 0)
                    {
                        p_duplicateAxisNoSlaves += string.Format("{0} [Count {1}]:\r", LangMan[EcLanguageID.IE_SLAVE_AXES_NUM_DUPLICATION_AXIS_NO].Text, duplicateAxisSlaves.Count);
                        for (int counter = 0; counter < duplicateAxisSlaves.Count; counter++)
                        {
                            p_duplicateAxisNoSlaves += string.Format("  {0}\r", duplicateAxisSlaves[counter]);
                            if (counter >= 7 && counter < duplicateAxisSlaves.Count - 1) //書き出し数制限＆表示出来る限界
                            {
                                p_duplicateAxisNoSlaves += string.Format("and more...\r");
                                break;
                            }
                        }
                    }
                }
                else
                {
                    p_ExistDuplicateUsedAxisNo = false;
                }
            }
            return true;
        }
        #endregion

        #region "AssignedAxisTypeCheck"
        /// <summary>
        /// EncorderとResolverの混在する複数軸スレーブの
        /// チェック
        /// </summary>
        /// <param name="p_existMismatch"></param>
        /// <param name="p_axisTypeMismatchAxisNolist"></param>
        /// <param name="p_mismatchAxisTypeSlaves"></param>
        /// <returns></returns>
        public bool CheckExistMismatchAxisTypeForMultiAxesSlave(out bool p_existMismatch, out List<UInt16> p_axisTypeMismatchAxisNolist, out string p_mismatchAxisTypeSlaves)
        {
            // For each slave with AxisNo above 0 and more than one axis, compares the encoder flag
            // of its first axis in AxisIsEncorderList with the flag of each further axis. A slave
            // is reported once, by its first AxisNo, at its first mismatch.
            p_existMismatch = false;
            p_axisTypeMismatchAxisNolist = new List<UInt16>();
            p_mismatchAxisTypeSlaves = string.Empty;

            List<String> mismatchAxisTypeAxisSlaveNames = new List<String>();

            // Without axis kind data, nothing is checked and the outputs stay empty with no
            // mismatch.
            if (AxisIsEncorderList == null)
            {//AxisKindDataを取得していない場合
                return true;
            }

            for (int index = 0; index < TopSlaves.Count; index++)
            {//スレーブの全軸ループ
                SlaveViewModel slvm = TopSlaves[index] as SlaveViewModel;

                if((UInt16)slvm.AxisNo > 0 && slvm.ConnectedAxesCount > 1)
                {//使われている軸で、複数軸の場合
                    bool isEnc = false;
                    {
                        TAxisKindData axisData = AxisIsEncorderList.FirstOrDefault(x => x.axisNo == slvm.AxisNo);

                        // An axis missing from AxisIsEncorderList, seen as axisNo 0, counts as not
                        // an encoder.
                        if (axisData.axisNo == 0)
                        {//検出できなかったら非エンコーダ扱いにする
                            isEnc = false;
                        }
                        else
                        {
                            isEnc = axisData.isEncorder;
                        }
                    }
                    // isEnc from the first axis stays the reference for every further axis.
                    for (UInt16 loopConnectAxis = 1; loopConnectAxis < slvm.ConnectedAxesCount; loopConnectAxis++)
                    {

                        TAxisKindData axisData = AxisIsEncorderList.FirstOrDefault(x => x.axisNo == slvm.AxisNo + loopConnectAxis);
                        //AxisKindList から該当軸の情報がなかった場合

                        if (axisData.axisNo == 0)
                        {
                            // A missing further axis is a mismatch only when the first axis is an
                            // encoder; otherwise that axis is skipped. For example, AxisNo 1 with
                            // two axes, where axis 1 is marked as an encoder and axis 2 is absent,
                            // reports axis 1.
                            if (isEnc == true) //エンコーダ取得済みの場合
                            {
                                p_axisTypeMismatchAxisNolist.Add((UInt16)slvm.AxisNo);
                                p_existMismatch = true;
                                String slaveName = String.Empty;
                                slaveName = slvm.DisplayName;
                                if (slvm.ConnectedAxesCount > 1)
                                {
                                    slaveName += "\r";
                                    slaveName += "    " + LangMan[EcLanguageID.IE_AXIS_NUMBERS].Text + "[";
                                    for (int ii = 0; ii < slvm.ConnectedAxesCount; ii++)
                                    {
                                        slaveName += string.Format(LangMan[EcLanguageID.IE_AXIS_NO_ASSIGNED_DETAIL].Text, slvm.AxisNo + ii) + ",";
                                    }
                                    slaveName = slaveName.Substring(0, slaveName.Length - 1);
                                    slaveName += "]";
                                }
                                if (!mismatchAxisTypeAxisSlaveNames.Contains(slaveName))
                                {
                                    mismatchAxisTypeAxisSlaveNames.Add(slaveName);
                                }
                                break;
                            }
                            continue;
                        }
                        //AxisKindList の情報 とRomジャンパーのピンをコネクタの情報source の混在をチェック
                        if (isEnc != axisData.isEncorder)
                        {
                            // A known further axis whose flag differs from the first axis's is a
                            // mismatch, e.g. axis 1 is an encoder and axis 2 is not.
                            p_axisTypeMismatchAxisNolist.Add((UInt16)slvm.AxisNo);
                            p_existMismatch = true;
                            String slaveName = String.Empty;
                            slaveName = slvm.DisplayName;
                            if (slvm.ConnectedAxesCount > 1)
                            {
                                slaveName += "\r";
                                slaveName += "    " + LangMan[EcLanguageID.IE_AXIS_NUMBERS].Text + "[";
                                for (int ii = 0; ii < slvm.ConnectedAxesCount; ii++)
                                {
                                    slaveName += string.Format(LangMan[EcLanguageID.IE_AXIS_NO_ASSIGNED_DETAIL].Text, slvm.AxisNo + ii) + ",";
                                }
                                slaveName = slaveName.Substring(0, slaveName.Length - 1);
                                slaveName += "]";
                            }
                            if (!mismatchAxisTypeAxisSlaveNames.Contains(slaveName))
                            {
                                mismatchAxisTypeAxisSlaveNames.Add(slaveName);
                            }
                            break;
                        }
                    }
                }
            }

            if (p_axisTypeMismatchAxisNolist.Count > 0)
            {
                if (mismatchAxisTypeAxisSlaveNames.Count > 0)
                {
                    // Same layout and eight-line cap, under the resolver-mismatch header.
                    p_mismatchAxisTypeSlaves += string.Format("{0} [Count {1}]:\r", LangMan[EcLanguageID.IE_SLAVE_AXES_NUMBERS_ERROR_MATCH_RESOLER].Text, mismatchAxisTypeAxisSlaveNames.Count);
                    for (int counter = 0; counter < mismatchAxisTypeAxisSlaveNames.Count; counter++)
                    {
                        p_mismatchAxisTypeSlaves += string.Format("  {0}\r", mismatchAxisTypeAxisSlaveNames[counter]);
                        if (counter >= 7 && counter < mismatchAxisTypeAxisSlaveNames.Count - 1) //書き出し数制限＆表示出来る限界
                        {
                            p_mismatchAxisTypeSlaves += string.Format("and more...\r");
                            break;
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        #region "Out New Slave Name"
        /// <summary>
        /// スレーブ名の生成。
        /// 現在設定しているスレーブ名を自動生成するメソッド 
        /// </summary>
        /// <param name="reservedNames">使われているスレーブ名のリスト</param>
        /// <param name="reservedAddresses">使われている物理アドレスのリスト</param>
        /// <param name="slave">設定中のスレーブ</param>
        public static void OutNewSlaveName(List<string> reservedNames, List<uint> reservedAddresses, ref EcSlave slave)
        {
            // Picks the first gap in the numbers used in names of the form Slave_NNN [type] and
            // the first gap in the used addresses, each counting from 1. It then writes Name as
            // Slave_ with the number, a space and the type in brackets, and sets Address. Used
            // numbers 1, 2, 4 give 3; 1, 2, 3 give 4; an empty list or 2, 3 gives 1.
            int nodeNo = 0;
            int nodeNoOrg = 0;
            string nodeAddress = string.Empty;

            List<string> reservedNamesList = reservedNames;
            List<int> nodeList = new List<int>();

            List<uint> nodeAddressList = reservedAddresses;
            uint nodeVal = 0;
            uint nodeValOrg = 0;

            //スレーブ名 Slave_???? から最小未使用の????を探す

            //使用中の「????」部分を昇順に格納する
            for (int counter = 0; counter < reservedNamesList.Count; counter++)
            {
                string name = reservedNamesList[counter];

                //Slave_*** 部分を摘出する
                //先頭から取得
                int indexStr = name.IndexOf("_") + 1;
                //割合
                int lengthStr = name.IndexOf(" [") - indexStr;

                // The number is the text between the first "_" and " [". A name without " [", or
                // with a part that is not a number, is ignored; "Slave_012 [X]" yields 12.
                int nodeInt = 0;
                if (lengthStr > 0 && int.TryParse(name.Substring(indexStr, lengthStr), out nodeInt))
                {
                    nodeList.Add(nodeInt);
                }
            }
            nodeList.Sort();//並び替え
            // reservedAddresses is sorted in place, so the caller's list is reordered.
            nodeAddressList.Sort();//並び替え

            //最小空きを探す
            nodeAddress = string.Empty;
            nodeNo = 0;
            nodeNoOrg = 0;
            nodeVal = 0;
            nodeValOrg = 0;
            int nodeOut = 0;
            uint nodeAddressOut = 0;
            for (int index = 0; index < nodeList.Count; index++)
            {
                nodeNo = nodeList[index];
                // The first number more than one above its predecessor marks a gap just after the
                // predecessor. Starting from 0 lets 1 be found when the smallest used number is
                // higher.
                if (nodeNo > nodeNoOrg + 1)
                {//直前の番号と整数差が１でない場合
                    nodeOut = nodeNoOrg + 1;
                    break;
                }
                nodeNoOrg = nodeNo;
            }
            // No gap was found, so this takes one past the largest number, or 1 for an empty list.
            if (nodeOut == 0)
            {
                nodeOut = nodeNoOrg + 1;//１増やした番号名にする
            }
            // Addresses use the same gap search; used addresses 1, 2, 5 give 3, and an empty list
            // gives 1.
            for (int index = 0; index < nodeAddressList.Count; index++)
            {
                nodeVal = nodeAddressList[index];
                if (nodeVal > nodeValOrg + 1)
                {//直前の番号と整数差が１でない場合
                    nodeAddressOut = nodeValOrg + 1;
                    break;
                }
                nodeValOrg = nodeVal;
            }
            if (nodeAddressOut == 0)
            {
                nodeAddressOut = nodeValOrg + 1;//１増やした番号名にする
            }
            // ToString("000") pads to at least three digits, so 7 becomes 007 and 1234 stays 1234.
            slave.Name = string.Format("Slave_{0} [{1}]", nodeOut.ToString("000"), slave.Type);
            slave.Address = nodeAddressOut;
        }

        #endregion
        #region ES-Enviroment WorkerThread
        /// <summary>
        /// ワーカースレッドの開始処理
        /// </summary>
        public void BackgroundWorkerStart()
        {
            // A running worker is asked to cancel first, and messages are pumped with
            // Application.DoEvents until it stops. This keeps the UI responsive while the old loop
            // ends before a new one starts. The new worker gets this view model as its argument,
            // but its DoWork handler reads state through the fields.
            System.ComponentModel.BackgroundWorker oldWorker = m_worker;
            //以前にワーカースレッドが動作している場合はそのワーカースレッドの終了を待つ
            if (oldWorker != null)
            {
                // CancelAsync only sets CancellationPending, so this wait lasts until the DoWork
                // loop reaches its next check.
                oldWorker.CancelAsync();
                while (oldWorker.IsBusy)
                {
                    Application.DoEvents();
                }
            }

            m_worker = new BackgroundWorker();
            m_worker.WorkerReportsProgress = true;
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += new DoWorkEventHandler(m_worker_DoWork);

            // RunWorkerAsync runs m_worker_DoWork on a thread-pool thread and returns at once.
            m_worker.RunWorkerAsync(this);
        }
        /// <summary>
        /// ワーカースレッドの終了処理
        /// </summary>
        public void BackgroundWorkerEnd()
        {
            // Requests cancellation and pumps messages until DoWork has returned, which happens at
            // its next cancellation check. It then clears m_worker, so a later start finds no old
            // worker.
            System.ComponentModel.BackgroundWorker worker = m_worker;
            if (worker != null)
            {
                worker.Dispose(); 
                worker.CancelAsync(); // ワーカーを停止します
                while (worker.IsBusy)
                {
                    Application.DoEvents();
                }
            }

            m_worker = null;
        }
        /// <summary>
        /// ワーカースレッドで処理する内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // 処理メッセージ
            string actF_MESSAGE = string.Empty; 

            // 成功：ＤｏＷｏｒｋ１回の処理が終わったら次の処理には行かないので
            for(; ; )
            {
                //ワーカースレッドがキャンセル待ちかメインスレッドがDisposeしたら
                if (m_worker.CancellationPending || m_worker.CancellationPending)
                {
                    // Cancellation is checked at the start and again between the steps below, so a
                    // stop request is honored before the next call to the connection.
                    break;
                }

                // Each pass runs the handshake, a read of two UM word ranges, the ESM status query
                // and a refresh of the active tab, in that order, then sleeps 100 ms. A non-zero
                // return from a delegate or a failed refresh closes the connection through
                // errorClose and ends the loop. Flags such as HasStateChangeDiagMode are only set
                // in this loop, not acted on.
                int ret = 0;

                bool ExistChanged = false;
                //W_Lへの更新を行ったかどうか
                ushort[] outpdw_l_ptr;

                ret = DelegateEcDiagnosisModeHandShakeCheck(out ret, out ExistChanged, out actF_MESSAGE);
                if (ret != 0)
                {
                    errorClose();
                    break;              //成功：コネクト切れの場合は終了処理を行う
                }                
                // A handshake that reports no change is treated like a lost connection.
                if (!ExistChanged)
                {
                    errorClose();
                    break;              //なぜか更新されてないからコネクト無い取り切れ扱い
                }

                //ワーカースレッドがキャンセル待ちかメインスレッドがDisposeしたら
                if (m_worker.CancellationPending)
                {
                    break; 
                }

                //成功：ネットワークスレーブ数、接続スレーブ数の数の取得。
                //取得したものを比較してデバック状態を監視する。
                //違っていたら診断ダイアログの呼び出しを行う
                ushort[] wlwLptr;
                // Both word ranges are read in one call and compared element by element. Any
                // difference sets HasNetSlaveDiagModeComm, which this loop never clears.
                ret = DelegateGetUmValue2Area(0x00FE, 0x0109, 0x010A, 0x0115, out outpdw_l_ptr, out wlwLptr, out actF_MESSAGE,false);
                if (ret != 0)
                {
                    errorClose();
                    break;              //成功：コネクト切れの場合は終了処理を行う
                }
                if(!outpdw_l_ptr.SequenceEqual(wlwLptr))
                {
                    HasNetSlaveDiagModeComm = true;
                }

                //ワーカースレッドがキャンセル待ちかメインスレッドがDisposeしたら
                if (m_worker.CancellationPending)
                {
                    break;
                }

                // エラーステータスの通知要求を受けたマスタのESMステータス
                ushort masterEsmNotification = 0;
                // エラーステータスの通知要求を受けたデバイスノード(スレーブ)のESMステータス
                ushort[] pswESMNotification;
                // デバイスノード(スレーブ)数。
                uint pulnodeNum;
                uint TryNum;
                ret = DelegateEcDiagnosisModeGetEsmNotification(out masterEsmNotification, out pswESMNotification, out TryNum, out pulnodeNum, out actF_MESSAGE);
                if (ret != 0)
                {
                    errorClose();
                    break;              //成功：コネクト切れの場合は終了処理を行う
                }
                
                // A new master ESM status stores both statuses and sets HasStateChangeDiagMode.
                // The slave array check below then finds the arrays equal and does not repeat
                // this.
                if(MasterEsmNotification != masterEsmNotification)
                {
                    {
                        SlaveEsmNotification = pswESMNotification;
                        MasterEsmNotification = masterEsmNotification;

                        HasStateChangeDiagMode = true;

                    }
                }
                // SequenceEqual needs SlaveEsmNotification to hold an array. A changed slave
                // status alone also stores both values and sets the flag.
                if(!SlaveEsmNotification.SequenceEqual(pswESMNotification))
                {
                    SlaveEsmNotification = pswESMNotification;
                    MasterEsmNotification = masterEsmNotification;

                    HasStateChangeDiagMode = true;
                }

                //ワーカースレッドがキャンセル待ちかメインスレッドがDisposeしたら
                if (m_worker.CancellationPending)
                {
                    break;
                }

                //テーブルビューのビューモデルで Variable を更新する
                //キャッシュを更新するのでEni非有効状態でもデータを得ることができる
                if (n_activeView != null)
                {
                    // Only the tab in n_activeView is refreshed; with no active view, this step is
                    // skipped and the loop goes on.
                    if (!UpdateDiagAllData(n_activeView))
                    {
                        errorClose();
                        break;              //成功：コネクト切れの場合は終了処理を行う
                    }
                }
                //ワーカースレッドがキャンセル待ちかメインスレッドがDisposeしたら
                if (m_worker.CancellationPending)
                {
                    break;
                }

                // The pause limits polling to at most about ten passes per second.
                System.Threading.Thread.Sleep(100);//0.1秒待機
            }
            m_evComplete.Set();
        }
        /// <summary>
        /// ES_Enviromentの切断
        /// </summary>
        private void errorClose()
        {
            // Called from DoWork on any failure: it releases and clears m_worker, closes the
            // connection through DelegateMewComClose and sets HasErrorDiagModeComm for the view.
            // Exceptions are swallowed so the caller can still break out of its loop; an exception
            // from the close leaves HasErrorDiagModeComm unset.
            try
            {
                if (m_worker != null)
                {
                    m_worker.Dispose();
                    m_worker = null;

                }
                DelegateMewComClose();//ES-Env切断

                HasErrorDiagModeComm = true;
            }
            catch (Exception)
            {
                
            }   
        }

        /// <summary>
        /// 診断データ更新要求
        /// </summary>
        /// <param name="tabViewModel">ビューモデル、テーブルビューからの要求</param>
        private bool UpdateDiagAllData(ViewModelBase tabViewModel)
        {
            //選択中のデバイス
            DeviceViewModel tselectedDevice = SelectedDeviceTreeNode;
            // Refreshes the cached data for the kind of tab tabViewModel is. The view model is
            // looked up by key in the ViewModels of the selected device and then of the selected
            // slave, not taken from tabViewModel itself. The first failed update returns false,
            // which DoWork treats as a lost connection. With nothing selected, or with a tab type
            // not listed here, the method returns true.
            if (tselectedDevice != null)
            {
                //変数値の更新(キャッシュ内容を更新する)
                if (tabViewModel is VariablesPdoListViewModel)
                {
                    // For device nodes, only the Variables and General tabs are refreshed here.
                    if (!((VariablesPdoListViewModel)tselectedDevice.ViewModels["Variables"]).UpdateVariables())
                        return false;
                }

                //診断一覧の更新(キャッシュ内容を更新する)
                if (tabViewModel is DiagGeneralViewModel)
                {
                    // The General tab is refreshed through UpdateMasterInfoCMI for both devices
                    // and slaves.
                    if (!((DiagGeneralViewModel)tselectedDevice.ViewModels["General"]).UpdateMasterInfoCMI())
                        return false;
                }
                

            }
            //選択中のドライブ
            SlaveViewModel tselectedSlave = SelectedSlaveTreeNode;
            if (tselectedSlave != null)
            {
                //変数値の更新
                if (tabViewModel is VariablesPdoListViewModel)
                {
                    if (!((VariablesPdoListViewModel)tselectedSlave.ViewModels["Variables"]).UpdateVariables())
                        return false;
                }

                //診断一覧の更新(キャッシュ内容を更新する)
                if (tabViewModel is DiagGeneralViewModel)
                {
                    if (!((DiagGeneralViewModel)tselectedSlave.ViewModels["General"]).UpdateMasterInfoCMI())
                        return false;
                }

                //ポートの更新
                if (tabViewModel is DiagSlaveExtendedViewModel)
                {
                    // Port status and DC diagnosis are refreshed only for slaves.
                    if (!((DiagSlaveExtendedViewModel)tselectedSlave.ViewModels["Extended"]).UpdatePortStatus())
                        return false;
                }

                // 分散クロック
                if (tabViewModel is DiagSlaveDcViewModel)
                {
                    DiagSlaveDcViewModel tFocusTabVM = (DiagSlaveDcViewModel)tselectedSlave.ViewModels["DcDiag"];

                    // C_L,W_Lを更新(キャッシュ内容を更新する)。
                    if (!tFocusTabVM.UpdateDcDiagnosis())
                        return false;
                }
            }
            return true;
        }

        #endregion

        #endregion // Public Methods

        #region ToolBarIconViewModel

        /// <summary>
        /// ツールバーアイコン ViewModel　(CFG,PreCFG,DIAG 部分)
        /// </summary>
        public class ToolBarViewModel
        {
            #region Private Field

            /// <summary>
            /// Owner whose OnPropertyChanged is raised when the toolbar's Show changes.
            /// </summary>
            private readonly MainDialogViewModel _MAIM_DIALOG_VM;

            private bool n_show;

            #endregion 

            #region Public Field
            private readonly Button _CFG_BUTTON;
            private readonly Button _EXPORT_BUTTON;
            private readonly Button _DIAG_BUTTON;
            #endregion



            #region Constructors

            /// <summary>
            /// Show is set after _MAIM_DIALOG_VM is assigned because its setter notifies that
            /// owner. Each button's LanguageId assignment loads its text and tooltip at once.
            /// </summary>
            public ToolBarViewModel(MainDialogViewModel mainDialogVm)
            {
                _MAIM_DIALOG_VM = mainDialogVm;
                //ボタン表示初期化
                this.Show = true;

                //メイン画面上部PLのCFGボタン(図解あり)
                _CFG_BUTTON = new Button(mainDialogVm)
                {
                    Show = true,
                    LanguageId = EcLanguageID.IE_TOOLBAR_CFG_LABEL //"Configuration"
                };
                //メイン画面上部PLのENIボタン
                _EXPORT_BUTTON = new Button(mainDialogVm)
                {
                    Show = true,
                    LanguageId = EcLanguageID.IE_TOOLBAR_ECMAKER_LABEL 
                };
                //メイン画面上部PLのDiagボタン
                _DIAG_BUTTON = new Button(mainDialogVm)
                {
                    Show = true,
                    LanguageId = EcLanguageID.IE_TOOLBAR_DIAG_LABEL//"Diagnosis(Stop Config)"
                };
            }
            #endregion Constructors

            /// <summary>
            /// Assigning each LanguageId to itself reruns its setter, which reads the text and
            /// tooltip again from EcLanguageManager in the current language. Text and ToolTip
            /// notify only if the wording changed.
            /// </summary>
            public void OnLanguageSwitch()
            {
                _CFG_BUTTON.LanguageId = _CFG_BUTTON.LanguageId;

                _EXPORT_BUTTON.LanguageId = _EXPORT_BUTTON.LanguageId;

                _DIAG_BUTTON.LanguageId = _DIAG_BUTTON.LanguageId;
            }

            #region Public Properties
            public EcLanguageManager LangMan
            {
                get
                {
                    return EcLanguageManager.Instance;
                }
            }
            /// <summary>
            /// ツールバーの表示判定Flag（ES-C連携アプリ起動時のみfalseにする）
            /// </summary>
            public bool Show
            {
                get
                {
                    return n_show;
                }
                set
                {
                    // Notifies with an empty property name, and only on a real change.
                    if (n_show != value)
                    {
                        n_show = value;
                        _MAIM_DIALOG_VM.OnPropertyChanged(string.Empty);
                    }
                }
            }
            public Button CfgBtn { get { return _CFG_BUTTON; } }
            public Button ExportEniBtn { get { return _EXPORT_BUTTON; } }
            public Button DiagBtn { get { return _DIAG_BUTTON; } }
            #endregion


            #region Nested Boutton class

            /// <summary>
            /// ツールバーの各ボタンの項目、ツールチップを扱うクラス
            /// ↑のToolBarViewModel と関係している。
            /// </summary>
            public class Button
            {
                #region Private Field
                private readonly MainDialogViewModel _MAIN_DIALOG_VM;

                private bool n_show;
                private string n_text;
                private string n_toolTip;
                private int n_languageId;
                #endregion

                /// <summary>
                /// LanguageId stays 0 and the text stays empty until LanguageId is assigned, which
                /// the object initializers in ToolBarViewModel do right after construction.
                /// </summary>
                public Button(MainDialogViewModel mainDialogVm)
                {
                    _MAIN_DIALOG_VM = mainDialogVm;

                    n_show = true;
                    n_text = string.Empty;
                    n_toolTip = string.Empty;
                }

                #region Public Properties

                public int LanguageId
                {
                    get { return n_languageId; }
                    set
                    {
                        // The setter has no equality check, so any assignment, even of the same
                        // id, reloads Text and ToolTip.
                        n_languageId = value;

                        //文章と用語を顕示する
                        this.Text = EcLanguageManager.Instance[LanguageId].Text;
                        this.ToolTip = EcLanguageManager.Instance[LanguageId].Tooltip;
                    }
                }

                public bool Show
                {
                    get { return n_show; }
                    set
                    {
                        if (n_show != value)
                        {
                            n_show = value;
                            _MAIN_DIALOG_VM.OnPropertyChanged(string.Empty);
                        }
                    }
                }

                public string Text
                {
                    get { return n_text; }
                    // Private, so the text only comes from LanguageId.
                    private set
                    {
                        if (n_text != value)
                        {
                            n_text = value;
                            _MAIN_DIALOG_VM.OnPropertyChanged(string.Empty);
                        }
                    }
                }

                public string ToolTip
                {
                    get { return n_toolTip; }
                    private set
                    {
                        if (n_toolTip != value)
                        {
                            n_toolTip = value;
                            _MAIN_DIALOG_VM.OnPropertyChanged(string.Empty);
                        }
                    }
                }
                #endregion
            }
            #endregion
        }
        #endregion
    }

}
