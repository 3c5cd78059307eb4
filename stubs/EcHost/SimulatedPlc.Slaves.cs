// Stand-in for the host program (stubs/EcHost): not the real host. The simulated PLC's access to the slaves
// (see SimulatedPlc.cs): the slave list of a bus scan, CoE (with the diagnosis history as object 0x10F3), ESC
// registers, EEPROM, port error counters and the explicit device id, all on the device memory the engine
// stand-in keeps per bus slave (EcSimulatedSlaveMemory).
// Slave list (the form DeviceViewModel.SetSlaveDataFromMewtocol and CheckMismatch read): big-endian words, the
// number of entries, then 53 words per slave in bus order: word 0 its id (bus position + 1), words 2/4/6/8
// the ids of its neighbours on ports A/B/C/D (0 the master, 0xFFFF none), 14/15 vendor id, 16/17 product
// code, 18/19 revision (low word first), 28 station address, 29 configured station address; the rest 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using EcCore;
using EcResources;

namespace EcHost
{
    internal partial class SimulatedPlc
    {
        #region Constants
        private const int _SLAVE_INFO_WORDS = 53;
        private const ushort _NO_NEIGHBOUR = 0xFFFF;
        private const ushort _DIAG_HISTORY_INDEX = 0x10F3;
        private const ushort _ESC_STATION_ALIAS = 0x0012;
        private const ushort _ESC_AL_CONTROL = 0x0120;
        private const ushort _ESC_ERROR_COUNTERS = 0x0300;
        private const int _ESC_ERROR_COUNTER_BYTES = 0x14;
        private const ushort _ACCESS_READ = 0x0007;
        private const ushort _ACCESS_READ_WRITE = 0x003F;
        #endregion

        #region Bus scan
        /// <summary>The slaves on the bus: their station addresses and the slave list file.</summary>
        public int GetOnlySlave(out List<ushort> addresses, out string slaveInfoFile, out string errorMessage)
        {
            string coeBaseFile;
            return Scan(false, out addresses, out slaveInfoFile, out coeBaseFile, out errorMessage);
        }

        /// <summary>
        /// The slaves on the bus with their object dictionaries: per slave n (from 1) the files
        /// &lt;base&gt;_nnn_01 (its CoE data file) and &lt;base&gt;_nnn_02 (empty), which the reader joins.
        /// </summary>
        public int GetSlaveAndCoeFile(out List<ushort> addresses, out string slaveInfoFile, out string coeBaseFile, out string errorMessage)
        {
            return Scan(true, out addresses, out slaveInfoFile, out coeBaseFile, out errorMessage);
        }

        private int Scan(bool withCoe, out List<ushort> addresses, out string slaveInfoFile, out string coeBaseFile, out string errorMessage)
        {
            List<ushort> found = new List<ushort>();
            string infoName = null;
            string coeName = null;
            int result = Call(out errorMessage, () =>
            {
                IList<EcSlave> slaves = EcSimulatedMaster.BusSlaves;
                if (slaves.Count == 0)
                {
                    return "No slave found on the bus. " + EcSimulatedMaster.BusInfo;
                }
                found.AddRange(slaves.Select(s => (ushort)s.Address));
                infoName = WriteUpload("SlaveInfo", ".bin", SlaveInfo(slaves));
                if (withCoe)
                {
                    coeName = NewUploadName("CoeBase", String.Empty);
                    for (int i = 0; i < slaves.Count; i++)
                    {
                        string part = UploadPath(String.Format(CultureInfo.InvariantCulture, "{0}_{1:D3}_", coeName, i + 1));
                        CoeDocument(EcSimulatedSlaveMemory.OfBusSlave(slaves[i]), 0x0000, 0xFFFF).Save(part + "01");
                        File.WriteAllBytes(part + "02", new byte[0]);
                    }
                }
                return null;
            });
            addresses = found;
            slaveInfoFile = infoName;
            coeBaseFile = coeName;
            return result == _RESULT_ERROR && found.Count == 0 ? _RESULT_NO_SLAVE : result;
        }

        private static byte[] SlaveInfo(IList<EcSlave> slaves)
        {
            Dictionary<EcSlave, ushort> ids = new Dictionary<EcSlave, ushort>();
            for (int i = 0; i < slaves.Count; i++)
            {
                ids[slaves[i]] = (ushort)(i + 1);
            }
            ushort[] words = new ushort[1 + _SLAVE_INFO_WORDS * slaves.Count];
            words[0] = (ushort)slaves.Count;
            for (int i = 0; i < slaves.Count; i++)
            {
                EcSlave slave = slaves[i];
                int entry = 1 + _SLAVE_INFO_WORDS * i;
                words[entry] = ids[slave];
                for (int port = 0; port < 4; port++)
                {
                    words[entry + 2 + 2 * port] = _NO_NEIGHBOUR;
                }
                foreach (EcSlave.SlavePort port in slave.Ports.Where(p => p.Index >= 0 && p.Index < 4))
                {
                    EcSlave neighbour = port.IsOutput ? port.ConnectedSlave : slave.Parent;
                    ushort id;
                    if (neighbour != null)
                    {
                        words[entry + 2 + 2 * port.Index] = ids.TryGetValue(neighbour, out id) ? id : (ushort)0;
                    }
                }
                words[entry + 14] = (ushort)slave.VendorId;
                words[entry + 15] = (ushort)(slave.VendorId >> 16);
                words[entry + 16] = (ushort)slave.ProductCode;
                words[entry + 17] = (ushort)(slave.ProductCode >> 16);
                words[entry + 18] = (ushort)slave.RevisionNo;
                words[entry + 19] = (ushort)(slave.RevisionNo >> 16);
                words[entry + 28] = (ushort)slave.Address;
                words[entry + 29] = (ushort)slave.Address;
            }
            return words.SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).ToArray();
        }
        #endregion

        #region CoE
        /// <summary>
        /// The objects of an index range as a CoE data file, every sub-index with its current value (the
        /// callers that ask for "not all sub-items" also read the sub-indices).
        /// </summary>
        public int GetCoe(ushort address, ushort startIndex, ushort endIndex, ushort subItemAll, out string fileName, out string errorMessage, bool withProgress, bool isCancelable)
        {
            string name = null;
            int result = Call(out errorMessage, () =>
            {
                EcSimulatedSlaveMemory memory = MemoryAt(address);
                if (memory == null)
                {
                    return NoSlaveText(address);
                }
                name = WriteUpload("Coe", ".xml", CoeDocument(memory, startIndex, endIndex));
                return null;
            });
            fileName = name;
            return result;
        }

        /// <summary>Writes the objects of a CoE download file in the index range; each read-back shows the value.</summary>
        public int WriteCoe(ushort address, ushort startIndex, ushort endIndex, string sourceFile, out string errorMessage, bool withProgress)
        {
            return Call(out errorMessage, () =>
            {
                EcSimulatedSlaveMemory memory = MemoryAt(address);
                ObjectDictionaryList list;
                if (memory == null)
                {
                    return NoSlaveText(address);
                }
                if (!ObjectDictionaryList.xmlImport(sourceFile, out list))
                {
                    return "Not a CoE data file: " + sourceFile;
                }
                EcSlaveCoe.CoeOd od = memory.ReadObjectDictionary();
                List<string> failures = list.getTObjectsList()
                    .Where(o => o.index >= startIndex && o.index <= endIndex)
                    .Select(o => o.index == _DIAG_HISTORY_INDEX ? WriteHistory(memory, o) : WriteObject(memory, od, o))
                    .Where(f => f != null)
                    .ToList();
                return String.Join(" ", failures);
            });
        }

        private static XDocument CoeDocument(EcSimulatedSlaveMemory memory, ushort startIndex, ushort endIndex)
        {
            XElement root = new XElement("CoeData");
            foreach (EcSlaveCoe.CoeOd.Entry entry in memory.ReadObjectDictionary().Entries
                .Where(e => e.Index >= startIndex && e.Index <= endIndex && e.Index != _DIAG_HISTORY_INDEX))
            {
                foreach (EcSlaveCoe.CoeOd.SubEntry subEntry in entry.SubEntries)
                {
                    byte[] data;
                    uint abortCode;
                    bool readable = memory.CoeUpload(entry.Index, (byte)subEntry.SubIndex, false, out data, out abortCode);
                    root.Add(ObjectElement(entry.Index, subEntry.SubIndex, subEntry.Name, EcCoeDataType.Get(TypeName(subEntry), 0),
                        readable ? data : null, AccessWord(subEntry.Flags)));
                }
            }
            if (startIndex <= _DIAG_HISTORY_INDEX && _DIAG_HISTORY_INDEX <= endIndex)
            {
                root.Add(HistoryElements(memory.ReadDiagHistory()));
            }
            return new XDocument(root);
        }

        /// <summary>
        /// One sub-index in the form ObjectDictionaryList reads: a type name it knows, the bit length and the
        /// value (number, TRUE/FALSE, text, or hex octets); no value when data is null.
        /// </summary>
        private static XElement ObjectElement(ushort index, uint subIndex, string name, EcCoeDataType type, byte[] data, ushort access)
        {
            int bytes = data != null ? data.Length : type.ByteSize;
            string typeName;
            int bitLength;
            string value = String.Empty;
            switch (type.Kind)
            {
                case EcCoeDataType.EKind.Bool:
                case EcCoeDataType.EKind.Unsigned:
                case EcCoeDataType.EKind.Signed:
                case EcCoeDataType.EKind.Real:
                    typeName = type.Kind == EcCoeDataType.EKind.Bool ? "BOOL" : type.Name.ToUpperInvariant() == "BIT8" ? "USINT" : type.Name.ToUpperInvariant();
                    bitLength = type.BitSize;
                    if (data != null)
                    {
                        object number = type.Decode(data);
                        value = number is bool ? ((bool)number ? "TRUE" : "FALSE")
                            : number is IFormattable && (number is float || number is double) ? ((IFormattable)number).ToString("R", CultureInfo.InvariantCulture)
                            : Convert.ToString(number, CultureInfo.InvariantCulture);
                    }
                    break;
                case EcCoeDataType.EKind.String:
                case EcCoeDataType.EKind.UnicodeString:
                    typeName = type.Kind == EcCoeDataType.EKind.String ? String.Format(CultureInfo.InvariantCulture, "STRING({0})", bytes) : "UNICODE_STRING";
                    bitLength = 8 * bytes;
                    value = data != null ? Convert.ToString(type.Decode(data), CultureInfo.InvariantCulture) : String.Empty;
                    break;
                default:
                    typeName = bytes > 0 ? String.Format(CultureInfo.InvariantCulture, "ARRAY [0..{0}] OF BYTE", bytes - 1) : "OCTET_STRING";
                    bitLength = 8 * bytes;
                    value = EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(data);
                    break;
            }
            return new XElement("Object",
                new XAttribute("Index", "#x" + index.ToString("X4", CultureInfo.InvariantCulture)),
                new XAttribute("SubIndex", subIndex),
                new XAttribute("Name", name ?? String.Empty),
                new XAttribute("Type", typeName),
                new XAttribute("BitLength", bitLength),
                new XAttribute("Access", "#x" + access.ToString("X4", CultureInfo.InvariantCulture)),
                new XAttribute("Value", value));
        }

        private static string WriteObject(EcSimulatedSlaveMemory memory, EcSlaveCoe.CoeOd od, ObjectDictionaryList.TObjects obj)
        {
            EcSlaveCoe.CoeOd.SubEntry subEntry = od.Entries.Where(e => e.Index == obj.index).SelectMany(e => e.SubEntries)
                .FirstOrDefault(s => s.SubIndex == obj.subIndex);
            uint abortCode = EcSimulatedSlaveMemory.ABORT_NO_OBJECT;
            byte[] data = subEntry == null ? null : EcCoeDataType.Get(TypeName(subEntry), 0).Encode(obj.settingValue ?? obj.stringValue);
            if (subEntry != null && data == null)
            {
                return String.Format(CultureInfo.InvariantCulture, "0x{0:X4}:{1:D2}: the value does not fit.", obj.index, obj.subIndex);
            }
            if (subEntry == null || !memory.CoeDownload(obj.index, (byte)obj.subIndex, false, data, out abortCode))
            {
                return String.Format(CultureInfo.InvariantCulture, "0x{0:X4}:{1:D2}: SDO abort 0x{2:X8}.", obj.index, obj.subIndex, abortCode);
            }
            return null;
        }

        private static string TypeName(EcSlaveCoe.CoeOd.SubEntry subEntry)
        {
            return subEntry.CoeOdObject as string ?? subEntry.TypeAsString;
        }

        private static ushort AccessWord(IEnumerable<EcSlaveCoe.ECoeOdFlags> flags)
        {
            ushort access = 0;
            foreach (EcSlaveCoe.ECoeOdFlags flag in flags ?? new EcSlaveCoe.ECoeOdFlags[0])
            {
                switch (flag)
                {
                    case EcSlaveCoe.ECoeOdFlags.ReadPreop: access |= 0x0001; break;
                    case EcSlaveCoe.ECoeOdFlags.ReadSafeop: access |= 0x0002; break;
                    case EcSlaveCoe.ECoeOdFlags.ReadOp: access |= 0x0004; break;
                    case EcSlaveCoe.ECoeOdFlags.WritePreop:
                    case EcSlaveCoe.ECoeOdFlags.AccessWritePreOp: access |= 0x0008; break;
                    case EcSlaveCoe.ECoeOdFlags.WriteSafeop:
                    case EcSlaveCoe.ECoeOdFlags.AccessWriteSafeOp: access |= 0x0010; break;
                    case EcSlaveCoe.ECoeOdFlags.WriteOp:
                    case EcSlaveCoe.ECoeOdFlags.AccessWriteOp: access |= 0x0020; break;
                    case EcSlaveCoe.ECoeOdFlags.RxPdoMapping: access |= 0x0040; break;
                    case EcSlaveCoe.ECoeOdFlags.TxPdoMapping: access |= 0x0080; break;
                }
            }
            return access;
        }
        #endregion

        #region Diagnosis history (0x10F3)
        /// <summary>
        /// The history as object 0x10F3 (ETG.1020): 1 maximum messages, 2 newest message, 3 newest acknowledged
        /// message, 4 new messages available, 5 flags (bit 0 emergency, bits 1-3 info/warning/error off, bit 4
        /// overwrite mode, bit 5 buffer overwritten), 6 on the messages (diagnosis code, flags with the type,
        /// text id 0 (the memory keeps texts, not ids), time stamp).
        /// </summary>
        private static IEnumerable<XElement> HistoryElements(EcSlaveDiagHistory history)
        {
            int messages = history.Entries.Count;
            int acknowledged = history.Entries.FindIndex(e => e.MsgId == history.NewestAckMessage);
            int flags = (history.ShowEmergencyMessages ? 0x01 : 0) | (history.ShowInfoMessages ? 0 : 0x02) | (history.ShowWarningMessages ? 0 : 0x04)
                | (history.ShowErrorMessages ? 0 : 0x08) | (history.AcknowledgeMode ? 0 : 0x10) | (history.BufferOverrun ? 0x20 : 0);
            EcCoeDataType usint = EcCoeDataType.Get("USINT", 0);
            yield return ObjectElement(_DIAG_HISTORY_INDEX, 0, "SubIndex 000", usint, new[] { (byte)(5 + messages) }, _ACCESS_READ);
            yield return ObjectElement(_DIAG_HISTORY_INDEX, 1, "Maximum Messages", usint, new[] { (byte)history.MaximumMessages }, _ACCESS_READ);
            yield return ObjectElement(_DIAG_HISTORY_INDEX, 2, "Newest Message", usint, new[] { (byte)(messages == 0 ? 0 : 5 + messages) }, _ACCESS_READ);
            yield return ObjectElement(_DIAG_HISTORY_INDEX, 3, "Newest Acknowledged Message", usint, new[] { (byte)(acknowledged < 0 ? 0 : 6 + acknowledged) }, _ACCESS_READ_WRITE);
            yield return ObjectElement(_DIAG_HISTORY_INDEX, 4, "New Messages Available", EcCoeDataType.Get("BOOL", 0),
                new[] { (byte)(history.Entries.Any(e => !e.Acknowledged) ? 1 : 0) }, _ACCESS_READ);
            yield return ObjectElement(_DIAG_HISTORY_INDEX, 5, "Flags", EcCoeDataType.Get("UINT", 0), BitConverter.GetBytes((ushort)flags), _ACCESS_READ_WRITE);
            for (int i = 0; i < messages; i++)
            {
                EcSlaveDiagHistory.Entry entry = history.Entries[i];
                byte[] data = BitConverter.GetBytes(entry.DiagCode)
                    .Concat(BitConverter.GetBytes((ushort)entry.Type))
                    .Concat(BitConverter.GetBytes((ushort)0))
                    .Concat(BitConverter.GetBytes(entry.Time))
                    .ToArray();
                yield return ObjectElement(_DIAG_HISTORY_INDEX, (uint)(6 + i), String.Format(CultureInfo.InvariantCulture, "Diagnosis Message {0:D3}", i + 1),
                    EcCoeDataType.Get("OCTET_STRING", 0), data, _ACCESS_READ);
            }
        }

        /// <summary>A write to 0x10F3: sub-index 3 (0 clears the messages, else acknowledges them) or 5 (the flags).</summary>
        private static string WriteHistory(EcSimulatedSlaveMemory memory, ObjectDictionaryList.TObjects obj)
        {
            ulong value = EcFuncs.ToUInt64Bits(obj.settingValue ?? obj.stringValue);
            if (obj.subIndex == 3)
            {
                memory.ApplyDiagTask(value == 0 ? EcSlaveDiagHistory.ETask.ModelChangedOrResetCritical : EcSlaveDiagHistory.ETask.AcknowledgeAllMessages, true);
                return null;
            }
            if (obj.subIndex != 5)
            {
                return String.Format(CultureInfo.InvariantCulture, "0x{0:X4}:{1:D2}: SDO abort 0x{2:X8}.", obj.index, obj.subIndex, EcSimulatedSlaveMemory.ABORT_READ_ONLY);
            }
            memory.ApplyDiagTask(EcSlaveDiagHistory.ETask.ShowEmergencyMessages, (value & 0x01) != 0);
            memory.ApplyDiagTask(EcSlaveDiagHistory.ETask.ShowInfoMessages, (value & 0x02) == 0);
            memory.ApplyDiagTask(EcSlaveDiagHistory.ETask.ShowWarningMessages, (value & 0x04) == 0);
            memory.ApplyDiagTask(EcSlaveDiagHistory.ETask.ShowErrorMessages, (value & 0x08) == 0);
            memory.ApplyDiagTask(EcSlaveDiagHistory.ETask.AcknowledgeMode, (value & 0x10) == 0);
            return null;
        }
        #endregion

        #region ESC, EEPROM, port status
        /// <summary>ESC bytes from the start to the end address.</summary>
        public int GetEsc(ushort address, ushort startAddress, ushort endAddress, out string fileName, out string errorMessage, bool withProgress)
        {
            return ReadMemory(address, m => ReadEscBytes(m, startAddress, endAddress - startAddress + 1), "Esc", out fileName, out errorMessage);
        }

        /// <summary>
        /// Writes the bytes of the download file at the start address (a write of AL control also asks the
        /// simulated master for that state).
        /// </summary>
        public int WriteEsc(ushort address, ushort startAddress, ushort endAddress, string sourceFile, out string errorMessage, bool withProgress)
        {
            return Call(out errorMessage, () =>
            {
                EcSimulatedSlaveMemory memory = MemoryAt(address);
                byte[] data = File.ReadAllBytes(sourceFile);
                EcEtherCatState state;
                if (memory == null)
                {
                    return NoSlaveText(address);
                }
                if (!memory.WriteEsc(startAddress, data))
                {
                    return "ESC write beyond the address space.";
                }
                int alControl = _ESC_AL_CONTROL - startAddress;
                if (alControl >= 0 && alControl < data.Length && TryGetState(data[alControl] & 0x0F, out state))
                {
                    EcSimulatedMaster.SetSlaveState(memory.BusSlave, state);
                }
                return null;
            });
        }

        /// <summary>EEPROM words from the start to the end word, little-endian.</summary>
        public int GetEeprom(ushort address, ushort startWord, ushort endWord, out string fileName, out string errorMessage, bool withProgress)
        {
            return ReadMemory(address, m =>
            {
                byte[] data;
                return m.ReadEeprom(2 * startWord, 2 * (endWord - startWord + 1), out data) ? data : null;
            }, "Eeprom", out fileName, out errorMessage);
        }

        /// <summary>Writes the words of the download file from the start word on.</summary>
        public int WriteEeprom(ushort address, ushort startWord, ushort endWord, string sourceFile, out string errorMessage, bool withProgress)
        {
            return Call(out errorMessage, () =>
            {
                EcSimulatedSlaveMemory memory = MemoryAt(address);
                if (memory == null)
                {
                    return NoSlaveText(address);
                }
                return memory.WriteEeprom(2 * startWord, File.ReadAllBytes(sourceFile)) ? null : "EEPROM write beyond the EEPROM.";
            });
        }

        /// <summary>The error counters of a slave's ports (ESC 0x0300-0x0313).</summary>
        public int GetPortStatus(ushort address, out string fileName, out string errorMessage, bool withProgress)
        {
            return ReadMemory(address, m => ReadEscBytes(m, _ESC_ERROR_COUNTERS, _ESC_ERROR_COUNTER_BYTES), "PortStatus", out fileName, out errorMessage);
        }

        /// <summary>Clears the error counters of a slave, or of every slave for address 0.</summary>
        public int ClearErrorCounters(ushort address, out string errorMessage, bool withProgress)
        {
            return Call(out errorMessage, () =>
            {
                List<EcSlave> slaves = address == 0 ? EcSimulatedMaster.BusSlaves.ToList() : EcSimulatedMaster.BusSlaves.Where(s => s.Address == address).ToList();
                if (address != 0 && slaves.Count == 0)
                {
                    return NoSlaveText(address);
                }
                foreach (EcSlave slave in slaves)
                {
                    EcSimulatedSlaveMemory.OfBusSlave(slave).WriteEsc(_ESC_ERROR_COUNTERS, new byte[_ESC_ERROR_COUNTER_BYTES]);
                }
                return null;
            });
        }

        /// <summary>
        /// The explicit device id of the slave at a station address (its station alias); -1 when there is no
        /// such slave, as the caller checks.
        /// </summary>
        public int GetExplicitDeviceId(ushort address, out ushort deviceId, out string errorMessage, bool withProgress, bool withOnlineControl)
        {
            ushort id = 0;
            int result = Call(out errorMessage, () =>
            {
                EcSimulatedSlaveMemory memory = MemoryAt(address);
                byte[] data = memory == null ? null : ReadEscBytes(memory, _ESC_STATION_ALIAS, 2);
                if (data == null)
                {
                    return NoSlaveText(address);
                }
                id = BitConverter.ToUInt16(data, 0);
                return null;
            });
            deviceId = id;
            return result == _RESULT_OK ? _RESULT_OK : -1;
        }

        private int ReadMemory(ushort address, Func<EcSimulatedSlaveMemory, byte[]> read, string kind, out string fileName, out string errorMessage)
        {
            string name = null;
            int result = Call(out errorMessage, () =>
            {
                EcSimulatedSlaveMemory memory = MemoryAt(address);
                byte[] data = memory == null ? null : read(memory);
                if (memory == null)
                {
                    return NoSlaveText(address);
                }
                if (data == null)
                {
                    return "Read beyond the address space.";
                }
                name = WriteUpload(kind, ".bin", data);
                return null;
            });
            fileName = name;
            return result;
        }

        private static byte[] ReadEscBytes(EcSimulatedSlaveMemory memory, ushort offset, int length)
        {
            byte[] data;
            return memory.ReadEsc(offset, length, out data) ? data : null;
        }

        private static EcSimulatedSlaveMemory MemoryAt(ushort address)
        {
            EcSlave slave = FindBusSlave(address);
            return slave == null ? null : EcSimulatedSlaveMemory.OfBusSlave(slave);
        }
        #endregion
    }
}
