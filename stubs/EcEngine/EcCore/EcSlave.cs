// Stand-in for the engine (EcCore): not the real engine.
// A configured EtherCAT slave held in memory: identity, names and address, features, ports and their links
// (EcSlave.Tree.cs), PDOs, variables, MDP slots, settings and the per-slave device parts. A slave is
// created from an ESI <Device> element or from an ENI <Slave> element and written back to the project file
// and the ENI (EcSlave.Xml.cs). Device-side calls (states, error counters, FoE) go to the simulated master.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using EcBase;

namespace EcCore
{
    public partial class EcSlave
    {
        #region Nested types

        /// <summary>Features a slave supports (from its ESI or ENI description). Names that mean the same feature share one value.</summary>
        public enum EFeature
        {
            Mailbox = 1,
            EMailBox = Mailbox,
            CanOverEthercat,
            CoeObjectDictionary,
            CoeSdoInfo,
            EInitCmds,
            EPdoConfiguration,
            EPdoScanning,
            FileAccessOverEthercat,
            EFileAccessOverEtherCat = FileAccessOverEthercat,
            EthernetOverEthercat,
            EEoeInitCmds,
            ESoeInitCmds,
            Aoe,
            EAoeInitCmds,
            VendorSpecificOverEthercat,
            EMailboxGateway,
            MailboxStateChange,
            DistributedClocks,
            Lrw,
            Mdp,
            MdpSlots,
            MdpMpaScan,
            EDeviceIdentificationViaSlots,
            EComplexSlave,
            Exceptions,
        }

        /// <summary>A port of a slave and the slave connected to it.</summary>
        public class SlavePort
        {
            public enum PortName
            {
                A,
                B,
                C,
                D,
                ECATVP,
                EEthernetRx,
                EPort0,
                EPort1,
                MDP,
            }

            /// <summary>Port physics. Names that mean the same physics share one value.</summary>
            public enum PortType
            {
                None,
                EBUS,
                Ebus = EBUS,
                EtherCAT = EBUS,
                Ethernet,
                MII = Ethernet,
                MDP,
                Mdp = MDP,
                MailboxCoE,
            }

            private EcSlave n_connectedSlave;

            internal SlavePort(EcSlave owner, PortName name, PortType type, bool isOutput, int index)
            {
                Owner = owner;
                Name = name;
                Type = type;
                IsOutput = isOutput;
                Index = index;
            }

            internal EcSlave Owner { get; private set; }

            public PortName Name { get; private set; }

            public PortType Type { get; private set; }

            public bool IsOutput { get; private set; }

            /// <summary>Port number (A = 0 ... D = 3).</summary>
            public int Index { get; private set; }

            /// <summary>The slave behind this output port. Setting it links the slave (and takes it from its former port).</summary>
            public EcSlave ConnectedSlave
            {
                get { return n_connectedSlave; }
                set
                {
                    if (n_connectedSlave == value)
                    {
                        return;
                    }
                    if (n_connectedSlave != null && n_connectedSlave.Parent == Owner)
                    {
                        n_connectedSlave.Parent = null;
                        n_connectedSlave.n_parentPort = null;
                    }
                    if (value != null && (value == Owner || value.IsAncestorOf(Owner)))
                    {
                        throw new InvalidOperationException("A slave cannot be linked behind itself.");
                    }
                    if (value != null)
                    {
                        if (value.n_parentPort != null && value.n_parentPort != this)
                        {
                            value.n_parentPort.n_connectedSlave = null;
                        }
                        value.Parent = Owner;
                        value.n_parentPort = this;
                        value.n_detachedHcNode = false;
                        if (Owner.Device != null && value.Device != Owner.Device)
                        {
                            value.SetDevice(Owner.Device);
                        }
                    }
                    n_connectedSlave = value;
                    if (Owner.Device != null)
                    {
                        Owner.Device.OnTopologyChanged();
                    }
                }
            }

            public EcPort ToEcPort()
            {
                switch (Name)
                {
                    case PortName.A: return EcPort.P_A;
                    case PortName.B: return EcPort.P_B;
                    case PortName.C: return EcPort.P_C;
                    case PortName.D: return EcPort.P_D;
                    default: return EcPort.P_NONE;
                }
            }

            public static string GetPortShortName(PortName name)
            {
                switch (name)
                {
                    case PortName.A: return "A";
                    case PortName.B: return "B";
                    case PortName.C: return "C";
                    case PortName.D: return "D";
                    case PortName.ECATVP: return "M";
                    case PortName.MDP: return "MDP";
                    case PortName.EEthernetRx: return "Rx";
                    case PortName.EPort0: return "0";
                    case PortName.EPort1: return "1";
                    default: return name.ToString();
                }
            }

            internal static PortType TypeFromPhysics(char physics)
            {
                switch (physics)
                {
                    case 'K': return PortType.EBUS;
                    case 'Y':
                    case 'H':
                    case 'F': return PortType.Ethernet;
                    default: return PortType.None;
                }
            }

            internal static char PhysicsOf(PortType type)
            {
                switch (type)
                {
                    case PortType.EBUS: return 'K';
                    case PortType.Ethernet: return 'Y';
                    default: return ' ';
                }
            }

            internal bool IsCompatibleWith(EcSlave slave)
            {
                if (!IsOutput || Type == PortType.MDP || slave == null || slave.IsRootSlave)
                {
                    return false;
                }
                SlavePort input = slave.InputPort;
                if (input == null)
                {
                    return false;
                }
                if (Owner.IsRootSlave)
                {
                    return true;
                }
                return input.Type == Type;
            }
        }

        /// <summary>The XML slave description: the data types of the slave's ESI dictionary (&lt;Profile&gt;&lt;Dictionary&gt;&lt;DataTypes&gt;).</summary>
        public class XmlSlave
        {
            private readonly EcSlave _SLAVE;

            internal XmlSlave(EcSlave slave)
            {
                _SLAVE = slave;
            }

            /// <summary>True when the slave's ESI carries data types.</summary>
            public bool IsSupported { get { return GetDataTypes().Count > 0; } }

            /// <summary>Caption of the XML slave tab: the ESI device type (empty without data types).</summary>
            public string TabName { get { return IsSupported ? _SLAVE.Type : string.Empty; } }

            /// <summary>The data types of the slave's ESI (name and bit size); none without an ESI.</summary>
            public List<EcSlaveCoe.OdDataType> GetDataTypes()
            {
                return EcCoeEsiReader.ReadDataTypes(_SLAVE.n_esiDevice);
            }
        }

        #endregion

        #region Fields

        private readonly List<SlavePort> _PORTS = new List<SlavePort>();
        private readonly List<EFeature> _FEATURES = new List<EFeature>();
        private SlavePort n_parentPort;
        private EcBaseConfigSlave n_slaveConfig;
        private string n_physics = "YY";

        #endregion

        #region Construction

        internal EcSlave(EcDevice device, bool isRootSlave)
        {
            Device = device;
            IsRootSlave = isRootSlave;
            Name = string.Empty;
            Type = string.Empty;
            Description = string.Empty;
            VendorName = string.Empty;
            EsiFileName = string.Empty;
            CustomProperties = new EcCustomPropertyList();
            SettingsData = new EcSlaveSettings(this);
            PdosData = new EcSlavePdo(this);
            VariablesData = new EcSlaveVariables(this);
            XmlSlaveData = new XmlSlave(this);
            CoeData = new EcSlaveCoe(this);
            DcData = new EcSlaveDc(this);
            AoeData = new EcSlaveAoe(this);
            EoeData = new EcSlaveEoe(this);
            SoeData = new EcSlaveSoe(this);
            PhysicalTreeNode = new EcBaseTreeNode<EcSlave>(this, () => Parent != null ? Parent.PhysicalTreeNode : null, ChildrenInPortOrder);
            if (isRootSlave)
            {
                Name = "Master";
                _PORTS.Add(new SlavePort(this, SlavePort.PortName.ECATVP, SlavePort.PortType.Ethernet, true, 0));
            }
            else
            {
                SetPhysics("YY");
            }
        }

        #endregion

        #region Identity and names

        public EcDevice Device { get; private set; }

        public bool IsRootSlave { get; private set; }

        public uint VendorId { get; internal set; }

        public uint ProductCode { get; internal set; }

        public uint RevisionNo { get; internal set; }

        /// <summary>Configured station (physical) address.</summary>
        public uint Address { get; set; }

        /// <summary>Name of the slave in the configuration, e.g. "Slave_001 [EV-DI8]".</summary>
        public string Name { get; set; }

        public string DisplayName
        {
            get { return string.IsNullOrEmpty(Name) ? Type : Name; }
        }

        /// <summary>Device type (the ESI Type), e.g. "EV-DI8".</summary>
        public string Type { get; internal set; }

        /// <summary>Device description (the ESI device name).</summary>
        public string Description { get; internal set; }

        /// <summary>Position address: 0 for the first slave on the bus, -1 for the second and so on.</summary>
        public int AutoIncrementAddress
        {
            get
            {
                if (Device == null || IsRootSlave)
                {
                    return 0;
                }
                int position = Device.Slaves.IndexOf(this);
                return position < 0 ? 0 : -position;
            }
        }

        /// <summary>Device image from the ESI (null when none).</summary>
        public byte[] ImageData { get; internal set; }

        /// <summary>Vendor name from the ESI (empty when unknown).</summary>
        public string VendorName { get; internal set; }

        /// <summary>File name of the ESI the slave was made from (empty when unknown).</summary>
        public string EsiFileName { get; internal set; }

        /// <summary>Safety devices (ESI group type containing "Safety") keep their PDO configuration.</summary>
        public bool IsSafetySlave { get; internal set; }

        /// <summary>True when a slave-to-slave copy link of the device uses a variable of this slave.</summary>
        public bool LinkedCopyLinkSlave
        {
            get
            {
                return Device != null && Device.CopyLinks.Any(link =>
                    (link.Src != null && link.Src.Parent.Slave == this) || (link.Dst != null && link.Dst.Parent.Slave == this));
            }
        }

        #endregion

        #region Parts

        public EcCustomPropertyList CustomProperties { get; private set; }

        public EcSlaveSettings SettingsData { get; private set; }

        public EcSlavePdo PdosData { get; private set; }

        public EcSlaveVariables VariablesData { get; private set; }

        /// <summary>MDP slots and modules, or null when the slave is not modular.</summary>
        public EcSlaveMdp MdpData { get; private set; }

        public XmlSlave XmlSlaveData { get; private set; }

        public EcSlaveCoe CoeData { get; private set; }

        public EcSlaveDc DcData { get; private set; }

        public EcSlaveAoe AoeData { get; private set; }

        public EcSlaveEoe EoeData { get; private set; }

        public EcSlaveSoe SoeData { get; private set; }

        /// <summary>The slave's description for the dependency checks (groups, plugins).</summary>
        public EcBaseConfigSlave SlaveConfig
        {
            get
            {
                if (n_slaveConfig == null)
                {
                    n_slaveConfig = new EcBaseConfigSlave(this);
                }
                return n_slaveConfig;
            }
        }

        /// <summary>Assigned MDP slots, one entry per slot that holds a module.</summary>
        public List<EcMdpSlotEntry> MdpSlotList
        {
            get
            {
                var result = new List<EcMdpSlotEntry>();
                if (MdpData == null)
                {
                    return result;
                }
                foreach (EcSlaveMdp.Slot slot in MdpData.Slots)
                {
                    if (slot.IsModuleAssigned)
                    {
                        result.Add(new EcMdpSlotEntry(this, slot));
                    }
                }
                return result;
            }
        }

        #endregion

        #region Features

        public List<EFeature> Features
        {
            get { return _FEATURES; }
        }

        public bool IsSupported(EFeature feature)
        {
            return _FEATURES.Contains(feature);
        }

        public bool IsSdoInfoSupported()
        {
            return IsSupported(EFeature.CoeSdoInfo);
        }

        internal void SetFeature(EFeature feature, bool supported)
        {
            if (supported && !_FEATURES.Contains(feature))
            {
                _FEATURES.Add(feature);
            }
            else if (!supported)
            {
                _FEATURES.RemoveAll(f => f == feature);
            }
        }

        /// <summary>The data types offered for PDO entries and variables (from the CoE part).</summary>
        public List<EcSlaveCoe.OdDataType> CoeGenOdDataTypes()
        {
            return EcSlaveCoe.CoeGenOdDataTypes(this);
        }

        #endregion

        #region Ports

        public ReadOnlyCollection<SlavePort> Ports
        {
            get { return _PORTS.AsReadOnly(); }
        }

        /// <summary>Physics string of the ports A..D, as in ESI and ENI ("YY", "KKK", ...).</summary>
        internal string Physics
        {
            get { return n_physics; }
        }

        /// <summary>The port that leads towards the master (port A), or null for the master.</summary>
        internal SlavePort InputPort
        {
            get { return _PORTS.FirstOrDefault(p => !p.IsOutput); }
        }

        /// <summary>The port of the parent this slave hangs on.</summary>
        internal SlavePort ParentPort
        {
            get { return n_parentPort; }
        }

        /// <summary>Creates the ports from a physics string: port A is the input, B to D are outputs.</summary>
        internal void SetPhysics(string physics)
        {
            if (string.IsNullOrEmpty(physics) || physics.Trim().Length == 0)
            {
                physics = "YY";
            }
            n_physics = physics;
            var connected = _PORTS.Where(p => p.IsOutput && p.ConnectedSlave != null).ToDictionary(p => p.Name, p => p.ConnectedSlave);
            _PORTS.Clear();
            for (int i = 0; i < physics.Length && i < 4; i++)
            {
                SlavePort.PortType type = SlavePort.TypeFromPhysics(physics[i]);
                if (type == SlavePort.PortType.None)
                {
                    continue;
                }
                var port = new SlavePort(this, (SlavePort.PortName)i, type, i != 0, i);
                _PORTS.Add(port);
                EcSlave child;
                if (connected.TryGetValue(port.Name, out child))
                {
                    port.ConnectedSlave = child;
                }
            }
            UpdateMdpPort();
        }

        /// <summary>Adds or removes the virtual MDP port that modules are appended through.</summary>
        internal void UpdateMdpPort()
        {
            _PORTS.RemoveAll(p => p.Name == SlavePort.PortName.MDP);
            if (MdpData != null && MdpData.Slots.Count > 0)
            {
                _PORTS.Add(new SlavePort(this, SlavePort.PortName.MDP, SlavePort.PortType.MDP, true, 4));
            }
        }

        public SlavePort.PortType GetPortPhysics(SlavePort.PortName name)
        {
            SlavePort port = _PORTS.FirstOrDefault(p => p.Name == name);
            return port != null ? port.Type : SlavePort.PortType.None;
        }

        /// <summary>The ports, those named in the list first (in its order), then the others in port order.</summary>
        public List<SlavePort> SortPorts(List<SlavePort.PortName> order)
        {
            var result = new List<SlavePort>();
            if (order != null)
            {
                foreach (SlavePort.PortName name in order)
                {
                    result.AddRange(_PORTS.Where(p => p.Name == name && !result.Contains(p)));
                }
            }
            result.AddRange(_PORTS.Where(p => !result.Contains(p)));
            return result;
        }

        public bool IsInputPortTypeEthernet()
        {
            SlavePort input = InputPort;
            return input != null && input.Type == SlavePort.PortType.Ethernet;
        }

        public bool IsInputPortTypeEbus()
        {
            SlavePort input = InputPort;
            return input != null && input.Type == SlavePort.PortType.EBUS;
        }

        /// <summary>Output ports in the order an EtherCAT frame passes them (D, B, C), the master's port first.</summary>
        internal IEnumerable<SlavePort> OutputPortsInFrameOrder()
        {
            return _PORTS.Where(p => p.IsOutput && p.Type != SlavePort.PortType.MDP)
                .OrderBy(p => p.Name == SlavePort.PortName.D ? 0 : p.Index + 1);
        }

        private IEnumerable<EcBaseTreeNode<EcSlave>> ChildrenInPortOrder()
        {
            var children = OutputPortsInFrameOrder().Where(p => p.ConnectedSlave != null).Select(p => p.ConnectedSlave.PhysicalTreeNode).ToList();
            if (IsRootSlave && Device != null)
            {
                children.AddRange(Device.DetachedHcNodes.Select(s => s.PhysicalTreeNode));
            }
            return children;
        }

        #endregion

        #region Tree

        /// <summary>The slave this one hangs on (the master for the first slave), null when not linked.</summary>
        public EcSlave Parent { get; internal set; }

        /// <summary>This slave as a node of the physical tree.</summary>
        public EcBaseTreeNode<EcSlave> PhysicalTreeNode { get; private set; }

        internal void SetDevice(EcDevice device)
        {
            Device = device;
            foreach (SlavePort port in _PORTS)
            {
                if (port.IsOutput && port.ConnectedSlave != null && port.ConnectedSlave.Device != device)
                {
                    port.ConnectedSlave.SetDevice(device);
                }
            }
        }

        #endregion

        #region Device-side calls (simulated master)

        /// <summary>Reads the slave's AL status code and error counters from the simulated master.</summary>
        public bool GetSlaveErrorInfo(out EcMasterUnit.SlaveErr errorInfo)
        {
            errorInfo = null;
            EcSlave busSlave = EcSimulatedMaster.FindBusSlave(this);
            if (busSlave == null)
            {
                return false;
            }
            errorInfo = EcSimulatedMaster.GetSlaveErr(busSlave);
            return true;
        }

        /// <summary>Current state of the slave on the simulated bus (Unknown when offline or not found).</summary>
        public EcEtherCatState GetSlaveStateByAddressFromCache()
        {
            EcEtherCatState state = EcEtherCatState.EEcEtherCatStateUnknown;
            EcEtherCatState requested = EcEtherCatState.EEcEtherCatStateUnknown;
            GetSlaveStateByAddressFromCache(ref state, ref requested);
            return state;
        }

        public bool GetSlaveStateByAddressFromCache(ref EcEtherCatState state, ref EcEtherCatState requestedState)
        {
            EcSlave busSlave = EcSimulatedMaster.FindBusSlave(this);
            if (busSlave == null)
            {
                return false;
            }
            state = EcSimulatedMaster.GetSlaveState(busSlave);
            requestedState = EcSimulatedMaster.GetRequestedSlaveState(busSlave);
            return true;
        }

        /// <summary>A slave on the bus that the master does not manage: found on the bus, but not in the master's configuration.</summary>
        public bool IsSlaveUnmanaged()
        {
            return Device != null && Device.IsConnected && !Device.IsConfiguredInMaster(this);
        }

        /// <summary>DC bus information of the slave: the simulated bus has no clock drift.</summary>
        public bool ReadBusSlaveInfo(uint address, out EcMasterUnit.SlaveBusInfo busInfo)
        {
            busInfo = null;
            if (Device == null || !Device.IsConnected)
            {
                return false;
            }
            EcSlave busSlave = EcSimulatedMaster.FindBusSlave(Device, address);
            if (busSlave == null)
            {
                return false;
            }
            busInfo = new EcMasterUnit.SlaveBusInfo { SystemTimeDifference = 0 };
            return true;
        }

        /// <summary>The DC state object 0x3000 of the slave: sync pulses run while the master is at least in SAFEOP.</summary>
        public EcMasterUnit.Cache.Od0X3000 Read0X3000Object()
        {
            EcSlave busSlave = EcSimulatedMaster.FindBusSlave(this);
            if (busSlave == null || !IsSupported(EFeature.DistributedClocks))
            {
                return null;
            }
            uint periodNs = (uint)Math.Min(uint.MaxValue, (long)Device.SettingsData.CycleTimeUs * 1000);
            return new EcMasterUnit.Cache.Od0X3000
            {
                SyncPulseActive = EcSimulatedMaster.GetSlaveState(busSlave) >= EcEtherCatState.SafeOperational,
                DcSync0Period = periodNs,
                DcSync1Period = 0,
            };
        }

        /// <summary>Writes a file to the slave over FoE (kept by the simulated master).</summary>
        public bool FoeDownload(string localFile, string slaveFileName, uint password, uint timeoutMs)
        {
            EcSlave busSlave = EcSimulatedMaster.FindBusSlave(this);
            if (busSlave == null || !IsSupported(EFeature.FileAccessOverEthercat) || !System.IO.File.Exists(localFile))
            {
                return Fail("FoE download failed: slave not reachable or no FoE support");
            }
            EcSimulatedMaster.FoeWrite(busSlave, slaveFileName, password, System.IO.File.ReadAllBytes(localFile));
            return true;
        }

        /// <summary>Reads a file from the slave over FoE into a local file.</summary>
        public bool FoeUpload(string localFile, string slaveFileName, uint maxSize, uint password, uint timeoutMs)
        {
            EcSlave busSlave = EcSimulatedMaster.FindBusSlave(this);
            byte[] data = busSlave != null ? EcSimulatedMaster.FoeRead(busSlave, slaveFileName, password) : null;
            if (data == null || data.Length > maxSize)
            {
                return Fail("FoE upload failed: file not found on the slave or too large");
            }
            System.IO.File.WriteAllBytes(localFile, data);
            return true;
        }

        private bool Fail(string text)
        {
            if (Device != null)
            {
                Device.SetLastError(1, text);
            }
            return false;
        }

        /// <summary>Text of an AL status code (ETG.1000.6).</summary>
        public static string ConvertAlStatusCodeToString(uint code)
        {
            string text;
            if (!_AL_STATUS_CODES.TryGetValue(code, out text))
            {
                text = code >= 0x8000 ? "Vendor specific error" : "Unknown error";
            }
            return string.Format(CultureInfo.InvariantCulture, "0x{0:X4}: {1}", code, text);
        }

        private static readonly Dictionary<uint, string> _AL_STATUS_CODES = new Dictionary<uint, string>
        {
            { 0x0000, "No error" },
            { 0x0001, "Unspecified error" },
            { 0x0002, "No memory" },
            { 0x0011, "Invalid requested state change" },
            { 0x0012, "Unknown requested state" },
            { 0x0013, "Bootstrap not supported" },
            { 0x0014, "No valid firmware" },
            { 0x0015, "Invalid mailbox configuration" },
            { 0x0016, "Invalid mailbox configuration" },
            { 0x0017, "Invalid sync manager configuration" },
            { 0x0018, "No valid inputs available" },
            { 0x0019, "No valid outputs" },
            { 0x001A, "Synchronization error" },
            { 0x001B, "Sync manager watchdog" },
            { 0x001C, "Invalid sync manager types" },
            { 0x001D, "Invalid output configuration" },
            { 0x001E, "Invalid input configuration" },
            { 0x001F, "Invalid watchdog configuration" },
            { 0x0020, "Slave needs cold start" },
            { 0x0021, "Slave needs INIT" },
            { 0x0022, "Slave needs PREOP" },
            { 0x0023, "Slave needs SAFEOP" },
            { 0x0024, "Invalid input mapping" },
            { 0x0025, "Invalid output mapping" },
            { 0x0026, "Inconsistent settings" },
            { 0x0027, "Freerun not supported" },
            { 0x0028, "Synchronization not supported" },
            { 0x0029, "Freerun needs 3 buffer mode" },
            { 0x002A, "Background watchdog" },
            { 0x002B, "No valid inputs and outputs" },
            { 0x002C, "Fatal sync error" },
            { 0x002D, "No sync error" },
            { 0x0030, "Invalid DC SYNC configuration" },
            { 0x0031, "Invalid DC latch configuration" },
            { 0x0032, "PLL error" },
            { 0x0033, "DC sync IO error" },
            { 0x0034, "DC sync timeout error" },
            { 0x0035, "DC invalid sync cycle time" },
            { 0x0036, "DC sync0 cycle time" },
            { 0x0037, "DC sync1 cycle time" },
            { 0x0041, "MBX_AOE" },
            { 0x0042, "MBX_EOE" },
            { 0x0043, "MBX_COE" },
            { 0x0044, "MBX_FOE" },
            { 0x0045, "MBX_SOE" },
            { 0x004F, "MBX_VOE" },
            { 0x0050, "EEPROM no access" },
            { 0x0051, "EEPROM error" },
            { 0x0060, "Slave restarted locally" },
            { 0x0061, "Device identification value updated" },
        };

        #endregion

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
