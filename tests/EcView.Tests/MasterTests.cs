using System.IO;
using System.Linq;
using EcCore;
using EcViewModel;
using Xunit;

namespace EcView.Tests
{
    /// <summary>
    /// C. Master and device (J22-J32): master units (EMI) become masters through EcGuiDevice.CreateDefaultDevice,
    /// as the welcome page (AddMasterUnitCommand) and DeviceViewModel.ChangeMasterUnit do.
    /// </summary>
    public class MasterTests : EngineTest
    {
        private static EcEmi MasterUnit(string cycleTimeUs)
        {
            var emi = new EcEmi();
            emi.Load(Path.Combine(EcDefaultFileIo.GetInstallDir(), "EMI/default.emi"));
            emi.MasterGrp["CycleTime"].Value = cycleTimeUs;
            return emi;
        }

        [Fact]
        public void MasterUnitAddedBecomesAnotherMasterWithItsSettings()
        {
            NewMaster();

            // WelcomePageViewModel.AddMasterUnitCommand.Execute
            EcDevice added = EcGuiDevice.CreateDefaultDevice(App, MasterUnit("2000"));
            App.IoDevices.AddDevice(added);

            Assert.Equal(2, App.IoDevices.Devices.Count);
            Assert.Equal(2000u, Gui(added).Device.SettingsData.CycleTimeUs);
        }

        [Fact]
        public void MasterUnitChangedKeepsTheSlaves()
        {
            EcDevice device = NewMaster();
            Append(device, AIO2);
            Append(device, IOM);
            var old = Tree(Gui(device)).Select(Describe).ToList();

            // DeviceViewModel.ChangeMasterUnit(EcEmi)
            EcDevice newDevice = EcGuiDevice.CreateDefaultDevice(device.AppInstance, MasterUnit("4000"));
            Assert.True(EcDevice.CopySlaves(device, newDevice));
            App.IoDevices.ReplaceDevice(device, newDevice);

            Assert.Same(newDevice, App.IoDevices.Devices.Single());
            Assert.Equal(old, Tree(Gui(newDevice)).Select(Describe));
        }

        [Fact]
        public void MasterRemovedIsDisconnectedAndGone()
        {
            Append(NewMaster(), DI8);
            EcGuiDevice gui = Gui(NewMaster());
            gui.Device.SettingsData.Mode = EcDevice.MasterMode.ELocalBusCoupler;
            Assert.True(gui.Connect());

            // DeviceViewModel.Remove
            gui.Device.Cleanup();
            App.IoDevices.RemoveDevice(gui.Device);

            Assert.Equal(EcMasterUnitState.Disconnected, gui.State);
            Assert.Single(App.IoDevices.Devices[0].Slaves);
        }
    }
}
