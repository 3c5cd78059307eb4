using System;
using System.Collections.Generic;
using System.Linq;
using EcCore;
using EcViewModel;
using Xunit;

namespace EcView.Tests
{
    /// <summary>
    /// B. Network and bus (J12-J21) against the simulated master. The scan of the menu asks the host
    /// (DelegateGetOnlySlave, not assigned without the host); the engine's own scan is the one of
    /// DeviceViewModel.ScanWithProgress. Connecting goes through EcGuiDevice, as DeviceViewModel.Connect does.
    /// </summary>
    public class NetworkTests : EngineTest
    {
        /// <summary>A master in local mode (DeviceViewModel.LocalConnect), connected (DeviceViewModel.Connect).</summary>
        private EcGuiDevice Connected(EcDevice device = null, bool busFile = true)
        {
            if (busFile)
            {
                Environment.SetEnvironmentVariable("ECVIEW_BUS_FILE", Sample("SampleBus.xml"));
            }
            EcGuiDevice gui = Gui(device ?? NewMaster());
            gui.Device.SettingsData.Mode = EcDevice.MasterMode.ELocalBusCoupler;
            gui.Device.SettingsUpdate(gui.Device.SettingsData, false);
            Assert.True(gui.Connect());
            return gui;
        }

        /// <summary>DeviceViewModel.ScanWithProgress: the scanned slaves replace the configuration.</summary>
        private static bool Scan(EcGuiDevice gui)
        {
            var slaves = new List<EcSlave>();
            if (!gui.Device.Scan(true, false, slaves))
            {
                return false;
            }
            gui.Device.BuildTreeFromBusScan(slaves, false, false);
            return true;
        }

        [Fact]
        public void ScanAgainstTheBusFileYieldsItsSlaves()
        {
            EcDevice device = NewMaster();
            Append(device, DO8);
            EcGuiDevice gui = Connected(device);

            Assert.True(Scan(gui));

            Assert.Equal(new[] { "1001 203", "1002 101", "1003 310" },
                Tree(gui).Select(s => s.Address + " " + s.ProductCode.ToString("X")));
        }

        [Fact]
        public void ScanOfAnEmptyBusYieldsNone()
        {
            EcGuiDevice gui = Connected(busFile: false);

            Assert.False(Scan(gui));
            Assert.Empty(Tree(gui));
        }

        [Fact]
        public void MasterConnectsInLocalModeOnlyAndDisconnects()
        {
            EcGuiDevice gui = Gui(NewMaster());
            gui.Device.SettingsData.Mode = EcDevice.MasterMode.EOffline;
            Assert.False(gui.Connect());
            Assert.Equal(EcMasterUnitState.Disconnected, gui.State);

            gui = Connected(gui.Device);
            Assert.Equal(EcMasterUnitState.Ready, gui.State);

            gui.Disconnect();
            Assert.Equal(EcMasterUnitState.Disconnected, gui.State);
        }

        [Fact]
        public void PdoUploadTakesTheAssignmentOfTheSlave()
        {
            EcDevice device = NewMaster();
            EcSlave aio = Append(device, AIO2);
            EcSlavePdo.Pdo status = aio.PdosData.InputPdos.Single(pdo => pdo.Index == 0x1A01);
            aio.PdosData.ChangeAssignment(status, true);
            EcGuiDevice gui = Connected(device);

            Assert.True(gui.Device.PdoScan(aio, false));   // CfgPdoViewModel.Import -> DeviceViewModel.PdoOrMdpScan

            Assert.Null(status.Sm);
            Assert.DoesNotContain(Tree(gui)[0].VariablesData.CfgVariables, v => v.Name == "Status");
        }

        [Fact]
        public void MdpScanTakesTheModulesOfTheSlave()
        {
            EcDevice device = NewMaster();
            Append(device, AIO2);
            Append(device, DI8);
            EcSlave iom = Append(device, IOM);
            EcGuiDevice gui = Connected(device);

            Assert.True(gui.Device.ScanModulesAndUpdate(iom, false));   // CfgMdpViewModel.Import -> PdoOrMdpScan

            Assert.Equal(new[] { "EV-M-DI4", "EV-M-DO4" },
                iom.MdpData.Slots.Where(s => s.IsModuleAssigned).Select(s => s.ModuleEntry.Name));
            Assert.Contains(Tree(gui)[2].VariablesData.CfgVariables, v => v.IsInput);
        }
    }
}
