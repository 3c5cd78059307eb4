/*
 * Builds a display tree of a device's slaves from their port connections. Each factory creates a
 * root node for the device's root slave and runs ConvertPhysicalToPresentationTree on it twice.
 * The first pass covers slaves attached to the root that are not detached HC nodes, and the second
 * covers detached HC nodes, so those are appended after the others. Each pass walks ports depth
 * first, and TreeWorker places every visited node either directly under the root or under its
 * HelperObject. Dispose tears the tree down recursively from the root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EcCore;
using EcBase;
using EcViewPlugin;

namespace EcViewModel
{
    public class SlaveTreeNode : IDisposable
    {
        #region Public
        /// <summary>
        /// Conversion sets this to the tree's root for every node it creates, not to the node it is
        /// displayed under; it is null only on the root.
        /// </summary>
        public SlaveTreeNode Parent { get; private set; }
        public ReadOnlyCollection<SlaveTreeNode> Children
        {
            get
            {
                return _CHILDREN.AsReadOnly();
            }
        }

        public EcSlave Slave { get; private set; }
        /// <summary>
        /// In the flat view TreeWorker's condition always holds, so every slave ends up directly in
        /// the root's Children.
        /// </summary>
        public static SlaveTreeNode CreateFlatView(EcDevice device)
        {
            var result = new SlaveTreeNode { Slave = device.RootSlave };
            result.ConvertPhysicalToPresentationTree(device, true, false);
            result.ConvertPhysicalToPresentationTree(device, true, true);
            return result;
        }

        /// <summary>
        /// In the classic view, slaves are nested under the nearest visited ancestor whose input
        /// port is Ethernet, or under the root if there is none.
        /// </summary>
        public static SlaveTreeNode CreateClassicView(EcDevice device)
        {
            var result = new SlaveTreeNode { Slave = device.RootSlave };
            result.ConvertPhysicalToPresentationTree(device, false, false);
            result.ConvertPhysicalToPresentationTree(device, false, true);
            return result;
        }
        #endregion

        #region MCM extensions
        #region Helper object and tree node worker
        /// <summary>
        /// Candidate display parent used while building: the root, or the nearest ancestor whose
        /// slave's input port is Ethernet.
        /// </summary>
        private SlaveTreeNode HelperObject { get; set; }
        /// <summary>
        /// Runs on the root for each popped node. The root itself and nodes without a helper are
        /// skipped.
        /// </summary>
        private void TreeWorker(SlaveTreeNode node, bool flat)
        {
            EcSlave slave = node.Slave;
            if (slave.IsRootSlave)
            {
                return;
            }

            SlaveTreeNode helperNode = node.HelperObject;
            if (helperNode == null)
            {
                return;
            }

            // `|` binds tighter than `||`. Example in the classic view: root → A (Ethernet input)
            // → B (other input) → C (other input). A's helper is the root, whose Parent is null,
            // so A goes under the root. B's helper is A, whose Parent is the root, so B goes under
            // A. C inherits B's helper A and also goes under A.
            if (slave.IsInputPortTypeEthernet() | flat || helperNode.Parent == null)
            {
                _CHILDREN.Add(node);
            }
            else
            {
                helperNode._CHILDREN.Add(node);
            }
        }
        #endregion

        #region Physical to presentation tree conversion
        private void ConvertPhysicalToPresentationTree(EcDevice device, bool flat, bool addDetachedHcNode)
        {
            var stack = new Stack<SlaveTreeNode>();
            stack.Push(this);

            while (stack.Count > 0)
            {
                SlaveTreeNode node = stack.Pop();
                EcSlave slave = node.Slave;
                TreeWorker(node, flat);

                if (slave.IsRootSlave)
                {
                    foreach (EcSlave child in device.Slaves)
                    {
                        // The first pass takes slaves whose Parent is the root slave, excluding
                        // detached HC nodes. The second pass takes every detached HC node
                        // regardless of its parent.
                        if (!addDetachedHcNode && child.Parent != null && child.Parent.IsRootSlave && !child.GroupOpIsDetachedHcNode())
                        {
                            var n = new SlaveTreeNode(this, child) { HelperObject = this };
                            stack.Push(n);
                        }
                        else if (addDetachedHcNode && child.GroupOpIsDetachedHcNode())
                        {
                            var n = new SlaveTreeNode(this, child) { HelperObject = this };
                            stack.Push(n);
                        }
                    }
                }
                else if (slave.Ports.Count > 0)
                {
                    // Preferred port order handed to SortPorts. Pushing the sorted ports in
                    // reverse makes the first port's slave pop first, so siblings are visited in
                    // this order.
                    var m = new List<EcSlave.SlavePort.PortName>
                                {
                                    EcSlave.SlavePort.PortName.EEthernetRx,
                                    EcSlave.SlavePort.PortName.EPort0,
                                    EcSlave.SlavePort.PortName.EPort1
                                };

                    List<EcSlave.SlavePort> ports = slave.SortPorts(m);
                    // Traverse/push ports in descending order
                    for (int i = ports.Count - 1; i >= 0; i--)
                    {
                        EcSlave.SlavePort port = ports[i];
                        if (port.ConnectedSlave != null)
                        {
                            // A slave with an Ethernet input port becomes the helper for what
                            // hangs off it. Otherwise the node passes on its own helper, so a
                            // chain of non-Ethernet slaves stays under one ancestor.
                            var n = new SlaveTreeNode(this, port.ConnectedSlave) { HelperObject = slave.IsInputPortTypeEthernet() ? node : node.HelperObject };
                            stack.Push(n);
                        }
                    }
                }
            }
        }
        #endregion
        
        #endregion

        #region Constructors and IDisposable

        private SlaveTreeNode()
        {
            _CHILDREN = new List<SlaveTreeNode>();
        }

        private SlaveTreeNode(SlaveTreeNode parent, EcSlave slave)
        {
            Parent = parent;
            Slave = slave;
            _CHILDREN = new List<SlaveTreeNode>();
        }

        /// <summary>
        /// Disposes children recursively before clearing the list, then drops the node's own
        /// references.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < _CHILDREN.Count; i++)
            {
                if (_CHILDREN[i] != null)
                {
                    _CHILDREN[i].Dispose();
                }
            }

            _CHILDREN.Clear();
            HelperObject = null;
            Slave = null;
            Parent = null;
        }

        #endregion

        #region Private

        private readonly List<SlaveTreeNode> _CHILDREN;

        #endregion

        #region Debug

        /// <summary>
        /// Hides rather than overrides object.ToString, so it is used only when called through a
        /// SlaveTreeNode-typed reference.
        /// </summary>
        public new string ToString()
        {
            return string.Format("{0} (Children = {1})", Slave, _CHILDREN.Count);
        }
        #endregion
    }
}
