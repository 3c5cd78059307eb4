using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using EcCore;
using EcEniEngine;
using EcViewModel;
using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;
using Xunit;

// The engine stand-in reads its data folder and bus file from process-wide environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EcView.Tests
{
    /// <summary>
    /// Base of the tests that run the program's code with the engine stand-in: a fresh data folder
    /// (ECVIEW_DATA_DIR) and no bus (ECVIEW_BUS_FILE) per test, removed afterwards.
    /// Under Mono only the parts of 003 without WPF types load (see README): the tree node of a master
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

        /// <summary>Test data: a made-up vendor with a coupler (Ethernet in, E-Bus out) and an E-Bus terminal.</summary>
        protected const uint TEST_VENDOR = 0xECF;
        protected const uint COUPLER = 0x11;
        protected const uint TERMINAL = 0x12;
        private const string _TEST_ESI =
            "<EtherCATInfo><Vendor><Id>#x00000ECF</Id><Name>Test Devices</Name></Vendor><Descriptions><Devices>" +
            "<Device Physics=\"YYK\"><Type ProductCode=\"#x11\" RevisionNo=\"#x1\">TT-CPL</Type><Name>Coupler</Name></Device>" +
            "<Device Physics=\"KK\"><Type ProductCode=\"#x12\" RevisionNo=\"#x1\">TT-DI2</Type><Name>Terminal</Name>" +
            "<Sm Enable=\"1\" StartAddress=\"#x1000\" ControlByte=\"#x20\" DefaultSize=\"1\">Inputs</Sm>" +
            "<TxPdo Fixed=\"1\" Mandatory=\"1\" Sm=\"0\"><Index>#x1A00</Index><Name>Inputs</Name>" +
            "<Entry><Index>#x6000</Index><SubIndex>1</SubIndex><BitLen>2</BitLen><Name>In</Name><DataType>BIT2</DataType></Entry>" +
            "</TxPdo></Device></Devices></Descriptions></EtherCATInfo>";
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
        }

        protected string DataDir { get; private set; }

        protected EcAppInstance App { get; private set; }

        /// <summary>The sample files shipped with the engine stand-in (copied beside the tests).</summary>
        protected static string Sample(string name)
        {
            return Path.Combine(EcDefaultFileIo.GetInstallDir(), "Samples", name);
        }

        /// <summary>
        /// File > ESI Manager > Add (EditEsiFilesDialogViewModel.AddEsiFiles, then RebuildCache with the
        /// dialog's EmptyReferenceHandler): the test devices join the catalogue.
        /// </summary>
        protected void AddTestEsi()
        {
            string file = Path.Combine(DataDir, "TestDevices.xml");
            File.WriteAllText(file, _TEST_ESI);
            EcEsiManager esiManager = EcEsiManager.Create(App.EniEngine);
            Assert.True(EcEsiManager.IsEsiFile(file));
            EcEsiManager.AddEsiResult result = esiManager.AddEsiWithReferences(new[] { file }, "1033");
            Assert.Empty(result.Files.Single().Enties);
            esiManager.BuildCache("1033", new EditEsiFilesDialogViewModel.EmptyReferenceHandler());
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
