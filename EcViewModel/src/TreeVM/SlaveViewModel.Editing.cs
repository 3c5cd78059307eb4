using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using EcCore;
using EcResources.Language;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Slave edit commands (append, insert, cut, copy, paste, remove), the parameter index mapping
    /// dialog and the context menus of the slave node.
    /// </summary>
    public partial class SlaveViewModel
    {
        #region Fields

        private readonly MenuItemViewModel _CFG_CONTEXT_MENU = new MenuItemViewModel();
        private readonly MenuItemViewModel _DIAG_CONTEXT_MENU = new MenuItemViewModel();

        private RelayCommand n_appendCommand;
        private RelayCommand n_insertCommand;
        private RelayCommand n_cutCommand;
        private RelayCommand n_copyCommand;
        private RelayCommand n_copyEbusCommand;
        private RelayCommand n_pasteAppendCommand;
        private RelayCommand n_pasteInsertBeforeCommand;
        private RelayCommand n_removeCommand;
        private RelayCommand n_parameterIndexMappingCommand;

        #endregion

        #region Commands

        public ICommand AppendCommand
        {
            get
            {
                return n_appendCommand ?? (n_appendCommand = new RelayCommand((param) => this.Append(),
                                      (param) => this.CanAppend));
            }
        }

        public ICommand InsertCommand
        {
            get
            {
                return n_insertCommand ?? (n_insertCommand = new RelayCommand((param) => this.Insert(),
                                      (param) => this.CanInsert));
            }
        }

        public ICommand CutCommand
        {
            get
            {
                return n_cutCommand ?? (n_cutCommand = new RelayCommand((param) => this.Cut(),
                                      (param) => this.CanCut));
            }
        }

        public ICommand CopyCommand
        {
            get
            {
                return n_copyCommand ?? (n_copyCommand = new RelayCommand((param) => this.CopySingle(),
                                      (param) => this.CanCopySingle));
            }
        }

        public ICommand CopyEbusCommand
        {
            get
            {
                return n_copyEbusCommand ?? (n_copyEbusCommand = new RelayCommand((param) => this.CopyEbus(),
                                      (param) => this.CanCopyEbus));
            }
        }

        public ICommand PasteAppendCommand
        {
            get
            {
                return n_pasteAppendCommand ?? (n_pasteAppendCommand = new RelayCommand((param) => this.PasteAppend(),
                                      (param) => this.CanPasteAppend));
            }
        }

        public ICommand PasteInsertBeforeCommand
        {
            get
            {
                return n_pasteInsertBeforeCommand ?? (n_pasteInsertBeforeCommand = new RelayCommand((param) => this.PasteInsertBefore(),
                                      (param) => this.CanPasteInsertBefore));
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                return n_removeCommand ?? (n_removeCommand = new RelayCommand((param) => this.Remove(),
                                      (param) => this.CanRemove));
            }
        }

        public ICommand ParameterIndexMappingCommand
        {
            get
            {
                return n_parameterIndexMappingCommand ?? (n_parameterIndexMappingCommand = new RelayCommand((param) => this.ShowParameterIndexMapping(),
                                      (param) => this.CanShowParameterIndexMapping));
            }
        }

        #endregion

        #region Slave Editing

        /// <summary>
        /// Slaves are only edited in configuration mode.
        /// </summary>
        private bool IsEditable
        {
            get
            {
                if (isDisposing || Slave == null || DeviceVm == null || MainDialogVm == null)
                    return false;

                return MainDialogVm.CurrOpMode == OperationMode.EConfig;
            }
        }

        #region Append

        public bool CanAppend
        {
            get
            {
                return IsEditable && GetAppendTarget() != null;
            }
        }

        /// <summary>
        /// Appends slaves chosen from the ESI catalogue at a free output port of this slave.
        /// </summary>
        public void Append()
        {
            if (!CanAppend)
                return;

            EcSlave target = GetAppendTarget();

            List<EcSlave> newSlaves;
            EcSlave.SlavePort port;
            if (!SelectNewSlaves(target, SlaveSelectDialogViewModel.EMode.ESlaveSelectAppend, out newSlaves, out port))
                return;

            ApplyStructureChange(() =>
                {
                    target.InsertAfterSlaves(newSlaves, port.Name);
                    return true;
                }, newSlaves[0], true);
        }

        /// <summary>
        /// Gets the slave behind which new slaves are appended: this slave if it has a free output
        /// port. The root slave stands for the device's "Append Slave": when the master's port is
        /// taken, the slaves go behind the last slave of the bus that has a free port.
        /// </summary>
        internal EcSlave GetAppendTarget()
        {
            if (Slave == null)
                return null;

            if (HasFreeOutputPort(Slave))
                return Slave;

            if (!IsRootSlave || Slave.Device == null)
                return null;

            EcSlave last = null;
            foreach (EcSlave slave in Slave.Device.Slaves)
            {
                if (HasFreeOutputPort(slave))
                    last = slave;
            }

            return last;
        }

        private static bool HasFreeOutputPort(EcSlave slave)
        {
            return slave.Ports.Any(port => port.IsOutput && port.ConnectedSlave == null &&
                port.Type != EcSlave.SlavePort.PortType.MDP);
        }

        #endregion

        #region Insert

        public bool CanInsert
        {
            get
            {
                if (!IsEditable)
                    return false;

                return Slave.Ports.Any(port => port.IsOutput && port.Type != EcSlave.SlavePort.PortType.MDP);
            }
        }

        /// <summary>
        /// Inserts slaves chosen from the ESI catalogue behind an output port of this slave, in
        /// front of the slave connected there.
        /// </summary>
        public void Insert()
        {
            if (!CanInsert)
                return;

            EcSlave target = Slave;

            List<EcSlave> newSlaves;
            EcSlave.SlavePort port;
            if (!SelectNewSlaves(target, SlaveSelectDialogViewModel.EMode.ESlaveSelectInsert, out newSlaves, out port))
                return;

            ApplyStructureChange(() =>
                {
                    target.InsertAfterSlaves(newSlaves, port.Name);
                    return true;
                }, newSlaves[0], true);
        }

        /// <summary>
        /// Shows the slave selection dialog for the given slave and creates the chosen slaves.
        /// </summary>
        /// <returns>False if the dialog was cancelled or nothing can be added.</returns>
        private bool SelectNewSlaves(EcSlave target, SlaveSelectDialogViewModel.EMode mode,
            out List<EcSlave> newSlaves, out EcSlave.SlavePort port)
        {
            newSlaves = null;
            port = null;

            var dialogVm = new SlaveSelectDialogViewModel(MainDialogVm.AppInstance.EniEngine)
            {
                Mode = mode,
                Slave = target
            };

            try
            {
                if (!dialogVm.Init())
                    return false;

                ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialogVm);

                if (dialogVm.DialogResult != DialogResult.EOk || dialogVm.SelectedOutputPort == null)
                    return false;

                port = dialogVm.SelectedOutputPort.Port;
                newSlaves = dialogVm.GetSelectedSlaves();
            }
            finally
            {
                dialogVm.Dispose();
            }

            if (port == null || newSlaves == null || newSlaves.Count == 0)
                return false;

            return DeviceVm.CheckMaxSlaveCount(newSlaves.Count);
        }

        #endregion

        #region Cut

        public bool CanCut
        {
            get
            {
                return IsEditable && !IsRootSlave;
            }
        }

        /// <summary>
        /// Puts this slave on the clipboard to be moved by the next paste. The node is shown grey
        /// until then.
        /// </summary>
        public void Cut()
        {
            if (!CanCut)
                return;

            EcClipboard.SetSlaves(MainDialogVm, this, new List<EcSlave> { Slave }, EcClipboard.EOperation.ECut);

            TextColor = Brushes.LightGray;
            MainDialogVm.UpdateDeviceContextMenu();
        }

        #endregion

        #region Copy

        public bool CanCopySingle
        {
            get
            {
                return IsEditable && !IsRootSlave;
            }
        }

        /// <summary>
        /// Puts a copy of this slave, with its configuration, on the clipboard.
        /// </summary>
        public void CopySingle()
        {
            if (!CanCopySingle)
                return;

            EcClipboard.SetSlaves(MainDialogVm, this, new List<EcSlave> { Slave }, EcClipboard.EOperation.ECopy);

            MainDialogVm.UpdateDeviceContextMenu();
        }

        public bool CanCopyEbus
        {
            get
            {
                return CanCopySingle && GetEbusSlaves().Count > 1;
            }
        }

        /// <summary>
        /// Puts a copy of this slave and of the slaves connected behind it over E-Bus on the
        /// clipboard.
        /// </summary>
        public void CopyEbus()
        {
            if (!CanCopyEbus)
                return;

            EcClipboard.SetSlaves(MainDialogVm, this, GetEbusSlaves(), EcClipboard.EOperation.ECopy);

            MainDialogVm.UpdateDeviceContextMenu();
        }

        /// <summary>
        /// Collects this slave and the slaves that follow it over E-Bus, in bus order.
        /// </summary>
        private List<EcSlave> GetEbusSlaves()
        {
            var result = new List<EcSlave>();
            if (Slave != null)
                CollectEbusSlaves(Slave, result);
            return result;
        }

        private static void CollectEbusSlaves(EcSlave slave, List<EcSlave> result)
        {
            result.Add(slave);

            foreach (EcSlave.SlavePort port in slave.Ports)
            {
                if (!port.IsOutput || port.ConnectedSlave == null || result.Contains(port.ConnectedSlave))
                    continue;

                if (port.ConnectedSlave.IsInputPortTypeEbus())
                    CollectEbusSlaves(port.ConnectedSlave, result);
            }
        }

        #endregion

        #region Paste

        public bool CanPasteAppend
        {
            get
            {
                return IsEditable && EcClipboard.Execute(this, EcClipboard.EPasteMode.EAppend, true);
            }
        }

        /// <summary>
        /// Connects the slaves of the clipboard behind this slave: cut slaves are moved, copied
        /// slaves are added as new slaves with the copied configuration.
        /// </summary>
        public void PasteAppend()
        {
            if (!CanPasteAppend)
                return;

            EcClipboard.Execute(this, EcClipboard.EPasteMode.EAppend, false);
        }

        public bool CanPasteInsertBefore
        {
            get
            {
                return IsEditable && !IsRootSlave &&
                    EcClipboard.Execute(this, EcClipboard.EPasteMode.EInsertBefore, true);
            }
        }

        /// <summary>
        /// Connects the slaves of the clipboard in front of this slave.
        /// </summary>
        public void PasteInsertBefore()
        {
            if (!CanPasteInsertBefore)
                return;

            EcClipboard.Execute(this, EcClipboard.EPasteMode.EInsertBefore, false);
        }

        #endregion

        #region Remove

        public bool CanRemove
        {
            get
            {
                return IsEditable && !IsRootSlave;
            }
        }

        /// <summary>
        /// Removes the slave after asking with the delete dialog.
        /// </summary>
        public void Remove()
        {
            Remove(false);
        }

        /// <summary>
        /// Removes the slave. The delete dialog lists the slave and the slaves shown under it:
        /// Yes removes all of them, No only this slave (the others close up; with no slaves under
        /// it, No keeps the slave), Cancel nothing.
        /// </summary>
        /// <param name="silent">True removes the slave and the slaves under it without asking and
        /// leaves the tree update to the caller (used when the whole configuration is replaced).</param>
        public void Remove(bool silent)
        {
            if (isDisposing || Slave == null || IsRootSlave)
                return;

            List<SlaveViewModel> subtree = GetSubtree();

            if (silent)
            {
                RemoveSlaves(subtree);

                foreach (SlaveViewModel slaveVm in subtree)
                    slaveVm.Dispose();

                return;
            }

            if (!CanRemove)
                return;

            List<SlaveViewModel> toRemove;
            var dialogVm = new DeleteDialogViewModel(DeviceVm)
            {
                SourceSlaveNodes = subtree.Select(slaveVm => slaveVm.Slave).ToList()
            };

            try
            {
                ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialogVm);

                switch (dialogVm.DialogResult)
                {
                    case DialogResult.EYes:
                        toRemove = subtree;
                        break;

                    case DialogResult.ENo:
                        if (subtree.Count <= 1)
                            return;
                        toRemove = new List<SlaveViewModel> { this };
                        break;

                    default:
                        return;
                }
            }
            finally
            {
                foreach (DeleteItemViewModel item in dialogVm.RemoveSlavesModelCollection)
                    item.Dispose();

                dialogVm.Dispose();
            }

            // Afterwards the node above the removed slave is selected.
            var parentSlaveVm = Parent as SlaveViewModel;
            EcSlave parentSlave = (parentSlaveVm != null) ? parentSlaveVm.Slave : null;
            DeviceViewModel deviceVm = DeviceVm;
            MainDialogViewModel mainVm = MainDialogVm;

            ApplyStructureChange(() => RemoveSlaves(toRemove), parentSlave, false);

            if (parentSlave == null || deviceVm.FindViewModel(parentSlave) == null)
                mainVm.SelectedTreeNode = deviceVm;
        }

        /// <summary>
        /// Removes the slaves of the given nodes from the device, the deepest first.
        /// </summary>
        private static bool RemoveSlaves(List<SlaveViewModel> slaveVms)
        {
            bool result = true;

            for (int i = slaveVms.Count - 1; i >= 0; i--)
            {
                EcSlave slave = slaveVms[i].Slave;
                if (slave == null || slave.Device == null)
                    continue;

                if (!slave.Device.RemoveSlave(slave))
                    result = false;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Changes the bus structure, rebuilds the device's tree and disposes the nodes of slaves
        /// that are no longer in it.
        /// </summary>
        /// <param name="change">The change of the engine data; false if it failed.</param>
        /// <param name="select">The slave to select afterwards, or null.</param>
        /// <param name="newSlaves">True if the change adds new slaves (they get free axis numbers).</param>
        private bool ApplyStructureChange(Func<bool> change, EcSlave select, bool newSlaves)
        {
            DeviceViewModel deviceVm = DeviceVm;
            MainDialogViewModel mainVm = MainDialogVm;
            if (deviceVm == null || mainVm == null)
                return false;

            List<SlaveViewModel> before = deviceVm.GetViewModelMapping().Values.ToList();

            // New top-level slaves get free axis numbers while the device rebuilds its tree. The
            // free numbers come from the list of used axes (UsedAxisList); without it there is none
            // to give. The device clears the flag when it has rebuilt the tree.
            mainVm.IsDuringCreateNewSlave = newSlaves && mainVm.UsedAxisList != null;

            Mouse.OverrideCursor = Cursors.Wait;
            bool result;
            try
            {
                result = change();
                deviceVm.UpdateChildren();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            var after = new HashSet<SlaveViewModel>(deviceVm.GetViewModelMapping().Values);
            foreach (SlaveViewModel slaveVm in before)
            {
                if (!after.Contains(slaveVm))
                    slaveVm.Dispose();
            }

            mainVm.CanSavePropertyChanged();
            mainVm.CallTreeViewUpdated();

            if (select != null)
            {
                SlaveViewModel selectVm = deviceVm.FindViewModel(select);
                if (selectVm != null)
                    mainVm.SelectedTreeNode = selectVm;
            }

            return result;
        }

        #endregion

        #region Parameter Index Mapping

        public bool CanShowParameterIndexMapping
        {
            get
            {
                return IsEditable && !IsRootSlave && AxisNo > 0;
            }
        }

        /// <summary>
        /// Shows the parameter index mapping dialog of the slave's axes. The dialog writes the
        /// list back to ParameterIndexMappingList when it is closed with OK.
        /// </summary>
        public void ShowParameterIndexMapping()
        {
            if (!CanShowParameterIndexMapping)
                return;

            SettingPimDialogViewModel dialogVm = SettingPimDialogViewModel.Create(this);
            ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialogVm);
            dialogVm.Dispose();
        }

        #endregion

        #region ContextMenu

        private void BuildContextMenu()
        {
            BuildCfgModeContextMenu();
            BuildDiagModeContextMenu();
        }

        private void BuildCfgModeContextMenu()
        {
            var entries = _CFG_CONTEXT_MENU.MenuItems;

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Append Slave",
                LanguageId = 201,
                MenuIconFromRessources = "append.png",
                Command = AppendCommand
            });

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Insert Slave",
                LanguageId = 202,
                MenuIconFromRessources = "insert.png",
                Command = InsertCommand
            });

            entries.Add(MenuItemViewModel.Separator);

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Cut Slave",
                InputGestureText = "Ctrl+X",
                MenuIconFromRessources = "cut.png",
                Command = CutCommand
            });

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Copy Slave",
                InputGestureText = "Ctrl+C",
                MenuIconFromRessources = "copy.png",
                Command = CopyCommand
            });

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Copy Slave with E-Bus Slaves",
                MenuIconFromRessources = "copy.png",
                Command = CopyEbusCommand
            });

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Paste Append Slave",
                LanguageId = 215,
                InputGestureText = "Ctrl+V",
                MenuIconFromRessources = "new.png",
                Command = PasteAppendCommand
            });

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Paste Insert Slave",
                LanguageId = LanguageId.L_CONTEXTMENU_PASTE_INSERT,
                MenuIconFromRessources = "paste.png",
                Command = PasteInsertBeforeCommand
            });

            entries.Add(MenuItemViewModel.Separator);

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Remove Slave",
                InputGestureText = "Del",
                MenuIconFromRessources = "remove.png",
                Command = RemoveCommand
            });

            entries.Add(MenuItemViewModel.Separator);

            entries.Add(new MenuItemViewModel
            {
                FallbackText = "Parameter Index Mapping...",
                Command = ParameterIndexMappingCommand
            });

            if (MainDialogVm != null)
            {
                MainDialogVm.PluginManager.UpdateMenu(
                    EcViewPlugin.EcViewPluginBase.EMenuType.EConfigSlave, _CFG_CONTEXT_MENU);
            }
        }

        private void BuildDiagModeContextMenu()
        {
            if (MainDialogVm != null)
            {
                MainDialogVm.PluginManager.UpdateMenu(
                    EcViewPlugin.EcViewPluginBase.EMenuType.EDiagSlave, _DIAG_CONTEXT_MENU);
            }
        }

        #endregion
    }
}
