using System.Linq;
using EcCore;
using EcViewModel;
using Xunit;

namespace EcView.Tests
{
    /// <summary>
    /// Plugins. PluginManager holds the topology plugin (a UserControl) and does not load
    /// under Mono; the objects it hands to plugins do: they are built here as PluginManager builds them.
    /// </summary>
    public class PluginTests : EngineTest
    {
        [Fact]
        public void PluginRenamesAVariableThroughItsCustomProperties()
        {
            EcDevice device = NewMaster();
            EcSlave aio = Append(device, AIO2);
            EcGuiDevice gui = Gui(device);
            EcSlaveVariables.Variable ai1 = aio.VariablesData.CfgVariables.First(v => v.IsInput);

            // PluginManager.EditCustomProperties: one entry per process variable
            var properties = new PluginManager.EcViewEditCustomProperties(
                EcCustomPropertyList.CreateVariablesHelper(aio.CustomProperties, ai1), ai1);
            Assert.True(properties.IsCustomPropertyOfVariable());
            Assert.Equal("Slave_001 [EV-AIO2].AI Inputs.AI 1", properties.GetVariableDefaultName());

            properties.SetVariableCustomName("Pressure");

            Assert.Equal("Slave_001 [EV-AIO2].AI Inputs.Pressure", properties.GetVariableCustomName());
            Assert.Contains(Tree(gui)[0].VariablesData.CfgVariables, v => v.FullName == "Slave_001 [EV-AIO2].AI Inputs.Pressure");
        }

        [Fact]
        public void TreeVisualizerShowsTheSlavesFromTheSelectedNodeOn()
        {
            EcDevice device = NewMaster();
            Append(device, AIO2);
            EcSlave di = Append(device, DI8);
            Append(device, DO8);

            // ExecuteCmd(EGetViewTreeVisualizer): from the selected master, or from the selected slave
            var fromMaster = new PluginManager.EcViewTreeVisualizer(device.RootSlave);
            var fromSlave = new PluginManager.EcViewTreeVisualizer(di);

            Assert.Equal(new uint[] { 1, 2, 3 }, fromMaster.GetSlaves().Select(fromMaster.GetSlavePhysAddr));
            object group = fromMaster.GetGroups().Single();
            Assert.True(fromMaster.IsDefaultGroup(group));
            Assert.Equal(3, fromMaster.GetGroupSlaves(group).Count);
            Assert.Equal(new uint[] { 2, 3 }, fromSlave.GetSlaves().Select(fromSlave.GetSlavePhysAddr));
            object port = fromSlave.GetSlavePorts(di).First(p => fromSlave.IsOutputPort(p) && fromSlave.GetConnectedSlave(p) != null);
            Assert.Equal(3u, fromSlave.GetSlavePhysAddr(fromSlave.GetConnectedSlave(port)));
        }
    }
}
