// Stand-in for the engine (EcCore): not the real engine.
// Device calls of EcDevice, answered by the simulated master (EcSimulatedMaster): connect and disconnect, bus
// scan, PDO and MDP scan, configuring the master with an ENI, master state changes, master information and the
// comparison of configured and found slaves. The master reaches a state only with a configuration whose slaves
// are all found on the bus with their identity; then the found slaves follow the master's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace EcCore
{
    public partial class EcDevice
    {
        #region Fields

        /// <summary>Version of the simulated master.</summary>
        private const string _MASTER_VERSION = "03.00.00.00";

        private bool n_connected;
        private EcEtherCatState n_masterState = EcEtherCatState.EEcEtherCatStateUnknown;
        private List<XElement> n_configuredSlaves;

        #endregion

        #region Connection

        public bool IsConnected
        {
            get { return n_connected; }
        }

        /// <summary>True while connected to a bus that has slaves.</summary>
        public bool IsLinkConnected
        {
            get { return n_connected && EcSimulatedMaster.BusSlaves.Count > 0; }
        }

        /// <summary>The simulated master runs in the program itself.</summary>
        public bool IsLocalMaster()
        {
            return SettingsData.Mode != MasterMode.ERemoteConfiguration;
        }

        public EcMasterUnitState State
        {
            get
            {
                if (!n_connected)
                {
                    return EcMasterUnitState.Disconnected;
                }
                return n_masterState == EcEtherCatState.Operational ? EcMasterUnitState.Operation : EcMasterUnitState.Ready;
            }
        }

        /// <summary>Connects to the simulated master (its bus comes from the bus file).</summary>
        public bool Connect()
        {
            if (SettingsData.Mode == MasterMode.EOffline)
            {
                return SetLastError(2, "The master is in offline mode.");
            }
            if (n_connected)
            {
                return true;
            }
            IList<EcSlave> bus = EcSimulatedMaster.BusSlaves;
            n_connected = true;
            n_masterState = EcEtherCatState.Init;
            n_configuredSlaves = null;
            foreach (EcSlave busSlave in bus)
            {
                EcSimulatedMaster.SetSlaveState(busSlave, EcEtherCatState.Init);
            }
            SetLastError(0, EcSimulatedMaster.BusInfo);
            SendGenericNotification(NotificationCode.NotifyMasterInit);
            SendGenericNotification(NotificationCode.MasterOnlineStateChange);
            return true;
        }

        public void Disconnect()
        {
            if (!n_connected)
            {
                return;
            }
            foreach (EcSlave busSlave in EcSimulatedMaster.BusSlaves)
            {
                EcSimulatedMaster.SetSlaveState(busSlave, EcEtherCatState.Init);
            }
            n_connected = false;
            n_masterState = EcEtherCatState.EEcEtherCatStateUnknown;
            n_configuredSlaves = null;
            SendGenericNotification(NotificationCode.NotifyMasterDeinit);
            SendGenericNotification(NotificationCode.MasterOnlineStateChange);
        }

        /// <summary>Reads the state of the master and the slaves into the caches (nothing to wait for here).</summary>
        public void InitCache()
        {
            SendGenericNotification(NotificationCode.NotifyMasterBusStatus);
        }

        /// <summary>Compares the master's version with version ("aa.bb.cc.dd"); log writes a note when it is smaller.</summary>
        public bool IsMasterVersionSmaller(string version, bool log = false)
        {
            bool smaller = CompareVersions(_MASTER_VERSION, version) < 0;
            if (smaller && log)
            {
                EcResources.Logger.LogManager logger = EcResources.Logger.LogManager.GlobalLogger;
                if (logger != null)
                {
                    logger.LogMsg(EcResources.Logger.LogLevel.Warn, string.Format("Master version {0} is older than {1}.", _MASTER_VERSION, version));
                }
            }
            return smaller;
        }

        private static int CompareVersions(string a, string b)
        {
            string[] pa = (a ?? string.Empty).Split('.');
            string[] pb = (b ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                int va = i < pa.Length ? (int)EcXmlHelper.ParseNumber(pa[i], 0) : 0;
                int vb = i < pb.Length ? (int)EcXmlHelper.ParseNumber(pb[i], 0) : 0;
                if (va != vb)
                {
                    return va.CompareTo(vb);
                }
            }
            return 0;
        }

        #endregion

        #region Errors

        public uint LastErrorCode { get; private set; }

        public string LastErrorText { get; private set; }

        /// <summary>Stores the error; returns false so callers can return it.</summary>
        internal bool SetLastError(uint code, string text)
        {
            LastErrorCode = code;
            LastErrorText = text ?? string.Empty;
            return false;
        }

        #endregion

        #region Scan

        /// <summary>
        /// Scans the bus: adds to slaves one new slave per bus slave (from the ESI catalogue, else as the bus file
        /// describes it), with its address, linked like on the bus. False when nothing is found.
        /// </summary>
        public bool Scan(bool scanBus, bool rasIsConfigured, List<EcSlave> slaves)
        {
            if (!n_connected)
            {
                return SetLastError(3, "The master is not connected.");
            }
            IList<EcSlave> bus = EcSimulatedMaster.BusSlaves;
            if (bus.Count == 0)
            {
                return SetLastError(4, "No slave found on the bus. " + EcSimulatedMaster.BusInfo);
            }
            var created = new Dictionary<EcSlave, EcSlave>();
            foreach (EcSlave busSlave in bus)
            {
                EcSlave slave = FromBusSlave(busSlave);
                created[busSlave] = slave;
                slaves.Add(slave);
            }
            foreach (EcSlave busSlave in bus)
            {
                if (busSlave.Parent == null || busSlave.Parent.IsRootSlave || busSlave.ParentPort == null)
                {
                    continue;
                }
                EcSlave parent = created[busSlave.Parent];
                EcSlave child = created[busSlave];
                EcSlave.SlavePort port = parent.Ports.FirstOrDefault(p => p.Name == busSlave.ParentPort.Name && p.IsCompatibleWith(child))
                    ?? EcSlave.FindCompatiblePort(parent, child, true);
                if (port != null)
                {
                    port.ConnectedSlave = child;
                }
            }
            SetLastError(0, string.Format("{0} slave(s) found.", bus.Count));
            SendGenericNotification(NotificationCode.NOTIFICATION_CODE_ONLINE_SCAN_FINISHED);
            return true;
        }

        /// <summary>A configuration slave for a bus slave: from the ESI when known, else a copy of the bus slave.</summary>
        private EcSlave FromBusSlave(EcSlave busSlave)
        {
            EcEniEngine.EcEsiManager.Device esi = FindEsiDevice(busSlave.VendorId, busSlave.ProductCode, busSlave.RevisionNo);
            EcSlave slave;
            if (esi != null)
            {
                slave = CreateSlave(esi);
                slave.RevisionNo = busSlave.RevisionNo;
                CopyProcessData(busSlave, slave);
                if (slave.MdpData != null && busSlave.MdpData != null)
                {
                    slave.MdpData.ApplyIdents(busSlave.MdpData.AssignedIdents());
                }
            }
            else
            {
                slave = busSlave.CloneFor(this);
            }
            slave.Address = busSlave.Address;
            slave.Name = string.IsNullOrEmpty(busSlave.Name) ? NewSlaveName(slave.Type) : busSlave.Name;
            return slave;
        }

        /// <summary>Takes the PDO assignment and mapping of the bus slave (what a PDO scan reads from the slave).</summary>
        private static void CopyProcessData(EcSlave busSlave, EcSlave slave)
        {
            var element = new XElement("Slave");
            busSlave.PdosData.Save(element, false);
            if (element.Element("ProcessData") != null)
            {
                slave.PdosData.Load(element, false);
            }
        }

        /// <summary>Reads the PDO assignment and mapping of the slave from the bus.</summary>
        public bool PdoScan(EcSlave slave, bool busScanned)
        {
            EcSlave busSlave = EcSimulatedMaster.FindBusSlave(slave);
            if (busSlave == null)
            {
                return SetLastError(5, string.Format("Slave {0} not found on the bus.", slave != null ? slave.Address : 0));
            }
            if (!slave.IsSupported(EcSlave.EFeature.EPdoScanning) && !slave.IsSupported(EcSlave.EFeature.CanOverEthercat))
            {
                return SetLastError(6, "The slave does not support reading its PDOs.");
            }
            CopyProcessData(busSlave, slave);
            OnConfigurationChanged();
            SendGenericNotification(NotificationCode.EPdoUpdated);
            return true;
        }

        /// <summary>Reads the modules of an MDP slave from the bus (its slot configuration) and updates its slots and PDOs.</summary>
        public bool ScanModulesAndUpdate(EcSlave slave, bool busScanned)
        {
            EcSlave busSlave = EcSimulatedMaster.FindBusSlave(slave);
            if (busSlave == null)
            {
                return SetLastError(5, string.Format("Slave {0} not found on the bus.", slave != null ? slave.Address : 0));
            }
            if (slave.MdpData == null)
            {
                return PdoScan(slave, busScanned);
            }
            List<uint> idents = busSlave.MdpData != null ? busSlave.MdpData.AssignedIdents() : new List<uint>();
            slave.MdpData.ApplyIdents(idents);
            CopyProcessData(busSlave, slave);
            OnConfigurationChanged();
            SendGenericNotification(NotificationCode.ResetMdpSlot);
            return true;
        }

        /// <summary>True when a configured slave has no bus slave of its identity at its address.</summary>
        public bool IsBusMisMatch
        {
            get
            {
                if (!n_connected)
                {
                    return false;
                }
                IList<EcSlave> bus = EcSimulatedMaster.BusSlaves;
                if (bus.Count != Slaves.Count)
                {
                    return true;
                }
                return Slaves.Any(s => !Matches(s.Address, s.VendorId, s.ProductCode, s.RevisionNo, s.SettingsData));
            }
        }

        private static bool Matches(uint address, uint vendorId, uint productCode, uint revisionNo, EcSlaveSettings check)
        {
            EcSlave bus = EcSimulatedMaster.BusSlaves.FirstOrDefault(b => b.Address == address);
            if (bus == null)
            {
                return false;
            }
            bool checkVendor = check == null || check.CheckVendorId;
            bool checkProduct = check == null || check.CheckProductCode;
            EcSlaveSettings.CheckType revision = check == null ? EcSlaveSettings.CheckType.Enabled_Equal : check.CheckRevisionNo;
            if (checkVendor && bus.VendorId != vendorId)
            {
                return false;
            }
            if (checkProduct && bus.ProductCode != productCode)
            {
                return false;
            }
            switch (revision)
            {
                case EcSlaveSettings.CheckType.Enabled_Equal: return bus.RevisionNo == revisionNo;
                case EcSlaveSettings.CheckType.Enabled_GreaterEqual: return bus.RevisionNo >= revisionNo;
                case EcSlaveSettings.CheckType.Enabled_LesserEqual: return bus.RevisionNo <= revisionNo;
                case EcSlaveSettings.CheckType.ECheckMajorOnly: return (bus.RevisionNo >> 16) == (revisionNo >> 16);
                case EcSlaveSettings.CheckType.ECheckMinorOnly: return (bus.RevisionNo & 0xFFFF) == (revisionNo & 0xFFFF);
                default: return true;
            }
        }

        /// <summary>
        /// Compares the slaves of the configuration (config, else this device) with the slaves on the bus (while
        /// connected or while the host's diagnosis session is open).
        /// </summary>
        public MasterDiffItem[] CreateMasterDiffList(EcIoDevices config)
        {
            EcDevice configured = this;
            if (config != null && AppInstance != null)
            {
                int index = AppInstance.IoDevices.Devices.IndexOf(this);
                if (index >= 0 && index < config.Devices.Count)
                {
                    configured = config.Devices[index];
                }
            }
            IList<EcSlave> bus = n_connected || EcSimulatedMaster.HostSessionOpen ? EcSimulatedMaster.BusSlaves : new List<EcSlave>();
            var items = new List<MasterDiffItem>();
            for (int i = 0; i < Math.Max(configured.Slaves.Count, bus.Count); i++)
            {
                EcSlave cfg = i < configured.Slaves.Count ? configured.Slaves[i] : null;
                EcSlave found = i < bus.Count ? bus[i] : null;
                items.Add(new MasterDiffItem
                {
                    Name = cfg != null ? cfg.Name : found.Name,
                    CfgSlave = cfg != null ? Identity(cfg) : string.Empty,
                    CfgSlaveRev = cfg != null ? string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", cfg.RevisionNo) : string.Empty,
                    BusSlave = found != null ? Identity(found) : string.Empty,
                    BusSlaveRev = found != null ? string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", found.RevisionNo) : string.Empty,
                    Different = cfg == null || found == null || cfg.Address != found.Address || cfg.VendorId != found.VendorId ||
                                cfg.ProductCode != found.ProductCode || cfg.RevisionNo != found.RevisionNo,
                });
            }
            return items.ToArray();
        }

        private static string Identity(EcSlave slave)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1}, 0x{2:X8}:0x{3:X8})", slave.Type, slave.Address, slave.VendorId, slave.ProductCode);
        }

        #endregion

        #region Master configuration and states

        /// <summary>Configures the master with an ENI (plain or gzip); the master starts in INIT.</summary>
        public bool ConfigureMaster(Stream eni, bool remote)
        {
            if (!n_connected)
            {
                return SetLastError(3, "The master is not connected.");
            }
            XDocument document;
            try
            {
                document = ReadEniDocument(eni);
            }
            catch (Exception exc)
            {
                return SetLastError(7, "The ENI could not be read: " + exc.Message);
            }
            XElement config = EcXmlHelper.First(document.Root, "Config");
            if (config == null)
            {
                return SetLastError(7, "The ENI has no <Config>.");
            }
            n_configuredSlaves = EcXmlHelper.All(config, "Slave").ToList();
            ChangeState(EcEtherCatState.Init);
            SetLastError(0, string.Format("Master configured with {0} slave(s).", n_configuredSlaves.Count));
            SendGenericNotification(NotificationCode.UpdatedEniStructure);
            return true;
        }

        /// <summary>Configures the master with the slaves found on the bus (for reading them in PREOP).</summary>
        public bool ConfigureMasterForGenPreopEni()
        {
            if (!n_connected)
            {
                return SetLastError(3, "The master is not connected.");
            }
            var stream = new MemoryStream();
            EcSimulatedMaster.Bus.GenerateEni(stream, false);
            if (!ConfigureMaster(new MemoryStream(stream.ToArray()), false))
            {
                return false;
            }
            return SetMasterState(EcEtherCatState.PreOperational);
        }

        internal static XDocument ReadEniDocument(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            byte[] data = buffer.ToArray();
            if (data.Length > 2 && data[0] == 0x1F && data[1] == 0x8B)
            {
                using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                {
                    return XDocument.Load(gzip);
                }
            }
            return XDocument.Load(new MemoryStream(data));
        }

        /// <summary>True when the master's configuration names the slave (address and identity).</summary>
        internal bool IsConfiguredInMaster(EcSlave slave)
        {
            if (n_configuredSlaves == null)
            {
                return false;
            }
            return n_configuredSlaves.Any(e =>
            {
                XElement info = EcXmlHelper.First(e, "Info");
                return EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "PhysAddr")) == slave.Address &&
                       EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "ProductCode")) == slave.ProductCode;
            });
        }

        public EcEtherCatState GetMasterState()
        {
            return n_connected ? n_masterState : EcEtherCatState.EEcEtherCatStateUnknown;
        }

        public EcEtherCatState GetMasterStateNoCache()
        {
            return GetMasterState();
        }

        /// <summary>Brings the configured master to PREOP (for mailbox access) when it is in another state; true when it is in PREOP.</summary>
        public bool VerifyMasterIsInPreop()
        {
            if (!n_connected)
            {
                return SetLastError(3, "The master is not connected.");
            }
            if (n_masterState != EcEtherCatState.PreOperational && !SetMasterState(EcEtherCatState.PreOperational))
            {
                return false;
            }
            return n_masterState == EcEtherCatState.PreOperational;
        }

        /// <summary>
        /// Requests a master state. Above INIT the master needs a configuration whose slaves are all on the bus
        /// (address and identity); the configured bus slaves then follow the master's state.
        /// </summary>
        public bool SetMasterState(EcEtherCatState state)
        {
            if (!n_connected)
            {
                return SetLastError(3, "The master is not connected.");
            }
            if (state > EcEtherCatState.Init)
            {
                if (n_configuredSlaves == null)
                {
                    return SetLastError(8, "The master has no configuration.");
                }
                foreach (XElement slave in n_configuredSlaves)
                {
                    XElement info = EcXmlHelper.First(slave, "Info");
                    uint address = EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "PhysAddr"));
                    if (!Matches(address, EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "VendorId")),
                        EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "ProductCode")),
                        EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "RevisionNo")), null))
                    {
                        return SetLastError(9, string.Format("Configured slave {0} not found on the bus with its identity.", address));
                    }
                }
            }
            ChangeState(state);
            SetLastError(0, string.Empty);
            return true;
        }

        private void ChangeState(EcEtherCatState state)
        {
            n_masterState = state;
            foreach (EcSlave busSlave in EcSimulatedMaster.BusSlaves)
            {
                bool configured = n_configuredSlaves != null && n_configuredSlaves.Any(e =>
                    EcXmlHelper.ParseUInt(EcXmlHelper.Child(EcXmlHelper.First(e, "Info"), "PhysAddr")) == busSlave.Address);
                EcSimulatedMaster.SetSlaveState(busSlave, configured ? state : EcEtherCatState.Init);
            }
            SendGenericNotification(NotificationCode.DeviceState, state, null);
            SendGenericNotification(NotificationCode.MasterState, new MasterEventArgs { ErrorStatus = true }, null);
            SendGenericNotification(NotificationCode.NotifyMasterSlaveStateChange);
            SendGenericNotification(NotificationCode.SlaveState);
            if (state == EcEtherCatState.Operational)
            {
                SendGenericNotification(NotificationCode.NOTIFICATION_CODE_OPERATIONAL_STATE_ACHIEVED);
            }
        }

        /// <summary>True once connected to a bus with slaves: the simulated process data exchange never fails.</summary>
        public bool LastProcessDataUpdateWasSuccessful
        {
            get { return n_connected && n_masterState >= EcEtherCatState.SafeOperational; }
        }

        /// <summary>Master information: slaves found and configured, frame counters (one cyclic frame per cycle, none lost).</summary>
        public bool ReadMasterInfo(out EcMasterUnit.MasterInfo info)
        {
            info = null;
            if (!n_connected)
            {
                return SetLastError(3, "The master is not connected.");
            }
            IList<EcSlave> bus = EcSimulatedMaster.BusSlaves;
            int dcSlaves = bus.Count(s => s.IsSupported(EcSlave.EFeature.DistributedClocks));
            info = new EcMasterUnit.MasterInfo
            {
                NumOfBusSlaves = bus.Count,
                NumOfCfgSlaves = (uint)(n_configuredSlaves != null ? n_configuredSlaves.Count : Slaves.Count),
                NumOfDcSlaves = dcSlaves,
                DcInSync = dcSlaves > 0 && n_masterState >= EcEtherCatState.SafeOperational,
                LinkConnected = bus.Count > 0,
                TopologyOk = !IsBusMisMatch,
                SlavesInMasterState = bus.All(s => EcSimulatedMaster.GetSlaveState(s) == n_masterState),
                NumOfCyclicFrames = n_masterState >= EcEtherCatState.SafeOperational ? 1u : 0u,
                NumOfAcyclicFrames = 0,
                NumOfTxFrames = 0,
                NumOfLostFrames = 0,
            };
            return true;
        }

        /// <summary>The master's object dictionary (identity, and one object per configured slave).</summary>
        public EcSlaveCoe.CoeOd ReadCoeOd()
        {
            if (!n_connected)
            {
                SetLastError(3, "The master is not connected.");
                return null;
            }
            return EcSlaveCoe.CreateMasterOd(this);
        }

        /// <summary>Reads the sub-indices of a master object again (the dictionary is built from the configuration on each read).</summary>
        public bool CoeOdUpdateSubIndices(uint index, bool onFirstRowExpandOnly)
        {
            if (!n_connected)
            {
                return SetLastError(3, "The master is not connected.");
            }
            return true;
        }

        #endregion

        #region Network adapters

        /// <summary>The network adapters of this computer (Ethernet).</summary>
        public List<NetworkAdapterProperties> NetworkAdapters { get; private set; }

        /// <summary>TAP adapters of this computer (EoE end points).</summary>
        public List<NetworkAdapterProperties> TapNetworkAdapters { get; private set; }

        public NetworkAdapterProperties AssignedNetworkAdapter { get; set; }

        public bool NetworkAdapterListIsDirty { get; set; }

        /// <summary>Reads the computer's network adapters again.</summary>
        public bool UpdateNetworkAdapterList(bool notify)
        {
            var adapters = new List<NetworkAdapterProperties>();
            var taps = new List<NetworkAdapterProperties>();
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    var properties = new NetworkAdapterProperties(adapter);
                    string description = adapter.Description ?? string.Empty;
                    if (description.IndexOf("TAP", StringComparison.OrdinalIgnoreCase) >= 0 || adapter.Name.StartsWith("tap", StringComparison.OrdinalIgnoreCase))
                    {
                        taps.Add(properties);
                    }
                    else
                    {
                        adapters.Add(properties);
                    }
                }
            }
            catch (NetworkInformationException)
            {
                return false;
            }
            catch (PlatformNotSupportedException)
            {
                return false;
            }
            NetworkAdapters = adapters;
            TapNetworkAdapters = taps;
            if (AssignedNetworkAdapter != null)
            {
                AssignedNetworkAdapter = adapters.FirstOrDefault(a => a.NetworkAdapter.Id == AssignedNetworkAdapter.NetworkAdapter.Id);
            }
            NetworkAdapterListIsDirty = false;
            if (notify)
            {
                SendGenericNotification(NotificationCode.CfgUpdateRequest);
            }
            return true;
        }

        #endregion
    }
}
