/*
 * Edits a working copy of a slave's parameter index mapping rows, one set per connected axis, and
 * hands the edited list back to the slave only when OK is pressed. The Create factory runs the
 * constructor. It copies the slave's rows, drops rows for axes that are no longer connected,
 * builds missing axes from EcFuncs.GetPimBaseMap, and sets each row's enable flags from the
 * encoder setting and its mapping flag. Selecting an axis through TgtAxisNo updates TgtAxisOffset,
 * which refreshes FilteredPimList. Rows set HasInputError as they validate input, and that flag
 * gates OkCommand. Cancel and CancelCheck ask for confirmation before the dialog closes without
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;

//----- mod_v1.9.3.0 -- >>>>>
using EcViewModel.TreeVM;
//----- mod_v1.9.3.0 -- <<<<<

namespace EcViewModel.DialogsVM
{
    public class SettingPimDialogViewModel : ViewModelBase, INotifyCollectionChanged
    {
        #region メンバー変数
        private ICommand n_okCommand;
        private ICommand n_cancelCommand;

        private SlaveViewModel n_slaveVM;

        /// <summary>
        /// Working copy edited by the dialog; ExecOk is the only place that writes it to the slave.
        /// </summary>
        private ObservableCollection<PamameterIndexMappingItem> n_pimList;
        //----- mod_v1.9.3.0 -- >>>>>
        private ushort n_tgtAxisNo;
        //----- mod_v1.9.3.0 -- <<<<<
        private ushort n_tgtAxisOffset;
        //----- add_v1.9.3.0 -- >>>>>
        private ushort n_axisCount;
        //----- add_v1.9.3.0 -- <<<<<

        private TgtAxisNoComboItems n_tgtAxisComboItems;

        /// <summary>
        /// Set by OK and Cancel so that CancelCheck does not ask again when the window then closes.
        /// </summary>
        private bool m_isSkipCancelCheck = false;
        #endregion

        #region プロパティ
        public string TgtAxisNo
        {
            get { return n_tgtAxisNo.ToString(); }            
            set
            {
                ushort result;
                // Non-numeric text is ignored and leaves the current selection unchanged.
                if(!(ushort.TryParse(value, out result))) { return; }
                if (n_tgtAxisNo == result) { return; }
                n_tgtAxisNo = result;
                OnPropertyChanged("TgtAxisNo");
                // Converts the absolute axis number into an offset from the slave's first axis.
                // Example: with AxisNo 3, selecting "5" gives offset 2, and that refilters
                // FilteredPimList.
                TgtAxisOffset = (ushort)(result - SlaveVM.AxisNo);
            }
        }

        public ushort TgtAxisOffset
        {
            get { return n_tgtAxisOffset; }
            set
            {
                if (n_tgtAxisOffset == value) { return; }
                n_tgtAxisOffset = value;
                OnPropertyChanged("TgtAxisOffset");
                // FilteredPimList is computed, so this notification is what makes the view read it
                // again for the new offset.
                OnPropertyChanged("FilteredPimList");
            }
        }

        public SlaveViewModel SlaveVM
        {
            get { return n_slaveVM; }
            set
            {
                if (n_slaveVM == value) { return; }
                n_slaveVM = value;
                OnPropertyChanged("SlaveVM");
            }
        }

        public ObservableCollection<PamameterIndexMappingItem> PimList
        {
            get { return n_pimList; }
            set
            {
                if (n_pimList == value) { return; }
                n_pimList = value;
                OnPropertyChanged("PimList");
            }
        }

        public ObservableCollection<PamameterIndexMappingItem> FilteredPimList
        {
            // Builds a new collection on every read. The rows are the same instances held in
            // PimList, so edits to a row reach PimList, but adding or removing rows here does not.
            get { return new ObservableCollection<PamameterIndexMappingItem>(n_pimList.Where(x => x.AxisOffset == n_tgtAxisOffset).ToList()); }
        }


        /// <summary>
        /// Set by the row setters on each validated input; OkCommand is disabled while it is true.
        /// </summary>
        public bool HasInputError { get; set; }
        
        public TgtAxisNoComboItems TgtAxisComboItems
        {
            get { return n_tgtAxisComboItems; }
        }

        //----- add_v1.9.3.0 -- >>>>>
        public bool IsAxisSelectable { get; set; }
        //----- add_v1.9.3.0 -- <<<<<
        #endregion

        #region イベント
        public event NotifyCollectionChangedEventHandler CollectionChanged = delegate { };
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private SettingPimDialogViewModel(SlaveViewModel p_slaveVm)
        {
            SlaveVM = p_slaveVm;
            // CopyPimList makes new rows linked to this dialog, so edits stay off the slave's own
            // list until OK. It returns null when the slave has no list, which the check below
            // replaces with an empty one.
            PimList = CopyPimList(p_slaveVm.ParameterIndexMappingList);

            //----- add_v1.9.3.0 -- >>>>>
            if (p_slaveVm.ConnectedAxesCount > 1)
            {
                // 複数軸が接続された局においては、選択可能とする
                IsAxisSelectable = true;
            }
            else
            {
                // 単一軸が接続された局においては、選択不可とする
                IsAxisSelectable = false;
            }
            // The combo gets one entry per connected axis, numbered from the slave's own axis.
            n_tgtAxisComboItems = new TgtAxisNoComboItems((ushort)p_slaveVm.AxisNo, p_slaveVm.ConnectedAxesCount);
            // Assigned to the field directly, bypassing the setter, so TgtAxisOffset keeps its
            // default of 0, the slave's own axis.
            n_tgtAxisNo = (ushort)p_slaveVm.AxisNo;
            //----- add_v1.9.3.0 -- <<<<<

            HasInputError = false;

            if (PimList == null)
            {
                PimList = new ObservableCollection<PamameterIndexMappingItem>();
            }

            // As the loop below reads them, keys are (source index, subindex, bit position) and
            // values are (name, byte length, data type text, read/write text, PDO/SDO text,
            // enabled for encoder).
            Dictionary<Tuple<ushort, ushort, ushort>, Tuple<string, ushort, string, string, string, bool>> PimBaseMap = EcResources.EcFuncs.GetPimBaseMap();

            //----- mod_v1.9.3.0 -- >>>>>
            n_axisCount = SlaveVM.ConnectedAxesCount;
            // Walks backwards so that a removal does not shift rows not yet visited. Rows at
            // offsets at or beyond the axis count are dropped; for example, with 2 axes a row at
            // offset 2 is removed. With a count of 0 the comparison is against -1, so every row is
            // removed.
            for (int iCount = PimList.Count - 1; iCount >= 0; iCount--)
            {
                if(PimList[iCount].AxisOffset > n_axisCount - 1) { PimList.Remove(PimList[iCount]); }
            }            
            
            bool isEncorder = p_slaveVm.IsEncorder;

            for (ushort loopAxisOffset = 0; loopAxisOffset < n_axisCount; loopAxisOffset++)
            //----- mod_v1.9.3.0 -- <<<<<
            {
                // An axis with no rows gets a full set built from the base map. An axis that
                // already has rows keeps them, and only their encoder state and enable flags are
                // refreshed.
                if (PimList.Count(x => x.AxisOffset == loopAxisOffset) == 0)
                {
                    foreach (KeyValuePair<Tuple<ushort, ushort, ushort>, Tuple<string, ushort, string, string, string, bool>> pimMap in PimBaseMap)
                    {
                        PamameterIndexMappingItem pimItem = new PamameterIndexMappingItem(this);
                        pimItem.AxisOffset = loopAxisOffset;

                        pimItem.Name = pimMap.Value.Item1;
                        pimItem.SourceIndex = pimMap.Key.Item1;
                        pimItem.SourceIndexAsString = "0x" + EcResources.EcFuncs.ConvHexStr(pimItem.SourceIndex, (ushort)4, string.Empty).ToUpper();
                        pimItem.SourceSubIndex = pimMap.Key.Item2;
                        pimItem.SourceSubIndexAsString = "0x" + EcResources.EcFuncs.ConvHexStr(pimItem.SourceSubIndex, (ushort)2, string.Empty).ToUpper();
                        pimItem.SourceUseBitPosition = pimMap.Key.Item3;
                        // convUseBitPosDispString gives the decoded position, or "-" when there is
                        // none, for the read-only source column.
                        pimItem.SourceUseBitPositionAsString = convUseBitPosDispString(pimMap.Key.Item3);

                        pimItem.ByteLength = pimMap.Value.Item2;

                        pimItem.DataType = convPimDataType(pimMap.Value.Item3);
                        pimItem.ReadWriteFlag = EcResources.EcFuncs.convEnumReadWriteFlag(pimMap.Value.Item4);
                        pimItem.PdoSdoFlag = convPdoSdoFlag(pimMap.Value.Item5);
                        pimItem.DataTypeAsString = pimMap.Value.Item3;
                        pimItem.ReadWriteAsString = convReadWriteFlagDispString(pimMap.Value.Item4);
                        pimItem.PdoSdoAsString = pimMap.Value.Item5;

                        // A new row starts with its destination equal to its source.
                        pimItem.DestinationIndex = pimItem.SourceIndex;
                        pimItem.DestinationIndexAsString = "0x" + EcResources.EcFuncs.ConvHexStr(pimItem.SourceIndex, (ushort)4, string.Empty).ToUpper();
                        pimItem.DestinationSubIndex = pimItem.SourceSubIndex;
                        pimItem.DestinationSubIndexAsString = "0x" + EcResources.EcFuncs.ConvHexStr(pimItem.SourceSubIndex, (ushort)2, string.Empty).ToUpper();
                        pimItem.DestinationUseBitPosition = pimItem.SourceUseBitPosition;
                        // For bit position 0 this passes "-", and the setter stores 0 again. For
                        // an encoded position it passes the decoded number, which the setter
                        // encodes again, so 261 goes to "5" and back to 261.
                        pimItem.DestinationUseBitPositionAsString = convUseBitPosDispString(pimItem.SourceUseBitPosition);
                        // Every listed type's range includes 0, and an Unknown type allows only 0,
                        // so this assignment is always accepted.
                        pimItem.FixedValue = 0;

                        pimItem.IsEnableWhenEncorder = pimMap.Value.Item6;
                        pimItem.IsEncorder = isEncorder;

                        // MappingFlag is assigned first because its setter writes the disable
                        // flags. The lines after it set those flags again and also set
                        // IsDisablePimMappingFlag, which the setter does not touch.
                        if (isEncorder && !pimItem.IsEnableWhenEncorder) // エンコーダ設定時に使用できないベースマップである場合
                        {
                            pimItem.MappingFlag = EcResources.EcFuncs.PIM_MappingFlag.ForceInvalid;
                            pimItem.IsDisablePimMappingFlag = true;
                            pimItem.IsDisablePimDestinationIndex = true;
                            pimItem.IsDisablePimDestinationUseBitPosition = true;
                            pimItem.IsDisablePimDestinationFixedValue = true;
                        }
                        else
                        {
                            pimItem.MappingFlag = EcResources.EcFuncs.PIM_MappingFlag.Inherit;
                            pimItem.IsDisablePimMappingFlag = false;
                            pimItem.IsDisablePimDestinationIndex = false;
                            if (pimItem.SourceUseBitPosition == 0)
                            {
                                pimItem.IsDisablePimDestinationUseBitPosition = true;
                            }
                            else
                            {
                                pimItem.IsDisablePimDestinationUseBitPosition = false;
                            }
                            pimItem.IsDisablePimDestinationFixedValue = true;
                        }

                        PimList.Add(pimItem);
                    }
                }
                else
                {
                    foreach (PamameterIndexMappingItem pimItem in PimList.Where(x => x.AxisOffset == loopAxisOffset))
                    {
                        // CopyPimList does not copy IsEncorder, so it is taken from the slave
                        // here.
                        pimItem.IsEncorder = isEncorder;

                        if (isEncorder && !pimItem.IsEnableWhenEncorder) // エンコーダ設定時に使用できないベースマップである場合
                        {
                            // This overrides any flag the user chose before, because the row
                            // cannot be used while the slave is an encoder.
                            pimItem.MappingFlag = EcResources.EcFuncs.PIM_MappingFlag.ForceInvalid;
                            pimItem.IsDisablePimMappingFlag = true;
                            pimItem.IsDisablePimDestinationIndex = true;
                            pimItem.IsDisablePimDestinationUseBitPosition = true;
                            pimItem.IsDisablePimDestinationFixedValue = true;
                        }
                        else
                        {
                            // An existing row keeps its chosen flag; this switch repeats the
                            // MappingFlag setter's rules without assigning the flag again.
                            pimItem.IsDisablePimMappingFlag = false;
                            switch (pimItem.MappingFlag)
                            {
                                case EcResources.EcFuncs.PIM_MappingFlag.ForceInvalid:
                                    pimItem.IsDisablePimDestinationIndex = true;
                                    pimItem.IsDisablePimDestinationUseBitPosition = true;
                                    pimItem.IsDisablePimDestinationFixedValue = true;
                                    break;
                                case EcResources.EcFuncs.PIM_MappingFlag.Inherit:
                                    pimItem.IsDisablePimDestinationIndex = false;
                                    if (pimItem.SourceUseBitPosition == 0)
                                    {
                                        pimItem.IsDisablePimDestinationUseBitPosition = true;
                                    }
                                    else
                                    {
                                        pimItem.IsDisablePimDestinationUseBitPosition = false;
                                    }
                                    pimItem.IsDisablePimDestinationFixedValue = true;
                                    break;
                                case EcResources.EcFuncs.PIM_MappingFlag.Rewrite:
                                    pimItem.IsDisablePimDestinationIndex = true;
                                    pimItem.IsDisablePimDestinationUseBitPosition = true;
                                    pimItem.IsDisablePimDestinationFixedValue = false;
                                    break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region 静的コンストラクタ
        /// <summary>
        /// Only way to build the dialog; every step runs in the private constructor.
        /// </summary>
        public static SettingPimDialogViewModel Create(SlaveViewModel p_slaveVm)
        {
            return new SettingPimDialogViewModel(p_slaveVm);
        }
        #endregion

        #region コマンド
        public ICommand OkCommand
        {
            // Built once and cached; CanExecOk keeps OK disabled while HasInputError is set.
            get { return n_okCommand ?? (n_okCommand = new RelayCommand(param => ExecOk(), param => CanExecOk())); }
        }

        public ICommand CancelCommand
        {
            // Built once and cached; CanCancel always allows it.
            get { return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(param => Cancel(), param => CanCancel())); }
        }
        #endregion

        #region 関数
        /// <summary>
        /// Decodes the plus-256 bit position encoding: the quotient by 256 shows whether a position
        /// is present, and the remainder is shown. Example: 261 gives quotient 1 and "5"; 600 gives
        /// quotient 2 and "88"; 0 gives "-".
        /// </summary>
        public static string convUseBitPosDispString(ushort p_value)
        {
            string retValue = string.Empty;

            ushort bitFlagValue = (ushort)(p_value / (ushort)(Math.Pow(2, 8)));

            if (bitFlagValue > 0)
            {
                retValue = (p_value - bitFlagValue * (ushort)Math.Pow(2, 8)).ToString();
            }
            else
            {
                retValue = "-";
            }

            return retValue;
        }

        /// <summary>
        /// Maps base map type text to the enum; any other text, including null, maps to Unknown.
        /// </summary>
        public static EcResources.EcFuncs.PIM_DataType convPimDataType(string p_strValue)
        {
            EcResources.EcFuncs.PIM_DataType returnValue = EcResources.EcFuncs.PIM_DataType.Unknown;

            switch (p_strValue)
            {
                case "I8":
                    returnValue = EcResources.EcFuncs.PIM_DataType.I8;
                    break;
                case "I16":
                    returnValue = EcResources.EcFuncs.PIM_DataType.I16;
                    break;
                case "I32":
                    returnValue = EcResources.EcFuncs.PIM_DataType.I32;
                    break;
                case "I64":
                    returnValue = EcResources.EcFuncs.PIM_DataType.I64;
                    break;
                case "U8":
                    returnValue = EcResources.EcFuncs.PIM_DataType.U8;
                    break;
                case "U16":
                    returnValue = EcResources.EcFuncs.PIM_DataType.U16;
                    break;
                case "U32":
                    returnValue = EcResources.EcFuncs.PIM_DataType.U32;
                    break;
                case "U64":
                    returnValue = EcResources.EcFuncs.PIM_DataType.U64;
                    break;
                default:
                    returnValue = EcResources.EcFuncs.PIM_DataType.Unknown;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Reverse of convPimDataType; Unknown, or any value not listed, gives an empty string.
        /// </summary>
        public static string convPimDataTypeAsString(EcResources.EcFuncs.PIM_DataType p_Value)
        {
            string returnValue = string.Empty;

            switch (p_Value)
            {
                case EcResources.EcFuncs.PIM_DataType.I8:
                    returnValue = "I8";
                    break;
                case EcResources.EcFuncs.PIM_DataType.I16:
                    returnValue = "I16";
                    break;
                case EcResources.EcFuncs.PIM_DataType.I32:
                    returnValue = "I32";
                    break;
                case EcResources.EcFuncs.PIM_DataType.I64:
                    returnValue = "I64";
                    break;
                case EcResources.EcFuncs.PIM_DataType.U8:
                    returnValue = "U8";
                    break;
                case EcResources.EcFuncs.PIM_DataType.U16:
                    returnValue = "U16";
                    break;
                case EcResources.EcFuncs.PIM_DataType.U32:
                    returnValue = "U32";
                    break;
                case EcResources.EcFuncs.PIM_DataType.U64:
                    returnValue = "U64";
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Turns base map access text into the short display form; any other text gives an empty
        /// string.
        /// </summary>
        public static string convReadWriteFlagDispString(string p_strValue)
        {
            string returnValue = string.Empty;

            switch (p_strValue)
            {
                case "RO":
                    returnValue = "r";
                    break;
                case "WO":
                    returnValue = "w";
                    break;
                case "RW":
                    returnValue = "r/w";
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Enum version of convReadWriteFlagDispString, with the same display strings; any value
        /// not listed gives an empty string.
        /// </summary>
        public static string convEnumReadWriteFlagAsString(EcResources.EcFuncs.PIM_ReadWriteFlag p_Value)
        {
            string returnValue = string.Empty;

            switch (p_Value)
            {
                case EcResources.EcFuncs.PIM_ReadWriteFlag.ReadOnly:
                    returnValue = "r";
                    break;
                case EcResources.EcFuncs.PIM_ReadWriteFlag.WriteOnly:
                    returnValue = "w";
                    break;
                case EcResources.EcFuncs.PIM_ReadWriteFlag.ReadWrite:
                    returnValue = "r/w";
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Any text not listed leaves the result as None.
        /// </summary>
        public static EcResources.EcFuncs.PIM_PdoSdoFlag convPdoSdoFlag(string p_strValue)
        {
            EcResources.EcFuncs.PIM_PdoSdoFlag returnValue = EcResources.EcFuncs.PIM_PdoSdoFlag.None;

            switch (p_strValue)
            {
                case "TxPDO":
                    returnValue = EcResources.EcFuncs.PIM_PdoSdoFlag.TxPdo;
                    break;
                case "RxPDO":
                    returnValue = EcResources.EcFuncs.PIM_PdoSdoFlag.RxPdo;
                    break;
                case "SDO":
                    returnValue = EcResources.EcFuncs.PIM_PdoSdoFlag.Sdo;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Reverse of convPdoSdoFlag; None gives an empty string.
        /// </summary>
        public static string convPdoSdoFlagAsString(EcResources.EcFuncs.PIM_PdoSdoFlag p_Value)
        {
            string returnValue = string.Empty;

            switch (p_Value)
            {
                case EcResources.EcFuncs.PIM_PdoSdoFlag.TxPdo:
                    returnValue = "TxPDO";
                    break;
                case EcResources.EcFuncs.PIM_PdoSdoFlag.RxPdo:
                    returnValue = "RxPDO";
                    break;
                case EcResources.EcFuncs.PIM_PdoSdoFlag.Sdo:
                    returnValue = "SDO";
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Copies each row field by field into a new row linked to this dialog.
        /// SourceUseBitPosition is copied before MappingFlag, whose setter reads it. DataType is
        /// copied before FixedValue, so the range check uses the row's own type. A null source
        /// gives null.
        /// </summary>
        private ObservableCollection<PamameterIndexMappingItem> CopyPimList(ObservableCollection<PamameterIndexMappingItem> p_srcPimList)
        {
            if (p_srcPimList != null)
            {
                ObservableCollection<PamameterIndexMappingItem> retList = new ObservableCollection<PamameterIndexMappingItem>();

                foreach (PamameterIndexMappingItem pimItem in p_srcPimList)
                {
                    PamameterIndexMappingItem newPimItem = new PamameterIndexMappingItem(this);
                    newPimItem.AxisOffset = pimItem.AxisOffset;
                    newPimItem.Name = pimItem.Name;
                    newPimItem.SourceIndex = pimItem.SourceIndex;
                    newPimItem.SourceSubIndex = pimItem.SourceSubIndex;
                    newPimItem.SourceUseBitPosition = pimItem.SourceUseBitPosition;
                    newPimItem.SourceIndexAsString = pimItem.SourceIndexAsString;
                    newPimItem.SourceSubIndexAsString = pimItem.SourceSubIndexAsString;
                    newPimItem.SourceUseBitPositionAsString = pimItem.SourceUseBitPositionAsString;

                    newPimItem.ByteLength = pimItem.ByteLength;
                    newPimItem.DataType = pimItem.DataType;
                    newPimItem.DataTypeAsString = pimItem.DataTypeAsString;
                    newPimItem.ReadWriteFlag = pimItem.ReadWriteFlag;
                    newPimItem.ReadWriteAsString = pimItem.ReadWriteAsString;
                    newPimItem.PdoSdoFlag = pimItem.PdoSdoFlag;
                    newPimItem.PdoSdoAsString = pimItem.PdoSdoAsString;

                    // Assigning MappingFlag here runs its setter, which sets the copy's disable
                    // flags and raises PimList on this dialog.
                    newPimItem.MappingFlag = pimItem.MappingFlag;
                    newPimItem.DestinationIndex = pimItem.DestinationIndex;
                    newPimItem.DestinationSubIndex = pimItem.DestinationSubIndex;
                    newPimItem.DestinationUseBitPosition = pimItem.DestinationUseBitPosition;
                    // The destination strings come from the source row's getters, and these
                    // setters parse them again, so each one that succeeds clears HasInputError.
                    newPimItem.DestinationIndexAsString = pimItem.DestinationIndexAsString;
                    newPimItem.DestinationSubIndexAsString = pimItem.DestinationSubIndexAsString;
                    newPimItem.DestinationUseBitPositionAsString = pimItem.DestinationUseBitPositionAsString;
                    newPimItem.FixedValue = pimItem.FixedValue;

                    // IsEncorder and IsDisablePimMappingFlag are not copied; the constructor sets
                    // them for each axis.
                    newPimItem.IsEnableWhenEncorder = pimItem.IsEnableWhenEncorder;

                    retList.Add(newPimItem);
                }

                return retList;
            }

            return null;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            n_cancelCommand = null;
        }

        /// <summary>
        /// Hands the edited list to the slave. The skip flag stops CancelCheck from prompting when
        /// the window then closes.
        /// </summary>
        private void ExecOk()
        {
            m_isSkipCancelCheck = true;

            SlaveVM.ParameterIndexMappingList = n_pimList;

            OnRequestClose();
        }

        private bool CanExecOk()
        {
            return !HasInputError;
        }

        /// <summary>
        /// Shows a confirmation. Choosing Cancel there keeps the dialog open; choosing OK closes it
        /// without writing the list back to the slave.
        /// </summary>
        public void Cancel()
        {
            if (MessageBox.Show(LangMan[6020].Text, EcCore.EcDefaultSettings.ProductName, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel) { return; }

            m_isSkipCancelCheck = true;

            HasInputError = false;
            OnRequestClose();
        }

        private bool CanCancel()
        {
            return true;
        }

        /// <summary>
        /// Returns true only when the prompt is shown and the user picks Cancel. Returns false
        /// otherwise, including when OK or Cancel has already set the skip flag.
        /// </summary>
        public bool CancelCheck()
        {
            if (!m_isSkipCancelCheck)
            {
                if (MessageBox.Show(LangMan[6020].Text, EcCore.EcDefaultSettings.ProductName, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Lets rows, which cannot call the protected OnPropertyChanged, raise notifications on
        /// this dialog, as the MappingFlag setter does for PimList.
        /// </summary>
        public void OnPropertyChangedForOuter(string p_PropertyName)
        {
            OnPropertyChanged(p_PropertyName);
        }

        /// <summary>
        /// Raises the event with only an action, so no changed items are passed to handlers.
        /// </summary>
        public void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action));
            }
        }

        protected override void OnPropertyChanged(string p_PropertyName)
        {
            base.OnPropertyChanged(p_PropertyName);
        }
        #endregion
    }
}
