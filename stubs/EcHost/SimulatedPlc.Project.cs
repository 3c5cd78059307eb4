// Stand-in for the host program (stubs/EcHost): not the real host. The host's part of a project (see
// SimulatedPlc.cs): what it keeps per slave in its network data (.nad) beside the program's project file, the
// parameter index mapping (PIM) file beside the .nad, and the checks the host runs before it takes the
// configuration. The .nad:
//   <EcHostNetwork BusFile="..">
//     <Slave Master="0" Name="Slave_001 [..]" AxisNo="1" NodeAddressDiscrimination="ByPhysAddr"/>
//   </EcHostNetwork>
// one <Slave> per slave of the tree (a master's top slaves and the slaves below them), matched again by
// master and slave name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

using EcCore;
using EcViewModel;
using EcViewModel.TreeVM;

namespace EcHost
{
    internal partial class SimulatedPlc
    {
        #region M_Variables
        private MainDialogViewModel n_viewModel;
        #endregion

        #region Network data and PIM
        /// <summary>The host's data of each slave, for the .nad.</summary>
        private IEnumerable<XElement> SlaveElements()
        {
            for (int master = 0; master < n_viewModel.IoDevicesVm.Children.Count; master++)
            {
                foreach (SlaveViewModel slave in SlavesOf(master))
                {
                    yield return new XElement("Slave",
                        new XAttribute("Master", master),
                        new XAttribute("Name", slave.SlaveName),
                        new XAttribute("AxisNo", slave.AxisNo),
                        new XAttribute("NodeAddressDiscrimination", slave.NodeAddressDiscrimination));
                }
            }
        }

        /// <summary>Gives the slaves of the tree their axis numbers and node-address discrimination from the .nad.</summary>
        private void ReadSlaveElements(XElement root)
        {
            for (int master = 0; master < n_viewModel.IoDevicesVm.Children.Count; master++)
            {
                foreach (SlaveViewModel slave in SlavesOf(master))
                {
                    XElement data = root.Elements("Slave").FirstOrDefault(e =>
                        EcXmlHelper.ParseNumber((string)e.Attribute("Master"), -1) == master && (string)e.Attribute("Name") == slave.SlaveName);
                    SlaveViewModel.EnumNodeAddressDiscrimination discrimination;
                    if (data == null)
                    {
                        continue;
                    }
                    slave.AxisNo = (int)EcXmlHelper.ParseNumber((string)data.Attribute("AxisNo"), 0);
                    if (Enum.TryParse((string)data.Attribute("NodeAddressDiscrimination"), out discrimination))
                    {
                        slave.NodeAddressDiscrimination = discrimination;
                    }
                }
            }
        }

        /// <summary>A master's top slaves and the slaves below them.</summary>
        private IEnumerable<SlaveViewModel> SlavesOf(int master)
        {
            foreach (SlaveViewModel slave in n_viewModel.IoDevicesVm.Children[master].Children.OfType<SlaveViewModel>())
            {
                yield return slave;
                foreach (SlaveViewModel child in slave.Children.OfType<SlaveViewModel>())
                {
                    yield return child;
                }
            }
        }

        /// <summary>The project's PIM file: beside its .nad, "&lt;project&gt;.pim".</summary>
        private static string PimFile(string nadFile)
        {
            return Path.ChangeExtension(nadFile, ".pim");
        }
        #endregion

        #region Checks
        /// <summary>
        /// The host's checks before it takes the configuration, with their messages. Errors, and the first that
        /// fails ends the checks: process data beyond what the PLC takes (CheckPDOTotalSizeForCMI), axes of the
        /// motion program that no slave has (CheckExistNoAssingAxisNo), and the other slave settings
        /// (CheckEcSlaveSetting, which shows its own message; the two before are part of it, so they come first
        /// and no message is shown twice). A warning: slaves without axis (CheckUnusedSlaveData).
        /// </summary>
        /// <returns>false when an error was found.</returns>
        private bool CheckConfiguration()
        {
            string message;
            bool found;
            if (n_viewModel.TopMaster == null)
            {
                return true;
            }
            if (!n_viewModel.CheckPDOTotalSizeForCMI(out message)
                || (n_viewModel.CheckExistNoAssingAxisNo(out found, out message) && found))
            {
                MessageBox.Show(message.Trim(), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (!n_viewModel.CheckEcSlaveSetting(out found) || found)
            {
                return false;
            }
            if (n_viewModel.CheckUnusedSlaveData(out message))
            {
                MessageBox.Show(message.Trim(), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return true;
        }
        #endregion
    }
}
