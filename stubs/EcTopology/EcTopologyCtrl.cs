// Stand-in for the topology plug-in (EcTopology.dll, class EcTopology.EcTopologyCtrl): not the real
// plug-in, which draws the bus with its ports, cables and states and prints it. This one shows the
// devices below RootDevice as a plain tree (name, address, type, state in diagnosis), sets
// SelectedDevice when a node is clicked and selects the node of a SelectedDevice set by the program.
// It supports prepared printing: PreparePrinting lays out the device it is handed as plain lines (depth and
// text), and File > Print prints those lines, indented by depth, over the printer's pages.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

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
            HasPreparePrintSupport = true;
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
        /// Lays out the device and those below it, one line each with its depth; plain data, so that it can
        /// cross from the preparing thread.
        /// </summary>
        public override object PreparePrinting(Device device, string projectFile, string programVersion)
        {
            List<KeyValuePair<int, string>> lines = new List<KeyValuePair<int, string>>();
            AddLines(lines, device, 0);
            return lines;
        }

        /// <summary>
        /// Prints the prepared lines, indented by depth, on the printer the user picks; the lines flow over as
        /// many pages as they need.
        /// </summary>
        public override void PrintTopology(object prepared, string projectFile, string programVersion)
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            FlowDocument document = new FlowDocument
            {
                PageWidth = dialog.PrintableAreaWidth,
                PageHeight = dialog.PrintableAreaHeight,
                ColumnWidth = dialog.PrintableAreaWidth,
                FontSize = 12,
            };
            document.Blocks.Add(new Paragraph(new Run(projectFile + "  " + programVersion)));
            foreach (KeyValuePair<int, string> line in (List<KeyValuePair<int, string>>)prepared)
            {
                document.Blocks.Add(new Paragraph(new Run(line.Value)) { Margin = new Thickness(line.Key * 20, 0, 0, 0) });
            }
            dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, "Topology");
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

        private static void AddLines(List<KeyValuePair<int, string>> lines, Device device, int depth)
        {
            lines.Add(new KeyValuePair<int, string>(depth, TextOf(device)));
            foreach (Device child in device.Children)
            {
                AddLines(lines, child, depth + 1);
            }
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
