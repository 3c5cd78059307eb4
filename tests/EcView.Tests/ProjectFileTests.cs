using System.IO;
using System.Linq;
using EcCore;
using EcViewModel;
using EcViewModel.DialogsVM;
using Xunit;

namespace EcView.Tests
{
    /// <summary>
    /// Project files: the export of process variables in the PLC format.
    /// The handlers of the other project-file jobs (MainDialogViewModel, IoDevicesViewModel, DeviceViewModel)
    /// do not load under Mono.
    /// </summary>
    public class ProjectFileTests : EngineTest
    {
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
            Assert.Contains(lines, l => l.EndsWith(";1;BOOL;%IX0.2"));
            Assert.Contains(lines, l => l.EndsWith(";2;INT;%QW0"));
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
