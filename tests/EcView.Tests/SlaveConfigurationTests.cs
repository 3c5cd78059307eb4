using System.Collections.Generic;
using EcViewModel.ItemVM;
using Xunit;

namespace EcView.Tests
{
    /// <summary>
    /// Slave configuration: the selection helper of the PDO lists. The tree node of a slave
    /// (SlaveViewModel) and the tab view models do not load under Mono.
    /// </summary>
    public class SlaveConfigurationTests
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
    }
}
