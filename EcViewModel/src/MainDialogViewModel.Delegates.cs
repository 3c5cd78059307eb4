/*
 * Declares the delegate signatures the main dialog view model uses to reach device and file
 * operations, along with a small enum and the structs it uses. Nearly every operation returns an
 * int result code and reports failure text through an out string, so a caller checks the code
 * before showing the message; the few others return bool. Reads return either ushort arrays or the
 * name of a file the result was written to. Writes take the full path of a source file. Many calls
 * take p_withProgress to choose whether a progress display accompanies them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using System.Timers;

using EcBase;
using EcCore;
using EcCore.Properties;
using EcCore.Resources;
using EcCore.Settings;
using EcCore.Source;
using EcCore.SourceScript;
using EcCore.SourceScript.Expert_Mode;
using EcCore.SourceScript.Variable_Owner;
using EcResources.Language;
using EcResources.Logger;
using EcResources.ViewModel;

using EcViewModel.TreeVM;
using EcViewModel.DialogsVM;

namespace EcViewModel
{
    public partial class MainDialogViewModel : ViewModelBase
    {
        #region D_Variables

        /// <summary>
        /// Returns bool rather than a result code. The numeric result still comes back through
        /// p_nRet, and the retry count and interval are passed through to whatever implements the
        /// check.
        /// </summary>
        public delegate bool CheckIsCommunicatingToolCommForEcDiagnosisModeDelegate(ushort p_retryCount, ushort p_retryInterval, out int p_nRet, out string p_errorMessage, bool p_makeOnline);
        public delegate int EcDiagnosisModeCloseDelegate(out string p_errorMessage);
        public delegate int EcDiagnosisModeGetEsmNotificationDelegate(out ushort p_MasterEsmNotification, out ushort[] p_arySlaveEsmNotification, out uint p_sendFrames, out uint p_recieveFrames, out string p_errorMessage);
        public delegate int EcDiagnosisModeHandShakeCheckDelegate(out int p_result, out bool p_isInOperationDiagnosisMode, out string p_errorMessage);
        public delegate int EcDiagnosisModePreCheckDelegate(out bool p_isAnyAxisBusy, out bool p_isInOperationDiagsisMode, out string p_errorMessage);
        public delegate int EcDiagnosisModeStartDelegate(out string p_errorMessage);
        public delegate int ExecuteErrorCounterClearDelegate(ushort p_tgtStationAddress, out string p_errorMessage, bool p_withProgress);

        /// <summary>
        /// The default false for p_IsCancelable applies only when a call through this delegate type
        /// leaves the argument out. It is the only optional parameter among these delegates.
        /// </summary>
        public delegate int GetEcCOEDelegate(ushort p_tgtStationAddress, ushort p_startIndex, ushort p_endIndex, ushort p_SubItemAll, out string p_dstFileName, out string p_errorMessage, bool p_withProgress, bool p_IsCancelable = false);
        public delegate int GetEcEEPROMDelegate(ushort p_tgtStationAddress, ushort p_startIndex, ushort p_endIndex, out string p_dstFileName, out string p_errorMessage, bool p_withProgress);
        public delegate int GetEcENIDelegate(out string p_dstFileName, out string p_errorMessage, bool p_withProgress);
        public delegate int GetEcESCDelegate(ushort p_tgtStationAddress, ushort p_startAddress, ushort p_endAddress, out string p_dstFileName, out string p_errorMessage, bool p_withProgress);
        public delegate int GetEcESMDelegate(ushort p_tgtStationAddress, out string p_dstFileName, out string p_errorMessage, bool p_withProgress);
        public delegate int GetEcExidDelegate(ushort p_tgtStationAddress, out ushort p_resExId, out string p_errorMessage, bool p_withProgress, bool p_withOnlineControl);
        public delegate int GetEcMasterInformationDelegate(out string p_dstFileName, out string p_errorMessage, bool p_withProgress);
        public delegate int GetEcPortStatusDelegate(ushort p_tgtStationAddress, out string p_dstFileName, out string p_errorMessage, bool p_withProgress);
        /// <summary>
        /// Reads two address ranges in one call, each given as a start and end address, and returns
        /// one ushort array per range in the same order.
        /// </summary>
        public delegate int GetUmValue2AreaDelegate(uint p_startAddress1, uint p_endAddress1, uint p_startAddress2, uint p_endaddress2, out ushort[] p_Read1, out ushort[] p_Read2, out string p_errorMessage, bool p_withProgress);
        public delegate int GetUmValueDelegate(uint p_StartAddress, uint p_endAddress, out ushort[] p_Read, out string p_errorMessage, bool p_withProgress);

        public delegate int LoadEcNadFileForEcDelegate(string p_dstPath);
        public delegate bool MewComCloseDelegate();
        public delegate bool MewComCloseOnlyStatusDelegate();
        public delegate bool MewComOnlineDelegate();
        /// <summary>
        /// Both Mewtocol delegates return the station addresses as a List&lt;ushort&gt; alongside
        /// file names; the second also names a file through p_dstCoeBaseFileName.
        /// </summary>
        public delegate int MewtocolGetOnlySlaveDelegate(out List<ushort> p_stationAddressList, out string p_dstSlaveInfoFileName, out string p_errorMessage);
        public delegate int MewtocolGetSlaveAndCoeDelegate(out List<ushort> p_stationAddressList, out string p_dstSlaveInfoFileName, out string p_dstCoeBaseFileName, out string p_errorMessage);

        /// <summary>
        /// No member has an explicit value, so Disabled is 0 and is what a default-initialised
        /// RevisionCheck field holds. Reordering the members changes the meaning of any value
        /// stored as a number.
        /// </summary>
        public enum RevisionCheck
        {
            Disabled,
            AllAxesCommonSettings_GreaterEqual,
            AllAxesCommonSettings_Equal,
            AllAxesCommonSettings_LesserEqual,
            IndividualAxisSetting,
        }
        public delegate int SaveEcNadFileForEcDelegate(string p_dstPath);
        public delegate int WriteEcCOEDelegate(ushort p_tgtStationAddress, ushort p_startIndex, ushort p_endIndex, string p_srcFileFullPathName, out string p_errorMessage, bool p_withProgress);
        public delegate int WriteEcEEPROMDelegate(ushort p_tgtStationAddress, ushort p_startIndex, ushort p_endIndex, string p_srcFileFullPathName, out string p_errorMessage, bool p_withProgress);
        public delegate int WriteEcESCDelegate(ushort p_tgtStationAddress, ushort p_startAddress, ushort p_endAddress, string p_srcFileFullPathName, out string p_errorMessage, bool p_withProgress);
        public delegate int WriteEcESMDelegate(ushort p_tgtStationAddress, string p_srcFileFullPathName, out string p_errorMessage, bool p_withProgress);
        /// <summary>
        /// Addresses the write by bit offset and bit size, plus a type name and a boxed value,
        /// unlike the other writers, which take a station address and a source file.
        /// </summary>
        public delegate int WriteEcVariablesUmDelegate(ushort p_bitOffset, ushort p_bitSize, string dataType, object writeValue, out string p_errorMessage);
        #endregion

        /// <summary>
        /// A value type, so a default instance has axisNo 0 and isEncorder false.
        /// </summary>
        public struct TAxisKindData
        {
            public ushort axisNo;
            public Boolean isEncorder;
        }

    }
}
