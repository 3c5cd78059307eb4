// Stand-in for the engine (EcCore): not the real engine.
// The device memory of one slave of the simulated bus (kept per bus slave of EcSimulatedMaster, so it lasts as
// long as the bus file is not changed): its CoE object dictionary with current values, its EEPROM, its ESC
// registers, its AoE data and its diagnosis history. Everything starts from the bus slave's identity and
// configuration (ESI device, object dictionary, DC settings); what is written reads back. No timing, no frames.
// The engine's device calls (EcSlaveCoe, EcSlaveEeprom, EcSlaveAoe) use it, and so may the host's device access.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using EcEniEngine;

namespace EcCore
{
    public sealed class EcSimulatedSlaveMemory
    {
        #region Constants

        /// <summary>Size of the ESC address space kept (registers 0x0000-0x0FFF and process RAM).</summary>
        private const int _ESC_SIZE = 0x10000;

        /// <summary>SDO abort codes.</summary>
        public const uint ABORT_NONE = 0;
        public const uint ABORT_READ_ONLY = 0x06010002;
        public const uint ABORT_WRITE_ONLY = 0x06010001;
        public const uint ABORT_NO_OBJECT = 0x06020000;
        public const uint ABORT_NO_SUBINDEX = 0x06090011;
        public const uint ABORT_LENGTH_TOO_LOW = 0x06070013;

        /// <summary>AoE error codes.</summary>
        public const uint AOE_TARGET_PORT_NOT_FOUND = 0x0006;

        #endregion

        #region Fields

        private static readonly ConditionalWeakTable<EcSlave, EcSimulatedSlaveMemory> _MEMORIES = new ConditionalWeakTable<EcSlave, EcSimulatedSlaveMemory>();

        private readonly object _LOCK = new object();
        private readonly SortedDictionary<ushort, EcSlaveCoe.CoeOdEntry> _OBJECTS = new SortedDictionary<ushort, EcSlaveCoe.CoeOdEntry>();
        private readonly byte[] _ESC = new byte[_ESC_SIZE];
        private readonly Dictionary<string, byte[]> _AOE = new Dictionary<string, byte[]>();
        private readonly EcSlaveDiagHistory _HISTORY = new EcSlaveDiagHistory();
        private byte[] n_eeprom;

        #endregion

        #region Constructors

        private EcSimulatedSlaveMemory(EcSlave busSlave)
        {
            BusSlave = busSlave;
            AoeNetId = busSlave.AoeData == null ? string.Empty : busSlave.AoeData.EffectiveNetId;
            InitObjects();
            InitEeprom();
            InitEsc();
            AddDiagMessage(EcSlaveDiagHistory.EType.Info, 0x0000E000, "Device started");
        }

        #endregion

        #region Access

        /// <summary>The memory of the bus slave at the configured slave's address while its device is connected, else null.</summary>
        public static EcSimulatedSlaveMemory Of(EcSlave configuredSlave)
        {
            var busSlave = EcSimulatedMaster.FindBusSlave(configuredSlave);
            return busSlave == null ? null : OfBusSlave(busSlave);
        }

        /// <summary>The memory of a slave of the simulated bus (created on first use).</summary>
        internal static EcSimulatedSlaveMemory OfBusSlave(EcSlave busSlave)
        {
            return _MEMORIES.GetValue(busSlave, slave => new EcSimulatedSlaveMemory(slave));
        }

        /// <summary>The slave of the simulated bus this memory belongs to.</summary>
        public EcSlave BusSlave { get; private set; }

        /// <summary>The slave's AMS NetId (empty when it has no AoE).</summary>
        public string AoeNetId { get; private set; }

        #endregion

        #region CoE

        private void InitObjects()
        {
            var entries = BusSlave.CoeData == null ? null : BusSlave.CoeData.OdEntries;
            if (entries == null || entries.Count == 0)
            {
                // a bus file without objects: the dictionary of the slave's ESI device
                var esi = EcEsiManager.Create(null).FindDevice(BusSlave.VendorId, BusSlave.ProductCode, BusSlave.RevisionNo);
                entries = esi == null || esi.Xml == null ? null : EcCoeEsiReader.ReadDictionary(esi.Xml);
            }
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    var copy = new EcSlaveCoe.CoeOdEntry { Index = entry.Index, Name = entry.Name, TypeName = entry.TypeName };
                    copy.SubEntries = entry.SubEntries.Select(s => s.Clone(copy)).ToList();
                    _OBJECTS[entry.Index] = copy;
                }
            }
            if (_OBJECTS.Count == 0 && !BusSlave.IsSupported(EcSlave.EFeature.CanOverEthercat))
            {
                return;
            }
            // the identity object always tells the slave's identity
            var identity = EnsureObject(0x1018, "Identity", "DT1018");
            SetObjectValue(identity, 0, "SubIndex 000", "USINT", 4);
            SetObjectValue(identity, 1, "Vendor ID", "UDINT", BusSlave.VendorId);
            SetObjectValue(identity, 2, "Product code", "UDINT", BusSlave.ProductCode);
            SetObjectValue(identity, 3, "Revision", "UDINT", BusSlave.RevisionNo);
            SetObjectValue(identity, 4, "Serial number", "UDINT", 0u);
            if (!_OBJECTS.ContainsKey(0x1008))
            {
                var name = BusSlave.Type ?? BusSlave.Name ?? string.Empty;
                var deviceName = EnsureObject(0x1008, "Device name", string.Format(CultureInfo.InvariantCulture, "STRING({0})", name.Length));
                SetObjectValue(deviceName, 0, "Device name", deviceName.TypeName, name);
            }
        }

        private EcSlaveCoe.CoeOdEntry EnsureObject(ushort index, string name, string typeName)
        {
            EcSlaveCoe.CoeOdEntry entry;
            if (!_OBJECTS.TryGetValue(index, out entry))
            {
                entry = new EcSlaveCoe.CoeOdEntry { Index = index, Name = name, TypeName = typeName };
                _OBJECTS[index] = entry;
            }
            return entry;
        }

        private static void SetObjectValue(EcSlaveCoe.CoeOdEntry entry, uint subIndex, string name, string typeName, object value)
        {
            var subEntry = entry.SubEntries.FirstOrDefault(s => s.SubIndex == subIndex);
            if (subEntry == null)
            {
                var type = EcCoeDataType.Get(typeName, 0);
                subEntry = new EcSlaveCoe.CoeOdSubEntry
                {
                    Parent = entry,
                    SubIndex = subIndex,
                    Name = name,
                    Type = type.OdType,
                    TypeAsString = typeName,
                    BitSize = type.BitSize,
                    CoeOdObject = typeName,
                    Flags = new List<EcSlaveCoe.ECoeOdFlags> { EcSlaveCoe.ECoeOdFlags.ReadPreop, EcSlaveCoe.ECoeOdFlags.ReadSafeop, EcSlaveCoe.ECoeOdFlags.ReadOp },
                };
                subEntry.FlagsAsString = EcCoeEsiReader.FlagsText(subEntry.Flags);
                entry.SubEntries.Add(subEntry);
                entry.SubEntries.Sort((a, b) => a.SubIndex.CompareTo(b.SubIndex));
            }
            subEntry.SetData(subEntry.DataType.Encode(value) ?? new byte[0]);
        }

        /// <summary>SDO upload: the bytes of a sub-index, or with complete access of the sub-indices from subIndex on.</summary>
        public bool CoeUpload(ushort index, byte subIndex, bool completeAccess, out byte[] data, out uint abortCode)
        {
            lock (_LOCK)
            {
                data = null;
                var subEntries = FindSubEntries(index, subIndex, completeAccess, out abortCode);
                if (subEntries == null)
                {
                    return false;
                }
                if (subEntries.Any(s => !s.IsReadable))
                {
                    abortCode = ABORT_WRITE_ONLY;
                    return false;
                }
                data = subEntries.SelectMany(s => s.GetData()).ToArray();
                abortCode = ABORT_NONE;
                return true;
            }
        }

        /// <summary>SDO download: the bytes into a sub-index, or with complete access into the sub-indices from subIndex on.</summary>
        public bool CoeDownload(ushort index, byte subIndex, bool completeAccess, byte[] data, out uint abortCode)
        {
            lock (_LOCK)
            {
                var subEntries = FindSubEntries(index, subIndex, completeAccess, out abortCode);
                if (subEntries == null)
                {
                    return false;
                }
                if (subEntries.Any(s => !s.IsWritable))
                {
                    abortCode = ABORT_READ_ONLY;
                    return false;
                }
                int offset = 0;
                var parts = new List<byte[]>();
                foreach (var subEntry in subEntries)
                {
                    var type = subEntry.DataType;
                    var length = type.IsText || type.Kind == EcCoeDataType.EKind.Unknown
                        ? (subEntries.Count == 1 ? data.Length - offset : subEntry.GetData().Length)
                        : type.ByteSize;
                    if (offset + length > data.Length)
                    {
                        abortCode = ABORT_LENGTH_TOO_LOW;
                        return false;
                    }
                    parts.Add(data.Skip(offset).Take(length).ToArray());
                    offset += length;
                }
                for (int i = 0; i < subEntries.Count; i++)
                {
                    subEntries[i].SetData(parts[i]);
                }
                abortCode = ABORT_NONE;
                return true;
            }
        }

        /// <summary>
        /// The sub-entries an SDO access reaches: the sub-index, or with complete access the sub-indices from it on;
        /// null with the abort code when the object or the sub-index does not exist.
        /// </summary>
        private List<EcSlaveCoe.CoeOdSubEntry> FindSubEntries(ushort index, byte subIndex, bool completeAccess, out uint abortCode)
        {
            EcSlaveCoe.CoeOdEntry entry;
            if (!_OBJECTS.TryGetValue(index, out entry))
            {
                abortCode = ABORT_NO_OBJECT;
                return null;
            }
            var subEntries = completeAccess
                ? entry.SubEntries.Where(s => s.SubIndex >= subIndex).ToList()
                : entry.SubEntries.Where(s => s.SubIndex == subIndex).ToList();
            abortCode = subEntries.Count == 0 ? ABORT_NO_SUBINDEX : ABORT_NONE;
            return subEntries.Count == 0 ? null : subEntries;
        }

        /// <summary>The slave's object dictionary with its current values.</summary>
        public EcSlaveCoe.CoeOd ReadObjectDictionary()
        {
            lock (_LOCK)
            {
                var od = new EcSlaveCoe.CoeOd();
                foreach (var entry in _OBJECTS.Values)
                {
                    var odEntry = new EcSlaveCoe.CoeOd.Entry { Index = entry.Index, Name = entry.Name, Parent = od };
                    foreach (var subEntry in entry.SubEntries)
                    {
                        odEntry.SubEntries.Add(new EcSlaveCoe.CoeOd.SubEntry
                        {
                            Parent = odEntry,
                            SubIndex = subEntry.SubIndex,
                            Name = subEntry.Name,
                            Value = subEntry.Value,
                            ValueAsString = subEntry.ValueAsString,
                            TypeAsString = subEntry.TypeAsString,
                            Flags = new List<EcSlaveCoe.ECoeOdFlags>(subEntry.Flags),
                            FlagsAsString = subEntry.FlagsAsString,
                            EnumValues = subEntry.EnumValues,
                            CoeOdObject = subEntry.CoeOdObject,
                        });
                    }
                    od.Entries.Add(odEntry);
                }
                return od;
            }
        }

        #endregion

        #region EEPROM

        private void InitEeprom()
        {
            n_eeprom = EcEsiToEeprom.CreateFromSlave(BusSlave)
                ?? EcEsiToEeprom.BuildIdentityOnly(BusSlave.VendorId, BusSlave.ProductCode, BusSlave.RevisionNo);
        }

        /// <summary>The EEPROM bytes from byteOffset on (at most length; fewer at the end of the EEPROM).</summary>
        public bool ReadEeprom(int byteOffset, int length, out byte[] data)
        {
            lock (_LOCK)
            {
                data = null;
                if (byteOffset < 0 || length < 0 || byteOffset > n_eeprom.Length)
                {
                    return false;
                }
                data = n_eeprom.Skip(byteOffset).Take(length).ToArray();
                return true;
            }
        }

        /// <summary>Writes bytes into the EEPROM from byteOffset on; false when they do not fit.</summary>
        public bool WriteEeprom(int byteOffset, byte[] data)
        {
            lock (_LOCK)
            {
                if (byteOffset < 0 || data == null || byteOffset + data.Length > n_eeprom.Length)
                {
                    return false;
                }
                Array.Copy(data, 0, n_eeprom, byteOffset, data.Length);
                // the station alias of the ESC follows the EEPROM's configuration area (word 4)
                WriteWord(0x0012, (ushort)(n_eeprom[8] | (n_eeprom[9] << 8)));
                return true;
            }
        }

        #endregion

        #region ESC registers

        private void InitEsc()
        {
            var esi = EcEsiManager.Create(null).FindDevice(BusSlave.VendorId, BusSlave.ProductCode, BusSlave.RevisionNo);
            var xml = esi == null ? null : esi.Xml;
            var sms = xml.Children("Sm").ToList();
            var fmmus = xml.Children("Fmmu").Count();
            var physics = BusSlave.Physics ?? string.Empty;

            _ESC[0x0000] = 0x11;                                    // type of the (simulated) ESC
            _ESC[0x0001] = 0x01;                                    // revision
            WriteWord(0x0002, 0x0001);                              // build
            _ESC[0x0004] = (byte)(fmmus > 0 ? fmmus : 3);           // FMMUs supported
            _ESC[0x0005] = (byte)(sms.Count > 0 ? sms.Count : 4);   // sync managers supported
            _ESC[0x0006] = 8;                                       // process RAM in KB
            byte ports = 0;
            for (int i = 0; i < Math.Min(4, physics.Length); i++)
            {
                var code = char.ToUpperInvariant(physics[i]) == 'K' ? 2 : char.ToUpperInvariant(physics[i]) == 'Y' ? 3 : 0;
                ports |= (byte)(code << (2 * i));
            }
            _ESC[0x0007] = ports;                                   // port descriptor
            WriteWord(0x0008, (ushort)(xml.Child("Dc") != null ? 0x0004 : 0x0000)); // ESC features: DC
            WriteWord(0x0010, (ushort)BusSlave.Address);           // configured station address
            WriteWord(0x0012, (ushort)(n_eeprom[8] | (n_eeprom[9] << 8))); // station alias (EEPROM word 4)
            WriteWord(0x0110, DlStatus);                           // DL status
            WriteWord(0x0120, 0x0001);                              // AL control
            WriteWord(0x0130, 0x0001);                              // AL status
            _ESC[0x0140] = n_eeprom[0];                             // PDI control (EEPROM word 0)
            _ESC[0x0141] = n_eeprom[1];                             // ESC configuration
            for (int i = 0; i < sms.Count && i < 16; i++)
            {
                var sm = sms[i];
                int register = 0x0800 + 8 * i;
                WriteWord(register, (ushort)EcEsiXml.ParseUInt(sm.Attr("StartAddress")));
                WriteWord(register + 2, (ushort)EcEsiXml.ParseUInt(sm.Attr("DefaultSize")));
                _ESC[register + 4] = (byte)EcEsiXml.ParseUInt(sm.Attr("ControlByte"));
                _ESC[register + 6] = (byte)(EcEsiXml.ParseBool(sm.Attr("Enable"), true) ? 1 : 0);
            }
            if (BusSlave.DcData != null)
            {
                WriteWord(0x0980, (ushort)BusSlave.DcData.AssignActivate);
                WriteDWord(0x09A0, (uint)Math.Round(BusSlave.DcData.Sync0CycleUs * 1000.0));
                WriteDWord(0x09A4, BusSlave.DcData.Settings.UseSyncUnit1 ? (uint)Math.Round(BusSlave.DcData.Sync1CycleUs * 1000.0) : 0u);
            }
        }

        /// <summary>AL status register value of the bus slave's state in the simulated master.</summary>
        private ushort AlStatus
        {
            get
            {
                var state = EcSimulatedMaster.GetSlaveState(BusSlave);
                if (state == EcEtherCatState.Operational)
                {
                    return 0x0008;
                }
                if (state == EcEtherCatState.SafeOperational)
                {
                    return 0x0004;
                }
                if (state == EcEtherCatState.PreOperational)
                {
                    return 0x0002;
                }
                if (state == EcEtherCatState.EEcEtherCatStateBootstrap)
                {
                    return 0x0003;
                }
                return 0x0001;
            }
        }

        /// <summary>
        /// DL status register from the bus topology: PDI operational; per port A..D link and "open, communication
        /// established" when the port leads to the master or to a connected slave, else "closed, no communication".
        /// </summary>
        private ushort DlStatus
        {
            get
            {
                ushort status = 0x0001;
                var input = BusSlave.InputPort;
                foreach (var port in BusSlave.Ports.Where(p => p.Index >= 0 && p.Index < 4))
                {
                    var linked = port == input || port.ConnectedSlave != null;
                    if (linked)
                    {
                        status |= (ushort)(0x0010 << port.Index);
                        status |= (ushort)(0x2 << (8 + 2 * port.Index));
                    }
                    else
                    {
                        status |= (ushort)(0x1 << (8 + 2 * port.Index));
                    }
                }
                return status;
            }
        }

        /// <summary>ESC bytes from offset on (the AL status registers follow the simulated master's state of the slave).</summary>
        public bool ReadEsc(ushort offset, int length, out byte[] data)
        {
            lock (_LOCK)
            {
                data = null;
                if (length < 0 || offset + length > _ESC_SIZE)
                {
                    return false;
                }
                WriteWord(0x0130, AlStatus);
                WriteWord(0x0120, AlStatus);
                WriteWord(0x0110, DlStatus);
                data = new byte[length];
                Array.Copy(_ESC, offset, data, 0, length);
                return true;
            }
        }

        /// <summary>Writes ESC bytes from offset on; false beyond the ESC address space.</summary>
        public bool WriteEsc(ushort offset, byte[] data)
        {
            lock (_LOCK)
            {
                if (data == null || offset + data.Length > _ESC_SIZE)
                {
                    return false;
                }
                Array.Copy(data, 0, _ESC, offset, data.Length);
                return true;
            }
        }

        private void WriteWord(int offset, ushort value)
        {
            _ESC[offset] = (byte)value;
            _ESC[offset + 1] = (byte)(value >> 8);
        }

        private void WriteDWord(int offset, uint value)
        {
            WriteWord(offset, (ushort)value);
            WriteWord(offset + 2, (ushort)(value >> 16));
        }

        #endregion

        #region AoE

        private static string AoeKey(ushort port, uint indexGroup, uint indexOffset)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1:X8}:{2:X8}", port, indexGroup, indexOffset);
        }

        /// <summary>AoE read: what was written at that port/index group/offset (zeros before), length bytes.</summary>
        public bool AoeRead(ushort port, uint indexGroup, uint indexOffset, uint length, out byte[] data, out uint errorCode)
        {
            lock (_LOCK)
            {
                data = null;
                if (string.IsNullOrEmpty(AoeNetId) || port == 0)
                {
                    errorCode = AOE_TARGET_PORT_NOT_FOUND;
                    return false;
                }
                byte[] stored;
                data = new byte[length];
                if (_AOE.TryGetValue(AoeKey(port, indexGroup, indexOffset), out stored))
                {
                    Array.Copy(stored, data, Math.Min(stored.Length, data.Length));
                }
                errorCode = 0;
                return true;
            }
        }

        /// <summary>AoE write: keeps the bytes for later reads of that port/index group/offset.</summary>
        public bool AoeWrite(ushort port, uint indexGroup, uint indexOffset, byte[] data, out uint errorCode)
        {
            lock (_LOCK)
            {
                if (string.IsNullOrEmpty(AoeNetId) || port == 0 || data == null)
                {
                    errorCode = AOE_TARGET_PORT_NOT_FOUND;
                    return false;
                }
                _AOE[AoeKey(port, indexGroup, indexOffset)] = (byte[])data.Clone();
                errorCode = 0;
                return true;
            }
        }

        #endregion

        #region Diagnosis history

        /// <summary>Adds a message to the history (the oldest goes when it is full).</summary>
        public void AddDiagMessage(EcSlaveDiagHistory.EType type, uint diagCode, string message)
        {
            lock (_LOCK)
            {
                var entries = _HISTORY.Entries;
                var msgId = (ushort)(entries.Count == 0 ? 1 : entries[entries.Count - 1].MsgId + 1);
                if (entries.Count >= _HISTORY.MaximumMessages)
                {
                    entries.RemoveAt(0);
                    _HISTORY.BufferOverrun = true;
                }
                var time = (ulong)Math.Max(0, (DateTime.UtcNow - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks) * 100UL;
                entries.Add(new EcSlaveDiagHistory.Entry { MsgId = msgId, DiagCode = diagCode, Type = type, Message = message, Time = time });
            }
        }

        /// <summary>A copy of the history: the messages the Show* settings let through, and the settings.</summary>
        public EcSlaveDiagHistory ReadDiagHistory()
        {
            lock (_LOCK)
            {
                var copy = new EcSlaveDiagHistory
                {
                    MaximumMessages = _HISTORY.MaximumMessages,
                    NewestAckMessage = _HISTORY.NewestAckMessage,
                    AcknowledgeMode = _HISTORY.AcknowledgeMode,
                    BufferOverrun = _HISTORY.BufferOverrun,
                    ShowInfoMessages = _HISTORY.ShowInfoMessages,
                    ShowWarningMessages = _HISTORY.ShowWarningMessages,
                    ShowErrorMessages = _HISTORY.ShowErrorMessages,
                    ShowEmergencyMessages = _HISTORY.ShowEmergencyMessages,
                };
                foreach (var entry in _HISTORY.Entries)
                {
                    if ((entry.Type == EcSlaveDiagHistory.EType.Info && !_HISTORY.ShowInfoMessages)
                        || (entry.Type == EcSlaveDiagHistory.EType.Warning && !_HISTORY.ShowWarningMessages)
                        || (entry.Type == EcSlaveDiagHistory.EType.Error && !_HISTORY.ShowErrorMessages))
                    {
                        continue;
                    }
                    copy.Entries.Add(new EcSlaveDiagHistory.Entry
                    {
                        MsgId = entry.MsgId,
                        DiagCode = entry.DiagCode,
                        Type = entry.Type,
                        Message = entry.Message,
                        Time = entry.Time,
                        Acknowledged = entry.Acknowledged,
                    });
                }
                return copy;
            }
        }

        /// <summary>Carries out a change the program asks of the history (show flags, acknowledge mode, acknowledge all, reset).</summary>
        public void ApplyDiagTask(EcSlaveDiagHistory.ETask task, bool value)
        {
            lock (_LOCK)
            {
                switch (task)
                {
                    case EcSlaveDiagHistory.ETask.ShowInfoMessages:
                        _HISTORY.ShowInfoMessages = value;
                        break;
                    case EcSlaveDiagHistory.ETask.ShowWarningMessages:
                        _HISTORY.ShowWarningMessages = value;
                        break;
                    case EcSlaveDiagHistory.ETask.ShowErrorMessages:
                        _HISTORY.ShowErrorMessages = value;
                        break;
                    case EcSlaveDiagHistory.ETask.ShowEmergencyMessages:
                        _HISTORY.ShowEmergencyMessages = value;
                        break;
                    case EcSlaveDiagHistory.ETask.AcknowledgeMode:
                        _HISTORY.AcknowledgeMode = value;
                        break;
                    case EcSlaveDiagHistory.ETask.AcknowledgeAllMessages:
                        foreach (var entry in _HISTORY.Entries)
                        {
                            entry.Acknowledged = true;
                        }
                        _HISTORY.NewestAckMessage = _HISTORY.Entries.Count == 0 ? 0 : _HISTORY.Entries[_HISTORY.Entries.Count - 1].MsgId;
                        break;
                    case EcSlaveDiagHistory.ETask.ModelChangedOrResetCritical:
                        _HISTORY.Entries.Clear();
                        _HISTORY.NewestAckMessage = 0;
                        _HISTORY.BufferOverrun = false;
                        break;
                }
            }
        }

        #endregion
    }
}
