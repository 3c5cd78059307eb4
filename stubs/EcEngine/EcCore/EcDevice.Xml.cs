// Stand-in for the engine (EcCore): not the real engine.
// Writing and reading a device: the ENI (EtherCAT network information, ETG.2100 elements the stand-in needs:
// Config/Master/Info, one Config/Slave per slave with Info, ProcessData, Mailbox and init commands,
// PreviousPort, HotConnect and DC, Config/Cyclic and Config/ProcessImage), optionally gzip-compressed; and
// the device's element in the project file (settings, master unit, custom properties, slaves, copy links).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace EcCore
{
    public partial class EcDevice
    {
        #region ENI

        /// <summary>Writes the ENI of the configuration; compress writes it gzip-compressed.</summary>
        public bool GenerateEni(Stream stream, bool compress)
        {
            if (stream == null)
            {
                return false;
            }
            try
            {
                XDocument document = CreateEni();
                if (compress)
                {
                    using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
                    {
                        WriteDocument(document, gzip);
                    }
                }
                else
                {
                    WriteDocument(document, stream);
                }
                return true;
            }
            catch (IOException exc)
            {
                return SetLastError(10, "The ENI could not be written: " + exc.Message);
            }
        }

        internal static void WriteDocument(XDocument document, Stream stream)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                document.Save(writer);
            }
        }

        private XDocument CreateEni()
        {
            VerifyUpdateDependencies();
            EnsureProcessImage();
            var config = new XElement("Config",
                new XElement("Master",
                    new XElement("Info",
                        new XElement("Name", Name ?? string.Empty),
                        new XElement("Destination", "ffffffffffff"),
                        new XElement("Source", "000000000000"),
                        new XElement("EtherType", "a488"))));
            foreach (EcSlave slave in Slaves)
            {
                var element = new XElement("Slave");
                slave.Save(element, true, null);
                config.Add(element);
            }
            config.Add(new XElement("Cyclic", new XElement("CycleTime", EcXmlHelper.Dec(SettingsData.CycleTimeUs))));
            List<EcSlaveVariables.Variable> variables = GetProcessVariables();
            config.Add(new XElement("ProcessImage",
                ImageElement("Inputs", InputBytes, variables.Where(v => v.IsInput)),
                ImageElement("Outputs", OutputBytes, variables.Where(v => !v.IsInput))));
            return new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement("EtherCATConfig", new XAttribute("Version", "1.3"), config));
        }

        private static XElement ImageElement(string name, uint byteSize, IEnumerable<EcSlaveVariables.Variable> variables)
        {
            var element = new XElement(name, new XElement("ByteSize", EcXmlHelper.Dec(byteSize)));
            foreach (EcSlaveVariables.Variable variable in variables.Where(v => !v.IsAlignmentEntry))
            {
                var v = new XElement("Variable",
                    new XElement("Name", variable.FullName),
                    new XElement("DataType", variable.Datatype ?? string.Empty),
                    new XElement("BitSize", EcXmlHelper.Dec(variable.BitSize)),
                    new XElement("BitOffs", EcXmlHelper.Dec(variable.BitOffset)));
                if (!string.IsNullOrEmpty(variable.Comment))
                {
                    v.Add(new XElement("Comment", variable.Comment));
                }
                element.Add(v);
            }
            return element;
        }

        /// <summary>Replaces the slaves by those of an ENI file (plain or gzip) and takes its cycle time.</summary>
        public bool ImportEni(string fileName)
        {
            XDocument document;
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    document = ReadEniDocument(stream);
                }
            }
            catch (Exception exc)
            {
                return SetLastError(11, "The ENI could not be read: " + exc.Message);
            }
            if (!ReadEni(document, true))
            {
                return false;
            }
            UpdateDependencies();
            SendGenericNotification(NotificationCode.AddRemoveSlavesCompleted);
            return true;
        }

        /// <summary>
        /// Builds the slaves of an ENI document: each from the ESI catalogue when it knows the identity (the ENI's
        /// process data on top), else from the ENI alone; linked through PreviousPort (by physical address).
        /// </summary>
        internal bool ReadEni(XDocument document, bool takeSettings)
        {
            XElement config = document.Root != null ? EcXmlHelper.First(document.Root, "Config") : null;
            if (config == null)
            {
                return SetLastError(11, "The ENI has no <Config>.");
            }
            ClearSlaves();
            var created = new List<KeyValuePair<XElement, EcSlave>>();
            foreach (XElement element in EcXmlHelper.All(config, "Slave"))
            {
                XElement info = EcXmlHelper.First(element, "Info");
                EcEniEngine.EcEsiManager.Device esi = FindEsiDevice(EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "VendorId")),
                    EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "ProductCode")), EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "RevisionNo")));
                var slave = new EcSlave(this, false);
                if (esi != null)
                {
                    slave.LoadEsi(esi);
                }
                slave.Load(element, false);
                if (esi != null)
                {
                    slave.RevisionNo = EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "RevisionNo"));
                }
                created.Add(new KeyValuePair<XElement, EcSlave>(element, slave));
            }
            Link(created, null);
            if (takeSettings)
            {
                XElement cyclic = EcXmlHelper.First(config, "Cyclic");
                uint cycle = EcXmlHelper.ParseUInt(EcXmlHelper.Child(cyclic, "CycleTime"));
                if (cycle > 0)
                {
                    SettingsData.CycleTimeUs = cycle;
                }
            }
            OnTopologyChanged();
            ReadEniVariables(EcXmlHelper.First(config, "ProcessImage"));
            return true;
        }

        /// <summary>
        /// Gives the slaves' variables the names and comments of the ENI's process image, matched in order per
        /// direction (alignment entries are not listed there), where the bit sizes agree.
        /// </summary>
        private void ReadEniVariables(XElement processImage)
        {
            List<EcSlaveVariables.Variable> variables = GetProcessVariables().Where(v => !v.IsAlignmentEntry).ToList();
            foreach (bool inputs in new[] { true, false })
            {
                List<EcSlaveVariables.Variable> own = variables.Where(v => v.IsInput == inputs).ToList();
                List<XElement> listed = EcXmlHelper.All(EcXmlHelper.First(processImage, inputs ? "Inputs" : "Outputs"), "Variable").ToList();
                for (int i = 0; i < own.Count && i < listed.Count; i++)
                {
                    if (EcXmlHelper.ParseUInt(EcXmlHelper.Child(listed[i], "BitSize")) == own[i].BitSize)
                    {
                        own[i].Parent.TakeEniName(own[i], EcXmlHelper.Child(listed[i], "Name"), EcXmlHelper.Child(listed[i], "Comment"));
                    }
                }
            }
        }

        /// <summary>
        /// Links slaves read from elements: PreviousPort names the parent by element index (project file, attribute
        /// Slave) or physical address (ENI); a slave without one follows at the end of the line.
        /// </summary>
        private void Link(List<KeyValuePair<XElement, EcSlave>> created, ISet<EcSlave> detached)
        {
            for (int i = 0; i < created.Count; i++)
            {
                EcSlave slave = created[i].Value;
                if (detached != null && detached.Contains(slave))
                {
                    slave.n_detachedHcNode = true;
                    _DETACHED.Add(slave);
                    continue;
                }
                XElement previous = EcXmlHelper.First(created[i].Key, "PreviousPort");
                EcSlave parent = null;
                if (previous != null)
                {
                    string index = EcXmlHelper.Attr(previous, "Slave");
                    if (index != null)
                    {
                        int position = (int)EcXmlHelper.ParseNumber(index, -1);
                        parent = position >= 0 && position < created.Count ? created[position].Value : null;
                    }
                    else
                    {
                        uint address = EcXmlHelper.ParseUInt(EcXmlHelper.Child(previous, "PhysAddr"));
                        parent = created.Take(i).Select(p => p.Value).LastOrDefault(s => s.Address == address);
                    }
                }
                if (parent == null)
                {
                    if (RootSlave.Ports[0].ConnectedSlave == null)
                    {
                        RootSlave.Ports[0].ConnectedSlave = slave;
                    }
                    else
                    {
                        EcSlave.AttachBehind(RootSlave, slave);
                    }
                    continue;
                }
                string portName = EcXmlHelper.Child(previous, "Port") ?? string.Empty;
                EcSlave.SlavePort port = parent.Ports.FirstOrDefault(p => EcSlave.SlavePort.GetPortShortName(p.Name) == portName && p.IsCompatibleWith(slave) && p.ConnectedSlave == null)
                    ?? EcSlave.FindCompatiblePort(parent, slave, true);
                if (port != null)
                {
                    port.ConnectedSlave = slave;
                }
                else
                {
                    EcSlave.AttachBehind(parent, slave);
                }
            }
        }

        #endregion

        #region Project file

        /// <summary>Writes the device into a &lt;Device&gt; element of the project file.</summary>
        internal XElement Save()
        {
            var element = new XElement("Device", new XAttribute("Name", Name ?? string.Empty));
            Settings s = SettingsData;
            element.Add(new XElement("Settings",
                new XAttribute("Mode", s.Mode.ToString()),
                new XAttribute("CycleTimeUs", EcXmlHelper.Dec(s.CycleTimeUs)),
                new XAttribute("InitCmdsRetries", EcXmlHelper.Dec(s.InitCmdsRetries)),
                new XAttribute("LocalEniFile", s.LocalEniFile ?? string.Empty),
                new XAttribute("DcMode", s.DcMode.ToString()),
                new XAttribute("ReferenceClock", s.ReferenceClock != null ? EcXmlHelper.Dec(Slaves.IndexOf(s.ReferenceClock)) : "-1"),
                new XAttribute("ContinuousRunTimeMeasuring", s.ContinuousRunTimeMeasuring ? "1" : "0"),
                new XAttribute("SyncWindowMonitoring", s.SyncWindowMonitoring ? "1" : "0"),
                new XAttribute("SystemTime64Bit", s.SystemTime64Bit ? "1" : "0"),
                new XAttribute("NetworkAdapter", AssignedNetworkAdapter != null ? AssignedNetworkAdapter.NetworkAdapter.Id : string.Empty),
                new XAttribute("EoeConnectionName", EoeConnectionName ?? string.Empty),
                new XAttribute("EoeUseEndPointDriver", EoeUseEndPointDriver ? "1" : "0")));
            element.Add(new XElement("MasterUnit", Emi.ToXml()));
            CustomProperties.Save(element);
            ReadOnlyCollectionIndex index = new ReadOnlyCollectionIndex(Slaves);
            var slaves = new XElement("Slaves");
            foreach (EcSlave slave in Slaves)
            {
                var s2 = new XElement("Slave");
                slave.Save(s2, false, index.IndexOf);
                slaves.Add(s2);
            }
            element.Add(slaves);
            SlaveToSlaveCopy.Save(element, index.IndexOf);
            return element;
        }

        /// <summary>Index of a slave in the saved list.</summary>
        private class ReadOnlyCollectionIndex
        {
            private readonly Dictionary<EcSlave, int> _INDEX = new Dictionary<EcSlave, int>();

            internal ReadOnlyCollectionIndex(IEnumerable<EcSlave> slaves)
            {
                foreach (EcSlave slave in slaves)
                {
                    _INDEX[slave] = _INDEX.Count;
                }
            }

            internal int IndexOf(EcSlave slave)
            {
                int index;
                return slave != null && _INDEX.TryGetValue(slave, out index) ? index : -1;
            }
        }

        /// <summary>Reads a device from its element of the project file.</summary>
        internal static EcDevice Load(EcAppInstance appInstance, XElement element)
        {
            var emi = new EcEmi();
            XElement unit = EcXmlHelper.First(EcXmlHelper.First(element, "MasterUnit"), EcEmi.ROOT_ELEMENT);
            if (unit != null)
            {
                emi.FromXml(unit);
            }
            var device = new EcDevice(appInstance, emi) { Name = EcXmlHelper.Attr(element, "Name") ?? emi.Name };
            XElement settings = EcXmlHelper.First(element, "Settings");
            Settings s = device.SettingsData;
            if (settings != null)
            {
                MasterMode mode;
                s.Mode = Enum.TryParse(EcXmlHelper.Attr(settings, "Mode"), out mode) ? mode : MasterMode.EUndefined;
                s.CycleTimeUs = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(settings, "CycleTimeUs"), s.CycleTimeUs);
                s.InitCmdsRetries = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(settings, "InitCmdsRetries"), s.InitCmdsRetries);
                s.LocalEniFile = EcXmlHelper.Attr(settings, "LocalEniFile") ?? string.Empty;
                s.ContinuousRunTimeMeasuring = EcXmlHelper.ParseBool(EcXmlHelper.Attr(settings, "ContinuousRunTimeMeasuring"));
                s.SyncWindowMonitoring = EcXmlHelper.ParseBool(EcXmlHelper.Attr(settings, "SyncWindowMonitoring"));
                s.SystemTime64Bit = EcXmlHelper.ParseBool(EcXmlHelper.Attr(settings, "SystemTime64Bit"));
                device.EoeConnectionName = EcXmlHelper.Attr(settings, "EoeConnectionName") ?? string.Empty;
                device.EoeUseEndPointDriver = EcXmlHelper.ParseBool(EcXmlHelper.Attr(settings, "EoeUseEndPointDriver"));
                string adapter = EcXmlHelper.Attr(settings, "NetworkAdapter");
                device.AssignedNetworkAdapter = device.NetworkAdapters.FirstOrDefault(a => a.NetworkAdapter.Id == adapter);
            }
            device.CustomProperties.Load(element);
            var created = new List<KeyValuePair<XElement, EcSlave>>();
            var detached = new HashSet<EcSlave>();
            foreach (XElement slaveElement in EcXmlHelper.All(EcXmlHelper.First(element, "Slaves"), "Slave"))
            {
                var slave = new EcSlave(device, false);
                slave.Load(slaveElement, true);
                if (slave.n_detachedHcNode)
                {
                    detached.Add(slave);
                    slave.n_detachedHcNode = false;
                }
                created.Add(new KeyValuePair<XElement, EcSlave>(slaveElement, slave));
            }
            device.Link(created, detached);
            device.OnTopologyChanged();
            if (settings != null)
            {
                int reference = (int)EcXmlHelper.ParseNumber(EcXmlHelper.Attr(settings, "ReferenceClock"), -1);
                s.ReferenceClock = reference >= 0 && reference < created.Count ? created[reference].Value : null;
            }
            device.SlaveToSlaveCopy.Load(element, created.Select(p => p.Value).ToList());
            device.UpdateDependenciesNeeded = true;
            return device;
        }

        #endregion
    }
}
