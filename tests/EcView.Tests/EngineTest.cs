using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using EcCore;
using EcEniEngine;
using EcViewModel;
using EcViewModel.ItemVM;
using Xunit;

// The engine stand-in reads its data folder and bus file from process-wide environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EcView.Tests
{
    /// <summary>
    /// Base of the tests that run the program's code with the engine stand-in: a fresh data folder
    /// (ECVIEW_DATA_DIR) and no bus (ECVIEW_BUS_FILE) per test, removed afterwards.
    /// Under Mono only the parts of EcViewModel without WPF types load (see README): the tree node of a master
    /// (DeviceViewModel) does not, the device it wraps (EcGuiDevice) and the tree built from it
    /// (SlaveTreeNode) do; the tests set up the configuration with the engine calls of the handlers they
    /// name and run the program's code that loads.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        #region Constants
        protected const uint VENDOR = 0xECE;
        protected const uint DI8 = 0x101;
        protected const uint DO8 = 0x102;
        protected const uint AIO2 = 0x203;
        protected const uint IOM = 0x310;

        /// <summary>The second sample vendor: a coupler (Ethernet in, E-Bus out) and E-Bus terminals.</summary>
        protected const uint VENDOR_2 = 2;
        protected const uint COUPLER = 0x44C2C52;
        protected const uint COUPLER_REVISION = 0x110000;
        protected const uint TERMINAL = 0x401;
        #endregion

        private readonly List<EcGuiDevice> _GUI_DEVICES = new List<EcGuiDevice>();

        /// <summary>
        /// Under Mono a class whose field is of a class that failed to load does not load either, but only
        /// when that failure came first: the JIT tries MainDialogViewModel (a ViewModelBase, with a field of
        /// PresentationCore's Visibility) as soon as it compiles a method that names it, e.g. when it tries
        /// to inline EcGuiDevice.Logger. So the classes the tests use that hold such a field load here first.
        /// </summary>
        static EngineTest()
        {
            foreach (Type type in new[] { typeof(EcGuiDevice), typeof(CoeOdViewModel.CoeOdHelper), typeof(PluginManager.EcViewEditCustomProperties) })
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
        }

        protected EngineTest()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "EcViewTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("ECVIEW_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("ECVIEW_BUS_FILE", null);
            App = new EcAppInstance();
            // the catalogue is one per process: load the one of this data folder, as the ESI manager does on closing
            EcEsiManager.Create(App.EniEngine).LoadCache("1033", false);
        }

        protected string DataDir { get; private set; }

        protected EcAppInstance App { get; private set; }

        /// <summary>The sample files shipped with the engine stand-in (copied beside the tests).</summary>
        protected static string Sample(string name)
        {
            return Path.Combine(EcDefaultFileIo.GetInstallDir(), "Samples", name);
        }

        /// <summary>File > New (MainDialogViewModel.Reset, AddDevice): the default master unit as a new master.</summary>
        protected EcDevice NewMaster(EcAppInstance app = null)
        {
            app = app ?? App;
            var emi = new EcEmi();
            emi.Load(Path.Combine(EcDefaultFileIo.GetInstallDir(), "EMI/default.emi"));
            EcDevice device = app.IoDevices.CreateDevice(emi);
            app.IoDevices.AddDevice(device);
            return device;
        }

        /// <summary>The device a master's tree node holds (DeviceViewModel's constructor).</summary>
        protected EcGuiDevice Gui(EcDevice device)
        {
            var gui = new EcGuiDevice(null, device, Dispatcher.CurrentDispatcher);
            _GUI_DEVICES.Add(gui);
            return gui;
        }

        /// <summary>MainDialogViewModel.AppendSlave(device, ...): a slave of the sample vendor behind the last one.</summary>
        protected static EcSlave Append(EcDevice device, uint productCode)
        {
            EcSlave slave = device.CreateSlave(VENDOR, productCode, 0);
            Assert.NotNull(slave);
            Assert.True(device.AddSlave(slave));
            return slave;
        }

        /// <summary>Runs the GUI thread's dispatcher (the program's message loop) until done or the time is up.</summary>
        protected static void RunDispatcher(Func<bool> done, int milliseconds = 3000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            var frame = new DispatcherFrame();
            var poll = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Background,
                (s, e) => frame.Continue = !done() && DateTime.Now < end, Dispatcher.CurrentDispatcher);
            poll.Start();
            Dispatcher.PushFrame(frame);
            poll.Stop();
        }

        /// <summary>
        /// The slaves as the tree shows them after an update (DeviceViewModel.UpdateChildren):
        /// each node of the chosen view, depth first.
        /// </summary>
        protected static List<EcSlave> Tree(EcGuiDevice gui, bool flat = false)
        {
            gui.VerifyUpdateDependencies();
            var result = new List<EcSlave>();
            Collect(flat ? gui.SlavesAsFlatView : gui.SlavesAsClassicView, result);
            return result;
        }

        private static void Collect(SlaveTreeNode node, List<EcSlave> result)
        {
            foreach (SlaveTreeNode child in node.Children)
            {
                result.Add(child.Slave);
                Collect(child, result);
            }
        }

        public void Dispose()
        {
            foreach (EcGuiDevice gui in _GUI_DEVICES)
            {
                gui.OnRemoveFromDevice();
            }
            Environment.SetEnvironmentVariable("ECVIEW_DATA_DIR", null);
            Environment.SetEnvironmentVariable("ECVIEW_BUS_FILE", null);
            try
            {
                Directory.Delete(DataDir, true);
            }
            catch (IOException)
            {
                // the engine's log file may still be open; the folder is in the temporary folder
            }
        }
    }
}
