using EcViewPlugin;
using Xunit;

namespace EcView.Tests
{
    // A host (IEcViewPluginChanged) names EcViewPluginTopologyControl, a UserControl, so it does not load under Mono:
    // only the answers without a host are tested here.
    public class PluginApiTests
    {
        [Fact]
        public void PluginBaseAnswersAloneWithoutAHost()
        {
            var plugin = new EcViewPluginBase();
            Assert.Equal("Text(42)", plugin.LoadString(42));
            Assert.Equal(false, plugin.ExecuteCmd(EcCmd.EScanBus, null));
            plugin.SendPluginNotification(null, "nobody listens");
        }
    }
}
