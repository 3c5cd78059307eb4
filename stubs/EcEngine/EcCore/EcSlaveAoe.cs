// Stand-in for the engine (EcCore): not the real engine.
// The AoE (ADS over EtherCAT) part of a slave: as configuration data its AMS NetId and the AoE init commands
// of its ESI <Mailbox><AoE>, kept in <Mailbox><AoE> of the project file and the ENI; as device access,
// AoE read and write requests to the connected slave, answered by the simulated slave's memory.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    public class EcSlaveAoe
    {
        #region Types

        /// <summary>An AoE connection to a connected slave: the slave and its AMS NetId (empty when it has none).</summary>
        public class Diag
        {
            internal Diag(EcSlave slave, string netId)
            {
                Slave = slave;
                NetId = netId ?? string.Empty;
            }

            internal EcSlave Slave { get; private set; }

            public string NetId { get; private set; }
        }

        /// <summary>An AoE init command: a request with its data.</summary>
        public class InitCmd
        {
            public InitCmd()
            {
                Comment = string.Empty;
                Transition = new List<EcSlaveInitCmd.ETransition>();
            }

            public byte[] Data { get; set; }

            public string Comment { get; set; }

            public bool Fixed { get; set; }

            public List<EcSlaveInitCmd.ETransition> Transition { get; set; }

            public string DisplayName
            {
                get { return string.Format(CultureInfo.InvariantCulture, "AoE ({0} bytes)", Data == null ? 0 : Data.Length); }
            }
        }

        #endregion

        #region Fields

        private readonly EcSlave _SLAVE;
        private readonly List<InitCmd> _INIT_CMDS = new List<InitCmd>();

        #endregion

        #region Constructors

        internal EcSlaveAoe(EcSlave slave)
        {
            _SLAVE = slave;
            NetId = string.Empty;
        }

        #endregion

        #region Properties

        public ReadOnlyCollection<InitCmd> InitCmds
        {
            get { return _INIT_CMDS.AsReadOnly(); }
        }

        /// <summary>The slave's AMS NetId: set in the ESI/ENI, or derived from its physical address for an AoE slave; empty without AoE.</summary>
        internal string NetId { get; set; }

        internal bool Supported { get; set; }

        internal string EffectiveNetId
        {
            get
            {
                if (!string.IsNullOrEmpty(NetId) || !Supported || _SLAVE == null)
                {
                    return NetId ?? string.Empty;
                }
                var address = _SLAVE.Address;
                return string.Format(CultureInfo.InvariantCulture, "10.0.{0}.{1}.2.1", (address >> 8) & 0xFF, address & 0xFF);
            }
        }

        #endregion

        #region Device access (simulated master)

        /// <summary>An AoE connection to the slave; null when it is not connected.</summary>
        public static Diag CreateDiag(EcSlave slave)
        {
            var memory = EcSimulatedSlaveMemory.Of(slave);
            if (memory == null)
            {
                return null;
            }
            return new Diag(slave, memory.AoeNetId);
        }

        /// <summary>AoE read of length bytes at index group/offset of the target port; false without NetId or connection.</summary>
        public static bool AoeRead(Diag diag, ushort targetPort, uint indexGroup, uint indexOffset, uint length,
            out byte[] data, out uint abortCode, out uint errorCode)
        {
            data = null;
            abortCode = 0;
            errorCode = 0;
            var memory = diag == null || string.IsNullOrEmpty(diag.NetId) ? null : EcSimulatedSlaveMemory.Of(diag.Slave);
            if (memory == null)
            {
                errorCode = 0x0006; // target port not found / no connection
                return false;
            }
            return memory.AoeRead(targetPort, indexGroup, indexOffset, length, out data, out errorCode);
        }

        /// <summary>AoE write of the data at index group/offset of the target port; false without NetId or connection.</summary>
        public static bool AoeWrite(Diag diag, ushort targetPort, uint indexGroup, uint indexOffset, byte[] data,
            out uint abortCode, out uint errorCode)
        {
            abortCode = 0;
            errorCode = 0;
            var memory = diag == null || string.IsNullOrEmpty(diag.NetId) ? null : EcSimulatedSlaveMemory.Of(diag.Slave);
            if (memory == null)
            {
                errorCode = 0x0006;
                return false;
            }
            return memory.AoeWrite(targetPort, indexGroup, indexOffset, data, out errorCode);
        }

        #endregion

        #region ESI, project file and ENI

        internal void LoadEsi(XElement esiDevice)
        {
            _INIT_CMDS.Clear();
            var aoe = esiDevice.Child("Mailbox").Child("AoE");
            Supported = aoe != null;
            NetId = string.Empty;
            foreach (var xml in aoe.Children("InitCmd"))
            {
                _INIT_CMDS.Add(Read(xml, true));
            }
        }

        internal void Save(XElement slaveElement)
        {
            if (!Supported && _INIT_CMDS.Count == 0)
            {
                return;
            }
            var aoe = new XElement("AoE");
            if (!string.IsNullOrEmpty(NetId))
            {
                aoe.Add(new XElement("NetId", NetId));
            }
            if (_INIT_CMDS.Count > 0)
            {
                aoe.Add(new XElement("InitCmds", _INIT_CMDS.Select(cmd =>
                    new XElement("InitCmd",
                        new XAttribute("Fixed", cmd.Fixed ? "true" : "false"),
                        EcMailboxXml.TransitionElements(cmd.Transition),
                        new XElement("Comment", cmd.Comment ?? string.Empty),
                        new XElement("Timeout", 0),
                        new XElement("Data", EcEsiXml.ToHex(cmd.Data))))));
            }
            EcMailboxXml.Replace(slaveElement, aoe);
        }

        internal void Load(XElement slaveElement)
        {
            _INIT_CMDS.Clear();
            var aoe = EcMailboxXml.Protocol(slaveElement, "AoE");
            Supported = aoe != null;
            NetId = aoe == null ? string.Empty : (aoe.ChildText("NetId") ?? string.Empty);
            if (aoe == null || aoe.Element("InitCmds") == null)
            {
                return;
            }
            foreach (var xml in aoe.Element("InitCmds").Elements("InitCmd"))
            {
                _INIT_CMDS.Add(Read(xml, false));
            }
        }

        private static InitCmd Read(XElement xml, bool esi)
        {
            return new InitCmd
            {
                Data = EcEsiXml.ParseHex(xml.ChildText("Data")) ?? new byte[0],
                Comment = xml.ChildText("Comment") ?? string.Empty,
                Fixed = esi || EcEsiXml.ParseBool(xml.Attr("Fixed")),
                Transition = EcMailboxXml.ReadTransitions(xml),
            };
        }

        #endregion
    }
}
