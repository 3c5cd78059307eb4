// Stand-in for the engine (EcCore): not the real engine.
// The SoE (Servo drive profile over EtherCAT) part of a slave as configuration data: the SoE init commands its
// ESI <Mailbox><SoE><InitCmd> defines (IDN writes), kept in <Mailbox><SoE><InitCmds> of the project file and the ENI.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    /// <summary>
    /// Keeps a slave's SoE init commands in one list: LoadEsi and Load each clear it, then refill
    /// it from the ESI's Mailbox/SoE/InitCmd elements or from the project file's SoE/InitCmds
    /// section, with every element parsed by Read. Save writes the list back as InitCmd elements
    /// with fixed Timeout, OpCode, Elements and Attribute values, and writes nothing when the list
    /// is empty.
    /// </summary>
    public class EcSlaveSoe
    {
        #region Types

        /// <summary>An SoE init command: a write of an IDN of a drive.</summary>
        public class InitCmd
        {
            public InitCmd()
            {
                Comment = string.Empty;
                Transition = new List<EcSlaveInitCmd.ETransition>();
            }

            /// <summary>Identification number (bit 15 = product-specific P parameter, bits 12-14 = parameter set).</summary>
            internal uint Idn { get; set; }

            internal uint DriveNo { get; set; }

            public byte[] Data { get; set; }

            public string Comment { get; set; }

            public List<EcSlaveInitCmd.ETransition> Transition { get; set; }

            /// <summary>The IDN in the drive notation, e.g. "S-0-0015" or "P-0-0004".</summary>
            public string DisplayName
            {
                get
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2:D4}", (Idn & 0x8000) != 0 ? "P" : "S", (Idn >> 12) & 0x7, Idn & 0x0FFF);
                }
            }
        }

        #endregion

        #region Fields

        private readonly EcSlave _SLAVE;
        private readonly List<InitCmd> _INIT_CMDS = new List<InitCmd>();

        #endregion

        #region Constructors

        internal EcSlaveSoe(EcSlave slave)
        {
            _SLAVE = slave;
        }

        #endregion

        #region Properties

        internal EcSlave Slave
        {
            get { return _SLAVE; }
        }

        public ReadOnlyCollection<InitCmd> InitCmds
        {
            get { return _INIT_CMDS.AsReadOnly(); }
        }

        #endregion

        #region ESI, project file and ENI

        internal void LoadEsi(XElement esiDevice)
        {
            _INIT_CMDS.Clear();
            foreach (var xml in esiDevice.Child("Mailbox").Child("SoE").Children("InitCmd"))
            {
                _INIT_CMDS.Add(Read(xml));
            }
        }

        internal void Save(XElement slaveElement)
        {
            if (_INIT_CMDS.Count == 0)
            {
                return;
            }
            EcMailboxXml.Replace(slaveElement, new XElement("SoE", new XElement("InitCmds", _INIT_CMDS.Select(cmd =>
                new XElement("InitCmd",
                    EcMailboxXml.TransitionElements(cmd.Transition),
                    new XElement("Comment", cmd.Comment ?? string.Empty),
                    new XElement("Timeout", 0),
                    new XElement("OpCode", 3),
                    new XElement("DriveNo", cmd.DriveNo),
                    new XElement("IDN", cmd.Idn),
                    new XElement("Elements", 64),
                    new XElement("Attribute", 0),
                    new XElement("Data", EcEsiXml.ToHex(cmd.Data)))))));
        }

        internal void Load(XElement slaveElement)
        {
            _INIT_CMDS.Clear();
            var soe = EcMailboxXml.Protocol(slaveElement, "SoE");
            if (soe == null || soe.Element("InitCmds") == null)
            {
                return;
            }
            foreach (var xml in soe.Element("InitCmds").Elements("InitCmd"))
            {
                _INIT_CMDS.Add(Read(xml));
            }
        }

        private static InitCmd Read(XElement xml)
        {
            return new InitCmd
            {
                Idn = EcEsiXml.ParseUInt(xml.ChildText("IDN")),
                DriveNo = EcEsiXml.ParseUInt(xml.ChildText("DriveNo")),
                Data = EcEsiXml.ParseHex(xml.ChildText("Data")) ?? new byte[0],
                Comment = xml.ChildText("Comment") ?? string.Empty,
                Transition = EcMailboxXml.ReadTransitions(xml),
            };
        }

        #endregion
    }
}
