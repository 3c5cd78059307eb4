using System.IO;
using System.Linq;
using System.Reflection;
using EcCore;
using EcResources;
using EcViewPlugin;
using Xunit;

namespace EcView.Tests
{
    // PluginManager does not load under Mono: its field n_topologyPlugin is an EcViewPluginTopologyControl (a
    // UserControl), and no class implementing IEcViewPluginChanged loads (GetProcessImage names that control).
    // This follows the part of LoadPlugins/LoadPlugin that runs without WPF: the file lookup in the install
    // folder and the creation of "<file name>.EcPluginMain" (without a host, ExecuteCmd answers false); the
    // test's output folder holds EcEngine.dll and the example plugin, as the host's does.
    public class PluginManagerTests
    {
        [Fact]
        public void ExamplePluginIsFoundAndStartedAsLoadPluginsDoes()
        {
            string dir = EcDefaultFileIo.GetInstallDir();
            string[] files = Directory.EnumerateFiles(dir, EcOemDataManager.Instance["PluginSearchMask"])
                .Where(file => !file.Equals(dir + "EcViewPlugin.dll")).ToArray();
            Assert.Contains(dir + "EcViewPluginExample.dll", files);

            Assembly asm = Assembly.UnsafeLoadFrom(dir + "EcViewPluginExample.dll");
            var main = Assert.IsAssignableFrom<EcViewPluginBase>(asm.CreateInstance("EcViewPluginExample.EcPluginMain"));
            main.OnStartup();
            // The page, "EcViewPluginExample.ExampleTab", is a UserControl: created on Windows only.
            Assert.Equal(new[] { "ExampleTab" }, main.GetTabPlugins());
        }
    }
}
