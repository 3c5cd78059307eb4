using System;
using System.Collections.Generic;
using System.Linq;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Online part of the variables list: in diagnosis mode the PLC that acts as master holds the
    /// process image in its unit memory (UM). The values are read from there through the host
    /// (MainDialogViewModel.DelegateGetUmValue) and outputs are written through it
    /// (DelegateWriteEcVariablesUm, addressed by process image bit offset).
    /// </summary>
    public partial class VariablesPdoListViewModel
    {
        #region Read

        /// <summary>
        /// Reads the current values of the rows from the master (called cyclically from the
        /// diagnosis worker thread while this list is shown).
        /// </summary>
        /// <returns>False if the master could not be read (connection lost)</returns>
        public bool UpdateVariables()
        {
            MainDialogViewModel mainDialogVm = MainDialogVm;
            if (isDisposing || mainDialogVm == null || mainDialogVm.DelegateGetUmValue == null)
            {
                // no host to read through: nothing to show, but no connection error either
                return true;
            }

            // the collection is replaced, never changed, once it is set (see Update())
            List<VariableViewModel> rows = n_variables.ToList();

            return UpdateVariables(mainDialogVm, rows.Where(v => !v.PdoOutput), VariablesPdoListViewModelUm.UM_INPUT_AREA_ADDRESS)
                && UpdateVariables(mainDialogVm, rows.Where(v => v.PdoOutput), VariablesPdoListViewModelUm.UM_OUTPUT_AREA_ADDRESS);
        }

        private bool UpdateVariables(MainDialogViewModel mainDialogVm, IEnumerable<VariableViewModel> rows, uint areaAddress)
        {
            List<VariableViewModel> variables = rows
                .Where(v => v.PdoBitSize > 0 && v.ProcessVariable != null && !v.ProcessVariable.IsAlignmentEntry)
                .ToList();
            if (variables.Count == 0)
            {
                return true;
            }

            uint firstWord = variables.Min(v => v.PdoBitOffset) / VariablesPdoListViewModelUm.UM_WORD_BITS;
            uint lastWord = variables.Max(v => v.PdoBitOffset + v.PdoBitSize - 1) / VariablesPdoListViewModelUm.UM_WORD_BITS;

            ushort[] words;
            string errorMessage;
            int result = mainDialogVm.DelegateGetUmValue(areaAddress + firstWord, areaAddress + lastWord,
                                                           out words, out errorMessage, false);
            if (result != 0 || words == null)
            {
                LogOnlineError(errorMessage);
                return false;
            }

            byte[] data = new byte[words.Length * 2];
            for (int n = 0; n < words.Length; ++n)
            {
                data[2 * n] = (byte)(words[n] & 0xFF);
                data[2 * n + 1] = (byte)(words[n] >> 8);
            }

            uint firstBit = firstWord * VariablesPdoListViewModelUm.UM_WORD_BITS;
            foreach (VariableViewModel variable in variables)
            {
                variable.Value = VariablesPdoListViewModelUm.DecodeValue(data, variable.PdoBitOffset - firstBit, variable.PdoBitSize, variable.Datatype);
            }
            return true;
        }

        #endregion

        #region Write

        /// <summary>
        /// Writes a value to an output variable on the master.
        /// </summary>
        /// <param name="variable">Row of the variable</param>
        /// <param name="value">Value as entered (text) or typed</param>
        /// <returns>True if the master took the value</returns>
        public bool WriteItemValueAsObj(VariableViewModel variable, object value)
        {
            MainDialogViewModel mainDialogVm = MainDialogVm;
            if (variable == null || !variable.IsEditable || !Online ||
                mainDialogVm == null || mainDialogVm.DelegateWriteEcVariablesUm == null)
            {
                return false;
            }
            if (variable.PdoBitOffset > UInt16.MaxValue || variable.PdoBitSize > UInt16.MaxValue)
            {
                return false;
            }

            object typedValue = VariablesPdoListViewModelUm.ParseValue(value, variable.Datatype, variable.PdoBitSize);
            if (typedValue == null)
            {
                LogOnlineError(String.Format("{0}: invalid value \"{1}\" for {2}.", variable.FullName, value, variable.Datatype));
                return false;
            }

            string errorMessage;
            int result = mainDialogVm.DelegateWriteEcVariablesUm((ushort)variable.PdoBitOffset, (ushort)variable.PdoBitSize,
                                                                   variable.Datatype, typedValue, out errorMessage);
            if (result != 0)
            {
                LogOnlineError(errorMessage);
                return false;
            }
            return true;
        }

        private void LogOnlineError(string message)
        {
            if (String.IsNullOrEmpty(message) || _DEVICE_VM == null || _DEVICE_VM.Logger == null)
            {
                return;
            }
            _DEVICE_VM.Logger.LogError(message);
        }

        #endregion
    }
}
