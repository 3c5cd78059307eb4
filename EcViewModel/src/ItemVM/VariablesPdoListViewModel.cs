using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EcCore;
using EcResources;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Config/Diag::Variables; the process variables of a master (its process image), a slave or
    /// an MDP slot, taken from the PDO data of the engine. Each row is a VariableViewModel. In edit
    /// mode (Settings > Enable Slave Edit > Variables) the rows are renamed, commented, moved,
    /// deleted and added here by changing the PDO entries of the slave; in diagnosis mode the
    /// values are read and written through the host (UpdateVariables, WriteItemValueAsObj).
    /// </summary>
    public partial class VariablesPdoListViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The master whose variables (or whose slave's variables) are shown.
        /// </summary>
        public readonly DeviceViewModel _DEVICE_VM;
        private readonly SlaveViewModel _SLAVE_VM;
        private readonly MdpSlotViewModel _SLOT_VM;

        private readonly ListSelectionHelper _INPUT_SELECTION_HELPER = new ListSelectionHelper();
        private readonly ListSelectionHelper _OUTPUT_SELECTION_HELPER = new ListSelectionHelper();

        private ObservableCollection<VariableViewModel> n_variables = new ObservableCollection<VariableViewModel>();
        private ObservableCollection<VariableViewModel> n_inputVariables = new ObservableCollection<VariableViewModel>();
        private ObservableCollection<VariableViewModel> n_outputVariables = new ObservableCollection<VariableViewModel>();
        private VariableViewModel n_selectedInputVariable;
        private VariableViewModel n_selectedOutputVariable;
        private bool n_isOutputDirection;

        private bool n_isVariablesEditOn;

        private ICommand n_addCommand;
        private ICommand n_exportCommand;

        #endregion

        #region Construction

        /// <summary>
        /// Variables of a master: its whole process image.
        /// </summary>
        /// <param name="deviceVm">Master</param>
        public VariablesPdoListViewModel(DeviceViewModel deviceVm)
            : this(deviceVm, null, null)
        {
        }

        /// <summary>
        /// Variables of a slave, or of one MDP slot of a modular slave.
        /// </summary>
        /// <param name="deviceVm">Master of the slave</param>
        /// <param name="slaveVm">Slave; null for a slot (the slot knows its slave)</param>
        /// <param name="slotVm">MDP slot, or null for the whole slave</param>
        public VariablesPdoListViewModel(DeviceViewModel deviceVm, SlaveViewModel slaveVm, MdpSlotViewModel slotVm = null)
        {
            _DEVICE_VM = deviceVm;
            _SLAVE_VM = slaveVm;
            _SLOT_VM = slotVm;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            n_variables = new ObservableCollection<VariableViewModel>();
            n_inputVariables = new ObservableCollection<VariableViewModel>();
            n_outputVariables = new ObservableCollection<VariableViewModel>();
            n_selectedInputVariable = null;
            n_selectedOutputVariable = null;
            n_addCommand = null;
            n_exportCommand = null;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Adds variables (PDO entries) to a PDO of the selected direction.
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                return n_addCommand
                    ?? (n_addCommand = new RelayCommand(
                        param => Add(),
                        param => CanAdd));
            }
        }

        /// <summary>
        /// Exports the variables, asking for format and file.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                return n_exportCommand
                    ?? (n_exportCommand = new RelayCommand(
                        param => Export(null, null),
                        param => CanExport));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// All rows: the inputs, then the outputs, each in process image order.
        /// </summary>
        public ObservableCollection<VariableViewModel> Variables
        {
            get { return n_variables; }
            private set
            {
                if (n_variables != value)
                {
                    n_variables = value;
                    OnPropertyChanged("Variables");
                }
            }
        }

        /// <summary>
        /// Input rows (TxPDO, slave to master).
        /// </summary>
        public ObservableCollection<VariableViewModel> InputVariables
        {
            get { return n_inputVariables; }
            private set
            {
                if (n_inputVariables != value)
                {
                    n_inputVariables = value;
                    OnPropertyChanged("InputVariables");
                }
            }
        }

        /// <summary>
        /// Output rows (RxPDO, master to slave).
        /// </summary>
        public ObservableCollection<VariableViewModel> OutputVariables
        {
            get { return n_outputVariables; }
            private set
            {
                if (n_outputVariables != value)
                {
                    n_outputVariables = value;
                    OnPropertyChanged("OutputVariables");
                }
            }
        }

        /// <summary>
        /// Selected input row.
        /// </summary>
        public VariableViewModel SelectedInputVariable
        {
            get { return n_selectedInputVariable; }
            set
            {
                if (n_selectedInputVariable != value)
                {
                    n_selectedInputVariable = value;
                    if (value != null)
                    {
                        n_isOutputDirection = false;
                    }
                    OnPropertyChanged("SelectedInputVariable");
                    OnPropertyChanged("SelectedVariable");
                }
            }
        }

        /// <summary>
        /// Selected output row.
        /// </summary>
        public VariableViewModel SelectedOutputVariable
        {
            get { return n_selectedOutputVariable; }
            set
            {
                if (n_selectedOutputVariable != value)
                {
                    n_selectedOutputVariable = value;
                    if (value != null)
                    {
                        n_isOutputDirection = true;
                    }
                    OnPropertyChanged("SelectedOutputVariable");
                    OnPropertyChanged("SelectedVariable");
                }
            }
        }

        /// <summary>
        /// The row selected last, in either list.
        /// </summary>
        public VariableViewModel SelectedVariable
        {
            get { return n_isOutputDirection ? n_selectedOutputVariable : n_selectedInputVariable; }
        }

        /// <summary>
        /// Whether the variables can be edited (Settings > Enable Slave Edit > Variables).
        /// </summary>
        public bool IsVariablesEditOn
        {
            get { return n_isVariablesEditOn; }
            set
            {
                if (n_isVariablesEditOn != value)
                {
                    n_isVariablesEditOn = value;
                    OnPropertyChanged("IsVariablesEditOn");
                    OnPropertyChanged("CanAdd");
                    foreach (VariableViewModel variable in n_variables)
                    {
                        // re-read CanEdit, CanMoveUp, ... of the row
                        variable.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// True in diagnosis mode: the rows show the values the master exchanges.
        /// </summary>
        public bool Online
        {
            get
            {
                MainDialogViewModel mainDialogVm = MainDialogVm;
                return mainDialogVm != null && mainDialogVm.CurrOpMode == OperationMode.EDiagnose;
            }
        }

        /// <summary>
        /// True if a rename replaces the complete variable name (path included), as the master
        /// unit file (EMI) asks with MasterGrp "EditCompleteVariableName".
        /// </summary>
        public bool ChangeCompleteVariableName
        {
            get
            {
                EcEmi emi = GetEmi();
                return emi != null && emi.MasterGrp["EditCompleteVariableName"].GetAsBoolean(EcEmiProperty.EObject.Custom);
            }
        }

        /// <summary>
        /// True if variable comments are shown and edited (FeaturesGrp "ShowVariableComments").
        /// </summary>
        public bool ShowVariableComments
        {
            get
            {
                EcEmi emi = GetEmi();
                return emi != null && emi.FeaturesGrp["ShowVariableComments"].GetAsBoolean(EcEmiProperty.EObject.Selection);
            }
        }

        /// <summary>
        /// True if there is anything to export.
        /// </summary>
        public bool CanExport
        {
            get { return n_variables != null && n_variables.Count > 0; }
        }

        /// <summary>
        /// True if variables can be added: edit mode, configuration mode, a slave (not the master's
        /// process image) and a PDO of the selected direction whose entries may change.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                if (!IsVariablesEditOn || Online || _DEVICE_VM == null)
                {
                    return false;
                }
                if (_SLAVE_VM == null && _SLOT_VM == null)
                {
                    return false;
                }
                return GetTargetPdos(GetSlave(), n_isOutputDirection).Count > 0;
            }
        }

        private MainDialogViewModel MainDialogVm
        {
            get { return _DEVICE_VM != null ? _DEVICE_VM.MainDialogVm : null; }
        }

        #endregion

        #region Activation, notifications

        public override void OnActivation()
        {
            base.OnActivation();

            MainDialogViewModel mainDialogVm = MainDialogVm;
            if (mainDialogVm != null)
            {
                IsVariablesEditOn = mainDialogVm.IsVariablesEditOn;
            }

            // always rebuilt: the PDO tab, the MDP tab and a mode switch change the variables
            // without this list being told in every case
            Update();
        }

        public override void OnRefresh()
        {
            Update();
        }

        /// <summary>
        /// Rebuilds the list at once when the PDO data or the slaves change while it is shown
        /// (otherwise the next activation rebuilds it).
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.EPdoUpdated ||
                code == NotificationCode.AddedPdo ||
                code == NotificationCode.RemovedPdo ||
                code == NotificationCode.AddedSlave ||
                code == NotificationCode.RemovedSlave ||
                code == NotificationCode.AddedMdpSlot ||
                code == NotificationCode.RemovedMdpSlot ||
                code == NotificationCode.ResetMdpSlot ||
                code == NotificationCode.UpdatedEniStructure ||
                code == NotificationCode.UpdatedDeviceState)
            {
                MainDialogViewModel mainDialogVm = MainDialogVm;
                if (mainDialogVm != null && mainDialogVm.IsActiveView(this))
                {
                    Update();
                }
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Rebuilds the rows from the engine's variables (after the device has laid out its
        /// process image), keeping the selection where the helpers can.
        /// </summary>
        public void Update()
        {
            if (isDisposing || _DEVICE_VM == null || _DEVICE_VM.Device == null)
            {
                return;
            }

            _DEVICE_VM.Device.VerifyUpdateDependencies();

            bool online = Online;

            List<VariableViewModel> inputs = new List<VariableViewModel>();
            List<VariableViewModel> outputs = new List<VariableViewModel>();
            foreach (EcSlaveVariables.Variable processVariable in GetProcessVariables(online))
            {
                VariableViewModel variable = CreateVariableViewModel(processVariable);
                if (processVariable.IsInput)
                {
                    inputs.Add(variable);
                }
                else
                {
                    outputs.Add(variable);
                }
            }

            // OrderBy is stable: variables at the same offset keep the engine's order
            ObservableCollection<VariableViewModel> newInputs =
                new ObservableCollection<VariableViewModel>(inputs.OrderBy(v => v.PdoBitOffset));
            ObservableCollection<VariableViewModel> newOutputs =
                new ObservableCollection<VariableViewModel>(outputs.OrderBy(v => v.PdoBitOffset));

            VariableViewModel selectedInput = n_selectedInputVariable;
            VariableViewModel selectedOutput = n_selectedOutputVariable;

            _INPUT_SELECTION_HELPER.Update(n_inputVariables, newInputs, selectedInput);
            _OUTPUT_SELECTION_HELPER.Update(n_outputVariables, newOutputs, selectedOutput);
            // without a selection the helpers keep the last action; it is spent all the same
            _INPUT_SELECTION_HELPER.LastAction = ListSelectionHelper.ELastAction.EUnknown;
            _OUTPUT_SELECTION_HELPER.LastAction = ListSelectionHelper.ELastAction.EUnknown;

            // a new collection each time: UpdateVariables() enumerates the rows from the worker
            // thread and must never see a collection that is being changed
            Variables = new ObservableCollection<VariableViewModel>(newInputs.Concat(newOutputs));
            InputVariables = newInputs;
            OutputVariables = newOutputs;

            bool isOutputDirection = n_isOutputDirection;
            SelectedInputVariable = selectedInput != null ? (VariableViewModel)_INPUT_SELECTION_HELPER.SelectedItem : null;
            SelectedOutputVariable = selectedOutput != null ? (VariableViewModel)_OUTPUT_SELECTION_HELPER.SelectedItem : null;
            n_isOutputDirection = isOutputDirection;

            OnPropertyChanged("CanExport");
            OnPropertyChanged("CanAdd");
            OnPropertyChanged("SelectedVariable");
        }

        /// <summary>
        /// The engine's variables this list shows: the master's process image, the slave's
        /// variables, or those of the slave that come from the slot's module.
        /// </summary>
        private List<EcSlaveVariables.Variable> GetProcessVariables(bool online)
        {
            if (_SLAVE_VM == null && _SLOT_VM == null)
            {
                return _DEVICE_VM.Device.Device.GetProcessVariables(online) ?? new List<EcSlaveVariables.Variable>();
            }

            EcSlave slave = GetSlave();
            if (slave == null || slave.VariablesData == null)
            {
                return new List<EcSlaveVariables.Variable>();
            }

            List<EcSlaveVariables.Variable> variables =
                (online ? slave.VariablesData.DiagVariables : slave.VariablesData.CfgVariables)
                ?? new List<EcSlaveVariables.Variable>();

            if (_SLOT_VM != null)
            {
                uint slotNr = _SLOT_VM.SlotVm.Nr;
                return variables.Where(v => v.Pdo != null && v.Pdo.SlotNr == slotNr).ToList();
            }
            return variables;
        }

        private VariableViewModel CreateVariableViewModel(EcSlaveVariables.Variable processVariable)
        {
            bool completeName = ChangeCompleteVariableName;

            VariableViewModel variable = new VariableViewModel(
                _DEVICE_VM.Device.Device,
                _SLAVE_VM != null ? _SLAVE_VM.Slave : null,
                _SLOT_VM,
                processVariable);

            variable.Parent = this;
            variable.ProcessVariable = processVariable;
            variable.Pdo = processVariable.Pdo;
            variable.PdoEntry = processVariable.PdoEntry;
            variable.PdoOutput = !processVariable.IsInput;
            variable.VariablePath = processVariable.Path ?? String.Empty;
            variable.VariableName = (completeName ? processVariable.FullName : processVariable.Name) ?? String.Empty;
            variable.Comment = processVariable.Comment ?? String.Empty;
            variable.Datatype = processVariable.Datatype ?? String.Empty;
            variable.PdoBitOffset = processVariable.BitOffset;
            variable.PdoBitSize = processVariable.BitSize;
            variable.Offset = FormatBitCount(processVariable.BitOffset);
            variable.Size = FormatBitCount(processVariable.BitSize);
            variable.GroupInfo = GetGroupName(processVariable.Pdo);
            variable.UMAddress = VariablesPdoListViewModelUm.FormatUmAddress(processVariable.IsInput, processVariable.BitOffset, processVariable.BitSize);
            // outputs can be written online; gap fillers are never edited
            variable.IsEditable = !processVariable.IsInput && !processVariable.IsAlignmentEntry;

            return variable;
        }

        /// <summary>
        /// "bytes.bits", the form the process image offsets and sizes are shown in.
        /// </summary>
        private static string FormatBitCount(uint bits)
        {
            return String.Format("{0}.{1}", bits / 8, bits % 8);
        }

        /// <summary>
        /// The name of a PDO as the variables list and the variable edit dialog show it.
        /// </summary>
        private static string GetGroupName(EcSlavePdo.Pdo pdo)
        {
            if (pdo == null)
            {
                return String.Empty;
            }
            return String.Format("0x{0:X4} {1}", pdo.Index, pdo.Name);
        }

        #endregion

        #region Slave access

        /// <summary>
        /// The slave of this list: the slave itself, the slave of the MDP slot, or for the
        /// master's process image the root slave that stands for the master.
        /// </summary>
        public EcSlave GetSlave()
        {
            if (_SLOT_VM != null)
            {
                return (_SLOT_VM.ParentVm != null) ? _SLOT_VM.ParentVm.Slave : null;
            }
            if (_SLAVE_VM != null)
            {
                return _SLAVE_VM.Slave;
            }
            return (_DEVICE_VM != null && _DEVICE_VM.RootSlaveVm != null) ? _DEVICE_VM.RootSlaveVm.Slave : null;
        }

        /// <summary>
        /// The slave that owns a PDO. In the master's process image the rows come from many
        /// slaves, so the owner is found through the rows.
        /// </summary>
        private EcSlave GetSlaveOfPdo(EcSlavePdo.Pdo pdo)
        {
            if (pdo == null)
            {
                return null;
            }
            if (_SLAVE_VM != null || _SLOT_VM != null)
            {
                return GetSlave();
            }
            foreach (VariableViewModel variable in n_variables)
            {
                if (variable.Pdo == pdo && variable.ProcessVariable != null && variable.ProcessVariable.Parent != null)
                {
                    return variable.ProcessVariable.Parent.Slave;
                }
            }
            return null;
        }

        private EcEmi GetEmi()
        {
            if (_DEVICE_VM == null || _DEVICE_VM.Device == null)
            {
                return null;
            }
            return _DEVICE_VM.Device.Emi;
        }

        #endregion

        #region Edit checks

        /// <summary>
        /// True if an entry may be moved by <paramref name="direction"/> places in its PDO.
        /// </summary>
        public bool CanMove(EcSlavePdo.Pdo pdo, EcSlavePdo.PdoEntry pdoEntry, int direction)
        {
            if (!CanDelete(pdo, pdoEntry))
            {
                return false;
            }
            EcSlave slave = GetSlaveOfPdo(pdo);
            return slave.PdosData.MovePdoEntry(pdo.PdoEntries.ToList(), pdoEntry, direction, true);
        }

        /// <summary>
        /// True if a variable may be edited through the variable edit dialog (its name and
        /// comment always; its data type and PDO only where CanChangeMapping allows).
        /// </summary>
        public bool CanEdit(EcSlavePdo.Pdo pdo, EcSlavePdo.PdoEntry pdoEntry)
        {
            if (Online || pdo == null || pdoEntry == null)
            {
                return false;
            }
            EcSlave slave = GetSlaveOfPdo(pdo);
            return slave != null && !slave.LinkedCopyLinkSlave;
        }

        /// <summary>
        /// True if the entry may be deleted from its PDO.
        /// </summary>
        public bool CanDelete(EcSlavePdo.Pdo pdo, EcSlavePdo.PdoEntry pdoEntry)
        {
            if (!CanEdit(pdo, pdoEntry))
            {
                return false;
            }
            return CanChangeMapping(GetSlaveOfPdo(pdo), pdo);
        }

        /// <summary>
        /// True if the entries of a PDO may change: a configurable slave and a PDO whose
        /// content is not fixed by the device description.
        /// </summary>
        private static bool CanChangeMapping(EcSlave slave, EcSlavePdo.Pdo pdo)
        {
            if (slave == null || pdo == null || slave.PdosData == null)
            {
                return false;
            }
            if (slave.LinkedCopyLinkSlave || slave.IsSafetySlave)
            {
                return false;
            }
            if (pdo.Fixed)
            {
                return false;
            }
            return slave.IsSupported(EcSlave.EFeature.EPdoConfiguration);
        }

        /// <summary>
        /// The PDOs new variables may go to: assigned PDOs of one direction whose entries may
        /// change (for a slot only those its module brought).
        /// </summary>
        private List<EcSlavePdo.Pdo> GetTargetPdos(EcSlave slave, bool output)
        {
            List<EcSlavePdo.Pdo> result = new List<EcSlavePdo.Pdo>();
            if (slave == null || slave.PdosData == null)
            {
                return result;
            }
            IEnumerable<EcSlavePdo.Pdo> pdos = output ? slave.PdosData.OutputPdos : slave.PdosData.InputPdos;
            foreach (EcSlavePdo.Pdo pdo in pdos)
            {
                if (pdo.Sm == null && pdo.Mandatory != true)
                {
                    continue;
                }
                if (_SLOT_VM != null && pdo.SlotNr != _SLOT_VM.SlotVm.Nr)
                {
                    continue;
                }
                if (CanChangeMapping(slave, pdo))
                {
                    result.Add(pdo);
                }
            }
            return result;
        }

        #endregion

        #region Edit actions

        public void MoveUp(EcSlavePdo.Pdo pdo, EcSlavePdo.PdoEntry pdoEntry)
        {
            Move(pdo, pdoEntry, -1);
        }

        public void MoveDown(EcSlavePdo.Pdo pdo, EcSlavePdo.PdoEntry pdoEntry)
        {
            Move(pdo, pdoEntry, 1);
        }

        private void Move(EcSlavePdo.Pdo pdo, EcSlavePdo.PdoEntry pdoEntry, int direction)
        {
            if (!CanMove(pdo, pdoEntry, direction))
            {
                return;
            }
            EcSlave slave = GetSlaveOfPdo(pdo);
            List<EcSlavePdo.PdoEntry> entries = pdo.PdoEntries.ToList();
            if (!slave.PdosData.MovePdoEntry(entries, pdoEntry, direction, false))
            {
                return;
            }
            GetSelectionHelper(IsOutputPdo(slave, pdo)).LastAction = ListSelectionHelper.ELastAction.EMovedItem;
            WritePdo(slave, pdo, entries);
        }

        /// <summary>
        /// Deletes the PDO entry of a variable after asking the user.
        /// </summary>
        /// <param name="pdo">PDO of the variable</param>
        /// <param name="pdoEntry">Entry to delete</param>
        /// <param name="output">True for an output variable (the list whose selection moves)</param>
        public void Delete(EcSlavePdo.Pdo pdo, EcSlavePdo.PdoEntry pdoEntry, bool output)
        {
            if (!CanDelete(pdo, pdoEntry))
            {
                return;
            }

            MessageBoxResult result = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(
                MainDialogVm, LangMan[(int)EiK.QuestionDeletePdoEntry].Text, EcDefaultSettings.ProductName,
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            EcSlave slave = GetSlaveOfPdo(pdo);
            List<EcSlavePdo.PdoEntry> entries = pdo.PdoEntries.ToList();
            if (!entries.Remove(pdoEntry))
            {
                return;
            }
            GetSelectionHelper(output).LastAction = ListSelectionHelper.ELastAction.EDeletedItem;
            WritePdo(slave, pdo, entries);
        }

        /// <summary>
        /// Edits a variable through the variable edit dialog: name, comment, and where the PDO
        /// may change, its data type and the PDO it belongs to.
        /// </summary>
        public void Edit(VariableViewModel variable)
        {
            if (variable == null || !CanEdit(variable.Pdo, variable.PdoEntry))
            {
                return;
            }

            EcSlavePdo.Pdo pdo = variable.Pdo;
            EcSlave slave = GetSlaveOfPdo(pdo);
            bool canChangeMapping = CanChangeMapping(slave, pdo);

            List<EcSlavePdo.Pdo> targetPdos = canChangeMapping
                ? GetTargetPdos(slave, variable.PdoOutput)
                : new List<EcSlavePdo.Pdo>();
            if (!targetPdos.Contains(pdo))
            {
                targetPdos.Insert(0, pdo);
            }

            VariableEditDialogViewModel dialogVm = new VariableEditDialogViewModel(slave)
            {
                EditMode = true,
                Name = variable.VariableName,
                Comment = variable.Comment,
                ShowComments = ShowVariableComments,
                ShowCreateAsArray = false,
                Groups = targetPdos.Select(GetGroupName).ToList()
            };
            dialogVm.SelectGroupByName(GetGroupName(pdo));
            dialogVm.SelectDataTypeByName(variable.Datatype);

            ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialogVm);
            if (dialogVm.DialogResult != DialogService.DialogResult.EOk)
            {
                return;
            }

            string name = dialogVm.Name;
            bool renamed = !String.IsNullOrEmpty(name) && name != variable.VariableName;
            bool hadCustomName = variable.ProcessVariable != null && variable.ProcessVariable.CustomName != null;
            string comment = dialogVm.ShowComments ? (dialogVm.Comment ?? String.Empty) : variable.Comment;

            VariableViewModel row = variable;
            if (canChangeMapping)
            {
                row = ChangeMapping(variable, slave, targetPdos, dialogVm.SelectedDatatype, dialogVm.SelectedGroup) ?? variable;
            }
            // a variable moved to another PDO takes its name and comment along
            bool moved = row.ProcessVariable != variable.ProcessVariable;

            if ((renamed || (moved && hadCustomName)) && !String.IsNullOrEmpty(name) && name != row.VariableName)
            {
                UpdateVariableName(row.ProcessVariable, name, ChangeCompleteVariableName, row);
            }
            if (comment != row.Comment)
            {
                UpdateVariableComment(row.ProcessVariable, comment, row);
            }
        }

        /// <summary>
        /// Applies the data type and PDO chosen in the edit dialog to the entry of a variable.
        /// </summary>
        /// <returns>The row of the variable after the change, or null if nothing changed</returns>
        private VariableViewModel ChangeMapping(VariableViewModel variable, EcSlave slave, List<EcSlavePdo.Pdo> targetPdos,
                                                EcSlaveCoe.OdDataType datatype, string group)
        {
            EcSlavePdo.Pdo pdo = variable.Pdo;
            EcSlavePdo.PdoEntry pdoEntry = variable.PdoEntry;

            EcSlavePdo.PdoEntry newEntry = pdoEntry;
            if (datatype != null && datatype.Name != pdoEntry.Datatype)
            {
                newEntry = pdoEntry.Clone();
                newEntry.Datatype = datatype.Name;
                newEntry.BitLen = datatype.BitSize;
            }

            EcSlavePdo.Pdo targetPdo = targetPdos.FirstOrDefault(p => GetGroupName(p) == group) ?? pdo;

            if (targetPdo == pdo)
            {
                if (newEntry == pdoEntry)
                {
                    return null;
                }
                List<EcSlavePdo.PdoEntry> entries = pdo.PdoEntries.ToList();
                int index = entries.IndexOf(pdoEntry);
                if (index < 0)
                {
                    return null;
                }
                entries[index] = newEntry;
                GetSelectionHelper(variable.PdoOutput).LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
                WritePdo(slave, pdo, entries);
            }
            else
            {
                // the variable moves to another PDO of the same direction: its name and comment
                // belong to its place in the old PDO, so they are cleared there and set again
                // on the new row by the caller
                EcSlaveVariables.Variable processVariable = variable.ProcessVariable;
                if (processVariable != null && processVariable.Parent != null)
                {
                    processVariable.Parent.WriteName(processVariable, null, false, true);
                    processVariable.Parent.WriteComment(processVariable, null);
                }

                List<EcSlavePdo.PdoEntry> sourceEntries = pdo.PdoEntries.ToList();
                sourceEntries.Remove(pdoEntry);
                List<EcSlavePdo.PdoEntry> targetEntries = targetPdo.PdoEntries.ToList();
                targetEntries.Add(newEntry);

                GetSelectionHelper(variable.PdoOutput).LastAction = ListSelectionHelper.ELastAction.EAddedItem;
                if (!WritePdo(slave, pdo, sourceEntries, false))
                {
                    return null;
                }
                WritePdo(slave, targetPdo, targetEntries);
            }

            return n_variables.FirstOrDefault(v => v.PdoEntry == newEntry);
        }

        /// <summary>
        /// Adds variables to a PDO of the direction selected last, through the variable edit
        /// dialog: one entry, several entries of one type, or one array entry.
        /// </summary>
        private void Add()
        {
            if (!CanAdd)
            {
                return;
            }

            bool output = n_isOutputDirection;
            EcSlave slave = GetSlave();
            List<EcSlavePdo.Pdo> targetPdos = GetTargetPdos(slave, output);

            VariableEditDialogViewModel dialogVm = new VariableEditDialogViewModel(slave)
            {
                EditMode = false,
                Name = output ? "Output" : "Input",
                Comment = String.Empty,
                ShowComments = ShowVariableComments,
                Groups = targetPdos.Select(GetGroupName).ToList()
            };
            VariableViewModel selected = SelectedVariable;
            if (selected != null)
            {
                dialogVm.SelectGroupByName(selected.GroupInfo);
            }

            ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialogVm);
            if (dialogVm.DialogResult != DialogService.DialogResult.EOk || dialogVm.SelectedDatatype == null)
            {
                return;
            }

            EcSlavePdo.Pdo pdo = targetPdos.FirstOrDefault(p => GetGroupName(p) == dialogVm.SelectedGroup);
            if (pdo == null)
            {
                return;
            }

            List<EcSlavePdo.PdoEntry> entries = pdo.PdoEntries.ToList();
            EcSlaveCoe.OdDataType datatype = dialogVm.SelectedDatatype;
            uint count = Math.Max(1u, dialogVm.Count);
            string name = String.IsNullOrEmpty(dialogVm.Name) ? (output ? "Output" : "Input") : dialogVm.Name;

            uint index;
            uint subindex;
            GetNextEntryAddress(pdo, entries, output, out index, out subindex);

            if (dialogVm.HandleAsArray && count > 1)
            {
                entries.Add(new EcSlavePdo.PdoEntry
                {
                    Name = name,
                    Index = index,
                    Subindex = subindex,
                    BitLen = datatype.BitSize * count,
                    Datatype = String.Format("ARRAY [0..{0}] OF {1}", count - 1, datatype.Name),
                    Comment = dialogVm.Comment
                });
            }
            else
            {
                for (uint n = 0; n < count; ++n)
                {
                    entries.Add(new EcSlavePdo.PdoEntry
                    {
                        Name = (count > 1) ? String.Format("{0}_{1}", name, n + 1) : name,
                        Index = index,
                        Subindex = subindex + n,
                        BitLen = datatype.BitSize,
                        Datatype = datatype.Name,
                        Comment = dialogVm.Comment
                    });
                }
            }

            GetSelectionHelper(output).LastAction = ListSelectionHelper.ELastAction.EAddedItem;
            WritePdo(slave, pdo, entries);
        }

        /// <summary>
        /// Object index and first subindex for new entries of a PDO: behind its last entry, or for
        /// an empty PDO the process data object of the PDO (0x1600+n -> 0x7000+16n,
        /// 0x1A00+n -> 0x6000+16n), subindex 1.
        /// </summary>
        private static void GetNextEntryAddress(EcSlavePdo.Pdo pdo, List<EcSlavePdo.PdoEntry> entries, bool output,
                                                out uint index, out uint subindex)
        {
            EcSlavePdo.PdoEntry last = entries.LastOrDefault(e => e.Index != 0);
            if (last != null)
            {
                index = last.Index;
                subindex = (last.Subindex ?? 0) + 1;
                return;
            }
            index = (output ? 0x7000u : 0x6000u) + ((pdo.Index & 0xFFu) * 0x10u);
            subindex = 1;
        }

        /// <summary>
        /// Writes new entries of a PDO to the slave and rebuilds the list.
        /// </summary>
        private bool WritePdo(EcSlave slave, EcSlavePdo.Pdo pdo, List<EcSlavePdo.PdoEntry> entries, bool update = true)
        {
            List<uint> excluded = (pdo.Excluded != null) ? pdo.Excluded.ToList() : new List<uint>();
            bool written = slave.PdosData.Write(pdo, excluded, entries, false);
            if (!written && _DEVICE_VM.Logger != null)
            {
                _DEVICE_VM.Logger.LogError(String.Format("{0}: PDO 0x{1:X4} could not be written.", slave.Name, pdo.Index));
            }
            if (update || !written)
            {
                Update();
            }
            return written;
        }

        private static bool IsOutputPdo(EcSlave slave, EcSlavePdo.Pdo pdo)
        {
            return slave.PdosData.OutputPdos.Contains(pdo);
        }

        private ListSelectionHelper GetSelectionHelper(bool output)
        {
            return output ? _OUTPUT_SELECTION_HELPER : _INPUT_SELECTION_HELPER;
        }

        /// <summary>
        /// Renames a variable in the engine and shows the name the engine keeps.
        /// </summary>
        /// <param name="processVariable">Variable to rename</param>
        /// <param name="name">New name</param>
        /// <param name="completeName">True if the name replaces the path as well</param>
        /// <param name="variable">Row of the variable</param>
        public void UpdateVariableName(EcSlaveVariables.Variable processVariable, string name, bool completeName, VariableViewModel variable)
        {
            if (processVariable == null || processVariable.Parent == null)
            {
                return;
            }
            processVariable.Parent.WriteName(processVariable, name, completeName, false);

            if (variable != null)
            {
                variable.VariablePath = processVariable.Path ?? String.Empty;
                variable.VariableName = (completeName ? processVariable.FullName : processVariable.Name) ?? String.Empty;
            }
        }

        /// <summary>
        /// Changes the comment of a variable in the engine.
        /// </summary>
        public void UpdateVariableComment(EcSlaveVariables.Variable processVariable, string comment, VariableViewModel variable)
        {
            if (processVariable == null || processVariable.Parent == null)
            {
                return;
            }
            processVariable.Parent.WriteComment(processVariable, comment);

            if (variable != null)
            {
                variable.Comment = processVariable.Comment ?? String.Empty;
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Exports the rows (inputs, then outputs) through the export formats.
        /// </summary>
        /// <param name="fileName">Target file, or null to ask</param>
        /// <param name="formatName">Format key (IVariableExportFormat.GetFormatType), or null to ask</param>
        public void Export(string fileName, string formatName)
        {
            if (!CanExport)
            {
                return;
            }
            IVariableExportFormatElem[] elems = n_variables
                .Select(v => (IVariableExportFormatElem)new VariablesPdoListViewModelExportElem(v))
                .ToArray();
            ExportVariablesDialogViewModel.Show(MainDialogVm, elems, fileName, formatName);
        }

        #endregion
    }
}
