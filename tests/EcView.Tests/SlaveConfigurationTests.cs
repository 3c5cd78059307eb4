using System.Collections.Generic;
using System.IO;
using System.Linq;
using EcCore;
using EcViewModel;
using EcViewModel.ItemVM;
using Xunit;

namespace EcView.Tests
{
    /// <summary>
    /// D. Slave configuration (J33-J53). The tree node of a slave (SlaveViewModel) and the tab view models do
    /// not load under Mono: the tests make the engine calls of their handlers and read the tree and the
    /// variables through EcGuiDevice, as the tree and the variables tab do after a change.
    /// </summary>
    public class SlaveConfigurationTests : EngineTest
    {
        private static string Names(IEnumerable<EcSlave> slaves)
        {
            return string.Join(",", slaves.Select(s => s.Type + "@" + s.Address));
        }

        private static string InputOffsets(EcSlave slave)
        {
            return string.Join(",", slave.VariablesData.CfgVariables.Where(v => v.IsInput && !v.IsAlignmentEntry)
                .Select(v => v.Name + "@" + v.BitOffset));
        }

        [Fact]
        public void SlavesAppendedAndInsertedTakeTheNextFreeAddress()
        {
            EcDevice device = NewMaster();
            EcGuiDevice gui = Gui(device);
            EcSlave aio = Append(device, AIO2);
            Append(device, DI8);

            // MainDialogViewModel.InsertSlave: behind the first slave, in front of the second
            EcSlave newSlave = device.CreateSlave(VENDOR, DO8, 0);
            aio.InsertAfterSlaves(new List<EcSlave> { newSlave }, EcDevice.GetFirstCompatiblePort(aio, newSlave).Name);

            Assert.Equal("EV-AIO2@1001,EV-DO8@1003,EV-DI8@1002", Names(Tree(gui)));
        }

        [Fact]
        public void CutSlavePastedElsewhereKeepsItsConfiguration()
        {
            EcDevice device = NewMaster();
            EcGuiDevice gui = Gui(device);
            EcSlave aio = Append(device, AIO2);
            Append(device, DI8);
            EcSlave iom = Append(device, IOM);
            iom.MdpData.ApplySlot(iom.MdpData.Slots[0], iom.MdpData.FindModuleEntry("EV-M-DI4"));
            string before = Describe(iom);

            // SlaveViewModel.EcClipboard.Execute, cut pasted behind the first slave
            Assert.True(iom.MoveSlave(aio, true));

            Assert.Equal("EV-AIO2@1001,EV-IOM@1003,EV-DI8@1002", Names(Tree(gui)));
            Assert.Equal(before.Split(' ').Take(4), Describe(iom).Split(' ').Take(4));
            Assert.Contains("0=EV-M-DI4", Describe(iom));
        }

        [Fact]
        public void CopiedSlavePastedKeepsItsConfigurationWithANewAddress()
        {
            EcDevice device = NewMaster();
            EcGuiDevice gui = Gui(device);
            EcSlave aio = Append(device, AIO2);
            aio.PdosData.ChangeAssignment(aio.PdosData.InputPdos.Single(pdo => pdo.Index == 0x1A01), true);
            var copy = new MemoryStream();
            App.IoDevices.Save(copy, true);        // the copy carries the configuration (SaveConfigurationToMemoryStream)

            // EcClipboard.LoadSourceSlaves, CreateCopies, then behind the last slave
            var source = new EcAppInstance();
            copy.Position = 0;
            Assert.True(source.IoDevices.Load(copy, string.Empty));
            EcSlave newSlave = device.CopySlave(source.IoDevices.Devices[0].Slaves[0]);
            newSlave.Address = 1002;
            aio.InsertAfterSlaves(new List<EcSlave> { newSlave }, EcDevice.GetFirstCompatibleAndFreePort(aio, newSlave).Name);

            List<EcSlave> tree = Tree(gui);
            Assert.Equal("EV-AIO2@1001,EV-AIO2@1002", Names(tree));
            string configuration = Describe(tree[0]).Split(' ')[3];
            Assert.Equal("pdos[1A00,1A01,1600]", configuration);
            Assert.Equal(configuration, Describe(tree[1]).Split(' ')[3]);
        }

        [Fact]
        public void RemovedSlaveLeavesTheOthersClosedUp()
        {
            EcDevice device = NewMaster();
            EcGuiDevice gui = Gui(device);
            Append(device, AIO2);
            EcSlave di = Append(device, DI8);
            Append(device, DO8);

            Assert.True(device.RemoveSlave(di));   // SlaveViewModel.RemoveSlaves, "No" of the delete dialog

            Assert.Equal("EV-AIO2@1001,EV-DO8@1003", Names(Tree(gui)));
        }

        [Fact]
        public void PdoAssignmentChangesTheVariablesAndTheirOffsets()
        {
            EcDevice device = NewMaster();
            EcGuiDevice gui = Gui(device);
            EcSlave aio = Append(device, AIO2);
            EcSlave di = Append(device, DI8);
            Tree(gui);
            Assert.Equal("Input 1@32", InputOffsets(di).Split(',')[0]);

            // PDO tab: CfgPdoViewModelPdoVm.IsSelected -> CfgPdoViewModel.ChangePdoSelection
            Assert.True(aio.PdosData.ChangeAssignment(aio.PdosData.InputPdos.Single(pdo => pdo.Index == 0x1A01), true));
            Tree(gui);

            Assert.Equal("AI 1@0,AI 2@16,Status@32", InputOffsets(aio));
            Assert.Equal("Input 1@48", InputOffsets(di).Split(',')[0]);
        }

        [Fact]
        public void MdpModuleAppliedToASlotAndClearedAgain()
        {
            EcDevice device = NewMaster();
            EcGuiDevice gui = Gui(device);
            EcSlave iom = Append(device, IOM);
            EcSlave di = Append(device, DI8);
            Tree(gui);
            string without = InputOffsets(di);

            // MDP tab: CfgMdpViewModel.ApplySlot, then ClearSlot
            EcSlaveMdp.Slot slot = iom.MdpData.Slots[1];
            Assert.True(iom.MdpData.ApplySlot(slot, iom.MdpData.FindModuleEntry("EV-M-DI4")));
            Tree(gui);
            Assert.Equal(4, iom.VariablesData.CfgVariables.Count(v => v.IsInput && !v.IsAlignmentEntry));
            Assert.NotEqual(without, InputOffsets(di));

            Assert.True(iom.MdpData.ClearSlot(slot));
            Tree(gui);
            Assert.False(slot.IsModuleAssigned);
            Assert.Equal(without, InputOffsets(di));
        }

        [Fact]
        public void InitCommandsMovedKeepTheirOrder()
        {
            EcDevice device = NewMaster();
            EcSlave aio = Append(device, AIO2);
            EcSlaveCoe coe = aio.CoeData;
            // InitCmdsViewModel.CreateNew twice, then the last one moved up (InitCmdsViewModelItem.MoveUp)
            coe.AddInitCmd(new EcSlaveCoe.InitCmd { Index = 0x8000, SubIndex = 1, Data = new byte[] { 1 } });
            var last = new EcSlaveCoe.InitCmd { Index = 0x8000, SubIndex = 3, Data = new byte[] { 0 } };
            coe.AddInitCmd(last);
            Assert.True(coe.CanMoveInitCmd(last, -1));
            Assert.True(coe.MoveInitCmd(last, -1));

            var file = new MemoryStream();
            App.IoDevices.Save(file, false);
            var loaded = new EcAppInstance();
            file.Position = 0;
            loaded.IoDevices.Load(file, "project.ecc");

            Assert.Contains("init[8000:2,8000:3,8000:1]", Describe(aio));
            Assert.Contains("init[8000:2,8000:3,8000:1]", Describe(Tree(Gui(loaded.IoDevices.Devices[0]))[0]));
        }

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

        [Fact(Skip = "fault reported to vm-base: ListSelectionHelper.Update keeps LastAction when nothing is selected")]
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
    }
}
