// Stand-in for the engine (EcCore): not the real engine.
// The PDOs of a slave held in memory: the input (Tx) and output (Rx) PDOs with their entries, their assignment
// to sync managers, add/write/delete/move. They come from the ESI <Device> (Sm, TxPdo, RxPdo), from MDP modules
// and from the <ProcessData> of a project file or ENI, and are written back to <ProcessData>.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    public class EcSlavePdo
    {
        #region Nested types

        /// <summary>Direction of a process data sync manager, seen from the slave: In carries outputs (RxPDOs), Out carries inputs (TxPDOs).</summary>
        public enum ESyncManagerType
        {
            ESmTypeIn,
            ESmTypeOut,
        }

        /// <summary>How the bytes of an entry are swapped in the process image.</summary>
        public enum ESwapDataType
        {
            ENone,
            ESwapBytes,
            ESwapWords,
            ESwapBytesAndWords,
        }

        /// <summary>A process data sync manager of the slave.</summary>
        public class SyncManager
        {
            internal SyncManager(uint nr, ESyncManagerType type, uint startAddress)
            {
                Nr = nr;
                Type = type;
                StartAddress = startAddress;
            }

            public uint Nr { get; private set; }

            public ESyncManagerType Type { get; private set; }

            internal uint StartAddress { get; private set; }
        }

        public class PdoEntry
        {
            public PdoEntry()
            {
                Name = string.Empty;
            }

            public uint Index { get; set; }

            public uint? Subindex { get; set; }

            public uint BitLen { get; set; }

            public string Name { get; set; }

            public string Comment { get; set; }

            /// <summary>Data type name, e.g. "BOOL" or "INT"; null for a gap (alignment) entry.</summary>
            public string Datatype { get; set; }

            public ESwapDataType SwapData { get; set; }

            /// <summary>The ESI entry this entry was made from.</summary>
            public EcInfoPdoEntry EcPdoEntry { get; set; }

            public PdoEntry Clone()
            {
                return (PdoEntry)MemberwiseClone();
            }
        }

        public class Pdo
        {
            internal readonly List<PdoEntry> _ENTRIES = new List<PdoEntry>();
            internal readonly List<uint> _EXCLUDED = new List<uint>();

            public Pdo()
            {
                Name = string.Empty;
            }

            public uint Index { get; set; }

            public string Name { get; set; }

            /// <summary>The sync manager the PDO is assigned to, null when not assigned.</summary>
            public uint? Sm { get; set; }

            public bool? Mandatory { get; set; }

            public bool Fixed { get; set; }

            public bool? Virtual { get; set; }

            /// <summary>PDOs that cannot be assigned together with this one.</summary>
            public ReadOnlyCollection<uint> Excluded
            {
                get { return _EXCLUDED.AsReadOnly(); }
            }

            public ReadOnlyCollection<PdoEntry> PdoEntries
            {
                get { return _ENTRIES.AsReadOnly(); }
            }

            /// <summary>True for an output (Rx) PDO.</summary>
            internal bool IsRx { get; set; }

            /// <summary>The MDP slot whose module brought this PDO, null for the slave's own PDOs.</summary>
            public uint? SlotNr { get; internal set; }

            /// <summary>Sync managers the ESI allows for this PDO (empty: any of its direction).</summary>
            internal List<uint> AllowedSms = new List<uint>();

            internal bool IsAssigned
            {
                get { return Sm.HasValue || Mandatory == true; }
            }

            public Pdo Clone()
            {
                var clone = (Pdo)MemberwiseClone();
                clone.AllowedSms = new List<uint>(AllowedSms);
                clone.SetEntries(_ENTRIES.Select(e => e.Clone()));
                clone.SetExcluded(_EXCLUDED);
                return clone;
            }

            internal void SetEntries(IEnumerable<PdoEntry> entries)
            {
                List<PdoEntry> copy = entries.ToList();
                _ENTRIES.Clear();
                _ENTRIES.AddRange(copy);
            }

            internal void SetExcluded(IEnumerable<uint> excluded)
            {
                List<uint> copy = excluded.ToList();
                _EXCLUDED.Clear();
                _EXCLUDED.AddRange(copy);
            }
        }

        #endregion

        #region Fields

        private readonly EcSlave _SLAVE;
        private readonly List<Pdo> _INPUTS = new List<Pdo>();
        private readonly List<Pdo> _OUTPUTS = new List<Pdo>();
        private readonly List<SyncManager> _SMS = new List<SyncManager>();

        #endregion

        internal EcSlavePdo(EcSlave slave)
        {
            _SLAVE = slave;
        }

        #region Properties

        /// <summary>Input (Tx) PDOs.</summary>
        public ReadOnlyCollection<Pdo> InputPdos
        {
            get { return _INPUTS.AsReadOnly(); }
        }

        /// <summary>Output (Rx) PDOs.</summary>
        public ReadOnlyCollection<Pdo> OutputPdos
        {
            get { return _OUTPUTS.AsReadOnly(); }
        }

        /// <summary>Process data sync managers; without a description one per direction that has PDOs (SM2 outputs, SM3 inputs).</summary>
        public ReadOnlyCollection<SyncManager> SyncManagers
        {
            get
            {
                if (_SMS.Count > 0)
                {
                    return _SMS.AsReadOnly();
                }
                var defaults = new List<SyncManager>();
                if (_OUTPUTS.Count > 0)
                {
                    defaults.Add(new SyncManager(2, ESyncManagerType.ESmTypeIn, 0x1100));
                }
                if (_INPUTS.Count > 0)
                {
                    defaults.Add(new SyncManager(3, ESyncManagerType.ESmTypeOut, 0x1180));
                }
                return defaults.AsReadOnly();
            }
        }

        #endregion

        #region Public operations

        /// <summary>
        /// The sync managers the PDO can be assigned to: those of its direction (that the ESI allows for it). For a
        /// PDO the slave does not have yet, the direction follows from its index (0x1600.. outputs, 0x1A00.. inputs);
        /// without an index all process data sync managers are offered.
        /// </summary>
        public List<uint> GetSyncManagersOfPdo(Pdo pdo)
        {
            Pdo stored = Find(pdo);
            bool? rx = stored != null ? stored.IsRx : DirectionOfIndex(pdo.Index);
            var result = new List<uint>();
            foreach (bool direction in rx.HasValue ? new[] { rx.Value } : new[] { true, false })
            {
                ESyncManagerType type = direction ? ESyncManagerType.ESmTypeIn : ESyncManagerType.ESmTypeOut;
                List<uint> ofDirection = SyncManagers.Where(sm => sm.Type == type).Select(sm => sm.Nr).ToList();
                if (ofDirection.Count == 0)
                {
                    ofDirection.Add(direction ? 2u : 3u);
                }
                List<uint> allowed = stored != null ? stored.AllowedSms : pdo.AllowedSms;
                List<uint> fitting = ofDirection.Where(nr => allowed.Count == 0 || allowed.Contains(nr)).ToList();
                result.AddRange(fitting.Count > 0 ? fitting : ofDirection);
            }
            return result;
        }

        /// <summary>Direction by the standard PDO index ranges: true for outputs (Rx), false for inputs (Tx), null when neither.</summary>
        private static bool? DirectionOfIndex(uint index)
        {
            if (index >= 0x1600 && index <= 0x17FF)
            {
                return true;
            }
            if (index >= 0x1A00 && index <= 0x1BFF)
            {
                return false;
            }
            return null;
        }

        /// <summary>Adds a new PDO (output PDO when isRx) with its excluded PDOs and entries.</summary>
        public bool Add(Pdo pdo, List<uint> excluded, List<PdoEntry> entries, bool isRx)
        {
            if (pdo == null)
            {
                return false;
            }
            List<Pdo> list = isRx ? _OUTPUTS : _INPUTS;
            if (list.Any(p => p.Index == pdo.Index))
            {
                ReportError(EcCoreError.InvalidConfigurationData, string.Format("PDO 0x{0:X4} exists already", pdo.Index));
                return false;
            }
            pdo.IsRx = isRx;
            pdo.SetEntries(entries ?? new List<PdoEntry>());
            pdo.SetExcluded(excluded ?? new List<uint>());
            list.Add(pdo);
            Changed(NotificationCode.AddedPdo);
            return true;
        }

        /// <summary>Writes the PDO's values, excluded PDOs and entries into the slave's PDO of that index.</summary>
        public bool Write(Pdo pdo, List<uint> excluded, List<PdoEntry> entries)
        {
            return Write(pdo, excluded, entries, true);
        }

        /// <summary>
        /// As Write; updateDependencies = false would skip the dependency update, which the stand-in leaves to the next
        /// read of the process image either way. EPdoUpdated is sent either way.
        /// </summary>
        public bool Write(Pdo pdo, List<uint> excluded, List<PdoEntry> entries, bool updateDependencies)
        {
            Pdo stored = Find(pdo);
            if (stored == null)
            {
                return false;
            }
            if (!ReferenceEquals(stored, pdo))
            {
                stored.Index = pdo.Index;
                stored.Name = pdo.Name;
                stored.Sm = pdo.Sm;
                stored.Mandatory = pdo.Mandatory;
                stored.Fixed = pdo.Fixed;
                stored.Virtual = pdo.Virtual;
            }
            if (entries != null)
            {
                stored.SetEntries(entries);
            }
            if (excluded != null)
            {
                stored.SetExcluded(excluded);
            }
            Changed(NotificationCode.EPdoUpdated);
            return true;
        }

        /// <summary>Deletes a PDO; fixed and mandatory PDOs cannot be deleted.</summary>
        public bool Delete(Pdo pdo)
        {
            Pdo stored = Find(pdo);
            if (stored == null)
            {
                return false;
            }
            if (stored.Fixed || stored.Mandatory == true)
            {
                ReportError(EcCoreError.FixedPdoDeleteIsProhibited, string.Format("0x{0:X4}", stored.Index));
                return false;
            }
            (stored.IsRx ? _OUTPUTS : _INPUTS).Remove(stored);
            Changed(NotificationCode.RemovedPdo);
            return true;
        }

        /// <summary>Assigns the PDO to its first sync manager or removes the assignment. Assigning drops PDOs that exclude each other.</summary>
        public bool ChangeAssignment(Pdo pdo, bool assign)
        {
            Pdo stored = Find(pdo);
            if (stored == null)
            {
                return false;
            }
            if (stored.IsAssigned == assign)
            {
                return true;
            }
            if (!assign && stored.Mandatory == true)
            {
                return false;
            }
            if (!_SLAVE.IsSupported(EcSlave.EFeature.EPdoConfiguration))
            {
                ReportError(EcCoreError.FixedPdoAssignmentNotSupported, _SLAVE.Name);
                return false;
            }
            if (assign)
            {
                stored.Sm = GetSyncManagersOfPdo(stored).First();
                foreach (Pdo other in (stored.IsRx ? _OUTPUTS : _INPUTS).Where(p => p != stored && p.Mandatory != true))
                {
                    if (stored.Excluded.Contains(other.Index) || other.Excluded.Contains(stored.Index))
                    {
                        other.Sm = null;
                    }
                }
            }
            else
            {
                stored.Sm = null;
            }
            Changed(NotificationCode.EPdoUpdated);
            return true;
        }

        /// <summary>Moves the PDO by delta places in its list; tryOnly just tells whether that is possible.</summary>
        public bool MovePdo(Pdo pdo, int delta, bool tryOnly)
        {
            Pdo stored = Find(pdo);
            if (stored == null)
            {
                return false;
            }
            List<Pdo> list = stored.IsRx ? _OUTPUTS : _INPUTS;
            int from = list.IndexOf(stored);
            int to = from + delta;
            if (delta == 0 || to < 0 || to >= list.Count)
            {
                return false;
            }
            if (tryOnly)
            {
                return true;
            }
            list.RemoveAt(from);
            list.Insert(to, stored);
            Changed(NotificationCode.EPdoUpdated);
            return true;
        }

        /// <summary>Moves an entry by delta places within the given entry list; tryOnly just tells whether that is possible.</summary>
        public bool MovePdoEntry(List<PdoEntry> entries, PdoEntry entry, int delta, bool tryOnly)
        {
            if (entries == null || entry == null)
            {
                return false;
            }
            int from = entries.IndexOf(entry);
            int to = from + delta;
            if (from < 0 || delta == 0 || to < 0 || to >= entries.Count)
            {
                return false;
            }
            if (!tryOnly)
            {
                entries.RemoveAt(from);
                entries.Insert(to, entry);
            }
            return true;
        }

        #endregion

        #region Internal

        internal EcSlave Slave
        {
            get { return _SLAVE; }
        }

        /// <summary>Assigned PDOs of one direction, in sync manager order and then list order.</summary>
        internal IEnumerable<Pdo> AssignedPdos(bool rx)
        {
            List<Pdo> list = rx ? _OUTPUTS : _INPUTS;
            uint fallback = rx ? 2u : 3u;
            return list.Where(p => p.IsAssigned)
                .Select((p, i) => new { p, i })
                .OrderBy(x => x.p.Sm ?? fallback).ThenBy(x => x.i)
                .Select(x => x.p);
        }

        /// <summary>The stored PDO: the same object, else the one with that index (in the PDO's direction first).</summary>
        internal Pdo Find(Pdo pdo)
        {
            if (pdo == null)
            {
                return null;
            }
            if (_INPUTS.Contains(pdo) || _OUTPUTS.Contains(pdo))
            {
                return pdo;
            }
            List<Pdo> first = pdo.IsRx ? _OUTPUTS : _INPUTS;
            List<Pdo> second = pdo.IsRx ? _INPUTS : _OUTPUTS;
            return first.FirstOrDefault(p => p.Index == pdo.Index && p.SlotNr == pdo.SlotNr)
                ?? first.FirstOrDefault(p => p.Index == pdo.Index)
                ?? second.FirstOrDefault(p => p.Index == pdo.Index);
        }

        internal void Clear()
        {
            _INPUTS.Clear();
            _OUTPUTS.Clear();
            _SMS.Clear();
        }

        private void Changed(NotificationCode code)
        {
            if (_SLAVE.Device != null)
            {
                _SLAVE.Device.OnConfigurationChanged();
                _SLAVE.Device.SendGenericNotification(code);
            }
        }

        private void ReportError(EcCoreError error, params object[] args)
        {
            if (_SLAVE.Device != null && _SLAVE.Device.AppInstance != null)
            {
                _SLAVE.Device.AppInstance.ReportError(error, args);
            }
        }

        #endregion

        #region ESI, MDP modules

        /// <summary>Takes the sync managers and the PDOs an ESI &lt;Device&gt; defines.</summary>
        internal void LoadEsi(XElement esiDevice)
        {
            Clear();
            uint nr = 0;
            foreach (XElement sm in EcXmlHelper.All(esiDevice, "Sm"))
            {
                string kind = sm.Value.Trim();
                if (EcXmlHelper.Attr(sm, "Enable") == "0")
                {
                    nr++;
                    continue;
                }
                if (kind == "Outputs")
                {
                    _SMS.Add(new SyncManager(nr, ESyncManagerType.ESmTypeIn, EcXmlHelper.ParseUInt(EcXmlHelper.Attr(sm, "StartAddress"))));
                }
                else if (kind == "Inputs")
                {
                    _SMS.Add(new SyncManager(nr, ESyncManagerType.ESmTypeOut, EcXmlHelper.ParseUInt(EcXmlHelper.Attr(sm, "StartAddress"))));
                }
                nr++;
            }
            AddPdos(esiDevice, null, 0, 0);
        }

        /// <summary>Adds the PDOs of an ESI &lt;Device&gt; or &lt;Module&gt; element, shifted for an MDP slot.</summary>
        internal void AddPdos(XElement owner, uint? slotNr, uint pdoIncrement, uint indexIncrement)
        {
            foreach (XElement element in owner.Elements())
            {
                bool rx = element.Name.LocalName == "RxPdo";
                if (!rx && element.Name.LocalName != "TxPdo")
                {
                    continue;
                }
                Pdo pdo = ReadPdo(element, rx, false);
                pdo.SlotNr = slotNr;
                pdo.Index += pdoIncrement;
                foreach (PdoEntry entry in pdo._ENTRIES.Where(e => e.Index != 0))
                {
                    entry.Index += indexIncrement;
                }
                pdo.SetExcluded(pdo._EXCLUDED.Select(x => x + pdoIncrement));
                (rx ? _OUTPUTS : _INPUTS).Add(pdo);
            }
        }

        internal void RemoveModulePdos(uint slotNr)
        {
            _INPUTS.RemoveAll(p => p.SlotNr == slotNr);
            _OUTPUTS.RemoveAll(p => p.SlotNr == slotNr);
        }

        /// <summary>Reads a TxPdo/RxPdo element (ESI, ENI or project file).</summary>
        private static Pdo ReadPdo(XElement element, bool rx, bool assignmentFromSmOnly)
        {
            var pdo = new Pdo
            {
                IsRx = rx,
                Index = EcXmlHelper.ParseUInt(EcXmlHelper.Child(element, "Index")),
                Name = EcXmlHelper.Child(element, "Name") ?? string.Empty,
                Fixed = EcXmlHelper.ParseBool(EcXmlHelper.Attr(element, "Fixed")),
                Mandatory = EcXmlHelper.Attr(element, "Mandatory") != null ? (bool?)EcXmlHelper.ParseBool(EcXmlHelper.Attr(element, "Mandatory")) : null,
                Virtual = EcXmlHelper.Attr(element, "Virtual") != null ? (bool?)EcXmlHelper.ParseBool(EcXmlHelper.Attr(element, "Virtual")) : null,
                Sm = EcXmlHelper.ParseUIntOrNull(EcXmlHelper.Attr(element, "Sm")),
            };
            if (pdo.Sm.HasValue && !assignmentFromSmOnly)
            {
                pdo.AllowedSms.Add(pdo.Sm.Value);
            }
            foreach (XElement exclude in EcXmlHelper.All(element, "Exclude"))
            {
                pdo._EXCLUDED.Add(EcXmlHelper.ParseUInt(exclude.Value));
            }
            foreach (XElement e in EcXmlHelper.All(element, "Entry"))
            {
                string comment = EcXmlHelper.Child(e, "Comment");
                pdo._ENTRIES.Add(new PdoEntry
                {
                    Index = EcXmlHelper.ParseUInt(EcXmlHelper.Child(e, "Index")),
                    Subindex = EcXmlHelper.ParseUIntOrNull(EcXmlHelper.Child(e, "SubIndex")) ?? 0,
                    BitLen = EcXmlHelper.ParseUInt(EcXmlHelper.Child(e, "BitLen")),
                    Name = EcXmlHelper.Child(e, "Name") ?? string.Empty,
                    Datatype = EcXmlHelper.Child(e, "DataType"),
                    Comment = comment,
                    SwapData = (ESwapDataType)EcXmlHelper.ParseUInt(EcXmlHelper.Attr(e, "Swap")),
                    EcPdoEntry = new EcInfoPdoEntry(),
                });
            }
            return pdo;
        }

        #endregion

        #region Project file and ENI

        /// <summary>Writes &lt;ProcessData&gt; with the sync managers and all PDOs; assigned PDOs carry the Sm attribute.</summary>
        internal void Save(XElement slaveElement, bool forEni)
        {
            if (_INPUTS.Count == 0 && _OUTPUTS.Count == 0 && _SMS.Count == 0)
            {
                return;
            }
            var processData = new XElement("ProcessData");
            EcSlaveVariables.ImageRange outRange = _SLAVE.VariablesData.GetRange(true);
            EcSlaveVariables.ImageRange inRange = _SLAVE.VariablesData.GetRange(false);
            if (forEni && outRange.BitLength > 0)
            {
                processData.Add(new XElement("Send",
                    new XElement("BitStart", EcXmlHelper.Dec(outRange.BitStart)),
                    new XElement("BitLength", EcXmlHelper.Dec(outRange.BitLength))));
            }
            if (forEni && inRange.BitLength > 0)
            {
                processData.Add(new XElement("Recv",
                    new XElement("BitStart", EcXmlHelper.Dec(inRange.BitStart)),
                    new XElement("BitLength", EcXmlHelper.Dec(inRange.BitLength))));
            }
            foreach (SyncManager sm in _SMS)
            {
                bool rx = sm.Type == ESyncManagerType.ESmTypeIn;
                var smElement = new XElement("Sm" + sm.Nr, new XAttribute("Type", rx ? "Outputs" : "Inputs"));
                if (sm.StartAddress != 0)
                {
                    smElement.Add(new XElement("StartAddress", EcXmlHelper.Dec(sm.StartAddress)));
                }
                foreach (Pdo pdo in AssignedPdos(rx).Where(p => (p.Sm ?? (rx ? 2u : 3u)) == sm.Nr))
                {
                    smElement.Add(new XElement("Pdo", EcXmlHelper.Dec(pdo.Index)));
                }
                processData.Add(smElement);
            }
            foreach (Pdo pdo in _OUTPUTS)
            {
                processData.Add(WritePdo("RxPdo", pdo, forEni));
            }
            foreach (Pdo pdo in _INPUTS)
            {
                processData.Add(WritePdo("TxPdo", pdo, forEni));
            }
            slaveElement.Add(processData);
        }

        private static XElement WritePdo(string name, Pdo pdo, bool forEni)
        {
            var element = new XElement(name);
            if (pdo.Fixed)
            {
                element.Add(new XAttribute("Fixed", "1"));
            }
            if (pdo.Mandatory.HasValue)
            {
                element.Add(new XAttribute("Mandatory", pdo.Mandatory.Value ? "1" : "0"));
            }
            if (pdo.IsAssigned)
            {
                element.Add(new XAttribute("Sm", EcXmlHelper.Dec(pdo.Sm ?? (pdo.IsRx ? 2u : 3u))));
            }
            if (!forEni && pdo.Virtual.HasValue)
            {
                element.Add(new XAttribute("Virtual", pdo.Virtual.Value ? "1" : "0"));
            }
            if (!forEni && pdo.SlotNr.HasValue)
            {
                element.Add(new XAttribute("Slot", EcXmlHelper.Dec(pdo.SlotNr.Value)));
            }
            if (!forEni && pdo.AllowedSms.Count > 0)
            {
                element.Add(new XAttribute("AllowedSm", string.Join(" ", pdo.AllowedSms.Select(x => EcXmlHelper.Dec(x)))));
            }
            element.Add(new XElement("Index", EcXmlHelper.Hex(pdo.Index)));
            element.Add(new XElement("Name", pdo.Name ?? string.Empty));
            foreach (uint excluded in pdo.Excluded)
            {
                element.Add(new XElement("Exclude", EcXmlHelper.Hex(excluded)));
            }
            foreach (PdoEntry entry in pdo.PdoEntries)
            {
                var e = new XElement("Entry",
                    new XElement("Index", EcXmlHelper.Hex(entry.Index)),
                    new XElement("SubIndex", EcXmlHelper.Dec(entry.Subindex ?? 0)),
                    new XElement("BitLen", EcXmlHelper.Dec(entry.BitLen)),
                    new XElement("Name", entry.Name ?? string.Empty));
                if (entry.Datatype != null)
                {
                    e.Add(new XElement("DataType", entry.Datatype));
                }
                if (!forEni && entry.Comment != null)
                {
                    e.Add(new XElement("Comment", entry.Comment));
                }
                if (!forEni && entry.SwapData != ESwapDataType.ENone)
                {
                    e.Add(new XAttribute("Swap", EcXmlHelper.Dec((int)entry.SwapData)));
                }
                element.Add(e);
            }
            return element;
        }

        /// <summary>
        /// Reads &lt;ProcessData&gt;. replace = true (project file) takes the PDO lists as they are; otherwise (ENI)
        /// the PDOs found update the slave's PDOs of the same index, others are added, and PDOs the ENI does not
        /// assign lose their assignment.
        /// </summary>
        internal void Load(XElement slaveElement, bool replace)
        {
            XElement processData = EcXmlHelper.First(slaveElement, "ProcessData");
            if (processData == null)
            {
                if (replace)
                {
                    Clear();
                }
                return;
            }
            var sms = new List<SyncManager>();
            foreach (XElement element in processData.Elements())
            {
                string local = element.Name.LocalName;
                uint nr;
                if (local.StartsWith("Sm", StringComparison.Ordinal) && uint.TryParse(local.Substring(2), out nr))
                {
                    bool rx = EcXmlHelper.Attr(element, "Type") == "Outputs";
                    sms.Add(new SyncManager(nr, rx ? ESyncManagerType.ESmTypeIn : ESyncManagerType.ESmTypeOut,
                        EcXmlHelper.ParseUInt(EcXmlHelper.Child(element, "StartAddress"))));
                }
            }
            var read = new List<Pdo>();
            foreach (XElement element in processData.Elements())
            {
                bool rx = element.Name.LocalName == "RxPdo";
                if (!rx && element.Name.LocalName != "TxPdo")
                {
                    continue;
                }
                Pdo pdo = ReadPdo(element, rx, true);
                pdo.SlotNr = EcXmlHelper.ParseUIntOrNull(EcXmlHelper.Attr(element, "Slot"));
                string allowed = EcXmlHelper.Attr(element, "AllowedSm");
                if (allowed != null)
                {
                    pdo.AllowedSms.AddRange(allowed.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => EcXmlHelper.ParseUInt(x)));
                }
                read.Add(pdo);
            }
            if (replace)
            {
                Clear();
                _SMS.AddRange(sms);
                foreach (Pdo pdo in read)
                {
                    (pdo.IsRx ? _OUTPUTS : _INPUTS).Add(pdo);
                }
                return;
            }
            if (_SMS.Count == 0)
            {
                _SMS.AddRange(sms);
            }
            foreach (Pdo pdo in _INPUTS.Concat(_OUTPUTS))
            {
                pdo.Sm = null;
            }
            foreach (Pdo pdo in read)
            {
                List<Pdo> list = pdo.IsRx ? _OUTPUTS : _INPUTS;
                Pdo stored = list.FirstOrDefault(p => p.Index == pdo.Index);
                if (stored == null)
                {
                    list.Add(pdo);
                    continue;
                }
                stored.Name = pdo.Name;
                stored.Sm = pdo.Sm;
                stored.SetEntries(pdo.PdoEntries);
            }
        }

        #endregion
    }
}
