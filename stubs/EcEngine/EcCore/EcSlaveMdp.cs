// Stand-in for the engine (EcCore): not the real engine.
// MDP (modular device profile) data of a slave: the slots and the modules its ESI <Slots>/<Modules> define.
// Applying a module to a slot adds the module's PDOs (shifted by the slot) to the slave; clear, move and copy
// work on those assignments. The assignments and custom module names go to the project file; the ENI carries
// them as CoE init commands of object 0xF030 when the slot configuration is downloaded.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace EcCore
{
    public class EcSlaveMdp
    {
        #region Nested types

        /// <summary>A group of modules (the ESI ModuleClass); its image is that of its first module.</summary>
        public class Module
        {
            internal readonly List<ModuleEntry> _ENTRIES = new List<ModuleEntry>();

            internal Module(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public byte[] ImageData { get; internal set; }

            public ReadOnlyCollection<ModuleEntry> ModuleEntries
            {
                get { return _ENTRIES.AsReadOnly(); }
            }
        }

        /// <summary>A module that can be put into a slot.</summary>
        public class ModuleEntry
        {
            internal ModuleEntry(XElement esiModule, EcModuleEntry info)
            {
                Xml = esiModule;
                EcModuleEntry = info;
            }

            internal XElement Xml { get; private set; }

            /// <summary>The module type, e.g. "EV-M-DI4".</summary>
            public string Name
            {
                get { return EcModuleEntry.ModuleType.Type; }
            }

            /// <summary>The module's name from the ESI, e.g. "4 digital inputs".</summary>
            public string Description
            {
                get { return EcModuleEntry.ModuleType.Name; }
            }

            public byte[] ImageData { get; internal set; }

            public EcModuleEntry EcModuleEntry { get; private set; }

            internal uint Ident
            {
                get { return EcModuleEntry.ModuleType.ModuleIdent; }
            }
        }

        public class Slot
        {
            internal readonly List<uint> _ALLOWED = new List<uint>();

            internal Slot(EcSlaveMdp parent, uint nr, string name, XElement esiSlot)
            {
                Parent = parent;
                Nr = nr;
                Name = name;
                EcSlot = esiSlot;
            }

            public EcSlaveMdp Parent { get; private set; }

            /// <summary>Slot number, counting from 1.</summary>
            public uint Nr { get; private set; }

            /// <summary>Slot name, e.g. "001: Slot".</summary>
            public string Name { get; private set; }

            /// <summary>The ESI &lt;Slot&gt; element that defines this slot.</summary>
            public XElement EcSlot { get; private set; }

            public byte[] ImageData { get; internal set; }

            public ModuleEntry ModuleEntry { get; internal set; }

            public bool IsModuleAssigned
            {
                get { return ModuleEntry != null; }
            }

            internal string CustomName { get; set; }
        }

        #endregion

        #region Fields

        private readonly EcSlave _SLAVE;
        private readonly List<Slot> _SLOTS = new List<Slot>();
        private readonly List<Module> _MODULES = new List<Module>();
        private uint n_pdoIncrement = 1;
        private uint n_indexIncrement = 0x10;

        #endregion

        /// <summary>Reads the slots and modules an ESI &lt;Device&gt; defines.</summary>
        internal EcSlaveMdp(EcSlave slave, XElement esiDevice)
        {
            _SLAVE = slave;
            DownloadSlotConfiguration = true;
            XElement slots = EcXmlHelper.First(esiDevice, "Slots");
            n_pdoIncrement = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(slots, "SlotPdoIncrement"), 1);
            n_indexIncrement = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(slots, "SlotIndexIncrement"), 0x10);
            foreach (XElement module in EcXmlHelper.All(EcXmlHelper.First(esiDevice, "Modules"), "Module"))
            {
                XElement type = EcXmlHelper.First(module, "Type");
                var info = new EcModuleEntry(new EcModuleEntry.EcModuleType
                {
                    Type = type != null ? type.Value.Trim() : string.Empty,
                    ModuleIdent = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(type, "ModuleIdent")),
                    ModuleClass = EcXmlHelper.Attr(type, "ModuleClass") ?? string.Empty,
                    Name = EcXmlHelper.Child(module, "Name") ?? string.Empty,
                });
                string group = string.IsNullOrEmpty(info.ModuleType.ModuleClass) ? "Modules" : info.ModuleType.ModuleClass;
                Module owner = _MODULES.FirstOrDefault(m => m.Name == group);
                if (owner == null)
                {
                    owner = new Module(group);
                    _MODULES.Add(owner);
                }
                owner._ENTRIES.Add(new ModuleEntry(module, info) { ImageData = EcXmlHelper.ParseHex(EcXmlHelper.Child(module, "ImageData16x14")) });
                if (owner.ImageData == null)
                {
                    owner.ImageData = owner._ENTRIES[0].ImageData;
                }
            }
            uint nr = 1;
            foreach (XElement slot in EcXmlHelper.All(slots, "Slot"))
            {
                uint count = Math.Max(1u, EcXmlHelper.ParseUInt(EcXmlHelper.Attr(slot, "MaxInstances"), 1));
                string name = EcXmlHelper.Child(slot, "Name") ?? "Slot";
                List<uint> allowed = EcXmlHelper.All(slot, "ModuleIdent").Select(m => EcXmlHelper.ParseUInt(m.Value)).ToList();
                for (uint i = 0; i < count; i++, nr++)
                {
                    var s = new Slot(this, nr, string.Format("{0:D3}: {1}", nr, name), slot)
                    {
                        ImageData = EcXmlHelper.ParseHex(EcXmlHelper.Child(slot, "ImageData16x14")),
                    };
                    s._ALLOWED.AddRange(allowed);
                    _SLOTS.Add(s);
                }
            }
        }

        #region Properties

        public EcSlave Slave
        {
            get { return _SLAVE; }
        }

        public ReadOnlyCollection<Slot> Slots
        {
            get { return _SLOTS.AsReadOnly(); }
        }

        public ReadOnlyCollection<Module> Modules
        {
            get { return _MODULES.AsReadOnly(); }
        }

        /// <summary>When true, the slot configuration is written to the slave at start-up (object 0xF030).</summary>
        public bool DownloadSlotConfiguration { get; private set; }

        #endregion

        #region Operations

        public void SetDownloadSlotConfiguration(bool download)
        {
            DownloadSlotConfiguration = download;
            Changed(NotificationCode.CfgUpdateRequest, null);
        }

        public Slot FindSlot(uint nr)
        {
            return _SLOTS.FirstOrDefault(s => s.Nr == nr);
        }

        /// <summary>The module entry of that type name (e.g. "EV-M-DI4").</summary>
        public ModuleEntry FindModuleEntry(string moduleType)
        {
            return AllEntries().FirstOrDefault(e => string.Equals(e.Name, moduleType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The module entry of that module ident.</summary>
        public ModuleEntry FindModuleEntry(uint moduleIdent)
        {
            return AllEntries().FirstOrDefault(e => e.Ident == moduleIdent);
        }

        /// <summary>Index of the last slot that holds a module, -1 when none does.</summary>
        public int GetLastUsedSlotIdx()
        {
            for (int i = _SLOTS.Count - 1; i >= 0; i--)
            {
                if (_SLOTS[i].IsModuleAssigned)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>True when the slot accepts the module (its ESI slot lists the module ident, or lists none).</summary>
        public bool IsModuleAllowed(Slot slot, ModuleEntry moduleEntry)
        {
            if (slot == null || moduleEntry == null || slot.Parent != this)
            {
                return false;
            }
            return slot._ALLOWED.Count == 0 || slot._ALLOWED.Contains(moduleEntry.Ident);
        }

        /// <summary>
        /// Puts the module into the slot. When the slot holds a module already, that module and the ones behind it
        /// move one slot further (insert) if there is a free slot behind; otherwise it is replaced.
        /// </summary>
        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry)
        {
            if (!IsModuleAllowed(slot, moduleEntry))
            {
                return false;
            }
            int index = _SLOTS.IndexOf(slot);
            if (slot.IsModuleAssigned)
            {
                int free = _SLOTS.FindIndex(index + 1, s => !s.IsModuleAssigned);
                if (free > index)
                {
                    for (int i = free; i > index; i--)
                    {
                        Assign(_SLOTS[i], _SLOTS[i - 1].ModuleEntry, _SLOTS[i - 1].CustomName);
                    }
                }
            }
            Assign(slot, moduleEntry, null);
            Changed(NotificationCode.AddedMdpSlot, slot);
            return true;
        }

        public bool ClearSlot(Slot slot)
        {
            return ClearSlot(slot, false);
        }

        /// <summary>Removes the slot's module; moveUp = true lets the modules behind it move up one slot.</summary>
        public bool ClearSlot(Slot slot, bool moveUp)
        {
            if (slot == null || slot.Parent != this || !slot.IsModuleAssigned)
            {
                return false;
            }
            Assign(slot, null, null);
            if (moveUp)
            {
                for (int i = _SLOTS.IndexOf(slot); i + 1 < _SLOTS.Count && _SLOTS[i + 1].IsModuleAssigned; i++)
                {
                    Assign(_SLOTS[i], _SLOTS[i + 1].ModuleEntry, _SLOTS[i + 1].CustomName);
                    Assign(_SLOTS[i + 1], null, null);
                }
            }
            Changed(NotificationCode.RemovedMdpSlot, slot);
            return true;
        }

        /// <summary>Moves the module of src to dst (an empty slot, or inserted in front of dst's module).</summary>
        public bool MoveModule(Slot src, Slot dst)
        {
            if (src == null || dst == null || src.Parent != this || dst.Parent != this || !src.IsModuleAssigned || src == dst)
            {
                return false;
            }
            ModuleEntry entry = src.ModuleEntry;
            string customName = src.CustomName;
            if (!IsModuleAllowed(dst, entry))
            {
                return false;
            }
            Assign(src, null, null);
            if (!ApplySlot(dst, entry))
            {
                Assign(src, entry, customName);
                return false;
            }
            dst.CustomName = customName;
            return true;
        }

        /// <summary>Copies the module of src (a slot of this or another slave of the same type) into dst.</summary>
        public bool CopyModule(Slot src, Slot dst)
        {
            if (src == null || dst == null || !src.IsModuleAssigned || dst.Parent != this)
            {
                return false;
            }
            ModuleEntry entry = FindModuleEntry(src.ModuleEntry.Ident);
            if (entry == null || !ApplySlot(dst, entry))
            {
                return false;
            }
            dst.CustomName = src.CustomName;
            return true;
        }

        public void SetCustomModuleName(Slot slot, string name)
        {
            if (slot == null || slot.Parent != this)
            {
                return;
            }
            slot.CustomName = string.IsNullOrEmpty(name) ? null : name;
            if (_SLAVE.Device != null)
            {
                // the slot's tree node shows the name: the tree rebuilds its nodes on AddedSlave
                _SLAVE.Device.SendGenericNotification(NotificationCode.AddedSlave);
            }
            Changed(NotificationCode.CfgUpdateRequest, null);
        }

        /// <summary>The slot's custom module name, else the module's name.</summary>
        public string GetCustomModuleNameOfSlot(Slot slot)
        {
            if (slot == null)
            {
                return string.Empty;
            }
            if (slot.CustomName != null)
            {
                return slot.CustomName;
            }
            return slot.ModuleEntry != null ? slot.ModuleEntry.Description : string.Empty;
        }

        #endregion

        #region Internal

        private IEnumerable<ModuleEntry> AllEntries()
        {
            return _MODULES.SelectMany(m => m._ENTRIES);
        }

        /// <summary>Puts the module (or none) into the slot and updates the slave's PDOs for it.</summary>
        private void Assign(Slot slot, ModuleEntry entry, string customName)
        {
            _SLAVE.PdosData.RemoveModulePdos(slot.Nr);
            slot.ModuleEntry = entry;
            slot.CustomName = customName;
            if (entry != null)
            {
                int position = _SLOTS.IndexOf(slot);
                _SLAVE.PdosData.AddPdos(entry.Xml, slot.Nr, (uint)position * n_pdoIncrement, (uint)position * n_indexIncrement);
            }
        }

        /// <summary>
        /// Tells the views of a change; a change of a slot's module first has the device's tree rebuilt (AddedSlave,
        /// the slot nodes with it) and then the slave's MDP tab refreshed (CfgUpdateRequest).
        /// </summary>
        private void Changed(NotificationCode code, Slot slot)
        {
            if (_SLAVE.Device == null)
            {
                return;
            }
            _SLAVE.Device.OnConfigurationChanged();
            if (slot != null)
            {
                _SLAVE.Device.SendGenericNotification(NotificationCode.AddedSlave);
            }
            _SLAVE.Device.SendGenericNotification(code, slot != null ? new EcMdpSlotEntry(_SLAVE, slot) : null, null);
            if (slot != null)
            {
                _SLAVE.Device.SendGenericNotification(NotificationCode.CfgUpdateRequest);
            }
        }

        /// <summary>Writes the slot assignments and custom names (project file).</summary>
        internal void Save(XElement slaveElement)
        {
            var element = new XElement("Mdp", new XAttribute("Download", DownloadSlotConfiguration ? "1" : "0"));
            foreach (Slot slot in _SLOTS.Where(s => s.IsModuleAssigned))
            {
                var s = new XElement("Slot", new XAttribute("Nr", EcXmlHelper.Dec(slot.Nr)),
                    new XAttribute("ModuleIdent", EcXmlHelper.Hex(slot.ModuleEntry.Ident, 8)));
                if (slot.CustomName != null)
                {
                    s.Add(new XAttribute("CustomName", slot.CustomName));
                }
                element.Add(s);
            }
            slaveElement.Add(element);
        }

        /// <summary>
        /// Reads the slot assignments of a project file. The PDOs were read with the slave's process data, so only
        /// the assignments are set here.
        /// </summary>
        internal void Load(XElement slaveElement)
        {
            XElement element = EcXmlHelper.First(slaveElement, "Mdp");
            if (element == null)
            {
                return;
            }
            DownloadSlotConfiguration = EcXmlHelper.ParseBool(EcXmlHelper.Attr(element, "Download"), true);
            foreach (XElement s in EcXmlHelper.All(element, "Slot"))
            {
                Slot slot = FindSlot(EcXmlHelper.ParseUInt(EcXmlHelper.Attr(s, "Nr")));
                ModuleEntry entry = FindModuleEntry(EcXmlHelper.ParseUInt(EcXmlHelper.Attr(s, "ModuleIdent")));
                if (slot != null && entry != null)
                {
                    slot.ModuleEntry = entry;
                    slot.CustomName = EcXmlHelper.Attr(s, "CustomName");
                }
            }
        }

        /// <summary>Assigns modules by ident to the slots in order (slot configuration read from a slave or an ENI).</summary>
        internal void ApplyIdents(IList<uint> idents)
        {
            foreach (Slot slot in _SLOTS)
            {
                Assign(slot, null, null);
            }
            for (int i = 0; i < idents.Count && i < _SLOTS.Count; i++)
            {
                ModuleEntry entry = idents[i] != 0 ? FindModuleEntry(idents[i]) : null;
                if (entry != null && IsModuleAllowed(_SLOTS[i], entry))
                {
                    Assign(_SLOTS[i], entry, null);
                }
            }
            if (_SLAVE.Device != null)
            {
                _SLAVE.Device.OnConfigurationChanged();
            }
        }

        /// <summary>Module idents of the slots up to the last one in use, 0 for an empty slot (object 0xF030).</summary>
        internal List<uint> AssignedIdents()
        {
            return _SLOTS.Take(GetLastUsedSlotIdx() + 1).Select(s => s.IsModuleAssigned ? s.ModuleEntry.Ident : 0u).ToList();
        }

        #endregion
    }
}
