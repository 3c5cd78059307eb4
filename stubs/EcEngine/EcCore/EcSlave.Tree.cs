// Stand-in for the engine (EcCore): not the real engine.
// Tree links of a slave: append, insert, move and take out slaves through their ports, and the groups built on
// them (a group is a slave with an Ethernet input port and the E-Bus slaves behind it; a hot-connect group can
// be detached from the line and put at the end of the configuration).
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;

namespace EcCore
{
    public partial class EcSlave
    {
        #region Fields

        internal bool n_detachedHcNode;
        internal EcDevice.GroupMember n_groupSettings;

        #endregion

        #region Link helpers

        /// <summary>First output port of parent that fits the child (free or not), or null.</summary>
        internal static SlavePort FindCompatiblePort(EcSlave parent, EcSlave child, bool freeOnly)
        {
            if (parent == null || child == null)
            {
                return null;
            }
            foreach (SlavePort port in parent.OutputPortsInFrameOrder())
            {
                if (port.IsCompatibleWith(child) && (!freeOnly || port.ConnectedSlave == null))
                {
                    return port;
                }
            }
            return null;
        }

        /// <summary>Links child behind start: on a free port of start, else on the first free fitting port further down the line.</summary>
        internal static bool AttachBehind(EcSlave start, EcSlave child)
        {
            if (start == null || child == null || start == child || child.IsAncestorOf(start))
            {
                return false;
            }
            var stack = new Stack<EcSlave>();
            stack.Push(start);
            while (stack.Count > 0)
            {
                EcSlave slave = stack.Pop();
                if (slave == child)
                {
                    continue;
                }
                SlavePort port = FindCompatiblePort(slave, child, true);
                if (port != null)
                {
                    port.ConnectedSlave = child;
                    return true;
                }
                foreach (SlavePort output in slave.OutputPortsInFrameOrder().Reverse())
                {
                    if (output.ConnectedSlave != null)
                    {
                        stack.Push(output.ConnectedSlave);
                    }
                }
            }
            return false;
        }

        /// <summary>Links child on the given port; a slave already there moves behind the child.</summary>
        internal static bool InsertAt(SlavePort port, EcSlave child)
        {
            if (port == null || child == null || !port.IsCompatibleWith(child) || child.IsAncestorOf(port.Owner))
            {
                return false;
            }
            EcSlave former = port.ConnectedSlave;
            port.ConnectedSlave = child;
            if (former != null && former != child && !AttachBehind(child, former))
            {
                // No fitting port behind the child: the former slave keeps its place in front of it.
                port.ConnectedSlave = former;
                AttachBehind(former, child);
            }
            return true;
        }

        internal bool IsAncestorOf(EcSlave slave)
        {
            for (EcSlave s = slave; s != null; s = s.Parent)
            {
                if (s == this)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>This slave and the E-Bus slaves that hang on it (its group).</summary>
        internal List<EcSlave> GroupMembers()
        {
            var members = new List<EcSlave> { this };
            for (int i = 0; i < members.Count; i++)
            {
                foreach (SlavePort port in members[i].OutputPortsInFrameOrder())
                {
                    if (port.ConnectedSlave != null && port.ConnectedSlave.IsInputPortTypeEbus())
                    {
                        members.Add(port.ConnectedSlave);
                    }
                }
            }
            return members;
        }

        /// <summary>
        /// Takes this slave out of the tree (withGroup: with the E-Bus slaves of its group). The slaves behind it
        /// close up: the first takes the freed port, the others follow it.
        /// </summary>
        internal void Extract(bool withGroup)
        {
            SlavePort parentPort = n_parentPort;
            List<EcSlave> members = withGroup ? GroupMembers() : new List<EcSlave> { this };
            var followers = new List<EcSlave>();
            foreach (EcSlave member in members)
            {
                foreach (SlavePort port in member.OutputPortsInFrameOrder())
                {
                    if (port.ConnectedSlave != null && !members.Contains(port.ConnectedSlave))
                    {
                        followers.Add(port.ConnectedSlave);
                        port.ConnectedSlave = null;
                    }
                }
            }
            if (parentPort != null)
            {
                parentPort.ConnectedSlave = null;
            }
            if (n_detachedHcNode && Device != null)
            {
                Device.RemoveDetachedNode(this);
            }
            n_detachedHcNode = false;
            Parent = null;
            n_parentPort = null;
            EcSlave anchor = null;
            foreach (EcSlave follower in followers)
            {
                if (anchor == null && parentPort != null && parentPort.IsCompatibleWith(follower))
                {
                    parentPort.ConnectedSlave = follower;
                    anchor = follower;
                }
                else if (anchor != null && AttachBehind(anchor, follower))
                {
                    continue;
                }
                else if (Device != null && AttachBehind(Device.RootSlave, follower))
                {
                    anchor = anchor ?? follower;
                }
            }
        }

        #endregion

        #region Tree operations

        /// <summary>Links the slave on the first free fitting output port of this slave.</summary>
        public bool AppendSlave(EcSlave slave)
        {
            SlavePort port = FindCompatiblePort(this, slave, true);
            if (port == null)
            {
                return false;
            }
            port.ConnectedSlave = slave;
            return true;
        }

        /// <summary>Inserts the slaves, one behind the other, on the named port of this slave; what hung there follows them.</summary>
        public bool InsertAfterSlaves(List<EcSlave> slaves, SlavePort.PortName portName)
        {
            SlavePort port = _PORTS.FirstOrDefault(p => p.Name == portName && p.IsOutput);
            if (port == null || slaves == null || slaves.Count == 0)
            {
                return false;
            }
            EcSlave former = port.ConnectedSlave;
            if (!port.IsCompatibleWith(slaves[0]))
            {
                return false;
            }
            port.ConnectedSlave = slaves[0];
            for (int i = 1; i < slaves.Count; i++)
            {
                if (slaves[i].Parent == slaves[i - 1])
                {
                    continue;
                }
                if (!AttachBehind(slaves[i - 1], slaves[i]))
                {
                    AttachBehind(slaves[0], slaves[i]);
                }
            }
            if (former != null && !slaves.Contains(former))
            {
                if (!AttachBehind(slaves[slaves.Count - 1], former))
                {
                    AttachBehind(slaves[0], former);
                }
            }
            if (Device != null)
            {
                Device.SendGenericNotification(NotificationCode.AddedSlave);
            }
            return true;
        }

        /// <summary>
        /// Moves this slave alone to dst (the slaves behind it close up): insert = false puts it on the first free
        /// fitting port of dst, insert = true between dst and what follows dst. False when that is not possible.
        /// </summary>
        public bool MoveSlave(EcSlave dst, bool insert)
        {
            if (dst == null || dst == this || IsRootSlave || (Device != null && dst.Device != Device))
            {
                return false;
            }
            SlavePort target = FindCompatiblePort(dst, this, !insert);
            if (target == null || (target.ConnectedSlave == this && insert))
            {
                return target != null;
            }
            Extract(false);
            target = FindCompatiblePort(dst, this, !insert);
            bool done = target != null && (insert ? InsertAt(target, this) : AttachOn(target));
            if (!done && Device != null)
            {
                AttachBehind(Device.RootSlave, this);
            }
            if (Device != null)
            {
                Device.SendGenericNotification(NotificationCode.UpdateSlave);
            }
            return done;
        }

        private bool AttachOn(SlavePort port)
        {
            port.ConnectedSlave = this;
            return true;
        }

        /// <summary>True when several devices of this kind can be added in a row (their input fits their own output).</summary>
        public bool IsPossibleToAddMultipleDevices(EcEsiManager.Device device, string portPhysics)
        {
            string physics = portPhysics;
            if (string.IsNullOrEmpty(physics) && device != null)
            {
                physics = EcXmlHelper.Attr(device.Xml, "Physics");
            }
            if (string.IsNullOrEmpty(physics) || physics.Length < 2)
            {
                return false;
            }
            SlavePort.PortType input = SlavePort.TypeFromPhysics(physics[0]);
            if (input == SlavePort.PortType.None)
            {
                return false;
            }
            for (int i = 1; i < physics.Length && i < 4; i++)
            {
                if (SlavePort.TypeFromPhysics(physics[i]) == input)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Groups

        /// <summary>A slave starts a group when it is the first slave, has an Ethernet input or is a detached hot-connect node.</summary>
        internal bool IsGroupHead
        {
            get
            {
                if (IsRootSlave)
                {
                    return false;
                }
                return n_detachedHcNode || Parent == null || Parent.IsRootSlave || !IsInputPortTypeEbus();
            }
        }

        internal EcDevice.GroupMember GroupSettings
        {
            get
            {
                if (n_groupSettings == null)
                {
                    n_groupSettings = new EcDevice.GroupMember(this);
                }
                return n_groupSettings;
            }
        }

        /// <summary>The group this slave belongs to, through its head.</summary>
        internal EcSlave GroupHead
        {
            get
            {
                EcSlave slave = this;
                while (slave != null && !slave.IsGroupHead)
                {
                    slave = slave.Parent;
                }
                return slave;
            }
        }

        /// <summary>True for a slave that heads a group (the hot-connect settings apply to it).</summary>
        public bool GroupOpIsGroupMember()
        {
            return !IsRootSlave && Device != null && IsGroupHead;
        }

        /// <summary>True when the slave's hot-connect group was moved out of the line (no fixed position).</summary>
        public bool GroupOpIsDetachedHcNode()
        {
            return n_detachedHcNode;
        }

        /// <summary>Hot-connect changes are allowed while the device is not connected.</summary>
        public bool GroupOpHotConnectChangesAllowed()
        {
            return Device != null && !Device.IsConnected;
        }

        /// <summary>A group can become a hot-connect group unless it is the first slave or has an E-Bus input.</summary>
        public bool SlaveOpIsHcGroupAllowed()
        {
            return Device != null && !IsRootSlave && !IsInputPortTypeEbus() && !(Parent != null && Parent.IsRootSlave && !n_detachedHcNode);
        }

        /// <summary>True when slave starts another group than this slave's.</summary>
        public bool SlaveOpIsGroupVm(EcSlave slave)
        {
            return slave != null && slave != this && slave.IsGroupHead;
        }

        /// <summary>Takes this group out of the line and puts it at the end of the configuration (no fixed position).</summary>
        public void GroupOpMoveHcGroupToEnd(bool hotConnect)
        {
            if (Device == null || n_detachedHcNode || !SlaveOpIsHcGroupAllowed())
            {
                return;
            }
            EcDevice device = Device;
            Extract(true);
            n_detachedHcNode = true;
            device.AddDetachedNode(this);
            if (hotConnect && !GroupSettings.HcIdentificationValue.HasValue)
            {
                GroupSettings.HcIdentificationValue = (ushort)Address;
            }
            device.SendGenericNotification(NotificationCode.AddedSlave);
            device.SendGenericNotification(NotificationCode.CfgUpdateRequest);
        }

        /// <summary>
        /// Puts a detached group back at the end of the line (fixed position). checkOnly tells whether that is possible.
        /// </summary>
        public bool GroupOpRemoveHcGroup(bool checkOnly)
        {
            if (Device == null)
            {
                return false;
            }
            if (!n_detachedHcNode)
            {
                return true;
            }
            EcDevice device = Device;
            EcSlave lineEnd = device.RootSlave;
            bool possible = device.Slaves.Where(s => !s.n_detachedHcNode && s.GroupHead != null && !s.GroupHead.n_detachedHcNode)
                .Concat(new[] { device.RootSlave })
                .Any(s => FindCompatiblePort(s, this, true) != null);
            if (checkOnly || !possible)
            {
                return possible;
            }
            device.RemoveDetachedNode(this);
            n_detachedHcNode = false;
            Parent = null;
            bool done = AttachBehind(lineEnd, this);
            device.SendGenericNotification(NotificationCode.AddedSlave);
            device.SendGenericNotification(NotificationCode.CfgUpdateRequest);
            return done;
        }

        #endregion
    }
}
