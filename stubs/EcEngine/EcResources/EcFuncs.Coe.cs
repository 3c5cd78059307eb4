// Stand-in for the engine (EcResources): not the real engine.
// The CoE files exchanged with the host (the CoE data file of ObjectDictionaryList; a download file holds the
// objects to write, with their new values) and the diagnosis history read from object 0x10F3 (ETG.1020):
// sub-index 1 the maximum number of messages, 5 the flags (bit 0 send as emergency, bits 1-3 disable
// info/warning/error messages, bit 4 overwrite mode), 6 and up the messages (octets: diagnosis code UDINT,
// flags UINT with the type in bits 0-3, text id UINT, time stamp ULINT in ns since 2000-01-01, parameters).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

using EcCore;

namespace EcResources
{
    public static partial class EcFuncs
    {
        #region Types
        /// <summary>The diagnosis history of a slave (object 0x10F3).</summary>
        public class TDIAGNOSIS_HISTORY
        {
            public TDIAGNOSIS_HISTORY()
            {
                diagMessages = new List<TDIAGNOSIS_HISTORY_DIGAMESSAGE>();
            }

            public byte maximumMessages;
            public ushort flags;
            public bool showInfoMessage;
            public bool showWarningMessage;
            public bool showErrorMessage;
            public bool showEmergencyMessage;
            /// <summary>true: overwrite mode; false: acknowledge mode.</summary>
            public bool currentMode;
            /// <summary>The messages, oldest first.</summary>
            public List<TDIAGNOSIS_HISTORY_DIGAMESSAGE> diagMessages;
        }

        /// <summary>One diagnosis message.</summary>
        public class TDIAGNOSIS_HISTORY_DIGAMESSAGE
        {
            public uint diagCode;
            /// <summary>The message type: 0 info, 1 warning, 2 error.</summary>
            public int flags;
            public ushort textId;
            /// <summary>ns since 2000-01-01 (0: none).</summary>
            public ulong timeStamp;
        }
        #endregion

        #region Constants
        private const ushort _DIAG_HISTORY_INDEX = 0x10F3;
        private const int _DIAG_MESSAGE_HEADER = 16;
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads a CoE upload file of the host.
        /// </summary>
        /// <returns>false, with an empty list, when it cannot be read.</returns>
        public static bool convertToolCommCoeData(string fileName, out ObjectDictionaryList list)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                list = new ObjectDictionaryList();
                return false;
            }
            bool read = ObjectDictionaryList.xmlImport(UploadPath(fileName), out list);
            if (!read)
            {
                writeErrorLog("Cannot read the CoE file " + fileName);
            }
            return read;
        }

        /// <summary>
        /// Writes a CoE download file with the given objects of the index range.
        /// </summary>
        public static bool makeToolCommCoeDataDownloadFile(string fileName, List<ObjectDictionaryList.TObjects> objects, int startIndex, int endIndex)
        {
            IEnumerable<ObjectDictionaryList.TObjects> selected = (objects ?? new List<ObjectDictionaryList.TObjects>())
                .Where(o => o.index >= startIndex && o.index <= endIndex);
            return ObjectDictionaryList.WriteFile(DownloadPath(fileName), selected, RangeAttributes(startIndex, endIndex));
        }

        /// <summary>
        /// Writes a CoE download file with the objects of a list in the index range; with writableOnly, only
        /// those with a value that can be written in the given state (an EcEtherCatState).
        /// </summary>
        public static bool makeToolCommCoeDataDownloadFileFromObjectDictionaryList(string fileName, ObjectDictionaryList list, ushort startIndex, ushort endIndex, int state, bool writableOnly)
        {
            if (list == null)
            {
                return false;
            }
            ushort writeBit = WriteBitOfState(state);
            IEnumerable<ObjectDictionaryList.TObjects> selected = list.getTObjectsList()
                .Where(o => o.index >= startIndex && o.index <= endIndex)
                .Where(o => !writableOnly || (o.ecType != ObjectDictionaryList.ENUM_EC_TYPE.NOVALUE && (o.atribute & writeBit) != 0));
            return ObjectDictionaryList.WriteFile(DownloadPath(fileName), selected, RangeAttributes(startIndex, endIndex));
        }

        /// <summary>
        /// The diagnosis history from the objects of 0x10F3 in a list.
        /// </summary>
        /// <returns>false when the list has no flags (0x10F3:05).</returns>
        public static bool convDiagnosisHistory(ObjectDictionaryList list, out TDIAGNOSIS_HISTORY history)
        {
            history = new TDIAGNOSIS_HISTORY();
            if (list == null)
            {
                return false;
            }
            ObjectDictionaryList.TObjects flags = list[_DIAG_HISTORY_INDEX, 5];
            if (flags.name == null || flags.settingValue == null)
            {
                return false;
            }
            history.flags = (ushort)ToUInt64Bits(flags.settingValue);
            history.maximumMessages = (byte)ToUInt64Bits(list[_DIAG_HISTORY_INDEX, 1].settingValue);
            history.showEmergencyMessage = (history.flags & 0x0001) != 0;
            history.showInfoMessage = (history.flags & 0x0002) == 0;
            history.showWarningMessage = (history.flags & 0x0004) == 0;
            history.showErrorMessage = (history.flags & 0x0008) == 0;
            history.currentMode = (history.flags & 0x0010) != 0;
            foreach (ObjectDictionaryList.TObjects message in list.getTObjectsList().Where(o => o.index == _DIAG_HISTORY_INDEX && o.subIndex >= 6))
            {
                byte[] data = MessageBytes(message);
                if (data.Length < _DIAG_MESSAGE_HEADER || data.All(b => b == 0))
                {
                    continue;
                }
                history.diagMessages.Add(new TDIAGNOSIS_HISTORY_DIGAMESSAGE
                {
                    diagCode = BitConverter.ToUInt32(LittleEndian(data, 0, 4), 0),
                    flags = BitConverter.ToUInt16(LittleEndian(data, 4, 2), 0) & 0x000F,
                    textId = BitConverter.ToUInt16(LittleEndian(data, 6, 2), 0),
                    timeStamp = BitConverter.ToUInt64(LittleEndian(data, 8, 8), 0),
                });
            }
            history.diagMessages = history.diagMessages.OrderBy(m => m.timeStamp).ToList();
            return true;
        }
        #endregion

        #region Private Methods
        private static IEnumerable<XAttribute> RangeAttributes(int startIndex, int endIndex)
        {
            return new[]
            {
                new XAttribute("StartIndex", "#x" + startIndex.ToString("X4", CultureInfo.InvariantCulture)),
                new XAttribute("EndIndex", "#x" + endIndex.ToString("X4", CultureInfo.InvariantCulture)),
            };
        }

        /// <summary>The access bit that allows writing in a state (0 for states without CoE writes).</summary>
        private static ushort WriteBitOfState(int state)
        {
            string name = (Enum.GetName(typeof(EcEtherCatState), state) ?? String.Empty).ToUpperInvariant();
            if (name.Contains("SAFE"))
            {
                return Coe_Object_Flags.WRITE_SAFEOP;
            }
            if (name.Contains("PRE"))
            {
                return Coe_Object_Flags.WRITE_PREOP;
            }
            if (name.EndsWith("OP", StringComparison.Ordinal) || name.EndsWith("OPERATIONAL", StringComparison.Ordinal))
            {
                return Coe_Object_Flags.WRITE_OP;
            }
            return 0;
        }

        /// <summary>The octets of a message sub-index (its value text as hex bytes).</summary>
        private static byte[] MessageBytes(ObjectDictionaryList.TObjects message)
        {
            try
            {
                return HexStringGetByte(message.stringValue, " ", String.Empty, String.Empty);
            }
            catch (FormatException)
            {
                return new byte[0];
            }
        }
        #endregion
    }
}
