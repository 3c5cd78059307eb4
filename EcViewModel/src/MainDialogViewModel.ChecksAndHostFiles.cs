/*
 * Validates the slave configuration held in the view model's device tree, and reads and writes the
 * side files tied to it. The check methods walk the masters in IoDevicesVm and their
 * SlaveViewModel children. Some walk TopSlaves or the TopMaster device's EcSlave list instead.
 * They collect the display names of offending slaves, then either show a MessageBox or return
 * formatted text through out parameters. CheckEcSlaveSetting runs several of these checks in a row
 * and shows one combined warning. The .nam name file is XML handled by XmlSerializer through
 * TNameFileLayout and is matched to the tree purely by master and slave position. The .nad calls
 * go to delegates, and the .pim methods convert each slave's ParameterIndexMappingList to and from
 * per-axis TPIM_DATA records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;

using System.Xml;
using System.Xml.Serialization;
using System.IO;


using EcBase;
using EcCore;
using EcEniEngineUtility;

using EcResources;
using EcResources.ExtFuncs;
using EcSerializer;
using EcViewModel.TreeVM;
using EcViewModel.DialogsVM;
using static EcResources.EcFuncs;
using static EcCore.EcSlaveVariables;

namespace EcViewModel
{
    /// <summary>
    /// MainDialog/MainWindow の ViewModel クラス。
    /// </summary>
    public partial class MainDialogViewModel : ViewModelBase
    {
        #region Methods
        /// <summary>
        /// 全子局のスレーブ設定の確認エラーチェック
        /// </summary>
        /// <param name="p_existError">チェックエラーの有無</param>
        public bool CheckEcSlaveSetting(out bool p_existError)
        {
            // The return value and p_existError mean different things. A false return means one of
            // the axis checks itself returned false, and the method stops at once without showing
            // anything. A true return means every check ran, and p_existError then says whether
            // any of them found a problem.
            p_existError = false;
            bool has_error;
            string msg;
            string err_msg = string.Empty;

            // PDOサイズチェック
            CheckPDOTotalSize(out has_error, out msg);
            // The first out value of CheckPDOTotalSize is true when the sizes fit. It is therefore
            // negated here: the size message is recorded only when the limits were exceeded.
            if(!has_error)
            {
                p_existError = true;
                err_msg += msg;
            }

            //// 軸番未設定 子局の存在チェック
            if (!CheckExistNoAssingAxisNo(out has_error, out msg))
            {
                // This early return drops any text already gathered in err_msg, so the PDO size
                // message is not shown on this path either.
                return false;
            }
            if (has_error)
            {
                p_existError = true;
                // The "\r" separator is added only when text is already gathered and the new
                // message is not blank, so an empty check adds no blank line. The same pattern
                // repeats for each check below.
                if (!string.IsNullOrWhiteSpace(err_msg) && !string.IsNullOrWhiteSpace(msg))
                {
                    err_msg += "\r";
                }
                err_msg += msg;
            }

            //// 重複軸番設定 子局軸連結オフセットの重複チェック
            List<UInt16> noUseAxisNos; // 非使用軸
            if (!CheckExistDuplicateUsedAxisNo(out has_error, out noUseAxisNos, out msg))
            {
                return false;
            }
            if (has_error)
            {
                p_existError = true;
                if (!string.IsNullOrWhiteSpace(err_msg) && !string.IsNullOrWhiteSpace(msg))
                {
                    err_msg += "\r";
                }
                err_msg += msg;
            }

            //// 軸種別を跨いでの軸連結チェック
            List<UInt16> invalidAxisNos;// 不正な軸リスト
            if (!CheckExistMismatchAxisTypeForMultiAxesSlave(out has_error, out invalidAxisNos, out msg))
            {
                return false;
            }
            if (has_error)
            {
                p_existError = true;
                if (!string.IsNullOrWhiteSpace(err_msg) && !string.IsNullOrWhiteSpace(msg))
                {
                    err_msg += "\r";
                }
                err_msg += msg;
            }

            //// 軸連結数指定されているが、使用軸がないかのチェック
            List<UInt16> invalidAxisNoForMultiAxesSlave;// 不正な軸リスト
            if (!CheckExistAssignNoUseAxisNoForMultiAxesSlave(out has_error, out invalidAxisNoForMultiAxesSlave, out msg))
            {
                return false;
            }
            if (has_error)
            {
                p_existError = true;
                if (!string.IsNullOrWhiteSpace(err_msg) && !string.IsNullOrWhiteSpace(msg))
                {
                    err_msg += "\r";
                }
                err_msg += msg;
            }

            // The warning appears only when at least one check produced text. It is a single OK
            // dialog with the fixed heading text first and the combined messages below it.
            if (!string.IsNullOrWhiteSpace(err_msg))
            {
                MessageBox.Show(LangMan[2047].Text + "\r\r" + err_msg, EC_APPLICATION_TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // True here only says that all checks completed. The caller must read p_existError to
            // learn whether problems were found.
            return true;
        }

        /// <summary>
        /// 軸連結データの重複チェックをし、エラーの際はエラーメッセージを表示する。
        /// </summary>
        /// <returns>true:重複または範囲外あり false:エラーなし</returns>
        public bool CheckDuplicateSlaveDataShowMessage()
        {
            string out_errorAddressList;
            string out_errorAxisList;
            string out_overAddressList;

            // Passing true makes CheckSlaveDataError show its own warning dialog, so the three out
            // strings are not needed here.
            return CheckSlaveDataError(true, out out_errorAddressList, out out_errorAxisList, out out_overAddressList);
        }
        
        /// <summary>
        /// 軸連結データの重複チェックをし、エラーの際はリセットするか否かを確認する。
        /// </summary>
        /// <returns>ResetResult</returns>
        public ResetResult CheckDuplicateSlaveDataShowResetMessage()
        {
            string errorAddressList;
            string errorAxisList;
            string overAddressList;

            // With false, no dialog is shown inside the check. When there are no duplicates and no
            // out-of-range addresses, ResetResult.Through lets the caller continue unchanged.
            if (!CheckSlaveDataError(false, out errorAddressList, out errorAxisList, out overAddressList))
            {
                return ResetResult.Through;
            }

            // The heading text is added only when address or axis duplicates exist.
            // errorAddressList and errorAxisList already start with a newline and a "[Count n]"
            // header, which is why no separator is added between them.
            string msg = string.Empty;
            if (!string.IsNullOrEmpty(errorAddressList) || !string.IsNullOrEmpty(errorAxisList))
            {
                msg = Environment.NewLine + LangMan[25012].Text;
                if (!string.IsNullOrEmpty(errorAddressList))
                {
                    msg += Environment.NewLine + errorAddressList;
                }
                if (!string.IsNullOrEmpty(errorAxisList))
                {
                    msg += errorAxisList;
                }
            }

            if (!string.IsNullOrEmpty(overAddressList))
            {
                // The range text is formatted with the bounds 1 and 192, the same limits
                // CheckSlaveDataError tests. It uses text entry 25018 here, while the dialog
                // inside CheckSlaveDataError uses 4245.
                string address_over_message = string.Format(LangMan[25018].Text, 1, 192);
                msg += Environment.NewLine + address_over_message;
                msg += Environment.NewLine + overAddressList;
            }

            msg += Environment.NewLine + LangMan[25019].Text;
            // Answering No leaves the configuration untouched and returns Escape. Any other result
            // falls through to Reset.
            if (MessageBox.Show(msg, EC_APPLICATION_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return ResetResult.Escape;
            }

            // Reset runs only after the user confirms with Yes, and ExecuteReset then tells the
            // caller that it ran.
            Reset();

            return ResetResult.ExecuteReset;
        }

        /// <summary>
        /// 軸連結データの重複チェックをする。
        /// </summary>
        /// <param name="isMessageBox">チェックに伴うメッセージボックスを表示する際はtrue,スルーではfalse</param>
        /// <param name="errorAddressList">チェックにより重複が発見された際の物理アドレスリスト</param>
        /// <param name="errorAxisList">チェックにより重複が発見された際の軸番リスト</param>
        /// <param name="overAddressList">範囲外(1～192)が発見された際の物理アドレスリスト</param>
        /// <returns>true:物理アドレスまたは軸番の重複、または物理アドレスの範囲外あり false:チェックエラーなし</returns>
        public bool CheckSlaveDataError(
            bool isMessageBox, 
            out string errorAddressList, 
            out string errorAxisList,
            out string overAddressList
                                    )
        {
            // All three out strings start empty, so a caller can test them with IsNullOrEmpty to
            // see which kind of error was found.
            errorAddressList = string.Empty;
            errorAxisList = string.Empty;
            overAddressList = string.Empty;

            List<String> addrList = new List<String>();
            List<String> axisList = new List<String>();
            List<String> nameList = new List<String>();
            List<uint> physAddrList = new List<uint>();
            List<Int32> axisNoList = new List<Int32>();

            bool has_error = false; // エラー通知用

            // 物理アドレス・軸番・名前をバインド
            UpdateAvailWorkspaces();
            // Slaves from every master are flattened into three parallel lists in the same order.
            // Index i in physAddrList, axisNoList and nameList therefore always refers to the same
            // slave. UpdateAvailWorkspaces is called before the walk.
            for (int master_id = 0; master_id < this.IoDevicesVm.Children.Count; master_id++)
            {
                for (int slave_id = 0; slave_id < IoDevicesVm.Children[master_id].Children.Count; slave_id++)
                {
                    SlaveViewModel childSlave = (SlaveViewModel)IoDevicesVm.Children[master_id].Children[slave_id];
                    physAddrList.Add(childSlave.PhysAddr);
                    axisNoList.Add(childSlave.AxisNo);
                    nameList.Add(childSlave.DisplayName);
                }
            }

            // A value counts as duplicated when its first and last positions differ, so every
            // member of a group is reported, not just the later ones. For example, addresses [3,
            // 5, 3] report slaves 0 and 2.
            for (int i = 0; i < nameList.Count; i++)
            {
                // 1. 物理アドレスの重複チェック
                int index_phys_first = physAddrList.IndexOf(physAddrList[i]);
                int index_phys_last = physAddrList.LastIndexOf(physAddrList[i]);
                if (index_phys_first != index_phys_last)
                {
                    addrList.Add(nameList[i]);
                    has_error = true;
                }

                // 2. 軸番の重複チェック
                int index_axis_first = axisNoList.IndexOf(axisNoList[i]);
                int index_axis_last = axisNoList.LastIndexOf(axisNoList[i]);
                // Axis number 0 is exempt, so any number of slaves with axis 0 never count as
                // duplicates. Non-zero values use the same first/last index test as the addresses.
                if (axisNoList[i] != 0 && index_axis_first != index_axis_last)
                {
                    axisList.Add(nameList[i]);
                    has_error = true;
                }
            }

            // 3. 物理アドレスの範囲がオーバーしているかをチェック
            List<string> overAddressCheckList = nameList.Where((x, i) => (physAddrList[i] < 1 || physAddrList[i] > 192)).ToList();
            // Any address below 1 or above 192 is an error regardless of duplicates. A slave with
            // a duplicated and out-of-range address shows up in both lists.
            if (overAddressCheckList.Count > 0)
            {
                has_error = true;
            }

            // エラーがなければ抜ける
            if (!has_error)
            {
                return has_error;
            }

            // エラーの場合は以下の処理を実施
            string msg = string.Empty;
            // The heading line goes only into the dialog text, msg. The out strings get just the
            // per-category blocks.
            if(addrList.Count > 0 || axisList.Count > 0)
            {
                // msg is built in parallel with the out strings but starts with this heading. The
                // caller of CheckDuplicateSlaveDataShowResetMessage adds its own heading instead.
                msg =  string.Format("{0}" + Environment.NewLine, LangMan[4244].Text); // 4244: 以下の軸で設定の重複が検出されました。
            }

            // 物理アドレスが重複している
            if (addrList.Count > 0)
            {
                msg += string.Format(Environment.NewLine + "{0} [Count {1}]:" + Environment.NewLine, LangMan[2002].Text, addrList.Count); // 2002 物理アドレス
                // The header shows the full count, even when the name list below it is cut short.
                errorAddressList += string.Format(Environment.NewLine + "{0} [Count {1}]:" + Environment.NewLine, LangMan[2002].Text, addrList.Count);
                for (int i = 0; i < addrList.Count; i++)
                {
                    msg += string.Format("  {0}" + Environment.NewLine, addrList[i]);
                    errorAddressList += string.Format("  {0}" + Environment.NewLine, addrList[i]);
                    // At most eight names are written. After the eighth (i == 7), if more remain,
                    // "and more..." replaces the rest. With 9 names, 8 are shown plus "and
                    // more..."; with exactly 8, all 8 are shown and there is no suffix.
                    if (i >= 7 && i < addrList.Count - 1)
                    {
                        msg += string.Format("and more..." + Environment.NewLine);
                        errorAddressList += string.Format("and more..." + Environment.NewLine);
                        break;
                    }
                }
            }

            // 軸番が重複している
            if (axisList.Count > 0)
            {
                msg += string.Format(Environment.NewLine + "{0} [Count {1}]:" + Environment.NewLine, LangMan[2033].Text, axisList.Count); // 2033 軸番
                errorAxisList += string.Format(Environment.NewLine + "{0} [Count {1}]:" + Environment.NewLine, LangMan[2033].Text, axisList.Count);
                for (int i = 0; i < axisList.Count; i++)
                {
                    msg += string.Format("  {0}" + Environment.NewLine, axisList[i]);
                    errorAxisList += string.Format("  {0}" + Environment.NewLine, axisList[i]);
                    if (i >= 7 && i < axisList.Count - 1)
                    {
                        msg += string.Format("and more..." + Environment.NewLine);
                        errorAxisList += string.Format("and more..." + Environment.NewLine);
                        break;
                    }
                }
            }

            // 物理アドレスが範囲外
            string overString = string.Empty;
            // The range block is kept in overString, separate from msg. A leading newline is added
            // only when msg already has text, so the dialog has no blank first line.
            if (overAddressCheckList.Count > 0)
            {
                if (!string.IsNullOrEmpty(msg))
                {
                    overString = Environment.NewLine;
                }

                // The range message is formatted with the bounds 1 and 192 to match the test
                // above.
                string address_over_message = string.Format(LangMan[4245].Text, 1, 192);
                overString += string.Format("{0}" + Environment.NewLine, address_over_message);
                overString += string.Format(Environment.NewLine + "{0} [Count {1}]:" + Environment.NewLine, LangMan[2002].Text, overAddressCheckList.Count); // 2002 物理アドレス
                overAddressList += string.Format(Environment.NewLine + "{0} [Count {1}]:" + Environment.NewLine, LangMan[2002].Text, overAddressCheckList.Count);
                for (int i = 0; i < overAddressCheckList.Count; i++)
                {
                    overString += string.Format("  {0}" + Environment.NewLine, overAddressCheckList[i]);
                    overAddressList += string.Format("  {0}" + Environment.NewLine, overAddressCheckList[i]);
                    if (i >= 7 && i < overAddressCheckList.Count - 1)
                    {
                        overString += string.Format("and more..." + Environment.NewLine);
                        overAddressList += string.Format("and more..." + Environment.NewLine);
                        break;
                    }
                }
            }

            // The dialog shows the duplicate text followed by the range text. The out strings are
            // filled whether or not the dialog is shown.
            if(isMessageBox)
            {
                MessageBox.Show(msg + overString, EC_APPLICATION_TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Reaching this point means has_error is true, so this always returns true.
            return has_error;
        }

        /// <summary>
        /// 使用されていない子局データがないかをチェックし、ある場合は確認メッセージボックスを表示する。
        /// </summary>
        /// <param name="unusedSlaveNames"></param>
        /// <returns>bool 使用されていない子局データがある場合trueを返す</returns>
        public bool CheckUnusedSlaveData(out string unusedSlaveNames)
        {
            // unusedSlaveNames stays empty when nothing is found or when the tree guard below
            // fails. No message box is shown here; the text is only returned.
            unusedSlaveNames = string.Empty;
            bool has_error = false;
            List<String> nameList = new List<String>();

            //// 親局と子局が0局でない場合
            if (this.IoDevicesVm != null && this.IoDevicesVm.Children != null && this.IoDevicesVm.Children.Count > 0 &&
                this.IoDevicesVm.Children[0].Children != null && this.IoDevicesVm.Children[0].Children.Count > 0)
            {
                //// 画像子局TopSlaveでループ
                for (int slave_id = 0; slave_id < TopSlaves.Count; slave_id++)
                {
                    // The guard checks only the first master's children, but the loop walks
                    // TopSlaves, so the two collections must be populated together.
                    SlaveViewModel childSlave = (SlaveViewModel)TopSlaves[slave_id];
                    //// 軸番が未割り当てのものを詳細に格納
                    if (childSlave.AxisNo == 0)
                    {
                        // Axis number 0 marks a slave with no axis assigned.
                        nameList.Add(childSlave.DisplayName);
                        has_error = true;
                    }
                }
            }

            // エラーがなければ抜ける
            if (!has_error)
            {
                return has_error;
            }

            // エラーの場合は以下の処理を実施
            if (nameList.Count > 0)
            {
                //// 軸番が設定されていない子局情報
                unusedSlaveNames = unusedSlaveNames + string.Format("\r{0} [Count {1}]:\r", LangMan[2037].Text, nameList.Count); // 2037 軸番が未設定の子局
                // The same eight-name cap applies as in CheckSlaveDataError, but lines here end
                // with "\r" instead of Environment.NewLine.
                for (int i = 0; i < nameList.Count; i++)
                {
                    unusedSlaveNames = unusedSlaveNames + string.Format("  {0}\r", nameList[i]);
                    if (i >= 7 && i < nameList.Count - 1)
                    {
                        unusedSlaveNames = unusedSlaveNames + string.Format("and more...\r");
                        break;
                    }
                }
            }
            return has_error;
        }

        /// <summary>
        /// 診断モードかどうか
        /// </summary>
        public bool CheckDiagMode()
        {
            // When true, the warning has already been shown, so callers only need to abort.
            if (this.n_currOpMode == OperationMode.EDiagnose)
            {
                MessageBox.Show(LangMan[25020].Text, EC_APPLICATION_TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return true;
            }
            return false;
        }

        /// <summary>
        /// PDOのサイズをチェック
        /// </summary>
        /// <param name="p_ret"></param>
        /// <param name="p_outerrormessage"></param>
        public void CheckPDOTotalSize(out bool p_ret, out string p_outerrormessage)
        {
            // configErrorList is reused. It first holds the master message, then the per-slave
            // lines that follow.
            string configErrorList = string.Empty;

            // 戻り値
            p_ret = true;
            p_outerrormessage = string.Empty;

            // These are the master-level process variables. Their RxPDO and TxPDO byte sizes are
            // summed separately, and each sum is checked against 45888 on its own.
            List<Variable> settingPdos = this.TopMaster.Device.Device.GetProcessVariables(false);

            // 親局設定PDO→RxPDOチェック
            var dev_rx_sum = settingPdos.Where(x => x.IsRxPdo).Sum(x => x.ByteSize());
            // 親局設定PDO→TxPDOチェック
            var dev_tx_sum = settingPdos.Where(x => x.IsTxPdo).Sum(x => x.ByteSize());

            // 親局設定正しくない場合
            if (dev_rx_sum > 45888 || dev_tx_sum > 45888)
            {
                configErrorList = LangMan[25022].Text; // 25022	親局のPDO通信エリア数上限に達しました。
            }
            // A master over its limit ends the check at once. The per-slave limits are then not
            // examined, and the message has only the master text and a trailing newline.
            if (!string.IsNullOrEmpty(configErrorList))
            {
                p_outerrormessage = configErrorList + Environment.NewLine;
                p_ret = false;
                return;
            }
           
            // 子局設定チェック
            foreach (EcSlave slave in this.TopMaster.Device.Device.Slaves)
            {
                // Each slave's configured variables are summed separately for Rx and Tx. A slave
                // is listed if either sum exceeds 11472. For example, Rx 12000 with Tx 100 is
                // listed, while Rx and Tx of 11472 each is not.
                List<Variable> cfgVariables = slave.VariablesData.CfgVariables;
                // 子局設定PDO→RxPDOチェック
                dev_rx_sum = cfgVariables.Where(x => x.IsRxPdo).Sum(x => x.ByteSize());
                // 子局設定PDO→TxPDOチェック
                dev_tx_sum = cfgVariables.Where(x => x.IsTxPdo).Sum(x => x.ByteSize());

                // 子局設定が正しくない場合
                if (dev_rx_sum > 11472 || dev_tx_sum > 11472)
                {
                    // Each offending slave adds a line such as "  Name(007)", with the address
                    // zero-padded to three digits.
                    configErrorList = configErrorList + Environment.NewLine
                        + string.Format("  {0}({1})", slave.Name, slave.Address.ToString("000"));
                }
            }
            // The heading text 25023 is put in front only when at least one slave was listed.
            // p_ret stays true otherwise.
            if (!string.IsNullOrEmpty(configErrorList))
            {
                configErrorList = LangMan[25023].Text + configErrorList;
                p_outerrormessage = configErrorList + Environment.NewLine;
                p_ret = false;
            }
        }

        /// <summary>
        /// PDOのサイズをチェック
        /// </summary>
        /// <param name="p_outmessage"></param>
        public bool CheckPDOTotalSizeForCMI(out string p_outmessage)
        {
            // This follows the same rules as CheckPDOTotalSize but returns the result directly.
            // The message has no trailing newline.
            p_outmessage = string.Empty;

            List<Variable> settingPdos = this.TopMaster.Device.Device.GetProcessVariables(false);

            // 親局設定PDO→RxPDOチェック
            var dev_rx_sum = settingPdos.Where(x => x.IsRxPdo).Sum(x => x.ByteSize());
            // 親局設定PDO→TxPDOチェック
            var dev_tx_sum = settingPdos.Where(x => x.IsTxPdo).Sum(x => x.ByteSize());

            // 親局設定正しくない場合
            if (dev_rx_sum > 45888 || dev_tx_sum > 45888)
            {
                // Any master text makes the check below return false before the slaves are
                // examined.
                p_outmessage = LangMan[25022].Text; // 25022	親局のPDO通信エリア数上限に達しました。
            }
            if (!string.IsNullOrEmpty(p_outmessage))
            {
                return false;
            }

            // 子局設定チェック
            foreach (EcSlave slave in this.TopMaster.Device.Device.Slaves)
            {
                List<Variable> cfgVariables = slave.VariablesData.CfgVariables;
                // 子局設定PDO→RxPDOチェック
                dev_rx_sum = cfgVariables.Where(x => x.IsRxPdo).Sum(x => x.ByteSize());
                // 子局設定PDO→TxPDOチェック
                dev_tx_sum = cfgVariables.Where(x => x.IsTxPdo).Sum(x => x.ByteSize());

                // 子局設定が正しくない場合
                if (dev_rx_sum > 11472 || dev_tx_sum > 11472)
                {
                    p_outmessage = p_outmessage + Environment.NewLine
                        + string.Format("  {0}({1})", slave.Name, slave.Address.ToString("000"));
                }
            }
            // p_outmessage holds only slave lines at this point, so the heading is put in front
            // before returning false.
            if (!string.IsNullOrEmpty(p_outmessage))
            {
                p_outmessage = LangMan[25023].Text + p_outmessage;
                return false;
            }

            return true;
        }

        #region 名前情報ファイル(*.nam)の読み書き

        /// <summary>
        /// XmlSerializer maps the public fields of this struct. Because the array fields use
        /// XmlElement, each master is written as a repeated MasterList element directly under
        /// Scenario, with no wrapping element. Each slave is likewise a repeated SlaveList element
        /// inside it.
        /// </summary>
        [XmlRoot("Scenario")]
        public struct TNameFileLayout
        {
            /// <summary>
            /// Written from the file name, without its folder, when saving. It is not compared when
            /// loading.
            /// </summary>
            [XmlElement("ProductName")]
            public string reflectName;

            /// <summary>
            /// Array order matches the order of IoDevicesVm.Children. Loading relies on that order
            /// because it matches masters by position.
            /// </summary>
            [XmlElement("MasterList")]
            public TMaster[] master;

            public struct TMaster
            {
                /// <summary>
                /// Array order matches each master's children, which loading relies on for its
                /// positional match.
                /// </summary>
                [XmlElement("SlaveList")]
                public TSlave[] slave;
            }

            public struct TSlave
            {
                /// <summary>
                /// When loading, this value is compared with the slave's SlaveName at the same
                /// position. A mismatch keeps that slave's display name unchanged.
                /// </summary>
                [XmlElement("Name")]
                public string systemName;    // 固有名称
                [XmlElement("MyName")]
                public string dispName;      // 表示名称
            }
        }

        public bool CreateNameFile(string filename)
        {
            // The method returns false whenever writing or serializing throws. The exception is
            // logged, not rethrown.
            bool res = false;
            string xmlFilePath = filename;
            TNameFileLayout nameFile;
            XmlSerializer serializer = null;
            StreamWriter xmlStreamWriter = null;

            // The text after the last backslash is taken. With no backslash, LastIndexOf gives -1,
            // so the whole string is used.
            nameFile.reflectName = filename.Substring(filename.LastIndexOf("\\") + 1);
            // One TMaster is created per master in the tree, each holding one TSlave per child.
            // The file therefore mirrors the tree shape exactly.
            TNameFileLayout.TMaster[] m = new TNameFileLayout.TMaster[this.IoDevicesVm.Children.Count];
            for (int i = 0; i < m.Length; i++)
            {
                DeviceViewModel dev = (DeviceViewModel)this.IoDevicesVm.Children[i];
                TNameFileLayout.TSlave[] s = new TNameFileLayout.TSlave[this.IoDevicesVm.Children[i].Children.Count];

                for (int j = 0; j < this.IoDevicesVm.Children[i].Children.Count; j++)
                {
                    SlaveViewModel childSlave = (SlaveViewModel)this.IoDevicesVm.Children[i].Children[j];

                    // SystemSlaveName is stored as Name and DispSlaveName as MyName.
                    s[j].systemName = childSlave.SystemSlaveName;
                    s[j].dispName = childSlave.DispSlaveName;
                }

                m[i].slave = s;
            }
            nameFile.master = m;

            // serialize xml file
            serializer = new XmlSerializer(typeof(TNameFileLayout));
            try
            {
                // Passing false as the append flag overwrites any existing file.
                // UTF8Encoding(false) writes UTF-8 without a byte-order mark.
                xmlStreamWriter = new StreamWriter(xmlFilePath, false, new UTF8Encoding(false));
                serializer.Serialize(xmlStreamWriter, nameFile);

                res = true;
            }
            catch (Exception ex)
            {
                // A file that cannot be opened and an XML serialization error both end here. Part
                // of the file may already have been written.
                Logger.LogException(Logger.LogLevel.ERROR, "NAM File could not be saved", ex);
                res = false;
            }
            finally
            {
                // The writer is closed on every path so the file is not left locked.
                if (xmlStreamWriter != null) xmlStreamWriter.Close();
            }

            return res;
        }

        public bool LoadNameFile(string filename)
        {
            string xmlFilePath = filename;
            TNameFileLayout nameFile;
            StreamReader xmlStreamReader = null;

            //子局が無い場合は終了
            if (this.TopMaster == null && this.TopSlaves.Count == 0)
            {
                // The method stops only when there is no TopMaster and there are no TopSlaves.
                return false;
            }

            // Every top slave's display name is reset to SlaveName before the file is read. A
            // failed or mismatched load therefore still leaves the names reset.
            for (int k = 0; k < this.TopSlaves.Count; k++)
            {
                SlaveViewModel childSlave = (SlaveViewModel)TopSlaves[k];
                childSlave.DispSlaveName = childSlave.SlaveName;
            }

            // deserialize xml file
            try
            {
                // The file is read as UTF-8. Any read or parse error is caught below, logged, and
                // turns into false.
                XmlSerializer serializer1 = new XmlSerializer(typeof(TNameFileLayout));
                xmlStreamReader = new StreamReader(xmlFilePath, new UTF8Encoding(false));

                nameFile = (TNameFileLayout)serializer1.Deserialize(xmlStreamReader);

                // 親局数とxmlに格納された親局数が異なる場合はエラーを返して終了
                if (nameFile.master.Length != this.IoDevicesVm.Children.Count)
                {
                    // A master count that differs from the tree returns false and applies no
                    // names, though the reset above has already happened.
                    return false;
                }

                for (int i = 0; i < nameFile.master.Length; i++)
                {
                    DeviceViewModel dev = (DeviceViewModel)this.IoDevicesVm.Children[i];

                    // 子局数とxmlに格納された子局数が異なる場合は読み込まない
                    if (nameFile.master[i].slave.Length != this.IoDevicesVm.Children[i].Children.Count)
                    {
                        // Only this master is skipped when its slave count differs. Other masters
                        // are still applied, and true can still be returned.
                        continue;
                    }

                    for (int j = 0; j < this.IoDevicesVm.Children[i].Children.Count; j++)
                    {
                        SlaveViewModel childSlave = (SlaveViewModel)this.IoDevicesVm.Children[i].Children[j];

                        // The match is by position and name. A slave whose stored Name differs
                        // from its SlaveName keeps the name set by the reset.
                        if (childSlave.SlaveName == nameFile.master[i].slave[j].systemName)
                        {
                            childSlave.DispSlaveName = nameFile.master[i].slave[j].dispName;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(Logger.LogLevel.ERROR, "NAM File could not be loaded", ex);
                return false;
            }
            finally
            {
                if (null != xmlStreamReader) xmlStreamReader.Close();
            }
        }

        #endregion

        #region ネットワーク情報ファイル(.nad)

        /// <summary>
        /// ネットワーク情報ファイル保存(EC用)
        /// </summary>
        /// <param name="p_dstPath">[in] 保存パス(拡張子なし）</param>
        /// <returns>保存先に既存ファイルがない場合は True</returns>
        public bool SaveEcNadFile(string p_dstPath)
        {
            // The ".nad" extension is always appended, so the caller passes a path without an
            // extension.
            string dstPath = string.Format("{0}.nad", p_dstPath);
            // The delegate's integer result is turned into a bool: 0 gives true, and any other
            // value gives false.
            return ((this.DelegateSaveEcNadFileForEc(dstPath) == 0) ? true : false);
        }

        /// <summary>
        /// ネットワーク情報ファイル読み込み(EC用)
        /// </summary>
        /// <param name="p_srcPath">[in] 保存パス(拡張子なし）</param>
        /// <returns>現在の構成を破棄してもよければ True</returns>
        public bool LoadEcNadFile(string p_srcPath)
        {
            // As with saving, ".nad" is appended here, and only a delegate result of 0 gives true.
            string srcPath = string.Format("{0}.nad", p_srcPath);
            return ((this.DelegateLoadEcNadFileForEc(srcPath) == 0) ? true : false);
        }

        #endregion

        #region パラメータマッピング情報ファイル(*.pim)

        public bool SaveEcPimFile(string p_dstFileFullPath)
        {
            bool res = false;

            // This array is used only for its length, the number of masters. No TMaster data is
            // filled in.
            TNameFileLayout.TMaster[] m = new TNameFileLayout.TMaster[this.IoDevicesVm.Children.Count];
            List<TPIM_DATA> pimDatas = new List<TPIM_DATA>();
            for (int i = 0; i < m.Length; i++)
            {
                DeviceViewModel dev = (DeviceViewModel)this.IoDevicesVm.Children[i];

                for (int j = 0; j < this.IoDevicesVm.Children[i].Children.Count; j++)
                {
                    SlaveViewModel childSlave = (SlaveViewModel)this.IoDevicesVm.Children[i].Children[j];

                    if (childSlave.ParameterIndexMappingList == null)
                    {
                        continue;
                    }

                    // oldOfs and isFirstData find where runs of equal AxisOffset begin in the
                    // mapping list. Each run becomes one TPIM_DATA record.
                    UInt16 oldOfs = 0;
                    bool isFirstData = true;

                    // p and mappingDatas always hold the record still being built. They are
                    // replaced each time a new offset run begins.
                    TPIM_DATA p = new TPIM_DATA();
                    List<TPIM_MAPPING_DATA> mappingDatas = null;
                    UInt16 replaceOffset = 0;
                    foreach (PamameterIndexMappingItem d in childSlave.ParameterIndexMappingList)
                    {
                        UInt16 curOfs = d.AxisOffset;
                        // A new record starts on the first item and whenever the offset differs
                        // from the previous item. Only consecutive runs are grouped, so offsets
                        // [0, 1, 0] produce two separate records for offset 0.
                        if (isFirstData || oldOfs != curOfs)
                        {
                            // The record just finished is saved before the new one replaces it. On
                            // the first item there is no finished record yet.
                            if (!isFirstData)
                            {
                                p.mappingDatas = mappingDatas;
                                pimDatas.Add(p);
                            }
                            p = new TPIM_DATA();
                            mappingDatas = new List<TPIM_MAPPING_DATA>();
                            // A record's axis number is the slave's base axis number plus the
                            // item's offset. For example, axis 5 with offset 1 gives record axis
                            // 6.
                            p.axisNo = (UInt16)(childSlave.AxisNo + d.AxisOffset);
                            p.vendorId = childSlave.Slave.VendorId;
                            p.productCode = childSlave.Slave.ProductCode;
                            p.revisionNo = childSlave.Slave.RevisionNo;

                            isFirstData = false;
                        }

                        oldOfs = curOfs;
                        TPIM_MAPPING_DATA mappingData = new TPIM_MAPPING_DATA();
                        mappingData.name = d.Name;
                        mappingData.sourceIndex = d.SourceIndex;
                        mappingData.sourceSubIndex = d.SourceSubIndex;
                        mappingData.sourceUseBitPosition = d.SourceUseBitPosition;
                        mappingData.destinationIndex = d.DestinationIndex;
                        mappingData.destinationSubIndex = d.DestinationSubIndex;
                        mappingData.destinationUseBitPosition = d.DestinationUseBitPosition;
                        mappingData.byteLength = d.ByteLength;
                        mappingData.dataType = d.DataType;
                        mappingData.pdoSdoFlag = d.PdoSdoFlag;
                        mappingData.readWriteFlag = d.ReadWriteFlag;
                        mappingData.mappingFlag = d.MappingFlag;
                        mappingData.fixedValue = d.FixedValue;
                        mappingData.isEnableWhenEncorder = d.IsEnableWhenEncorder;
                        // Disabled items are left out of the record, but they still count in
                        // replaceOffset below. A disabled final item therefore still triggers the
                        // final save.
                        if (d.MappingFlag != PIM_MappingFlag.Disable)
                        {
                            mappingDatas.Add(mappingData);
                        }

                        // replaceOffset counts every item processed. When it reaches the list
                        // count, the last record is saved. For example, offsets [0, 0, 1] save the
                        // offset-0 record at the third item and the offset-1 record after it. An
                        // empty list produces no record.
                        replaceOffset++;
                        if (replaceOffset >= childSlave.ParameterIndexMappingList.Count)
                        {
                            p.mappingDatas = mappingDatas;
                            pimDatas.Add(p);
                        }
                    }
                }

            }

            // pimファイル出力
            res = makeToolCommPimDataDownloadFile(p_dstFileFullPath, pimDatas);
            // The writing of the file and its success value come entirely from
            // makeToolCommPimDataDownloadFile.
            return res;
        }

        public bool LoadEcPimFile(string p_dstFileFullPath)
        {
            List<TPIM_DATA> pimDataList;
            // A parse failure returns false before any slave is touched.
            if (!convertToolCommPimData(p_dstFileFullPath, out pimDataList))
            {
                //pimファイルエラー
                return false;
            }

            try
            {
                for (int i = 0; i < this.IoDevicesVm.Children.Count; i++)
                {
                    DeviceViewModel dev = (DeviceViewModel)this.IoDevicesVm.Children[i];
                    for (int j = 0; j < this.IoDevicesVm.Children[i].Children.Count; j++)
                    {
                        SlaveViewModel slave = (SlaveViewModel)this.IoDevicesVm.Children[i].Children[j];

                        // Slaves with axis number 0 are skipped, so their existing mapping lists
                        // stay as they are.
                        if (slave.AxisNo > 0)
                        {
                            //マッピングデータ探索
                            TPIM_DATA mappingData = pimDataList.FirstOrDefault(x => x.axisNo == (UInt16)slave.AxisNo);

                            // A slave's list is rebuilt only when a record for its base axis is
                            // found with axisNo above 0. Otherwise its current list is kept.
                            if (mappingData.axisNo > 0)
                            {
                                //軸連結数で回す
                                UInt16 connectedAxisCount = slave.ConnectedAxesCount;
                                // The existing list is replaced, not merged. A ConnectedAxesCount
                                // of 0 leaves the slave with an empty list.
                                slave.ParameterIndexMappingList = new ObservableCollection<PamameterIndexMappingItem>();
                                // Offset k loads the record for axis AxisNo + k. For example, axis
                                // 5 with two connected axes reads records 5 and 6, and their items
                                // get AxisOffset 0 and 1.
                                for (UInt16 loopConnectAxis = 0; loopConnectAxis < connectedAxisCount; loopConnectAxis++)
                                {
                                    // Offset 0 reuses the record found above. Only later offsets
                                    // need a new lookup.
                                    if (loopConnectAxis > 0)
                                    {
                                        //軸連結数分データ探索
                                        mappingData = pimDataList.FirstOrDefault(x =>
                                                                                            x.axisNo == (UInt16)(slave.AxisNo + loopConnectAxis));
                                    }
                                    // A missing record or one with no mapping entries simply
                                    // contributes nothing for that offset.
                                    if (mappingData.mappingDatas == null)
                                    {
                                        continue;
                                    }
                                    foreach (TPIM_MAPPING_DATA lawMappingData in mappingData.mappingDatas)
                                    {
                                        PamameterIndexMappingItem newMappingItem = new PamameterIndexMappingItem();

                                        // The loop offset is stored back on each item, so saving
                                        // the file again groups these items into the same per-axis
                                        // records.
                                        newMappingItem.AxisOffset = (UInt16)loopConnectAxis;
                                        newMappingItem.IsEncorder = slave.IsEncorder;
                                        newMappingItem.Name = lawMappingData.name;
                                        newMappingItem.IsEnableWhenEncorder = lawMappingData.isEnableWhenEncorder;
                                        newMappingItem.ByteLength = lawMappingData.byteLength;
                                        newMappingItem.DataType = lawMappingData.dataType;
                                        newMappingItem.DataTypeAsString = SettingPimDialogViewModel.convPimDataTypeAsString(lawMappingData.dataType);
                                        newMappingItem.PdoSdoAsString = SettingPimDialogViewModel.convPdoSdoFlagAsString(lawMappingData.pdoSdoFlag);
                                        newMappingItem.PdoSdoFlag = lawMappingData.pdoSdoFlag;
                                        newMappingItem.ReadWriteAsString = SettingPimDialogViewModel.convEnumReadWriteFlagAsString(lawMappingData.readWriteFlag);
                                        newMappingItem.ReadWriteFlag = lawMappingData.readWriteFlag;
                                        newMappingItem.SourceIndex = lawMappingData.sourceIndex;
                                        newMappingItem.SourceSubIndex = lawMappingData.sourceSubIndex;
                                        newMappingItem.SourceUseBitPosition = lawMappingData.sourceUseBitPosition;
                                        newMappingItem.MappingFlag = lawMappingData.mappingFlag;
                                        newMappingItem.DestinationIndex = lawMappingData.destinationIndex;
                                        newMappingItem.DestinationSubIndex = lawMappingData.destinationSubIndex;
                                        newMappingItem.DestinationUseBitPosition = lawMappingData.destinationUseBitPosition;
                                        newMappingItem.FixedValue = lawMappingData.fixedValue;

                                        slave.ParameterIndexMappingList.Add(newMappingItem);
                                    }
                                }
                            }
                        }
                    }
                }
                // True means the whole tree was processed.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception during the apply step is logged and returns false. Slaves already
                // processed keep their rebuilt lists.
                Logger.LogException(Logger.LogLevel.ERROR, "PIM File could not be loaded", ex);
                return false;
            }
        }

        #endregion
        #endregion
    }
}
