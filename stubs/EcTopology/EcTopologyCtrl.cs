// Stand-in for the topology plug-in (EcTopology.dll, class EcTopology.EcTopologyCtrl): not the real
// plug-in, which draws the bus with its ports, cables and states and prints it. This one shows the
// devices below RootDevice as a plain tree (name, address, type, state in diagnosis), sets
// SelectedDevice when a node is clicked and selects the node of a SelectedDevice set by the program.
// It prints the tree as shown (File > Print), without preparing a printout first.
using System;
using System.Windows;
using System.Windows.Controls;

using EcViewPlugin;

namespace EcTopology
{
    /// <summary>
    /// Topology view: a tree of the devices below RootDevice.
    /// </summary>
    public class EcTopologyCtrl : EcViewPluginTopologyControl
    {
        #region M_Variables
        private readonly TreeView _TREE = new TreeView();
        private bool n_updating;
        #endregion

        #region Constructor
        public EcTopologyCtrl()
        {
            _TREE.SelectedItemChanged += TreeSelectedItemChanged;
            Content = _TREE;
            HasPrintSupport = true;
        }
        #endregion

        #region EcViewPluginTopologyControl
        protected override void BuildTopology()
        {
            n_updating = true;
            _TREE.Items.Clear();
            if (RootDevice != null)
            {
                _TREE.Items.Add(CreateItem(RootDevice));
            }
            n_updating = false;
            SelectItemOf(SelectedDevice);
        }

        public override void OnTopoNodeChanged(Device device)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnTopoNodeChanged(device)));
                return;
            }
            TreeViewItem item = FindItem(_TREE.Items, device);
            if (item != null)
            {
                item.Header = TextOf(device);
            }
        }

        /// <summary>
        /// Prints the tree as shown on the printer the user picks.
        /// </summary>
        public override void PrintTopology(object prepared, string projectFile, string programVersion)
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintVisual(_TREE, "Topology");
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedDeviceProperty && !n_updating)
            {
                SelectItemOf(SelectedDevice);
            }
        }
        #endregion

        #region Private Methods
        private static TreeViewItem CreateItem(Device device)
        {
            TreeViewItem item = new TreeViewItem { Header = TextOf(device), Tag = device, IsExpanded = true };
            foreach (Device child in device.Children)
            {
                item.Items.Add(CreateItem(child));
            }
            return item;
        }

        /// <summary>
        /// "Name [address] type", and the EtherCAT state when it is known (diagnosis mode).
        /// </summary>
        private static string TextOf(Device device)
        {
            string text = device.Name;
            if (!String.IsNullOrEmpty(device.Address))
            {
                text += " [" + device.Address + "]";
            }
            if (!String.IsNullOrEmpty(device.Type))
            {
                text += " " + device.Type;
            }
            if (device.DiagData.DeviceState != EtherCatState.EUnknown)
            {
                text += " - " + device.DiagData.DeviceState.ToString().Substring(1).ToUpperInvariant();
            }
            return text;
        }

        private static TreeViewItem FindItem(ItemCollection items, Device device)
        {
            foreach (TreeViewItem item in items)
            {
                if (item.Tag == device)
                {
                    return item;
                }
                TreeViewItem found = FindItem(item.Items, device);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void SelectItemOf(Device device)
        {
            TreeViewItem item = device != null ? FindItem(_TREE.Items, device) : null;
            if (item != null && !item.IsSelected)
            {
                item.IsSelected = true;
            }
        }

        private void TreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = e.NewValue as TreeViewItem;
            if (n_updating || item == null)
            {
                return;
            }
            n_updating = true;
            SelectedDevice = (Device)item.Tag;
            n_updating = false;
        }
        #endregion
    }
}
