/*
 * Presents one slave's input and output PDOs as two trees of view models and lets the user add,
 * edit, delete, reorder, import and assign them. Update reads _SLAVE.PdosData, builds fresh PDO
 * and entry view models through UpdatePdoList, and lets each TreeSelectionHelper decide whether
 * the new list replaces the shown one and which item stays selected; it then recomputes byte
 * totals. The commands change PdosData first and then refresh. n_isOutputDirection is set by
 * whichever selection setter last changed a value, and it decides which list SelectedPdo and the
 * edit dialog work on. PDO view models write assignment changes back through their Parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using EcCore;
using EcEni;
using EcViewModel.TreeVM;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Configuration PDO view model
    /// </summary>
    public class CfgPdoViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor; used for expert mode, PDO mapping flags, admin mode, the
        /// active-view test and dialog ownership.
        /// </summary>
        private readonly MainDialogViewModel _MAIN_DIALOG_VM;
        private readonly DeviceViewModel _DEVICE_VM;
        /// <summary>
        /// The slave whose PdosData is shown and changed; the Can* getters test it for null, but
        /// Update and the command methods use it without a check.
        /// </summary>
        private readonly EcSlave _SLAVE;

        /// <summary>
        /// True when the lists need rebuilding but the view was not active; starts true so the
        /// first activation fills InputPdos and OutputPdos, which stay null until then.
        /// </summary>
        private Boolean n_isRefreshPending;

        /// <summary>
        /// Each command is created on first read of its property and reused afterwards; the Can*
        /// getters run whenever the UI re-queries the command.
        /// </summary>
        private ICommand n_addCommand;
        private ICommand n_editCommand;
        private ICommand n_deleteCommand;
        private ICommand n_moveUpCommand;
        private ICommand n_moveDownCommand;
        private ICommand n_importCommand;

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

        public ICommand EditCommand
        {
            get
            {
                return n_editCommand
                    ?? (n_editCommand = new RelayCommand(
                        param => Edit(),
                        param => CanEdit));
            }
        }
              
        public ICommand DeleteCommand
        {
            get
            {
                return n_deleteCommand
                    ?? (n_deleteCommand = new RelayCommand(
                        param => Delete(),
                        param => CanDelete));
            }
        }

        public ICommand MoveUpCommand
        {
            get
            {
                return n_moveUpCommand
                    ?? (n_moveUpCommand = new RelayCommand(
                        param => MoveUp(),
                        param => CanMoveUp));
            }
        }

        public ICommand MoveDownCommand
        {
            get
            {
                return n_moveDownCommand
                    ?? (n_moveDownCommand = new RelayCommand(
                        param => MoveDown(),
                        param => CanMoveDown));
            }
        }

        public ICommand ImportCommand
        {
            get
            {
                return n_importCommand
                    ?? (n_importCommand = new RelayCommand(
                        param => Import(),
                        param => CanImport));
            }
        }

        public TreeSelectionHelper SelectionHelperInputPdos { get; private set; }

        /// <summary>
        /// Input PDOs
        /// </summary>
        private ObservableCollection<CfgPdoViewModelPdoVm> n_inputPdos;
        public ObservableCollection<CfgPdoViewModelPdoVm> InputPdos
        {
            get
            {
                return n_inputPdos;
            }
            set
            {
                if (n_inputPdos != value)
                {
                    n_inputPdos = value;
                    OnPropertyChanged("InputPdos");
                }
            }
        }

        private Object n_selectedInputItem;
        /// <summary>
        /// Selected input item
        /// </summary>
        public Object SelectedInputItem
        {
            get
            {
                return n_selectedInputItem;
            }
            set
            {
                if (n_selectedInputItem != value)
                {
                    n_selectedInputItem = value;
                    // Choosing anything in the input tree makes the input direction current for
                    // SelectedPdo, CanEdit, Add and the edit dialog.
                    n_isOutputDirection = false;
                    OnPropertyChanged("SelectedInputItem");
                }
            }
        }

        private Boolean n_inputPdosEnabled;

        /// <summary>
        /// Input PDOs enabled
        /// </summary>
        public Boolean InputPdosEnabled
        {
            get
            {
                return n_inputPdosEnabled;
            }
            set
            {
                if (n_inputPdosEnabled != value)
                {
                    n_inputPdosEnabled = value;
                    OnPropertyChanged("InputPdosEnabled");
                }
            }
        }

        public TreeSelectionHelper SelectionHelperOutputPdos { get; private set; }

        /// <summary>
        /// Output PDOs
        /// </summary>
        private ObservableCollection<CfgPdoViewModelPdoVm> n_outputPdos;
        public ObservableCollection<CfgPdoViewModelPdoVm> OutputPdos
        {
            get
            {
                return n_outputPdos;
            }
            set
            {
                if (n_outputPdos != value)
                {
                    n_outputPdos = value;
                    OnPropertyChanged("OutputPdos");
                }
            }
        }

        private Object n_selectedOutputItem;
        /// <summary>
        /// Selected output item
        /// </summary>
        public Object SelectedOutputItem
        {
            get
            {
                return n_selectedOutputItem;
            }
            set
            {
                if (n_selectedOutputItem != value)
                {
                    n_selectedOutputItem = value;
                    // Choosing anything in the output tree makes the output direction current; it
                    // stays so until the input selection changes to a different value.
                    n_isOutputDirection = true;
                    OnPropertyChanged("SelectedOutputItem");
                }
            }
        }

        private Boolean n_outputPdosEnabled;

        /// <summary>
        /// Output PDOs enabled
        /// </summary>
        public Boolean OutputPdosEnabled
        {
            get
            {
                return n_outputPdosEnabled;
            }
            set
            {
                if (n_outputPdosEnabled != value)
                {
                    n_outputPdosEnabled = value;
                    OnPropertyChanged("OutputPdosEnabled");
                }
            }
        }

        //Is output direction
        private Boolean n_isOutputDirection = false;

        /// <summary>
        /// Selected PDO
        /// </summary>
        public CfgPdoViewModelPdoVm SelectedPdo
        {
            get
            {
                // The selection may be a PDO or one of its entries; an entry resolves to its
                // parent PDO, so CanEdit and Delete also work when only an entry is selected.
                var item = (n_isOutputDirection) ?
                    SelectedOutputItem : 
                    SelectedInputItem;
                if (item == null)
                {
                    return null;
                }
                if (item is CfgPdoViewModelPdoVm)
                {
                    return (CfgPdoViewModelPdoVm)item;
                }
                if (item is CfgPdoViewModelPdoEntryVm)
                {
                    return ((CfgPdoViewModelPdoEntryVm)item).Parent;
                }
                return null;
            }
            set
            {
                // The value goes to whichever tree is current, so the direction is not changed by
                // this setter.
                if (n_isOutputDirection)
                {
                    SelectedOutputItem = value;
                }
                else
                {
                    SelectedInputItem = value;
                }
            }
        }

        /// <summary>
        /// Is expert mode on
        /// </summary>
        public Boolean IsExpertModeOn 
        { 
            get 
            { 
                return _MAIN_DIALOG_VM.IsExpertModeOn; 
            } 
        }
        /// <summary>
        /// Is PDO mapping edit on
        /// </summary>
        public Boolean IsPDOMappingEditOn 
        { 
            get 
            { 
                return _MAIN_DIALOG_VM.IsPDOMappingEditOn; 
            } 
            // The value is not stored; assigning anything only raises the notification so bindings
            // re-read the main dialog's flag.
            set
            {
                OnPropertyChanged("IsPDOMappingEditOn");
            }
        }
        /// <summary>
        /// Can add
        /// </summary>
        public Boolean CanAdd
        {
            get 
            {
                if (_SLAVE == null)
                {
                    return false;
                }
                // Linked copy slaves and safety slaves are never editable here, whatever features
                // they report.
                if (_SLAVE.LinkedCopyLinkSlave ||
                    _SLAVE.IsSafetySlave)
                {
                    return false;
                }
                return _SLAVE.IsSupported(EcSlave.EFeature.EPdoConfiguration);
            }
        }
        /// <summary>
        /// Can edit
        /// </summary>
        public Boolean CanEdit 
        {
            get 
            {
                if (_SLAVE == null)
                {
                    return false;
                }
                if (_SLAVE.LinkedCopyLinkSlave ||
                    _SLAVE.IsSafetySlave)
                {
                    return false;
                }
                if (SelectedPdo == null)
                {
                    return false;
                }
                return true;
            } 
        }
        /// <summary>
        /// Can delete
        /// </summary>
        public Boolean CanDelete
        {
            get
            {
                if (_SLAVE == null)
                {
                    return false;
                }
                if (_SLAVE.LinkedCopyLinkSlave ||
                    _SLAVE.IsSafetySlave)
                {
                    return false;
                }
                if (SelectedPdo == null)
                {
                    return false;
                }
                if(!_SLAVE.IsSupported(EcSlave.EFeature.EPdoConfiguration))
                {
                    return false;
                }
                // Mandatory is nullable: true blocks deletion, while false or null allows it.
                return (SelectedPdo.Pdo.Mandatory == true) ? false : true;
            }
        }

        public Boolean CanMoveUp
        {
            get
            {
                if (!CanEdit)
                {
                    return false;
                }
                if (SelectedPdo == null)
                {
                    return false;
                }
                // Asks MovePdo with the last argument true for a step of -1; MoveUp makes the same
                // call with false.
                return _SLAVE.PdosData.MovePdo(SelectedPdo.Pdo, -1, true);
            }
        }

        public Boolean CanMoveDown
        {
            get
            {
                if (!CanEdit)
                {
                    return false;
                }
                if (SelectedPdo == null)
                {
                    return false;
                }
                return _SLAVE.PdosData.MovePdo(SelectedPdo.Pdo, 1, true);
            }
        }

        private Boolean CanImport
        {
            get
            {
                // Admin mode enables import without any slave checks, even when _SLAVE is null.
                if (_MAIN_DIALOG_VM.EnableAdminMode)
                {
                    return true;
                }

                // Otherwise import needs a slave that supports PDO scanning and is neither a
                // safety slave, a linked copy slave nor a complex slave.
                return (_SLAVE != null) &&
                  (_SLAVE.IsSupported(EcSlave.EFeature.EPdoScanning)) &&
                  (!_SLAVE.IsSafetySlave) &&
                  (!_SLAVE.LinkedCopyLinkSlave) &&
                  (!_SLAVE.IsSupported(EcSlave.EFeature.EComplexSlave));
            }
        }

        private String s_totaltxPDOSize;
        public String TotalTxPDOSize
        {
            get
            {
                return s_totaltxPDOSize;
            }
            set
            {
                if (s_totaltxPDOSize != value)
                {
                    s_totaltxPDOSize = value;
                    OnPropertyChanged("TotalTxPDOSize");
                }
            }
        }

        private String s_totalrxPDOSize;
        public String TotalRxPDOSize
        {
            get
            {
                return s_totalrxPDOSize;
            }
            set
            {
                if (s_totalrxPDOSize != value)
                {
                    s_totalrxPDOSize = value;
                    OnPropertyChanged("TotalRxPDOSize");
                }
            }
        }
        
        /// <summary>
        /// Configuration PDO view model constructor
        /// </summary>
        /// <param name="mainDialogVm">Main dialog view model</param>
        /// <param name="deviceVm">Device view model</param>
        /// <param name="slave">Slave</param>
        public CfgPdoViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            // Both helpers keep the tree selection across Update, which replaces whole lists
            // instead of editing them.
            SelectionHelperInputPdos = new TreeSelectionHelper() { SupportUpdateListSelection = true };
            SelectionHelperOutputPdos = new TreeSelectionHelper() { SupportUpdateListSelection = true };
            _MAIN_DIALOG_VM = mainDialogVm;
            _DEVICE_VM = deviceVm;
            _SLAVE = slave;
            // Nothing is built here; the first OnActivation runs Update because of this flag.
            n_isRefreshPending = true;
        }

        /// <summary>
        /// A refresh deferred by OnGenericDeviceNotification runs once, here; the flag is cleared
        /// before Update so it is not repeated.
        /// </summary>
        public override void OnActivation()
        {
            base.OnActivation();

            if (n_isRefreshPending)
            {
                n_isRefreshPending = false;
                Update();
            }
        }

        /// <summary>
        /// An explicit refresh rebuilds at once, whether or not a refresh is pending.
        /// </summary>
        public override void OnRefresh()
        {
            Update();
        }

        /// <summary>
        /// Asks for Yes/No confirmation, then deletes the PDO from the slave model and rebuilds
        /// both lists; a No answer or a failed Delete leaves everything unchanged.
        /// </summary>
        private Boolean Delete()
        {
            if (SelectedPdo == null)
            {
                return false;
            }
            IDialogService dialog_svr =
                ServiceLocator.Resolve<IDialogService>();
            MessageBoxResult result = dialog_svr.ShowMessageBox(_DEVICE_VM.MainDialogVm, LangMan[2910].Text, EcDefaultSettings.ProductName,
                  MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
            {
                return false;
            }

            if (!_SLAVE.PdosData.Delete(SelectedPdo.Pdo))
            {
                return false;
            }
            Update();
            return true;
        }

        /// <summary>
        /// Add
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        private Boolean Add()
        {
            // A blank PDO is filled in by the dialog; the dialog's direction, taken from
            // n_isOutputDirection, decides whether it goes to the output or the input list, so
            // with no selection ever made it goes to the input list.
            EcSlavePdo.Pdo pdo = new EcSlavePdo.Pdo();

            if (CallEditPdoDialog(pdo, false))
            {
                Update();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Edit
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        private Boolean Edit()
        {
            if (SelectedPdo == null)
            {
                return false;
            }
            // Unlike Add, this does not call Update after a successful edit.
            return CallEditPdoDialog(SelectedPdo.Pdo, true);
        }

        private Boolean MoveUp()
        {
            if (SelectedPdo == null)
            {
                return false;
            }
            // The view model is kept because Update replaces both lists; it is then set as the
            // selection again so the moved PDO stays selected in the current direction.
            var pdo = SelectedPdo;

            // Step -1 moves one place toward the start; a false result means the move was refused
            // and nothing is rebuilt.
            if (!_SLAVE.PdosData.MovePdo(SelectedPdo.Pdo, -1, false))
            {
                return false;
            }
            Update();
            SelectedPdo = pdo;
            return true;
        }
        private Boolean MoveDown()
        {
            if (SelectedPdo == null)
            {
                return false;
            }
            var pdo = SelectedPdo;

            // Step +1 moves one place toward the end, with the same refusal handling as MoveUp.
            if (!_SLAVE.PdosData.MovePdo(SelectedPdo.Pdo, 1, false))
            {
                return false;
            }
            Update();
            SelectedPdo = pdo;
            return true;
        }

        /// <summary>
        /// Import
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        private Boolean Import()
        {
            // The scan rebuilds the slave's PDO data; on success the whole GUI is refreshed
            // through the main dialog instead of calling Update here.
            if (!_DEVICE_VM.PdoOrMdpScan(_SLAVE, true))
            {
                return false;
            }
            _MAIN_DIALOG_VM.ForceGuiRefresh();
            return true;
        }

        /// <summary>
        /// On generic device notification
        /// </summary>
        /// <param name="code">Code</param>
        /// <param name="data">Data</param>
        /// <param name="msg">Message</param>
        public override void OnGenericDeviceNotification(NotificationCode code, Object data, String msg)
        {
            // Other notification codes are ignored. When this view is active the lists rebuild at
            // once; otherwise, or when there is no main dialog, the rebuild waits for the next
            // activation.
            if (code == NotificationCode.EPdoUpdated)
            {
                if (_MAIN_DIALOG_VM != null &&
                _MAIN_DIALOG_VM.IsActiveView(this))
                {
                    Update();
                }
                else
                {
                    n_isRefreshPending = true;
                }
            }
        }
        
        /// <summary>
        /// Update
        /// </summary>
        public void Update()
        {
            // Update assumes _SLAVE is not null; device dependencies are verified before the PDO
            // data is read.
            _SLAVE.Device.VerifyUpdateDependencies();
            
            EcSlavePdo slavepdo = _SLAVE.PdosData;

            if (slavepdo == null)
            {
                // Without PDO data the old lists, selections and totals are left as they are.
                return;
            }

            // The input tree is enabled only if the slave has a sync manager of type ESmTypeOut,
            // and the output tree only for ESmTypeIn.
            InputPdosEnabled = _SLAVE.PdosData.SyncManagers.Any(sm => sm.Type == EcSlavePdo.ESyncManagerType.ESmTypeOut);
            OutputPdosEnabled = _SLAVE.PdosData.SyncManagers.Any(sm => sm.Type == EcSlavePdo.ESyncManagerType.ESmTypeIn);

            // The selections are saved before the helpers run, so they can be put back if the
            // rebuild clears both.
            Object ii_item = SelectedInputItem;
            Object oi_item = SelectedOutputItem;
            Boolean selection_handled = false;
            
            var it_pdos = UpdatePdoList(slavepdo.InputPdos);
            // The helper compares the shown list with the new one and returns true when the new
            // list should be shown; the cast throws if the selection is not a
            // TreeSelectionHelper.IItem.
            if (SelectionHelperInputPdos.Update(InputPdos, it_pdos, (TreeSelectionHelper.IItem)SelectedInputItem))
            {
                InputPdos = it_pdos;
                // Only the tree of the current direction takes the helper's selection; the other
                // tree keeps its own value.
                if (!n_isOutputDirection)
                {
                    SelectedInputItem = SelectionHelperInputPdos.SelectedItem;
                    selection_handled = true;
                }
            }

            var ot_pdos = UpdatePdoList(slavepdo.OutputPdos);
            if(SelectionHelperOutputPdos.Update(OutputPdos, ot_pdos, (TreeSelectionHelper.IItem)SelectedOutputItem))
            {
                OutputPdos = ot_pdos;
                if (n_isOutputDirection)
                {
                    SelectedOutputItem = SelectionHelperOutputPdos.SelectedItem;
                    selection_handled = true;
                }
            }

            // When neither helper set a selection and both selections are now null, the saved ones
            // are restored. Restoring the input and then the output makes the output direction
            // current if both were set.
            if (!selection_handled && 
                SelectedInputItem == null &&
                SelectedOutputItem == null)
            {
                if (ii_item != null)
                {
                    SelectedInputItem = ii_item;
                }
                if (oi_item != null)
                {
                    SelectedOutputItem = oi_item;
                }
            }

            // Only assigned PDOs (with a sync manager) or mandatory ones count. Their entry bit
            // lengths are summed as Int64 and shown in whole bytes, so entries of 8, 16 and 1 bits
            // give 25 bits and "3".
            Int64 in_bitlen = slavepdo.InputPdos
                .Where(x => (x.Sm != null) || x.Mandatory == true)
                .Select(y => y.PdoEntries.Sum(z => (Int64)z.BitLen)).Sum();
            // Input PDOs feed the Tx total and output PDOs the Rx total.
            TotalTxPDOSize = (in_bitlen / 8L).ToString();

            Int64 out_bitlen = slavepdo.OutputPdos
                .Where(x => (x.Sm != null) || x.Mandatory == true)
                .Select(y => y.PdoEntries.Sum(z => (Int64)z.BitLen)).Sum();
            TotalRxPDOSize = (out_bitlen / 8L).ToString();

            // Raised again so bindings refresh even when the setters saw the same string and
            // raised nothing.
            OnPropertyChanged("TotalTxPDOSize");
            OnPropertyChanged("TotalRxPDOSize");
        }

        /// <summary>
        /// Update PDO list
        /// </summary>
        /// <param name="pdos">PDOs</param>
        /// <returns>PDOs</returns>
        public ObservableCollection<CfgPdoViewModelPdoVm> UpdatePdoList(
            ReadOnlyCollection<EcSlavePdo.Pdo> pdos)
        {
            // Builds a new tree each time; existing view models are never reused, which is why
            // Update hands both lists to the selection helpers.
            ObservableCollection<CfgPdoViewModelPdoVm> new_pdolist =
                new ObservableCollection<CfgPdoViewModelPdoVm>();
            foreach (var pdo in pdos)
            {
                CfgPdoViewModelPdoVm new_pdo = new CfgPdoViewModelPdoVm
                {
                    Parent = this,
                    Pdo = pdo,
                    Name = pdo.Name
                };
                // Index 0x1A00 gives "0x1A00"; the same string is the PDO's key for list
                // selection.
                new_pdo.HexIndex = "0x" + pdo.Index.ToString("X4");
                // Parent is already set here, so each assigned or mandatory PDO causes a
                // ChangePdoSelection(pdo, true) call while the list is built; false matches the
                // default and calls nothing.
                new_pdo.IsSelected = (pdo.Sm != null || pdo.Mandatory == true);
                // Looked up in the same direction's list only.
                new_pdo.ExcludedBy = GetExcludedByPdo(pdos, pdo.Index);
                foreach (EcSlavePdo.PdoEntry pdo_entry in pdo.PdoEntries)
                {
                    // An entry without a datatype is shown as "---" for name and index; otherwise
                    // index 0x6000 with subindex 1 gives "0x6000:01", and the subindex is printed
                    // in decimal with two digits.
                    CfgPdoViewModelPdoEntryVm new_pdo_entry = new CfgPdoViewModelPdoEntryVm
                    {
                        Parent = new_pdo,
                        PdoEntry = pdo_entry,
                        Name = (pdo_entry.Datatype != null) ? pdo_entry.Name : "---",
                        HexIndex = (pdo_entry.Datatype != null) ?
                                        String.Format("0x{0:X4}:{1:00}", pdo_entry.Index, pdo_entry.Subindex) : "---",
                        BitLen = pdo_entry.BitLen.ToString(),
                    };
                    new_pdo.PdoEntires.Add(new_pdo_entry);
                }
                new_pdolist.Add(new_pdo);
            }
            return new_pdolist;
        }

        /// <summary>
        /// Get excluded by PDO
        /// </summary>
        /// <param name="pdos">PDOs</param>
        /// <param name="index">Index</param>
        /// <returns>Excluded by PDO</returns>
        private UInt32? GetExcludedByPdo(IEnumerable<EcSlavePdo.Pdo> pdos, UInt32 index)
        {
            // Returns the first other PDO that is assigned or mandatory and lists this index as
            // excluded. If 0x1A00 is assigned and excludes 0x1A01, asking for 0x1A01 returns
            // 0x1A00. An excluding PDO that is not assigned is skipped, and null means not
            // excluded.
            foreach (var pdo in pdos)
            {
                if (pdo.Index != index &&
                    (pdo.Sm != null || pdo.Mandatory == true) &&
                    pdo.Excluded.Any(excluded => excluded == index))
                {
                    return pdo.Index;
                }
            }
            return null;
        }

        /// <summary>
        /// Change PDO selection
        /// </summary>
        /// <param name="pdo">PDO</param>
        /// <param name="isSelected">Is selected</param>
        /// <returns>True on success, false otherwise</returns>
        public Boolean ChangePdoSelection(EcSlavePdo.Pdo pdo, Boolean isSelected)
        {
            // Called by a PDO view model when its checkbox changes; the slave model does the
            // assignment and its result is returned.
            return _SLAVE.PdosData.ChangeAssignment(pdo, isSelected);
        }

        /// <summary>
        /// Call edit PDO dialog
        /// </summary>
        /// <param name="pdo">PDO</param>
        /// <param name="editMode">Edit mode for an existing PDO, otherwise a new PDO</param>
        /// <returns>True on success, false otherwise</returns>
        private Boolean CallEditPdoDialog(EcSlavePdo.Pdo pdo, Boolean editMode)
        {
            // The dialog works on a clone, so cancelling leaves the given PDO unchanged. Virtual
            // may be changed only for a new PDO or one with no entries, and the PDO list passed
            // for reference follows the current direction.
            PdoEditDialogViewModel dlg_vm = new PdoEditDialogViewModel(_MAIN_DIALOG_VM, _SLAVE)
            {
                Pdo = pdo.Clone(),
                EditMode = editMode,
                Name = pdo.Name,
                Index = pdo.Index,
                Mandatory = pdo.Mandatory,
                Fixed = pdo.Fixed,
                VirtualEnabled = (!editMode || (pdo.PdoEntries.Count == 0)),
                Virtual = pdo.Virtual,
                PdoList = (n_isOutputDirection) ? _SLAVE.PdosData.OutputPdos : _SLAVE.PdosData.InputPdos,
                Excluded = pdo.Excluded,
                IsOutput = n_isOutputDirection,
                IsTx = !n_isOutputDirection,
                IsRx = n_isOutputDirection
            };
            dlg_vm.Init();
            IDialogService dialog_svr = ServiceLocator.Resolve<IDialogService>();
            dialog_svr.ShowDialog(_MAIN_DIALOG_VM, dlg_vm);
            // Any result other than EOk counts as cancel and nothing is written back.
            if (dlg_vm.DialogResult != DialogResult.EOk)
            {
                return false;
            }
            // Values are copied onto the original object, which is the live selected PDO in edit
            // mode and the blank one for Add.
            pdo.Name = dlg_vm.Name;
            pdo.Index = dlg_vm.Index;
            pdo.Mandatory = dlg_vm.Mandatory;
            pdo.Fixed = dlg_vm.Fixed;
            pdo.Virtual = dlg_vm.Virtual;
            // An empty sync manager choice leaves the PDO unassigned (null); any other text is
            // parsed as a number, and UInt32.Parse throws on text that is not one.
            pdo.Sm = (!String.IsNullOrEmpty(dlg_vm.SelectedSyncManager)) ? 
                (UInt32?)UInt32.Parse(dlg_vm.SelectedSyncManager) : null;
            // Only indices whose boxes were checked in the dialog become the exclusion list.
            var excluded = dlg_vm.Excludes.Where(exclude => exclude.IsChecked).Select(exclude => exclude.Index).ToList();
            if (editMode)
            {
                // Both helpers record an item update, so their next Update handles the changed PDO
                // as an update to an existing item.
                SelectionHelperInputPdos.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
                SelectionHelperOutputPdos.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
                return _SLAVE.PdosData.Write(pdo, excluded, dlg_vm.PdoEntries2, false);
            }
            // A new PDO is added with its entries and exclusions; the direction comes from the
            // dialog's IsRx, which matches n_isOutputDirection.
            return _SLAVE.PdosData.Add(pdo, excluded, dlg_vm.PdoEntries2, dlg_vm.IsRx);
        }

        /// <summary>
        /// Has PDO multiple sync mangers per direction
        /// </summary>
        /// <param name="pdo">PDO</param>
        /// <returns>True if PDO has multiple sync mangers per direction, otherwise false</returns>
        public Boolean HasPdoMultipleSyncMangersPerDirection(EcSlavePdo.Pdo pdo)
        {
            // Used by IsAssignmentAllowed: a PDO placed in more than one sync manager cannot be
            // switched from this view.
            return _SLAVE.PdosData.GetSyncManagersOfPdo(pdo).Count > 1;
        }
    } // class CfgPdoViewModel

    /// <summary>
    /// Tree node for one PDO: holds the model PDO, display strings and its entry nodes. Parent must
    /// be set before IsSelected is changed, because the setter calls Parent.ChangePdoSelection
    /// before raising its notification. The check box is meant to be used only when
    /// IsAssignmentAllowed is true. The list-selection key is HexIndex, and the helpers copy new
    /// values into an existing node through UpdateListSelectionItem.
    /// </summary>
    public class CfgPdoViewModelPdoVm : ViewModelBase, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        /// <summary>
        /// Parent
        /// </summary>
        public CfgPdoViewModel Parent { get; set; }
        /// <summary>
        /// PDO
        /// </summary>
        public EcSlavePdo.Pdo Pdo { get; set; }
        /// <summary>
        /// Name
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Index of the assigned or mandatory PDO that excludes this one, or null; set by
        /// GetExcludedByPdo and shown in NameEx.
        /// </summary>
        public UInt32? ExcludedBy { get; set; }
        /// <summary>
        /// Hex index
        /// </summary>
        public String HexIndex { get; set; }
        /// <summary>
        /// PDO entires
        /// </summary>
        public ObservableCollection<CfgPdoViewModelPdoEntryVm> PdoEntires { get; set; }

        private Boolean n_isSelected;

        /// <summary>
        /// Is Selected
        /// </summary>
        public Boolean IsSelected
        {
            get
            {
                return n_isSelected;
            }
            set
            {
                if (n_isSelected != value)
                {
                    n_isSelected = value;
                    // The model is changed before the UI is told, and the result of
                    // ChangePdoSelection is not checked, so the box shows the new value even if
                    // the change fails.
                    Parent.ChangePdoSelection(Pdo, n_isSelected);
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Get Name ext. containing hex value of index which excludes the pdo
        /// </summary>
        public String NameEx
        {
            get
            {
                if (ExcludedBy != null)
                {
                    // ExcludedBy 0x1A00 on "TxPdo" gives "TxPdo (excluded by 0x1A00)".
                    return string.Format("{0} (excluded by 0x{1})", Name, ExcludedBy.Value.ToString("X4"));
                }

                return Name;
            }
        }

        /// <summary>
        /// The PDO row itself is always enabled; its entry rows follow IsAssignmentAllowed.
        /// </summary>
        public Boolean IsEnabled
        {
            get
            {
                return true;
            }
        }

        public Boolean IsAssignmentAllowed
        {
            get
            {
                // Allowed only when the PDO sits in at most one sync manager, no assigned PDO
                // excludes it, and it is not mandatory; a null Mandatory counts as not mandatory.
                return
                    !Parent.HasPdoMultipleSyncMangersPerDirection(Pdo) && 
                    ExcludedBy == null &&
                    ((Pdo.Mandatory != null) ? !Pdo.Mandatory.Value : true);
            }
        }
    
        /// <summary>
        /// PDO view model constructor
        /// </summary>
        public CfgPdoViewModelPdoVm()
        {
            // Starts empty so UpdatePdoList can add entries straight away.
            PdoEntires = new ObservableCollection<CfgPdoViewModelPdoEntryVm>();
        }

        // EcViewModel.ListSelectionHelper.IItem
        public String ToListSelectionItem()
        {
            return HexIndex;
        }
                        
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            // The helper copies values from the new node into this one; PdoEntires is raised by
            // name, and the empty name then tells bindings that every property may have changed.
            ListSelectionHelper.CopyItemProperties(item, this, null);
            OnPropertyChanged("PdoEntires");
            OnPropertyChanged(string.Empty);
        }

        // EcViewModel.TreeSelectionHelper.IItem
        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            // The entries are the children the tree selection helper searches when it keeps a
            // selection.
            return PdoEntires;
        }
    } // class CfgPdoViewModelPdoVm

    /// <summary>
    /// Leaf tree node for one PDO entry, with display strings built in UpdatePdoList. Its enabled
    /// state and list key both depend on Parent, so it is only usable inside a PDO node.
    /// </summary>
    public class CfgPdoViewModelPdoEntryVm : ViewModelBase, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        /// <summary>
        /// Parent
        /// </summary>
        public CfgPdoViewModelPdoVm Parent { get; set; }

        /// <summary>
        /// PDO entry
        /// </summary>
        public EcSlavePdo.PdoEntry PdoEntry { get; set; }
        /// <summary>
        /// Name
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// Hex index
        /// </summary>
        public String HexIndex { get; set; }
        /// <summary>
        /// Bit length
        /// </summary>
        public String BitLen { get; set; }

        public Boolean IsEnabled
        {
            get
            {
                // An entry without a parent node is shown disabled.
                if (Parent == null)
                {
                    return false;
                }
                return Parent.IsAssignmentAllowed;
            }
        }

        public String ToListSelectionItem()
        {
            // The key joins the parent and entry indices, for example "0x1A00-0x6000:01", so the
            // same entry under different PDOs gets different keys.
            return Parent.HexIndex + "-" + HexIndex;
        }

        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            ListSelectionHelper.CopyItemProperties(item, this, null);
            // The empty property name asks bindings to re-read every property after the copy.
            OnPropertyChanged(String.Empty);
        }

        // EcViewModel.TreeSelectionHelper.IItem
        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            // Entries are leaves, so the tree helper gets null instead of children.
            return null;
        }
    } // class CfgPdoViewModelPdoEntryVm
}
