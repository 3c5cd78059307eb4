using System.Linq;
using EcCore;
using EcViewModel;
using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;
using Xunit;

namespace EcView.Tests
{
    /// <summary>
    /// Settings, view and dialogs. The dialog view models themselves
    /// (ViewModelBase) do not load under Mono; their entries and helpers do.
    /// </summary>
    public class DialogAndSettingsTests : EngineTest
    {

        [Fact]
        public void TreeStyleClassicNestsTheTerminalsOfACouplerAndFlatDoesNot()
        {
            EcDevice device = NewMaster();
            EcGuiDevice gui = Gui(device);
            Append(device, AIO2);
            Assert.True(device.AddSlave(device.CreateSlave(VENDOR_2, COUPLER, COUPLER_REVISION)));
            Assert.True(device.AddSlave(device.CreateSlave(VENDOR_2, TERMINAL, 0)));
            Assert.True(device.AddSlave(device.CreateSlave(VENDOR_2, TERMINAL, 0)));
            gui.VerifyUpdateDependencies();

            // DeviceViewModel.UpdateChildren: top level nodes of the chosen style (ETreeStyle)
            Assert.Equal(new[] { "EV-AIO2:0", "ST-CPL:2" }, gui.SlavesAsClassicView.Children.Select(n => n.Slave.Type + ":" + n.Children.Count));
            Assert.Equal(4, gui.SlavesAsFlatView.Children.Count);
            Assert.Equal(Tree(gui), Tree(gui, flat: true));
        }

        [Fact]
        public void CopiedMasterUnitKeepsItsParameters()
        {
            // EditEmiFilesDialogViewModel.Copy -> new EditEmiFilesDialogFile(file) -> entry.Copy(file);
            // Convert(file) then writes only EditEmiFilesDialogEntryParamGrp entries back to ParamsGrp
            var paramsGrp = new EditEmiFilesDialogEntry(null) { Name = "ParamsGrp" };
            paramsGrp.Children.Add(new EditEmiFilesDialogEntryParamGrp(paramsGrp) { Name = "Timeout", Value = "100", Description = "ms", Visible = true });

            EditEmiFilesDialogEntry copy = paramsGrp.Copy(null);

            var parameter = copy["Timeout"] as EditEmiFilesDialogEntryParamGrp;
            Assert.NotNull(parameter);
            Assert.Equal("100", parameter.Value);
            Assert.Equal("ms", parameter.Description);
            Assert.True(parameter.Visible);
        }
    }
}
