using System.Collections.Generic;
using System.IO;
using System.Linq;
using EcCore;
using EcViewModel;
using EcViewModel.DialogsVM;
using Xunit;

namespace EcView.Tests
{
    /// <summary>
    /// A. Project files (gaps/jobs.md J01-J11). The handlers (MainDialogViewModel, IoDevicesViewModel,
    /// DeviceViewModel) do not load under Mono; the tests make their engine calls and read the tree
    /// through EcGuiDevice.
    /// </summary>
    public class ProjectFileTests : EngineTest
    {
        /// <summary>A configuration with the parts a project file must keep.</summary>
        private EcDevice Configure(bool renameVariable = true)
        {
            EcDevice device = NewMaster();
            EcSlave aio = Append(device, AIO2);
            Append(device, DI8);
            EcSlave iom = Append(device, IOM);

            // PDO tab: assign the status PDO (CfgPdoViewModel.ChangePdoSelection)
            EcSlavePdo.Pdo status = aio.PdosData.InputPdos.Single(pdo => pdo.Index == 0x1A01);
            Assert.True(aio.PdosData.ChangeAssignment(status, true));
            // MDP tab: a module in slot 1 (CfgMdpViewModel.ApplySlot)
            Assert.True(iom.MdpData.ApplySlot(iom.MdpData.Slots[0], iom.MdpData.FindModuleEntry("EV-M-DO4")));
            // Variables tab: a variable renamed (VariablesPdoListViewModel through EcSlaveVariables.WriteName)
            if (renameVariable)
            {
                EcSlaveVariables.Variable ai1 = aio.VariablesData.CfgVariables.First(v => v.IsInput);
                aio.VariablesData.WriteName(ai1, "Pressure", false, false);
            }
            return device;
        }

        [Fact]
        public void NewGivesOneMasterWithoutSlaves()
        {
            EcGuiDevice gui = Gui(NewMaster());

            Assert.Single(App.IoDevices.Devices);
            Assert.Empty(Tree(gui));
        }

        [Fact]
        public void ProjectSavedAndLoadedBackIsTheSameConfiguration()
        {
            List<string> saved = Tree(Gui(Configure())).Select(Describe).ToList();
            var file = new MemoryStream();
            Assert.True(App.IoDevices.Save(file, false));        // IoDevicesViewModel.SaveConfiguration

            var loadedApp = new EcAppInstance();
            file.Position = 0;
            Assert.True(loadedApp.IoDevices.Load(file, "project.ecc"));   // IoDevicesViewModel.LoadConfiguration
            List<string> loaded = Tree(Gui(loadedApp.IoDevices.Devices.Single())).Select(Describe).ToList();

            Assert.Equal(3, saved.Count);
            Assert.Contains("Pressure@", saved[0]);
            Assert.Contains("0=EV-M-DO4", saved[2]);
            Assert.Equal(saved, loaded);
        }

        /// <summary>File > Export ENI, then File > Import ENI into a new master.</summary>
        private List<string> ExportAndImportEni(EcDevice device)
        {
            string eni = Path.Combine(DataDir, "eni.xml");
            using (Stream stream = File.Create(eni))
            {
                Assert.True(Gui(device).Device.GenerateEni(stream, false));   // DeviceViewModel.GenerateEni(Stream, ...)
            }
            Assert.Contains("<PhysAddr>1001</PhysAddr>", File.ReadAllText(eni));

            EcGuiDevice imported = Gui(NewMaster(new EcAppInstance()));
            Assert.True(imported.Device.ImportEni(eni));              // DeviceViewModel.ImportEni
            return Tree(imported).Select(Describe).ToList();
        }

        [Fact]
        public void ExportedEniHoldsTheSlavesAndTheirProcessDataAndImportsBack()
        {
            EcDevice device = Configure(renameVariable: false);
            List<string> configured = Tree(Gui(device)).Select(Describe).ToList();

            Assert.Equal(configured, ExportAndImportEni(device));
        }

        [Fact(Skip = "fault reported to engine-core: ENI import drops the variable names of Config/ProcessImage")]
        public void RenamedVariableKeepsItsNameThroughEni()
        {
            EcDevice device = Configure();

            Assert.Contains("Pressure@", ExportAndImportEni(device)[0]);
        }

        [Fact]
        public void PlcExportWritesTheVariablesWithTheirAddresses()
        {
            EcDevice device = NewMaster();
            Append(device, DI8);
            Append(device, AIO2);
            Tree(Gui(device));
            string file = Path.Combine(DataDir, "variables.csv");
            IVariableExportFormatElem[] elems = device.GetProcessVariables().Select(v => (IVariableExportFormatElem)new Elem(v)).ToArray();

            new ExportVariablesDialogViewModel.VariableExportFormatPlc().Export(null, elems, file);

            string[] lines = File.ReadAllLines(file);
            Assert.Equal("Name;Address;Datatype;Offset", lines[0]);
            Assert.Contains(lines, l => l.EndsWith(";1001;BOOL;%IX0.2"));
            Assert.Contains(lines, l => l.EndsWith(";1002;INT;%QW0"));
        }

        /// <summary>
        /// An engine variable as the export formats see it; stands in for VariablesPdoListViewModelExportElem,
        /// which wraps a VariableViewModel (a ViewModelBase, which does not load under Mono).
        /// </summary>
        private class Elem : IVariableExportFormatElem
        {
            private readonly EcSlaveVariables.Variable _V;
            public Elem(EcSlaveVariables.Variable v) { _V = v; }
            public string GetName() { return _V.FullName; }
            public string GetComment() { return _V.Comment ?? string.Empty; }
            public string GetDatatype() { return _V.Datatype; }
            public uint GetSlaveAddress() { return _V.Parent.Slave.Address; }
            public string GetSlaveName() { return _V.Parent.Slave.Name; }
            public uint GetBitOffset() { return _V.BitOffset; }
            public uint GetBitSize() { return _V.BitSize; }
            public string GetUMAddress() { return string.Empty; }
            public bool IsAlignmentEntry() { return _V.IsAlignmentEntry; }
            public bool IsInput() { return _V.IsInput; }
        }
    }
}
