// Stand-in for the engine (EcCore): not the real engine.
// An EtherCAT master device and its configuration in memory: master settings, the master unit (EMI), the slave
// tree under a root slave (the master), groups, process image, custom properties and notifications. Device calls
// (connect, scan, states) are in EcDevice.Master.cs, project file and ENI in EcDevice.Xml.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using EcBase;
using EcEniEngine;

namespace EcCore
{
    public partial class EcDevice : IDisposable
    {
        #region Nested types

        public enum MasterMode
        {
            EUndefined,
            EOffline,
            ELocalBusCoupler,
            ERemoteConfiguration,
            Config = EOffline,
            Remote = ERemoteConfiguration,
        }

        public enum SettingsDcMode
        {
            DC_MODE_SYNC_0,
        }

        /// <summary>Master settings of the configuration.</summary>
        public class Settings
        {
            public Settings()
            {
                Mode = MasterMode.EUndefined;
                CycleTimeUs = 1000;
                InitCmdsRetries = 3;
                LocalEniFile = string.Empty;
                DcMode = SettingsDcMode.DC_MODE_SYNC_0;
            }

            public MasterMode Mode { get; set; }

            public uint CycleTimeUs { get; set; }

            public uint InitCmdsRetries { get; set; }

            /// <summary>ENI file the master is configured with instead of a generated one.</summary>
            public string LocalEniFile { get; set; }

            public SettingsDcMode DcMode { get; set; }

            /// <summary>The slave whose clock is the reference; null for the first DC slave.</summary>
            public EcSlave ReferenceClock { get; set; }

            public bool ContinuousRunTimeMeasuring { get; set; }

            public bool SyncWindowMonitoring { get; set; }

            public bool SystemTime64Bit { get; set; }

            internal Settings Clone()
            {
                return (Settings)MemberwiseClone();
            }
        }

        /// <summary>Settings of a slave group (a slave with an Ethernet input and the E-Bus slaves behind it).</summary>
        public class GroupMember
        {
            internal GroupMember(EcSlave head)
            {
                HeadSlave = head;
            }

            public EcSlave HeadSlave { get; private set; }

            /// <summary>Number of slaves in the group, the head included.</summary>
            public uint GroupMemberCnt
            {
                get { return (uint)HeadSlave.GroupMembers().Count; }
            }

            /// <summary>Hot-connect identification value; null when the group is not a hot-connect group.</summary>
            public ushort? HcIdentificationValue { get; set; }

            /// <summary>Keep the group's process data at fixed offsets.</summary>
            public bool PinGroup { get; set; }

            public bool UseSeperateInOutOffset { get; set; }

            /// <summary>Process data offset in bytes for inputs and outputs.</summary>
            public uint PdiOffset { get; set; }

            public uint? PdiInOffset { get; set; }

            public uint? PdiOutOffset { get; set; }

            internal void Save(XElement slaveElement, bool detached)
            {
                var element = new XElement("Group",
                    new XAttribute("Detached", detached ? "1" : "0"),
                    new XAttribute("PinGroup", PinGroup ? "1" : "0"),
                    new XAttribute("SeparateOffsets", UseSeperateInOutOffset ? "1" : "0"),
                    new XAttribute("PdiOffset", EcXmlHelper.Dec(PdiOffset)));
                if (HcIdentificationValue.HasValue)
                {
                    element.Add(new XAttribute("HcId", EcXmlHelper.Dec(HcIdentificationValue.Value)));
                }
                if (PdiInOffset.HasValue)
                {
                    element.Add(new XAttribute("PdiInOffset", EcXmlHelper.Dec(PdiInOffset.Value)));
                }
                if (PdiOutOffset.HasValue)
                {
                    element.Add(new XAttribute("PdiOutOffset", EcXmlHelper.Dec(PdiOutOffset.Value)));
                }
                slaveElement.Add(element);
            }

            internal void Load(XElement group)
            {
                PinGroup = EcXmlHelper.ParseBool(EcXmlHelper.Attr(group, "PinGroup"));
                UseSeperateInOutOffset = EcXmlHelper.ParseBool(EcXmlHelper.Attr(group, "SeparateOffsets"));
                PdiOffset = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(group, "PdiOffset"));
                uint? hcId = EcXmlHelper.ParseUIntOrNull(EcXmlHelper.Attr(group, "HcId"));
                HcIdentificationValue = hcId.HasValue ? (ushort?)hcId.Value : null;
                PdiInOffset = EcXmlHelper.ParseUIntOrNull(EcXmlHelper.Attr(group, "PdiInOffset"));
                PdiOutOffset = EcXmlHelper.ParseUIntOrNull(EcXmlHelper.Attr(group, "PdiOutOffset"));
            }
        }

        /// <summary>One line of the comparison of configured and found slaves.</summary>
        public class MasterDiffItem
        {
            public string Name { get; internal set; }

            public string CfgSlave { get; internal set; }

            public string CfgSlaveRev { get; internal set; }

            public string BusSlave { get; internal set; }

            public string BusSlaveRev { get; internal set; }

            public bool Different { get; internal set; }
        }

        /// <summary>The configuration side of the device: ESI/ENI engine, error states and the master mode.</summary>
        public class ConfigDeviceData
        {
            public class ConfigSettings
            {
                private readonly EcDevice _DEVICE;

                internal ConfigSettings(EcDevice device)
                {
                    _DEVICE = device;
                }

                public EcCore.MasterMode Mode
                {
                    get { return (EcCore.MasterMode)_DEVICE.SettingsData.Mode; }
                }
            }

            internal ConfigDeviceData(EcDevice device)
            {
                _DEVICE = device;
                ErrorStates = new EcBaseConfigDeviceErrorStates();
                Settings = new ConfigSettings(device);
            }

            private readonly EcDevice _DEVICE;

            public EcBaseEniEngine EniEngine
            {
                get { return _DEVICE.AppInstance != null ? _DEVICE.AppInstance.EniEngine : null; }
            }

            public EcBaseConfigDeviceErrorStates ErrorStates { get; private set; }

            public ConfigSettings Settings { get; private set; }
        }

        #endregion

        #region Fields

        private readonly List<EcSlave> _DETACHED = new List<EcSlave>();
        private ReadOnlyCollection<EcSlave> n_slaves;
        private long n_configVersion = 1;
        private long n_imageVersion;
        private uint n_inputBytes;
        private uint n_outputBytes;
        private int n_lastSlaveNumber;
        /// <summary>Addresses of slaves made since the last change of the tree (not yet in it).</summary>
        private readonly HashSet<uint> _NEW_ADDRESSES = new HashSet<uint>();

        #endregion

        #region Construction

        internal EcDevice(EcAppInstance appInstance, EcEmi emi)
        {
            AppInstance = appInstance;
            Emi = CopyOf(emi);
            Name = Emi.Name;
            SettingsData = new Settings
            {
                CycleTimeUs = EcXmlHelper.ParseUInt(EmiValue("CycleTime"), 1000),
                InitCmdsRetries = EcXmlHelper.ParseUInt(EmiValue("InitCmdsRetries"), 3),
            };
            CustomProperties = new EcCustomPropertyList();
            ConfigDevice = new ConfigDeviceData(this);
            SlaveToSlaveCopy = new EcMasterSlaveToSlaveCopy(this);
            RootSlave = new EcSlave(this, true);
            NetworkAdapters = new List<NetworkAdapterProperties>();
            TapNetworkAdapters = new List<NetworkAdapterProperties>();
            EoeConnectionName = string.Empty;
            LastErrorText = string.Empty;
            UpdateNetworkAdapterList(false);
        }

        /// <summary>The device's own copy of a master unit (a new default one for null).</summary>
        private static EcEmi CopyOf(EcEmi emi)
        {
            var copy = new EcEmi();
            if (emi != null)
            {
                copy.FromXml(emi.ToXml());
                copy.FileName = emi.FileName;
                copy.ReadOnly = emi.ReadOnly;
            }
            return copy;
        }

        /// <summary>A new device for the master unit (the first known master unit, or the default one, when emi is null).</summary>
        public static EcDevice CreateDefaultDevice(EcAppInstance appInstance, EcEmi emi)
        {
            if (emi == null && EcEmiManager.Instance.Emis.Count > 0)
            {
                emi = EcEmiManager.Instance.Emis[0];
            }
            return new EcDevice(appInstance, emi);
        }

        public void Dispose()
        {
            Disconnect();
            GenericNotificationEvent = null;
        }

        /// <summary>Leaves the device before it is removed from the configuration.</summary>
        public void Cleanup()
        {
            Disconnect();
        }

        #endregion

        #region Properties

        public EcAppInstance AppInstance { get; private set; }

        public string Name { get; set; }

        /// <summary>The master unit the device was made for.</summary>
        public EcEmi Emi { get; internal set; }

        public Settings SettingsData { get; private set; }

        public ConfigDeviceData ConfigDevice { get; private set; }

        public EcCustomPropertyList CustomProperties { get; private set; }

        /// <summary>The device's slave-to-slave copy table.</summary>
        public EcMasterSlaveToSlaveCopy SlaveToSlaveCopy { get; private set; }

        internal IEnumerable<EcMasterSlaveToSlaveCopy.EcCoreSlaveToSlaveCopyLink> CopyLinks
        {
            get { return SlaveToSlaveCopy.Links; }
        }

        /// <summary>The master as the root of the slave tree; its port ECATVP leads to the first slave.</summary>
        public EcSlave RootSlave { get; private set; }

        /// <summary>All slaves in bus order (frame order through the ports), detached hot-connect groups last.</summary>
        public ReadOnlyCollection<EcSlave> Slaves
        {
            get
            {
                if (n_slaves == null)
                {
                    var list = new List<EcSlave>();
                    Collect(RootSlave, list);
                    foreach (EcSlave detached in _DETACHED)
                    {
                        Collect(detached, list);
                    }
                    n_slaves = list.AsReadOnly();
                }
                return n_slaves;
            }
        }

        private static void Collect(EcSlave slave, List<EcSlave> list)
        {
            var stack = new Stack<EcSlave>();
            stack.Push(slave);
            while (stack.Count > 0)
            {
                EcSlave s = stack.Pop();
                if (!s.IsRootSlave && !list.Contains(s))
                {
                    list.Add(s);
                }
                foreach (EcSlave.SlavePort port in s.OutputPortsInFrameOrder().Reverse())
                {
                    if (port.ConnectedSlave != null)
                    {
                        stack.Push(port.ConnectedSlave);
                    }
                }
            }
        }

        internal IEnumerable<EcSlave> DetachedHcNodes
        {
            get { return _DETACHED; }
        }

        /// <summary>The groups of the configuration, one per group head in bus order.</summary>
        public List<GroupMember> Groups
        {
            get { return Slaves.Where(s => s.IsGroupHead).Select(s => s.GroupSettings).ToList(); }
        }

        public string EoeConnectionName { get; set; }

        public bool EoeUseEndPointDriver { get; set; }

        #endregion

        /// <summary>A value of the master unit's master group, null when it has none.</summary>
        internal string EmiValue(string name)
        {
            EcEmiProperty property;
            return Emi.MasterGrp.Properties.TryGetValue(name, out property) ? property.Value : null;
        }

        #region Notifications

        public event GenericNotificationHandler GenericNotificationEvent;

        public void SendGenericNotification(NotificationCode code)
        {
            SendGenericNotification(code, null, null);
        }

        internal void SendGenericNotification(NotificationCode code, object data, string[] msgs)
        {
            GenericNotificationHandler handler = GenericNotificationEvent;
            if (handler != null)
            {
                handler(code, data, msgs);
            }
        }

        /// <summary>Takes over the notification handlers of another device (a device loaded again in its place).</summary>
        public void CopyGenericNotificationHandler(EcDevice device)
        {
            if (device != null && device != this)
            {
                GenericNotificationEvent = device.GenericNotificationEvent;
            }
        }

        #endregion

        #region Settings and dependencies

        /// <summary>Takes the settings (when another object) and tells the views unless skipNotification.</summary>
        public void SettingsUpdate(Settings settings, bool skipNotification)
        {
            if (settings != null && !ReferenceEquals(settings, SettingsData))
            {
                SettingsData = settings.Clone();
            }
            OnConfigurationChanged();
            if (!skipNotification)
            {
                SendGenericNotification(NotificationCode.CfgUpdateRequest);
            }
        }

        /// <summary>True when the configuration changed since the process image was last laid out.</summary>
        public bool UpdateDependenciesNeeded { get; private set; }

        /// <summary>Lays out the process image again and tells the views and the plugins' error checks.</summary>
        public void UpdateDependencies()
        {
            n_imageVersion = 0;
            EnsureProcessImage();
            UpdateDependenciesNeeded = false;
            SendGenericNotification(NotificationCode.CfgUpdateRequest);
            SendGenericNotification(NotificationCode.UpdatedEniStructure);
        }

        public void VerifyUpdateDependencies()
        {
            if (UpdateDependenciesNeeded)
            {
                UpdateDependencies();
            }
        }

        internal void OnConfigurationChanged()
        {
            n_configVersion++;
            UpdateDependenciesNeeded = true;
        }

        internal void OnTopologyChanged()
        {
            n_slaves = null;
            _NEW_ADDRESSES.Clear();
            OnConfigurationChanged();
        }

        /// <summary>
        /// Lays out the process image when the configuration changed: slaves in bus order, each direction from
        /// bit 0 (each slave on a byte boundary when the master unit says ByteAlignProcessImage); a pinned group
        /// starts at its configured byte offset (when that lies further on).
        /// </summary>
        internal void EnsureProcessImage()
        {
            if (n_imageVersion == n_configVersion)
            {
                return;
            }
            n_imageVersion = n_configVersion;
            uint inBits = 0;
            uint outBits = 0;
            bool byteAlign = EcXmlHelper.ParseBool(EmiValue("ByteAlignProcessImage"));
            foreach (EcSlave slave in Slaves)
            {
                if (byteAlign)
                {
                    inBits = (inBits + 7) / 8 * 8;
                    outBits = (outBits + 7) / 8 * 8;
                }
                GroupMember group = slave.IsGroupHead ? slave.n_groupSettings : null;
                if (group != null && group.PinGroup)
                {
                    uint inOffset = group.UseSeperateInOutOffset ? group.PdiInOffset ?? 0 : group.PdiOffset;
                    uint outOffset = group.UseSeperateInOutOffset ? group.PdiOutOffset ?? 0 : group.PdiOffset;
                    inBits = Math.Max(inBits, inOffset * 8);
                    outBits = Math.Max(outBits, outOffset * 8);
                }
                slave.VariablesData.Rebuild(ref inBits, ref outBits);
            }
            n_inputBytes = (inBits + 7) / 8;
            n_outputBytes = (outBits + 7) / 8;
        }

        /// <summary>Process image sizes in bytes.</summary>
        internal uint InputBytes
        {
            get { EnsureProcessImage(); return n_inputBytes; }
        }

        internal uint OutputBytes
        {
            get { EnsureProcessImage(); return n_outputBytes; }
        }

        /// <summary>The variables of all slaves; online gives the variables as the master runs them.</summary>
        public List<EcSlaveVariables.Variable> GetProcessVariables(bool online = false)
        {
            EnsureProcessImage();
            return Slaves.SelectMany(s => online ? s.VariablesData.DiagVariables : s.VariablesData.CfgVariables).ToList();
        }

        /// <summary>Applies changed group settings and lays out the process image again.</summary>
        public void GroupUpdate(GroupMember member)
        {
            OnConfigurationChanged();
            UpdateDependencies();
        }

        /// <summary>Switches the master's performance monitoring: the simulated master has no timing to measure, so it only notes the switch in the log.</summary>
        public void PerformanceMonitoring(bool on)
        {
            EcResources.Logger.LogManager logger = EcResources.Logger.LogManager.GlobalLogger;
            if (logger != null)
            {
                logger.LogMsg(EcResources.Logger.LogLevel.Info, "Performance monitoring " + (on ? "on" : "off") + " (the simulated master has no timing to measure).");
            }
        }

        #endregion

        #region Slaves

        /// <summary>A new slave of this device from the ESI catalogue (not yet linked); null when the ESI has no such device.</summary>
        public EcSlave CreateSlave(uint vendorId, uint productCode, uint revisionNo)
        {
            EcEsiManager.Device esi = FindEsiDevice(vendorId, productCode, revisionNo);
            if (esi == null)
            {
                SetLastError(1, string.Format("No ESI description for vendor 0x{0:X8}, product 0x{1:X8}, revision 0x{2:X8}", vendorId, productCode, revisionNo));
                return null;
            }
            return CreateSlave(esi);
        }

        internal EcSlave CreateSlave(EcEsiManager.Device esi)
        {
            var slave = new EcSlave(this, false);
            slave.LoadEsi(esi);
            slave.Name = NewSlaveName(slave.Type);
            slave.Address = NextFreeAddress(Slaves.Select(s => s.Address).Concat(_NEW_ADDRESSES));
            _NEW_ADDRESSES.Add(slave.Address);
            return slave;
        }

        /// <summary>
        /// A slave name of the program's form "Slave_NNN [type]"; NNN follows the highest number the device's slaves
        /// use and every number handed out before (slaves made but not yet added), so it is unique in the device.
        /// </summary>
        internal string NewSlaveName(string type)
        {
            foreach (EcSlave slave in Slaves)
            {
                string name = slave.Name ?? string.Empty;
                int start = name.IndexOf('_') + 1;
                int end = name.IndexOf(" [", StringComparison.Ordinal);
                int number;
                if (end > start && int.TryParse(name.Substring(start, end - start), out number))
                {
                    n_lastSlaveNumber = Math.Max(n_lastSlaveNumber, number);
                }
            }
            n_lastSlaveNumber++;
            return string.Format("Slave_{0:000} [{1}]", n_lastSlaveNumber, type);
        }

        internal EcEsiManager.Device FindEsiDevice(uint vendorId, uint productCode, uint revisionNo)
        {
            if (AppInstance == null)
            {
                return null;
            }
            return EcEsiManager.Create(AppInstance.EniEngine).FindDevice(vendorId, productCode, revisionNo);
        }

        /// <summary>Creates count new slaves of the ESI device, linked one behind the other (not yet in the device).</summary>
        public List<EcSlave> BuildSlaveList(uint count, EcEsiManager.Device device)
        {
            var result = new List<EcSlave>();
            for (uint i = 0; i < count && device != null; i++)
            {
                EcSlave slave = CreateSlave(device);
                if (result.Count > 0 && !result[result.Count - 1].AppendSlave(slave))
                {
                    EcSlave.AttachBehind(result[0], slave);
                }
                result.Add(slave);
            }
            return result;
        }

        /// <summary>A new, unlinked slave of this device with the identity and configuration of source (which may belong to another device).</summary>
        public EcSlave CopySlave(EcSlave source)
        {
            return source != null ? source.CloneFor(this) : null;
        }

        /// <summary>The lowest free address from the master unit's first slave address (SlaveStartAddress, else 1) on.</summary>
        private uint NextFreeAddress(IEnumerable<uint> used)
        {
            var set = new HashSet<uint>(used);
            uint address = EcXmlHelper.ParseUInt(EmiValue("SlaveStartAddress"), 1);
            while (set.Contains(address))
            {
                address++;
            }
            return address;
        }

        /// <summary>Adds the slave at the end of the line (behind the last slave).</summary>
        public bool AddSlave(EcSlave slave)
        {
            if (slave == null || Slaves.Contains(slave))
            {
                return false;
            }
            slave.SetDevice(this);
            if (!EcSlave.AttachBehind(RootSlave, slave))
            {
                return false;
            }
            SendGenericNotification(NotificationCode.AddedSlave, slave, null);
            return true;
        }

        /// <summary>Adds the slave behind parent: on a free port of parent, else between parent and what follows.</summary>
        public bool AddSlave(EcSlave parent, EcSlave slave)
        {
            if (parent == null || slave == null)
            {
                return false;
            }
            slave.SetDevice(this);
            bool done = parent.AppendSlave(slave) || EcSlave.InsertAt(EcSlave.FindCompatiblePort(parent, slave, false), slave);
            if (done)
            {
                SendGenericNotification(NotificationCode.AddedSlave, slave, null);
            }
            return done;
        }

        /// <summary>Adds the slave on the given output port of parent; a slave already there moves behind it.</summary>
        public bool AddSlave(EcSlave parent, EcSlave.SlavePort port, EcSlave slave)
        {
            if (parent == null || port == null || slave == null || !parent.Ports.Contains(port))
            {
                return false;
            }
            slave.SetDevice(this);
            if (!EcSlave.InsertAt(port, slave))
            {
                return false;
            }
            SendGenericNotification(NotificationCode.AddedSlave, slave, null);
            return true;
        }

        /// <summary>Removes the slave; the slaves behind it close up to its place.</summary>
        public bool RemoveSlave(EcSlave slave)
        {
            if (slave == null || slave.IsRootSlave || !Slaves.Contains(slave))
            {
                return false;
            }
            slave.Extract(false);
            SlaveToSlaveCopy.RemoveLinksOf(slave);
            if (SettingsData.ReferenceClock == slave)
            {
                SettingsData.ReferenceClock = null;
            }
            OnTopologyChanged();
            SendGenericNotification(NotificationCode.RemovedSlave, slave, null);
            return true;
        }

        /// <summary>First output port of slave that fits newSlave's input, free or not.</summary>
        public static EcSlave.SlavePort GetFirstCompatiblePort(EcSlave slave, EcSlave newSlave)
        {
            return EcSlave.FindCompatiblePort(slave, newSlave, false);
        }

        /// <summary>First free output port of slave that fits newSlave's input, or null.</summary>
        public static EcSlave.SlavePort GetFirstCompatibleAndFreePort(EcSlave slave, EcSlave newSlave)
        {
            return EcSlave.FindCompatiblePort(slave, newSlave, true);
        }

        /// <summary>Takes the tree as linked through the ports (the slaves of the list are linked already).</summary>
        public void BuildTree(List<EcSlave> slaves, bool updateDependencies, bool notify)
        {
            if (slaves != null)
            {
                foreach (EcSlave slave in slaves.Where(s => s.Device != this))
                {
                    slave.SetDevice(this);
                }
            }
            OnTopologyChanged();
            if (updateDependencies)
            {
                UpdateDependencies();
            }
            if (notify)
            {
                SendGenericNotification(NotificationCode.AddRemoveSlavesCompleted);
            }
        }

        /// <summary>Replaces the configuration by the scanned slaves (linked among themselves by the scan).</summary>
        public void BuildTreeFromBusScan(List<EcSlave> slaves, bool signalCfgBusScan, bool keepConfiguration)
        {
            if (!keepConfiguration)
            {
                ClearSlaves();
            }
            foreach (EcSlave slave in slaves.Where(s => s.Parent == null))
            {
                slave.SetDevice(this);
                EcSlave.AttachBehind(RootSlave, slave);
            }
            BuildTree(slaves, true, true);
            if (signalCfgBusScan)
            {
                SendGenericNotification(NotificationCode.SignalJapanCfgBusScan);
            }
        }

        internal void ClearSlaves()
        {
            foreach (EcSlave.SlavePort port in RootSlave.Ports)
            {
                port.ConnectedSlave = null;
            }
            _DETACHED.Clear();
            SettingsData.ReferenceClock = null;
            SlaveToSlaveCopy.Clear();
            OnTopologyChanged();
        }

        internal void AddDetachedNode(EcSlave slave)
        {
            if (!_DETACHED.Contains(slave))
            {
                _DETACHED.Add(slave);
            }
            OnTopologyChanged();
        }

        internal void RemoveDetachedNode(EcSlave slave)
        {
            _DETACHED.Remove(slave);
            OnTopologyChanged();
        }

        /// <summary>Copies all slaves of src, with their links and configuration, into dst (which loses its own).</summary>
        public static bool CopySlaves(EcDevice src, EcDevice dst)
        {
            if (src == null || dst == null)
            {
                return false;
            }
            dst.ClearSlaves();
            var copies = new Dictionary<EcSlave, EcSlave> { { src.RootSlave, dst.RootSlave } };
            foreach (EcSlave slave in src.Slaves)
            {
                copies[slave] = slave.CloneFor(dst);
            }
            foreach (EcSlave slave in src.Slaves)
            {
                EcSlave copy = copies[slave];
                if (slave.n_detachedHcNode)
                {
                    copy.n_detachedHcNode = true;
                    dst.AddDetachedNode(copy);
                }
                else if (slave.Parent != null && slave.ParentPort != null)
                {
                    EcSlave parentCopy = copies[slave.Parent];
                    EcSlave.SlavePort port = parentCopy.Ports.FirstOrDefault(p => p.Name == slave.ParentPort.Name);
                    if (port == null || !port.IsCompatibleWith(copy))
                    {
                        port = EcSlave.FindCompatiblePort(parentCopy, copy, true);
                    }
                    if (port != null)
                    {
                        port.ConnectedSlave = copy;
                    }
                    else
                    {
                        EcSlave.AttachBehind(dst.RootSlave, copy);
                    }
                }
            }
            dst.SettingsData.CycleTimeUs = src.SettingsData.CycleTimeUs;
            dst.BuildTree(dst.Slaves.ToList(), true, true);
            return true;
        }

        /// <summary>Number of slaves with MDP slots.</summary>
        public static int CountSlavesWithMdpSupport(IEnumerable<EcSlave> slaves)
        {
            return slaves == null ? 0 : slaves.Count(s => s.MdpData != null);
        }

        /// <summary>Reads the ESI data of every slave again; resetMdp also empties their MDP slots.</summary>
        public void ResetEsiData(bool resetMdp)
        {
            foreach (EcSlave slave in Slaves)
            {
                slave.ReloadEsi(resetMdp);
            }
            OnConfigurationChanged();
            UpdateDependencies();
            SendGenericNotification(NotificationCode.UpdateSlave);
        }

        #endregion
    }
}
