using System.Collections.Generic;
using System.Linq;
using EcCore;
using EcViewModel;
using EcViewModel.ItemVM;
using Xunit;

namespace EcView.Tests
{
    /// <summary>
    /// Slave configuration: the selection helper of the PDO lists, and the notifications an edit sends through the
    /// master's EcGuiDevice. The tree node of a slave (SlaveViewModel) and the tab view models do not load under Mono.
    /// </summary>
    public class SlaveConfigurationTests : EngineTest
    {
        /// <summary>A row of the PDO lists as their selection helper sees it (CfgPdoViewModelPdoVm, a ViewModelBase).</summary>
        private class PdoRow : TreeSelectionHelper.IItem
        {
            public PdoRow(string hexIndex, string name)
            {
                HexIndex = hexIndex;
                Name = name;
            }

            public string HexIndex { get; set; }
            public string Name { get; set; }
            public string ToListSelectionItem() { return HexIndex; }
            public void UpdateListSelectionItem(ListSelectionHelper.IItem item) { ListSelectionHelper.CopyItemProperties(item, this, null); }
            public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems() { return null; }
        }

        [Fact]
        public void EditedPdoIsUpdatedInItsListAndStaysSelected()
        {
            // CfgPdoViewModel.CallEditPdoDialog flags both lists, then Update() rebuilds the rows
            var helper = new TreeSelectionHelper { SupportUpdateListSelection = true, LastAction = ListSelectionHelper.ELastAction.EUpdatedItem };
            var shown = new[] { new PdoRow("#x1A00", "AI Inputs"), new PdoRow("#x1A01", "AI Status") };

            bool replaced = helper.Update(shown, new[] { new PdoRow("#x1A00", "Analog In"), new PdoRow("#x1A01", "AI Status") }, shown[0]);

            Assert.False(replaced);
            Assert.Equal("Analog In", shown[0].Name);
            Assert.Equal(ListSelectionHelper.ELastAction.EUnknown, helper.LastAction);
        }

        [Fact]
        public void PdoListWithoutSelectionForgetsTheEditOfTheOtherList()
        {
            // an input PDO edited: the output list, with nothing selected, is flagged too
            var outputs = new TreeSelectionHelper { SupportUpdateListSelection = true, LastAction = ListSelectionHelper.ELastAction.EUpdatedItem };
            var shown = new[] { new PdoRow("#x1600", "AO"), new PdoRow("#x1601", "AO 2") };
            Assert.True(outputs.Update(shown, shown, null));

            // later an output PDO is moved down: the list is rebuilt, not edited in place
            var moved = new[] { new PdoRow("#x1601", "AO 2"), new PdoRow("#x1600", "AO") };
            Assert.True(outputs.Update(shown, moved, shown[0]));
            Assert.Equal("AO", shown[0].Name);
        }

        [Fact]
        public void OfflineEditsSendWhatTheTreeAndTheirTabsRefreshOn()
        {
            EcDevice device = NewMaster();
            EcSlave aio = Append(device, AIO2);
            EcSlave iom = Append(device, IOM);
            EcGuiDevice gui = Gui(device);
            var received = new List<NotificationCode>();
            gui.GenericNotificationEvent += (code, data, msgs) => received.Add(code);

            // CfgPdoViewModel.CallEditPdoDialog: a PDO edited (refreshes the PDO tab)
            EcSlavePdo.Pdo pdo = aio.PdosData.InputPdos[0];
            Assert.True(aio.PdosData.Write(pdo, new List<uint>(), pdo.PdoEntries.ToList(), false));
            // InitCmdsViewModelCoeItem: an init command added (refreshes the init command tab)
            Assert.True(aio.CoeData.AddInitCmd(new EcSlaveCoe.InitCmd { Index = 0x8000, SubIndex = 2, Data = new byte[] { 1, 0 } }));
            // CfgMdpViewModel.ApplySlot: a module put into a slot (rebuilds the tree with its slot nodes, refreshes the MDP tab)
            EcSlaveMdp.Slot slot = iom.MdpData.Slots.First(s => !s.IsModuleAssigned);
            Assert.True(iom.MdpData.ApplySlot(slot, iom.MdpData.FindModuleEntry("EV-M-DO4")));
            // MdpSlotViewModel.CustomModuleName: the module renamed (its slot node shows the name)
            iom.MdpData.SetCustomModuleName(slot, "Valves");
            // the dependency update after an offline edit runs the plugins' error checks
            gui.UpdateDependencies();
            RunDispatcher(() => received.Contains(NotificationCode.UpdatedEniStructure));

            Assert.Contains(NotificationCode.EPdoUpdated, received);
            Assert.Contains(NotificationCode.ERefreshInitCmds, received);
            Assert.Equal(new[] { NotificationCode.AddedSlave, NotificationCode.AddedMdpSlot, NotificationCode.CfgUpdateRequest,
                    NotificationCode.AddedSlave, NotificationCode.CfgUpdateRequest },
                received.SkipWhile(c => c != NotificationCode.AddedSlave).Take(5).ToArray());
            Assert.Contains(NotificationCode.UpdatedEniStructure, received);
        }
    }
}
