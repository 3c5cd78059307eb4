// Stand-in for the engine (EcCore): not the real engine.
// The EoE (Ethernet over EtherCAT) part of a slave as configuration data: the EoE init commands its ESI
// <Mailbox><EoE><InitCmd> defines, kept in <Mailbox><EoE><InitCmds> of the project file and the ENI.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    public class EcSlaveEoe
    {
        #region Types

        /// <summary>An EoE init command: a request of the given type with its data.</summary>
        public class InitCmd
        {
            public InitCmd()
            {
                Comment = string.Empty;
                Transition = new List<EcSlaveInitCmd.ETransition>();
            }

            /// <summary>EoE frame type of the request (e.g. 2 = set IP parameter).</summary>
            internal uint Type { get; set; }

            public byte[] Data { get; set; }

            public string Comment { get; set; }

            public bool Fixed { get; set; }

            public List<EcSlaveInitCmd.ETransition> Transition { get; set; }

            public string DisplayName
            {
                get { return string.Format(CultureInfo.InvariantCulture, "EoE type {0}", Type); }
            }
        }

        #endregion

        #region Fields

        private readonly EcSlave _SLAVE;
        private readonly List<InitCmd> _INIT_CMDS = new List<InitCmd>();

        #endregion

        #region Constructors

        internal EcSlaveEoe(EcSlave slave)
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
            foreach (var xml in esiDevice.Child("Mailbox").Child("EoE").Children("InitCmd"))
            {
                _INIT_CMDS.Add(Read(xml, true));
            }
        }

        internal void Save(XElement slaveElement)
        {
            if (_INIT_CMDS.Count == 0)
            {
                return;
            }
            EcMailboxXml.Replace(slaveElement, new XElement("EoE", new XElement("InitCmds", _INIT_CMDS.Select(cmd =>
                new XElement("InitCmd",
                    new XAttribute("Fixed", cmd.Fixed ? "true" : "false"),
                    EcMailboxXml.TransitionElements(cmd.Transition),
                    new XElement("Comment", cmd.Comment ?? string.Empty),
                    new XElement("Timeout", 0),
                    new XElement("Type", cmd.Type),
                    new XElement("Data", EcEsiXml.ToHex(cmd.Data)))))));
        }

        internal void Load(XElement slaveElement)
        {
            _INIT_CMDS.Clear();
            var eoe = EcMailboxXml.Protocol(slaveElement, "EoE");
            if (eoe == null || eoe.Element("InitCmds") == null)
            {
                return;
            }
            foreach (var xml in eoe.Element("InitCmds").Elements("InitCmd"))
            {
                _INIT_CMDS.Add(Read(xml, false));
            }
        }

        private static InitCmd Read(XElement xml, bool esi)
        {
            return new InitCmd
            {
                Type = EcEsiXml.ParseUInt(xml.ChildText("Type")),
                Data = EcEsiXml.ParseHex(xml.ChildText("Data")) ?? new byte[0],
                Comment = xml.ChildText("Comment") ?? string.Empty,
                Fixed = esi || EcEsiXml.ParseBool(xml.Attr("Fixed")),
                Transition = EcMailboxXml.ReadTransitions(xml),
            };
        }

        #endregion
    }
}
