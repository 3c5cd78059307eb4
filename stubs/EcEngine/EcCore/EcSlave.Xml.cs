// Stand-in for the engine (EcCore): not the real engine.
// Reading and writing a slave: from an ESI <Device> element (identity, ports, features, PDOs, MDP, device parts),
// and to/from a <Slave> element of the project file or the ENI (Info, ProcessData, Mailbox, PreviousPort,
// HotConnect, and in the project file also the ESI device, settings, names, custom properties and MDP slots).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    public partial class EcSlave
    {
        #region Fields

        /// <summary>Copy of the ESI &lt;Device&gt; the slave was made from (kept in the project file).</summary>
        private XElement n_esiDevice;

        private static readonly string[] _MAILBOX_PROTOCOLS = { "AoE", "EoE", "CoE", "FoE", "SoE", "VoE" };

        #endregion

        #region ESI

        /// <summary>Takes identity, ports, features, PDOs and MDP data of an ESI device.</summary>
        internal void LoadEsi(EcEsiManager.Device device)
        {
            XElement xml = device.Xml;
            if (xml == null)
            {
                return;
            }
            xml = new XElement(xml);
            if (EcXmlHelper.First(xml, "Slots") != null && EcXmlHelper.First(xml, "Modules") == null)
            {
                xml.Add(new XElement(xml.Name.Namespace + "Modules", device.ModulesXml.Select(m => new XElement(m))));
            }
            LoadEsi(xml, device.VendorId);
            ImageData = device.ImageData;
            VendorName = device.VendorName ?? string.Empty;
            EsiFileName = string.IsNullOrEmpty(device.FilePath) ? string.Empty : System.IO.Path.GetFileName(device.FilePath);
        }

        internal void LoadEsi(XElement esiDevice, uint vendorId)
        {
            if (esiDevice == null)
            {
                return;
            }
            n_esiDevice = new XElement(esiDevice);
            VendorId = vendorId;
            XElement type = EcXmlHelper.First(esiDevice, "Type");
            if (type != null)
            {
                Type = type.Value.Trim();
                ProductCode = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(type, "ProductCode"));
                RevisionNo = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(type, "RevisionNo"));
            }
            Description = EcXmlHelper.Child(esiDevice, "Name") ?? Type;
            string groupType = EcXmlHelper.Child(esiDevice, "GroupType") ?? string.Empty;
            IsSafetySlave = groupType.IndexOf("Safety", StringComparison.OrdinalIgnoreCase) >= 0;
            XElement eeprom = EcXmlHelper.First(esiDevice, "Eeprom");
            if (eeprom != null)
            {
                SettingsData.EepromSize = EcXmlHelper.ParseUInt(EcXmlHelper.Child(eeprom, "ByteSize"), SettingsData.EepromSize);
            }

            _FEATURES.Clear();
            _FEATURES.Add(EFeature.Lrw);
            XElement mailbox = EcXmlHelper.First(esiDevice, "Mailbox");
            if (mailbox != null)
            {
                _FEATURES.Add(EFeature.Mailbox);
                XElement coe = EcXmlHelper.First(mailbox, "CoE");
                if (coe != null)
                {
                    SetFeature(EFeature.CanOverEthercat, true);
                    SetFeature(EFeature.CoeObjectDictionary, true);
                    SetFeature(EFeature.EInitCmds, true);
                    SetFeature(EFeature.Exceptions, true);
                    SetFeature(EFeature.CoeSdoInfo, EcXmlHelper.ParseBool(EcXmlHelper.Attr(coe, "SdoInfo")));
                    SetFeature(EFeature.EPdoConfiguration, EcXmlHelper.ParseBool(EcXmlHelper.Attr(coe, "PdoAssign")) || EcXmlHelper.ParseBool(EcXmlHelper.Attr(coe, "PdoConfig")));
                    SetFeature(EFeature.EPdoScanning, EcXmlHelper.ParseBool(EcXmlHelper.Attr(coe, "PdoUpload")));
                }
                SetMailboxFeatures(EcXmlHelper.First(mailbox, "FoE") != null, EcXmlHelper.First(mailbox, "EoE") != null,
                    EcXmlHelper.First(mailbox, "SoE") != null, EcXmlHelper.First(mailbox, "AoE") != null, EcXmlHelper.First(mailbox, "VoE") != null);
            }
            SetFeature(EFeature.DistributedClocks, EcXmlHelper.First(esiDevice, "Dc") != null);

            SetPhysics(EcXmlHelper.Attr(esiDevice, "Physics"));
            PdosData.LoadEsi(esiDevice);
            MdpData = EcXmlHelper.First(esiDevice, "Slots") != null ? new EcSlaveMdp(this, esiDevice) : null;
            SetFeature(EFeature.Mdp, MdpData != null);
            SetFeature(EFeature.MdpSlots, MdpData != null);
            SetFeature(EFeature.EMailboxGateway, MdpData != null);
            // slots that name the module idents they take: the slave identifies its modules per slot
            SetFeature(EFeature.EDeviceIdentificationViaSlots, EcXmlHelper.All(EcXmlHelper.First(esiDevice, "Slots"), "Slot")
                .Any(slot => EcXmlHelper.First(slot, "ModuleIdent") != null));
            SetFeature(EFeature.MdpMpaScan, MdpData != null && IsSupported(EFeature.CanOverEthercat));
            UpdateMdpPort();
            SlaveConfig.LoadEsi(esiDevice);

            CoeData.LoadEsi(esiDevice);
            DcData.LoadEsi(esiDevice);
            AoeData.LoadEsi(esiDevice);
            EoeData.LoadEsi(esiDevice);
            SoeData.LoadEsi(esiDevice);
        }

        private void SetMailboxFeatures(bool foe, bool eoe, bool soe, bool aoe, bool voe)
        {
            SetFeature(EFeature.FileAccessOverEthercat, foe);
            SetFeature(EFeature.EthernetOverEthercat, eoe);
            SetFeature(EFeature.EEoeInitCmds, eoe);
            SetFeature(EFeature.ESoeInitCmds, soe);
            SetFeature(EFeature.Aoe, aoe);
            SetFeature(EFeature.EAoeInitCmds, aoe);
            SetFeature(EFeature.VendorSpecificOverEthercat, voe);
        }

        #endregion

        #region Project file and ENI

        /// <summary>
        /// Writes the slave into slaveElement. previous gives the element index (project file) of the slave this
        /// one hangs on; in the ENI the previous port names the parent's physical address.
        /// </summary>
        internal void Save(XElement slaveElement, bool forEni, Func<EcSlave, int> indexOf)
        {
            var info = new XElement("Info",
                new XElement("Name", Name ?? string.Empty),
                new XElement("PhysAddr", EcXmlHelper.Dec(Address)),
                new XElement("AutoIncAddr", EcXmlHelper.Dec((ushort)AutoIncrementAddress)),
                new XElement("Physics", n_physics),
                new XElement("VendorId", EcXmlHelper.Dec(VendorId)),
                new XElement("ProductCode", EcXmlHelper.Dec(ProductCode)),
                new XElement("RevisionNo", EcXmlHelper.Dec(RevisionNo)),
                new XElement("SerialNo", "0"),
                new XElement("ProductRevision", Type ?? string.Empty));
            if (!forEni)
            {
                info.Add(new XElement("Description", Description ?? string.Empty));
            }
            slaveElement.Add(info);
            PdosData.Save(slaveElement, forEni);

            if (IsSupported(EFeature.Mailbox))
            {
                var mailbox = new XElement("Mailbox", new XAttribute("DataLinkLayer", "true"));
                foreach (string protocol in MailboxProtocols())
                {
                    mailbox.Add(new XElement("Protocol", protocol));
                }
                slaveElement.Add(mailbox);
            }

            if (n_parentPort != null && !Parent.IsRootSlave)
            {
                var previous = new XElement("PreviousPort", new XAttribute("Selected", "1"),
                    new XElement("Port", SlavePort.GetPortShortName(n_parentPort.Name)),
                    new XElement("PhysAddr", EcXmlHelper.Dec(Parent.Address)));
                if (!forEni && indexOf != null)
                {
                    previous.Add(new XAttribute("Slave", EcXmlHelper.Dec(indexOf(Parent))));
                }
                slaveElement.Add(previous);
            }
            if (n_detachedHcNode || (n_groupSettings != null && n_groupSettings.HcIdentificationValue.HasValue))
            {
                var hotConnect = new XElement("HotConnect", new XElement("GroupMemberCnt", EcXmlHelper.Dec(GroupMembers().Count)));
                if (n_groupSettings != null && n_groupSettings.HcIdentificationValue.HasValue)
                {
                    hotConnect.Add(new XElement("IdentifyCmd",
                        new XElement("Ado", EcXmlHelper.Dec(SettingsData.IdentificationAdo)),
                        new XElement("Data", EcXmlHelper.Dec(n_groupSettings.HcIdentificationValue.Value))));
                }
                slaveElement.Add(hotConnect);
            }

            CoeData.Save(slaveElement);
            DcData.Save(slaveElement);
            AoeData.Save(slaveElement);
            EoeData.Save(slaveElement);
            SoeData.Save(slaveElement);

            if (forEni)
            {
                if (MdpData != null && MdpData.DownloadSlotConfiguration && IsSupported(EFeature.CanOverEthercat))
                {
                    AddSlotInitCmds(slaveElement);
                }
                return;
            }
            if (n_esiDevice != null)
            {
                var esi = new XElement("EsiDevice", new XAttribute("VendorName", VendorName ?? string.Empty),
                    new XAttribute("File", EsiFileName ?? string.Empty), new XElement(n_esiDevice));
                if (ImageData != null)
                {
                    esi.Add(new XAttribute("Image", Convert.ToBase64String(ImageData)));
                }
                slaveElement.Add(esi);
            }
            slaveElement.Add(new XElement("Features", string.Join(" ", _FEATURES.Distinct().Select(f => f.ToString()))));
            SettingsData.Save(slaveElement);
            VariablesData.Save(slaveElement);
            CustomProperties.Save(slaveElement);
            if (MdpData != null)
            {
                MdpData.Save(slaveElement);
            }
            if (n_groupSettings != null)
            {
                n_groupSettings.Save(slaveElement, n_detachedHcNode);
            }
        }

        private IEnumerable<string> MailboxProtocols()
        {
            if (IsSupported(EFeature.Aoe)) yield return "AoE";
            if (IsSupported(EFeature.EthernetOverEthercat)) yield return "EoE";
            if (IsSupported(EFeature.CanOverEthercat)) yield return "CoE";
            if (IsSupported(EFeature.FileAccessOverEthercat)) yield return "FoE";
            if (IsSupported(EFeature.ESoeInitCmds)) yield return "SoE";
            if (IsSupported(EFeature.VendorSpecificOverEthercat)) yield return "VoE";
        }

        /// <summary>The MDP slot configuration as CoE init commands: 0xF030:00 = count, 0xF030:n = module ident.</summary>
        private void AddSlotInitCmds(XElement slaveElement)
        {
            XElement mailbox = EcXmlHelper.GetOrAdd(slaveElement, "Mailbox");
            XElement initCmds = EcXmlHelper.GetOrAdd(EcXmlHelper.GetOrAdd(mailbox, "CoE"), "InitCmds");
            List<uint> idents = MdpData.AssignedIdents();
            initCmds.Add(SlotInitCmd(0, BitConverter.GetBytes((byte)idents.Count).Take(1).ToArray(), "Module count"));
            for (int i = 0; i < idents.Count; i++)
            {
                initCmds.Add(SlotInitCmd((uint)i + 1, BitConverter.GetBytes(idents[i]), "Module ident of slot " + (i + 1)));
            }
        }

        private static XElement SlotInitCmd(uint subIndex, byte[] data, string comment)
        {
            return new XElement("InitCmd", new XAttribute("Fixed", "true"),
                new XElement("Transition", "PS"),
                new XElement("Comment", comment),
                new XElement("Timeout", "0"),
                new XElement("Ccs", "1"),
                new XElement("Index", EcXmlHelper.Dec(0xF030)),
                new XElement("SubIndex", EcXmlHelper.Dec(subIndex)),
                new XElement("Data", string.Concat(data.Select(b => b.ToString("x2")))));
        }

        /// <summary>Module idents a slave element configures through CoE init commands of object 0xF030.</summary>
        internal static List<uint> ReadSlotInitCmds(XElement slaveElement)
        {
            var idents = new SortedDictionary<uint, uint>();
            XElement initCmds = EcXmlHelper.First(EcXmlHelper.First(EcXmlHelper.First(slaveElement, "Mailbox"), "CoE"), "InitCmds");
            foreach (XElement cmd in EcXmlHelper.All(initCmds, "InitCmd"))
            {
                uint subIndex = EcXmlHelper.ParseUInt(EcXmlHelper.Child(cmd, "SubIndex"));
                string data = EcXmlHelper.Child(cmd, "Data") ?? string.Empty;
                if (EcXmlHelper.ParseUInt(EcXmlHelper.Child(cmd, "Index")) != 0xF030 || subIndex == 0 || data.Length < 8)
                {
                    continue;
                }
                byte[] bytes = Enumerable.Range(0, 4).Select(i => Convert.ToByte(data.Substring(i * 2, 2), 16)).ToArray();
                idents[subIndex] = BitConverter.ToUInt32(bytes, 0);
            }
            return idents.Values.ToList();
        }

        /// <summary>
        /// Reads a slave element. fromProject = true: the ESI copy, settings, names and MDP slots of the project
        /// file are read too, and the PDO lists are taken as saved. Without an ESI description the identity, ports,
        /// features and PDOs come from the element alone.
        /// </summary>
        internal void Load(XElement slaveElement, bool fromProject)
        {
            XElement info = EcXmlHelper.First(slaveElement, "Info");
            XElement esiCopy = EcXmlHelper.First(EcXmlHelper.First(slaveElement, "EsiDevice"), "Device");
            uint vendorId = EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "VendorId"));
            if (fromProject && esiCopy != null)
            {
                XElement esi = EcXmlHelper.First(slaveElement, "EsiDevice");
                LoadEsi(esiCopy, vendorId);
                VendorName = EcXmlHelper.Attr(esi, "VendorName") ?? string.Empty;
                EsiFileName = EcXmlHelper.Attr(esi, "File") ?? string.Empty;
                string image = EcXmlHelper.Attr(esi, "Image");
                ImageData = string.IsNullOrEmpty(image) ? null : Convert.FromBase64String(image);
            }
            bool fromEsi = n_esiDevice != null;
            Name = EcXmlHelper.Child(info, "Name") ?? string.Empty;
            Address = EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "PhysAddr"));
            if (!fromEsi)
            {
                VendorId = vendorId;
                ProductCode = EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "ProductCode"));
                RevisionNo = EcXmlHelper.ParseUInt(EcXmlHelper.Child(info, "RevisionNo"));
                Type = EcXmlHelper.Child(info, "ProductRevision") ?? string.Empty;
                Description = EcXmlHelper.Child(info, "Description") ?? Type;
                SetPhysics(EcXmlHelper.Child(info, "Physics"));
                _FEATURES.Clear();
                _FEATURES.Add(EFeature.Lrw);
                XElement mailbox = EcXmlHelper.First(slaveElement, "Mailbox");
                if (mailbox != null)
                {
                    _FEATURES.Add(EFeature.Mailbox);
                    var protocols = new HashSet<string>(EcXmlHelper.All(mailbox, "Protocol").Select(p => p.Value.Trim()));
                    if (protocols.Contains("CoE") || EcXmlHelper.First(mailbox, "CoE") != null)
                    {
                        SetFeature(EFeature.CanOverEthercat, true);
                        SetFeature(EFeature.CoeObjectDictionary, true);
                        SetFeature(EFeature.EInitCmds, true);
                        SetFeature(EFeature.Exceptions, true);
                    }
                    SetMailboxFeatures(protocols.Contains("FoE"), protocols.Contains("EoE"), protocols.Contains("SoE"),
                        protocols.Contains("AoE"), protocols.Contains("VoE"));
                }
                SetFeature(EFeature.DistributedClocks, EcXmlHelper.First(slaveElement, "DC") != null);
            }
            if (!fromProject && MdpData != null)
            {
                List<uint> idents = ReadSlotInitCmds(slaveElement);
                if (idents.Count > 0)
                {
                    MdpData.ApplyIdents(idents);
                }
            }
            PdosData.Load(slaveElement, fromProject || !fromEsi);

            CoeData.Load(slaveElement);
            DcData.Load(slaveElement);
            AoeData.Load(slaveElement);
            EoeData.Load(slaveElement);
            SoeData.Load(slaveElement);

            if (!fromProject)
            {
                return;
            }
            string features = EcXmlHelper.Child(slaveElement, "Features");
            if (features != null)
            {
                _FEATURES.Clear();
                foreach (string name in features.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    EFeature feature;
                    if (Enum.TryParse(name, out feature))
                    {
                        SetFeature(feature, true);
                    }
                }
            }
            SettingsData.Load(slaveElement);
            VariablesData.Load(slaveElement);
            CustomProperties.Load(slaveElement);
            if (MdpData != null)
            {
                MdpData.Load(slaveElement);
            }
            XElement group = EcXmlHelper.First(slaveElement, "Group");
            if (group != null)
            {
                GroupSettings.Load(group);
                n_detachedHcNode = EcXmlHelper.ParseBool(EcXmlHelper.Attr(group, "Detached"));
            }
        }

        /// <summary>Reads the slave's ESI data again (PDOs, features, MDP modules); resetMdp empties the MDP slots.</summary>
        internal void ReloadEsi(bool resetMdp)
        {
            if (n_esiDevice == null)
            {
                return;
            }
            List<uint> idents = MdpData != null && !resetMdp ? MdpData.AssignedIdents() : new List<uint>();
            LoadEsi(new XElement(n_esiDevice), VendorId);
            if (MdpData != null && idents.Count > 0)
            {
                MdpData.ApplyIdents(idents);
            }
        }

        /// <summary>A copy of this slave (same configuration, not linked) for the given device.</summary>
        internal EcSlave CloneFor(EcDevice device)
        {
            var element = new XElement("Slave");
            Save(element, false, null);
            var copy = new EcSlave(device, false);
            copy.Load(element, true);
            copy.n_detachedHcNode = false;
            return copy;
        }

        #endregion
    }
}
