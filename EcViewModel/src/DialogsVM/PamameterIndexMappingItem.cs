/*
 * Holds one mapping row: source fields copied from a base map, an editable destination, and a
 * MappingFlag of Inherit, ForceInvalid or Rewrite that decides which destination fields may be
 * edited. The MappingFlag setter recomputes the IsDisable* flags and asks the owning
 * SettingPimDialogViewModel to refresh PimList. The string destination setters parse and
 * range-check input, set the dialog's HasInputError and throw on bad input. The dialog's OK
 * command stays off while that flag is set. Bit positions are stored as position plus 256, with 0
 * meaning no bit position.
 */
using System;
using EcBase;

//M----- mod_v1.9.3.0 -- >>>>>
using EcResources;
//M----- mod_v1.9.3.0 -- <<<<<

namespace EcViewModel.DialogsVM
{    
    public class PamameterIndexMappingItem : ViewModelBase
    {
        #region メンバー変数
        /// <summary>
        /// Owning dialog, or null when built with the parameterless constructor; when null, the
        /// setters report no input errors and skip the PimList refresh.
        /// </summary>
        private SettingPimDialogViewModel pimDialogVM;

        /// <summary>
        /// Acts only as a cache: the getter rebuilds it from SourceIndex on every read, so a value
        /// assigned through the setter is replaced at the next read.
        /// </summary>
        private string m_SourceIndexAsString;

        private string m_SourceSubIndexAsString;

        private string m_SourceUseBitPositionAsString;

        private EcFuncs.PIM_MappingFlag m_mappingFlag = EcFuncs.PIM_MappingFlag.Inherit; // 初期値

        /// <summary>
        /// Keeps the last accepted input text; the getter does not return it but formats
        /// DestinationIndex instead.
        /// </summary>
        private string m_DestinationIndexAsString = string.Empty;

        private string m_DestinationSubIndexAsString = string.Empty;

        private string m_DestinationUseBitPositionAsString = string.Empty;

        private decimal m_FixedValue;
        #endregion

        #region プロパティ
        /// <summary>
        /// Zero-based axis position within the slave; the dialog shows only rows whose offset
        /// matches the selected axis and drops rows at or beyond the connected axis count.
        /// </summary>
        public UInt16 AxisOffset { get; set; }

        public String Name { get; set; }

         public ushort SourceIndex { get; set; }

        public string SourceIndexAsString
        {
            get
            {
               // Formats SourceIndex with EcFuncs.ConvHexStr using width argument 4, then
               // upper-cases it and adds a 0x prefix.
               m_SourceIndexAsString = "0x" + EcFuncs.ConvHexStr(SourceIndex, (ushort)4, string.Empty).ToUpper();
                return m_SourceIndexAsString;
            }
            set
            {
                m_SourceIndexAsString = value;
            }
        }

        
        public ushort SourceSubIndex { get; set; }

        public string SourceSubIndexAsString
        {
            get
            {
                // Same formatting as the source index, with width argument 2.
                m_SourceSubIndexAsString = "0x" + EcFuncs.ConvHexStr(SourceSubIndex, (ushort)2, string.Empty).ToUpper();
                return m_SourceSubIndexAsString;
            }
            set
            {
                m_SourceSubIndexAsString = value;
            }
        }

        
        /// <summary>
        /// Encoded as bit position plus 256; 0 means the source has no bit position.
        /// </summary>
        public ushort SourceUseBitPosition { get; set; }

        public string SourceUseBitPositionAsString
        {
            get {
                // Example: 261 shows as "5", and 0 shows as "-".
                if (SourceUseBitPosition > 0)
                {
                    m_SourceUseBitPositionAsString = (SourceUseBitPosition - 256).ToString();
                }
                else
                {
                    m_SourceUseBitPositionAsString = "-";
                }
                return m_SourceUseBitPositionAsString;
            }
            set
            {
                m_SourceUseBitPositionAsString = value;
            }
        }

        
        public ushort ByteLength { get; set; }
        public EcFuncs.PIM_DataType DataType { get; set; }
        public string DataTypeAsString{ get; set; }
        public EcFuncs.PIM_ReadWriteFlag ReadWriteFlag{ get; set; }
        public string ReadWriteAsString { get; set; }
        public EcFuncs.PIM_PdoSdoFlag PdoSdoFlag{ get; set; }
        public string PdoSdoAsString { get; set; }

        public EcFuncs.PIM_MappingFlag MappingFlag
        {
            get { return m_mappingFlag; }
            set
            {
                // Inherit is applied again even when it is unchanged, because its enable state
                // depends on SourceUseBitPosition and must be recomputed and notified again.
                if (m_mappingFlag == value && value != EcFuncs.PIM_MappingFlag.Inherit) { return; }
                m_mappingFlag = value;

                // Inherit enables the destination index, plus the bit position only when the
                // source has one; Rewrite enables only FixedValue; ForceInvalid disables all
                // three.
                switch (m_mappingFlag)
                {
                    case EcFuncs.PIM_MappingFlag.ForceInvalid:
                        IsDisablePimDestinationIndex = true;
                        IsDisablePimDestinationUseBitPosition = true;
                        IsDisablePimDestinationFixedValue = true;
                        break;
                    case EcFuncs.PIM_MappingFlag.Inherit:
                        IsDisablePimDestinationIndex = false;
                        if (SourceUseBitPosition == 0)
                        {
                            IsDisablePimDestinationUseBitPosition = true;
                        }
                        else
                        {
                            IsDisablePimDestinationUseBitPosition = false;
                        }
                        IsDisablePimDestinationFixedValue = true;
                        break;
                    case EcFuncs.PIM_MappingFlag.Rewrite:
                        IsDisablePimDestinationIndex = true;
                        IsDisablePimDestinationUseBitPosition = true;
                        IsDisablePimDestinationFixedValue = false;
                        break;
                }

                // The IsDisable* properties are plain auto-properties, so these notifications are
                // what make bound controls pick up the new values from the switch.
                OnPropertyChanged("MappingFlag");
                OnPropertyChanged("IsDisablePimMappingFlag");
                OnPropertyChanged("IsDisablePimDestinationIndex");
                OnPropertyChanged("IsDisablePimDestinationUseBitPosition");
                OnPropertyChanged("IsDisablePimDestinationFixedValue");

                // Raising PimList on the dialog makes views bound to the whole list read it again.
                if (pimDialogVM != null)
                {
                    pimDialogVM.OnPropertyChangedForOuter("PimList");
                }
            }
        }                

        public ushort DestinationIndex { get; set; }        

        public ushort DestinationSubIndex { get; set; }        

        /// <summary>
        /// Uses the same plus-256 encoding as SourceUseBitPosition; 0 means no bit position.
        /// </summary>
        public ushort DestinationUseBitPosition { get; set; }


        public string DestinationIndexAsString
        {
            // Always formatted from DestinationIndex, not from the stored input text.
            get { return "0x" + EcFuncs.ConvHexStr(DestinationIndex, (ushort)4, string.Empty).ToUpper(); }
            set
            {
                ushort tmpValue;
                // Only the lowercase "0x" prefix is removed before the hex parse. Example: "0x1a"
                // becomes "1a", parses to 26, and is stored as "0x1A".
                if (ushort.TryParse(value.ToString().Replace("0x", string.Empty), System.Globalization.NumberStyles.HexNumber, null, out tmpValue) && (tmpValue >= 0 && tmpValue <= 65535))
                {
                    m_DestinationIndexAsString = "0x" + value.ToString().Replace("0x", string.Empty).ToUpper();
                    DestinationIndex = tmpValue;

                    if (pimDialogVM != null)
                    {
                        pimDialogVM.HasInputError = false;
                    }
                }
                else
                {
                    // On invalid input the error flag is raised, and the exception leaves
                    // DestinationIndex unchanged and skips the notifications below.
                    if (pimDialogVM != null)
                    {
                        pimDialogVM.HasInputError = true;
                    }
                    throw new Exception("Invalid Strings.");
                }

                OnPropertyChanged("DestinationIndexAsString");
                OnPropertyChanged("DestinationIndex");
            }
        }

        public string DestinationSubIndexAsString
        {
            get { return "0x" + EcFuncs.ConvHexStr(DestinationSubIndex, (ushort)2, string.Empty).ToUpper(); }
            set
            {
                ushort tmpValue;
                // Parses the same way as the index, but accepts only 0 to 255; for example "0x100"
                // parses to 256 and is rejected.
                if (ushort.TryParse(value.ToString().Replace("0x", string.Empty), System.Globalization.NumberStyles.HexNumber, null, out tmpValue) && (tmpValue >= 0 && tmpValue <= 255))
                {
                    m_DestinationSubIndexAsString = "0x" + value.ToString().Replace("0x", string.Empty).ToUpper();
                    DestinationSubIndex = tmpValue;

                    if (pimDialogVM != null)
                    {
                        pimDialogVM.HasInputError = false;
                    }
                }
                else
                {
                    if (pimDialogVM != null)
                    {
                        pimDialogVM.HasInputError = true;
                    }
                    throw new Exception("Invalid Strings.");
                }

                OnPropertyChanged("DestinationSubIndexAsString");
                OnPropertyChanged("DestinationSubIndex");
            }
        }

        public string DestinationUseBitPositionAsString
        {
            get {
                // Decodes the plus-256 encoding: 261 shows as "5", and 0 shows as "-".
                if (DestinationUseBitPosition > 0)
                {
                    return (DestinationUseBitPosition - 256).ToString();
                }
                else
                {
                    return "-";
                }
            }
            set
            {
                ushort tmpValue;
                // "-" clears the bit position to 0. Any other text must be a decimal from 0 to 32,
                // which is stored plus 256, so "5" becomes 261.
                if (value != "-")
                {
                    if (ushort.TryParse(value, out tmpValue) && (tmpValue >= 0 && tmpValue <= 32))
                    {
                        m_DestinationUseBitPositionAsString = value;
                        DestinationUseBitPosition = (ushort)(tmpValue + 256);

                        if (pimDialogVM != null)
                        {
                            pimDialogVM.HasInputError = false;
                        }
                    }
                    else
                    {
                        if (pimDialogVM != null)
                        {
                            pimDialogVM.HasInputError = true;
                        }
                        throw new Exception("Invalid Strings.");
                    }
                }
                else
                {
                    m_DestinationUseBitPositionAsString = value;
                    DestinationUseBitPosition = 0;

                    if (pimDialogVM != null)
                    {
                        pimDialogVM.HasInputError = false;
                    }
                }
                OnPropertyChanged("DestinationUseBitPositionAsString");
                OnPropertyChanged("DestinationUseBitPosition");
            }
        }


        public decimal FixedValue
        {
            get { return m_FixedValue; }
            set
            {
                decimal minValue;
                decimal maxValue;

                // The accepted range follows DataType, so DataType must be set before FixedValue.
                // A type not listed here, such as Unknown, allows only 0.
                switch (DataType)
                {
                    case EcFuncs.PIM_DataType.I8:
                        minValue = -128;
                        maxValue = 127;
                        break;
                    case EcFuncs.PIM_DataType.I16:
                        minValue = -32768;
                        maxValue = 32767;
                        break;
                    case EcFuncs.PIM_DataType.I32:
                        minValue = -2147483648;
                        maxValue = 2147483647;
                        break;
                    case EcFuncs.PIM_DataType.I64:
                        minValue = -9223372036854775808;
                        maxValue = 9223372036854775807;
                        break;
                    case EcFuncs.PIM_DataType.U8:
                        minValue = 0;
                        maxValue = 255;
                        break;
                    case EcFuncs.PIM_DataType.U16:
                        minValue = 0;
                        maxValue = 65535;
                        break;
                    case EcFuncs.PIM_DataType.U32:
                        minValue = 0;
                        maxValue = 4294967295;
                        break;
                    case EcFuncs.PIM_DataType.U64:
                        minValue = 0;
                        maxValue = 18446744073709551615;
                        break;
                    default:
                        minValue = 0;
                        maxValue = 0;
                        break;
                }

                // A value outside the range is not stored; with a dialog attached, it also sets
                // HasInputError and throws.
                if (value >= minValue && value <= maxValue)
                {
                    m_FixedValue = value;
                    if (pimDialogVM != null)
                    {
                        pimDialogVM.HasInputError = false;
                    }
                }
                else
                {
                    if (pimDialogVM != null)
                    {
                        pimDialogVM.HasInputError = true;
                        throw new Exception("Invalid Value.");
                    }
                }

                OnPropertyChanged("FixedValue");
            }
        }


        /// <summary>
        /// Taken from the base map's sixth value; together with IsEncorder it decides
        /// IsEnablePimBase.
        /// </summary>
        public bool IsEnableWhenEncorder { get; set; }
        public bool IsEncorder { get; set; }

        /// <summary>
        /// True unless the slave is an encoder and this row is not allowed for encoders.
        /// </summary>
        public bool IsEnablePimBase
        {
            get
            {
                if (!IsEncorder || IsEnableWhenEncorder)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Plain flags that raise no notification of their own; the MappingFlag setter and the
        /// dialog constructor set them as a group.
        /// </summary>
        public bool IsDisablePimMappingFlag { get; set; }
        public bool IsDisablePimDestinationIndex { get; set; }
        public bool IsDisablePimDestinationUseBitPosition { get; set; }
        public bool IsDisablePimDestinationFixedValue { get; set; }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Links the row to its dialog so the setters can report input errors and refresh the
        /// dialog's list.
        /// </summary>
        public PamameterIndexMappingItem(SettingPimDialogViewModel p_PimDialogVM)
        {
            pimDialogVM = p_PimDialogVM;
        }

        /// <summary>
        /// Leaves the dialog link null, so the row's setters do not touch any dialog.
        /// </summary>
        public PamameterIndexMappingItem() { }
        #endregion

        #region コマンド
        #endregion

        #region 関数
        #endregion

    }
}
