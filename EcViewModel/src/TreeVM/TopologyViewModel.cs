/*
 * Mirrors the project tree as nodes of the topology plug-in (EcViewPluginTopologyControl.Device).
 * Every node keeps the tree node it stands for in Param, so a node picked in the topology view
 * selects the tree node, and a tree node whose state changed finds its topology node. A master
 * becomes a master node with one Ethernet port; a slave takes its ports, its input port, its
 * station address and its type from the engine's slave; an MDP slot hangs on the backplane of its
 * slave. In diagnosis mode the state of each node comes from the "General" diagnosis view model of
 * its master or slave. Update re-reads these values and tells whether any of them changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using EcCore;
using EcViewModel.ItemVM;
using EcViewPlugin;
using static EcViewPlugin.EcViewPluginTopologyControl;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Node of the topology view, standing for one node of the project tree.
    /// </summary>
    public class TopologyViewModel : EcViewPluginTopologyControl.Device
    {
        #region M_Variables
        private readonly bool _DIAG_MODE;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the node of a tree node (null for the node that groups several masters).
        /// </summary>
        /// <param name="param">The mirrored tree node.</param>
        /// <param name="diagMode">True in diagnosis mode: the node shows the EtherCAT state.</param>
        protected TopologyViewModel(TreeViewSubItemViewModel param, bool diagMode)
        {
            Param = param;
            _DIAG_MODE = diagMode;
        }

        /// <summary>
        /// Builds the topology of the masters. With one master, its node is the root; with none or
        /// several, the root is a node without tree node that holds them.
        /// </summary>
        /// <param name="devices">The master nodes of the project tree.</param>
        /// <param name="diagMode">True in diagnosis mode.</param>
        /// <returns>The root node.</returns>
        public static TopologyViewModel Create(ObservableCollection<TreeViewSubItemViewModel> devices, bool diagMode)
        {
            if (devices != null && devices.Count == 1)
            {
                return CreateNode(devices[0], null, diagMode);
            }

            var root = new TopologyViewModel(null, diagMode) { Name = String.Empty, Address = String.Empty, Type = String.Empty };
            if (devices != null)
            {
                foreach (TreeViewSubItemViewModel device in devices)
                {
                    root.Children.Add(CreateNode(device, root, diagMode));
                }
            }
            return root;
        }

        /// <summary>
        /// Creates the node of a tree node and, below it, the nodes of its children.
        /// </summary>
        private static TopologyViewModel CreateNode(TreeViewSubItemViewModel param, TopologyViewModel parent, bool diagMode)
        {
            var node = new TopologyViewModel(param, diagMode) { Parent = parent };
            node.Update();

            foreach (TreeViewSubItemViewModel child in param.Children)
            {
                node.Children.Add(CreateNode(child, node, diagMode));
            }
            return node;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The tree node this node stands for; null for the node that groups several masters.
        /// </summary>
        public TreeViewSubItemViewModel Param { get; private set; }
        #endregion

        #region Update
        /// <summary>
        /// Reads name, address, type, icon, ports and state from the tree node again.
        /// </summary>
        /// <returns>True when anything the topology view shows has changed.</returns>
        public bool Update()
        {
            if (Param == null)
            {
                return false;
            }

            string name = Param.Text ?? String.Empty;
            string address = String.Empty;
            string type = String.Empty;
            bool isMaster = false;
            bool isHotConnect = false;
            PortName portToParent = PortName.EUnknown;
            var ports = new Dictionary<PortName, PortType>();

            var deviceVm = Param as DeviceViewModel;
            var slaveVm = Param as SlaveViewModel;
            var slotVm = Param as MdpSlotViewModel;
            if (deviceVm != null)
            {
                isMaster = true;
                if (deviceVm.Device != null && deviceVm.Device.Device != null && deviceVm.Device.Device.Emi != null)
                {
                    type = deviceVm.Device.Device.Emi.Description;
                }
                ports[PortName.EPortA] = PortType.EEthernet;
            }
            else if (slaveVm != null && slaveVm.Slave != null)
            {
                EcSlave slave = slaveVm.Slave;
                address = slaveVm.PhysAddr.ToString();
                type = slave.Type;
                isHotConnect = slave.GroupOpIsDetachedHcNode();
                foreach (EcSlave.SlavePort port in slave.Ports)
                {
                    PortName portName = ToPortName(port);
                    if (portName == PortName.EUnknown)
                    {
                        continue;
                    }
                    ports[portName] = ToPortType(port.Type);
                    if (!port.IsOutput && portToParent == PortName.EUnknown)
                    {
                        portToParent = portName;
                    }
                }
            }
            else if (slotVm != null)
            {
                address = slotVm.SlotNr;
                type = slotVm.SlotName;
                portToParent = PortName.EPortBackplane;
                ports[PortName.EPortBackplane] = PortType.EBackplane;
            }

            EtherCatState state = _DIAG_MODE ? ReadState() : EtherCatState.EUnknown;

            bool changed = Name != name || Address != address || Type != type || Icon != Param.Icon ||
                IsMaster != isMaster || IsHotConnect != isHotConnect || PortNameToParent != portToParent ||
                DiagData.DeviceState != state || !SamePorts(ports);

            Name = name;
            Address = address;
            Type = type;
            Icon = Param.Icon;
            IsMaster = isMaster;
            IsHotConnect = isHotConnect;
            PortNameToParent = portToParent;
            DiagData.DeviceState = state;
            Ports.Clear();
            foreach (var port in ports)
            {
                Ports.Add(port.Key, port.Value);
            }
            return changed;
        }

        /// <summary>
        /// The EtherCAT state of the master or slave, from its "General" diagnosis view model (an
        /// MDP slot shows the state of its slave).
        /// </summary>
        private EtherCatState ReadState()
        {
            Dictionary<string, ViewModelBase> viewModels = null;
            if (Param is DeviceViewModel)
            {
                viewModels = ((DeviceViewModel)Param).ViewModels;
            }
            else if (Param is SlaveViewModel)
            {
                viewModels = ((SlaveViewModel)Param).ViewModels;
            }
            else if (Param is MdpSlotViewModel && ((MdpSlotViewModel)Param).ParentVm != null)
            {
                viewModels = ((MdpSlotViewModel)Param).ParentVm.ViewModels;
            }

            ViewModelBase general;
            if (viewModels == null || !viewModels.TryGetValue("General", out general) || !(general is DiagGeneralViewModel))
            {
                return EtherCatState.EUnknown;
            }

            switch (((DiagGeneralViewModel)general).CurrentStateAsEnum)
            {
                case EcEtherCatState.Init:
                    return EtherCatState.EInit;
                case EcEtherCatState.PreOperational:
                    return EtherCatState.EPreop;
                case EcEtherCatState.SafeOperational:
                    return EtherCatState.ESafeop;
                case EcEtherCatState.Operational:
                    return EtherCatState.EOp;
                default:
                    return EtherCatState.EUnknown;
            }
        }

        /// <summary>
        /// The topology name of a slave port: ports 0 to 3 are A to D, the MDP port is the
        /// backplane.
        /// </summary>
        private static PortName ToPortName(EcSlave.SlavePort port)
        {
            if (port.Type == EcSlave.SlavePort.PortType.MDP)
            {
                return PortName.EPortBackplane;
            }
            switch (port.Index)
            {
                case 0:
                    return PortName.EPortA;
                case 1:
                    return PortName.EPortB;
                case 2:
                    return PortName.EPortC;
                case 3:
                    return PortName.EPortD;
                default:
                    return PortName.EUnknown;
            }
        }

        /// <summary>
        /// The topology type of a port's physics.
        /// </summary>
        private static PortType ToPortType(EcSlave.SlavePort.PortType type)
        {
            if (type == EcSlave.SlavePort.PortType.EBUS)
            {
                return PortType.EEbus;
            }
            if (type == EcSlave.SlavePort.PortType.Ethernet)
            {
                return PortType.EEthernet;
            }
            if (type == EcSlave.SlavePort.PortType.MDP)
            {
                return PortType.EBackplane;
            }
            return PortType.EUnknown;
        }

        private bool SamePorts(Dictionary<PortName, PortType> ports)
        {
            if (ports.Count != Ports.Count)
            {
                return false;
            }
            foreach (var port in ports)
            {
                PortType type;
                if (!Ports.TryGetValue(port.Key, out type) || type != port.Value)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
