/*
 * Adapts one VariableViewModel row to IVariableExportFormatElem, so export code reads its name,
 * type, PDO bit position, UM address and owning slave through one interface. Each getter reads the
 * wrapped row on every call, and every string getter turns a null into an empty string, so
 * exporters get no null text.
 */
using System;
using EcCore;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// A row of the variables list as the export formats see it (IVariableExportFormatElem).
    /// </summary>
    public class VariablesPdoListViewModelExportElem : IVariableExportFormatElem
    {
        private readonly VariableViewModel _VARIABLE;

        /// <summary>
        /// Wraps one row of a VariablesPdoListViewModel.
        /// </summary>
        /// <param name="variable">Row to export</param>
        public VariablesPdoListViewModelExportElem(VariableViewModel variable)
        {
            _VARIABLE = variable;
        }

        /// <summary>
        /// The row this element exports.
        /// </summary>
        public VariableViewModel Variable
        {
            get { return _VARIABLE; }
        }

        /// <summary>
        /// Prefers the slave of the process variable's parent and falls back to the slave of the
        /// row's parent. It gives null when neither exists, so callers must check the result.
        /// </summary>
        private EcSlave Slave
        {
            get
            {
                EcSlaveVariables.Variable processVariable = _VARIABLE.ProcessVariable;
                if (processVariable != null && processVariable.Parent != null)
                {
                    return processVariable.Parent.Slave;
                }
                return (_VARIABLE.Parent != null) ? _VARIABLE.Parent.GetSlave() : null;
            }
        }

        #region IVariableExportFormatElem

        public string GetName()
        {
            return _VARIABLE.FullName ?? String.Empty;
        }

        public string GetComment()
        {
            return _VARIABLE.Comment ?? String.Empty;
        }

        public string GetDatatype()
        {
            return _VARIABLE.Datatype ?? String.Empty;
        }

        public uint GetSlaveAddress()
        {
            EcSlave slave = Slave;
            return (slave != null) ? (uint)slave.Address : 0;
        }

        public string GetSlaveName()
        {
            EcSlave slave = Slave;
            if (slave == null)
            {
                return String.Empty;
            }
            // A slave without a name gets Slave_ and its address, e.g. Slave_5 for address 5.
            return slave.Name ?? String.Format("Slave_{0}", slave.Address);
        }

        public uint GetBitOffset()
        {
            return _VARIABLE.PdoBitOffset;
        }

        public uint GetBitSize()
        {
            return _VARIABLE.PdoBitSize;
        }

        public string GetUMAddress()
        {
            return _VARIABLE.UMAddress ?? String.Empty;
        }

        public bool IsAlignmentEntry()
        {
            // A row without a process variable is never an alignment entry.
            return _VARIABLE.ProcessVariable != null && _VARIABLE.ProcessVariable.IsAlignmentEntry;
        }

        public bool IsInput()
        {
            // Any row not marked as PDO output counts as an input.
            return !_VARIABLE.PdoOutput;
        }

        #endregion
    }
}
