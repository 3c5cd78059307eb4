/*
 * Declares read-only queries over the configured bus: groups with their process-data offsets and
 * slaves, slaves with addresses, names and ports, and ports with their kind and connected slave.
 * Groups, slaves and ports are opaque objects, read only through these methods.
 */
using System.Collections.Generic;

namespace EcViewPlugin
{
    public interface IEcViewTreeVisualizer
    {
        IList<object> GetGroups();
        /// <summary>
        /// The nullable return lets a group report that it has no value.
        /// </summary>
        ushort? GetHcIdentificationValue(object group);
        uint GetPdiInOffset(object group);
        uint GetPdiOutOffset(object group);
        uint GetGroupNo(object group);
        bool IsDefaultGroup(object group);
        IList<object> GetGroupSlaves(object group);
        IList<object> GetSlaves();
        uint GetSlavePhysAddr(object slave);
        IList<object> GetSlavePorts(object slave);
        /// <summary>
        /// Returns a signed int, unlike the unsigned physical address above.
        /// </summary>
        int GetSlaveAutoIncAddr(object slave);
        string GetSlaveType(object slave);
        string GetSlaveName(object slave);
        bool IsMasterNode(object slave);
        int GetPortIndex(object port);
        string GetPortIndexAsString(object port);
        bool IsEthernetPort(object port);
        bool IsEbusPort(object port);
        bool IsMdpPort(object port);
        bool IsOutputPort(object port);
        object GetConnectedSlave(object port);
    }
}
