/*
 * Represents one slot of a modular slave in the device tree. It exposes slot and module details
 * for display and builds a config-mode context menu whose commands assign, append, insert or
 * remove modules through the parent slave's MdpData. Cut, copy and paste go through the nested
 * EcClipboard. EcClipboard writes an XML record to the system clipboard, including a full
 * configuration snapshot. On paste it either moves the module within the same slave (cut) or loads
 * the snapshot into a separate app instance to locate the source slot (copy). Create must be used,
 * because Init builds the Variables child view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;

using EcCore;
using EcCore.Statemachine;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;

using EcResources.Language;

namespace EcViewModel.TreeVM
{
    public class MdpSlotViewModel : TreeViewSubItemViewModel
    {
        /// <summary>
        /// Each command is created on first access by its property and cached in these fields.
        /// </summary>
        RelayCommand n_removeCommand;
        RelayCommand n_assignSlotCommand;
        RelayCommand n_insertCommand;
        RelayCommand n_appendModuleCommand;

        RelayCommand n_cutCommand;
        RelayCommand n_copyCommand;
        RelayCommand n_pasteCommand;
        RelayCommand n_paste2Command;

        /// <summary>
        /// Kept so the CanAppendModule and CanAssignSlot checks can switch these entries'
        /// visibility while they are evaluated.
        /// </summary>
        MenuItemViewModel n_removeMenuItem;
        MenuItemViewModel n_assignMenuItem;
        MenuItemViewModel n_appendMenuItem;
        MenuItemViewModel n_insertMenuItem;

        /// <summary>
        /// Cached custom module name, read from MdpData in the constructor and written back through
        /// the CustomModuleName setter.
        /// </summary>
        string n_customModuleName = null;


        /// <summary>
        /// Separate menu-item sets for config and diagnose mode; OnOperationModeSwitch copies one
        /// set into the visible ContextMenu.
        /// </summary>
        readonly MenuItemViewModel _CFG_CONTEXT_MENU = new MenuItemViewModel();
        readonly MenuItemViewModel _DIAG_CONTEXT_MENU = new MenuItemViewModel();

        /// <summary>
        /// Order matters: ParentVm and SlotVm are set before BuildContextMenu, which reads
        /// ParentVm.Slave. CustomProperties is a helper over the slave's property list, keyed by
        /// this slot's number.
        /// </summary>
        protected MdpSlotViewModel(MdpSlaveViewModel parentVm, EcSlaveMdp.Slot slotVm)
            : base(parentVm)
        {
            ViewModels = new Dictionary<string, ViewModelBase>();
            CustomProperties = EcCustomPropertyList.CreateMdpSlavesHelper(parentVm.Slave.CustomProperties, slotVm.Nr);
            ParentVm = parentVm;
            SlotVm = slotVm;
            BuildContextMenu();
            n_customModuleName = ParentVm.Slave.MdpData.GetCustomModuleNameOfSlot(SlotVm);
        }


        public EcCore.IEcCustomPropertyList CustomProperties { get; private set; }
        public EcCore.EcSlaveMdp.Slot SlotVm { get; private set; }
        public MdpSlaveViewModel ParentVm { get; private set; }

        public string SlaveVendor
        {
            get
            {
                if (ParentVm == null)
                    return String.Empty;

                return ParentVm.SlaveVendor;
            }
        }

        public string SlaveEsi
        {
            get
            {
                if (ParentVm == null)
                    return String.Empty;

                return ParentVm.SlaveEsi;
            }
        }

        public string SlotName
        {
            get
            {
                if (SlotVm == null)
                    return String.Empty;

                // Drops the text up to the first colon plus the character after it; for example,
                // "003: Axis" becomes "Axis".
                string tmpName = SlotVm.Name;
                if (tmpName.IndexOf(':') != -1)
                    return tmpName.Substring(tmpName.IndexOf(':') + 2);

                return tmpName;
            }
        }

        public string SlotNr
        {
            get
            {
                if (SlotVm == null)
                    return String.Empty;

                // Zero-padded to three digits, so slot 7 gives "007".
                return String.Format("{0:000}", SlotVm.Nr);
            }
        }

        public string CustomModuleName
        {
            get
            {
                // Returns empty when no module is assigned or there is no EcSlot, even if a cached
                // name exists.
                if (SlotVm == null || SlotVm.IsModuleAssigned == false)
                    return String.Empty;

                if (SlotVm.EcSlot == null)
                    return String.Empty;

                return n_customModuleName;
            }

            set
            {
                // Unchanged values are ignored. A new name is stored in the slave's MdpData so it
                // becomes part of the configuration, and only then is the change notified.
                if (SlotVm == null || SlotVm.EcSlot == null)
                    return;

                if (n_customModuleName != value)
                {
                    n_customModuleName = value;
                    ParentVm.Slave.MdpData.SetCustomModuleName(SlotVm, value);
                    OnPropertyChanged("CustomModuleName");
                }
            }
        }

        public bool IsCustomModuleNameEnabled
        {
            get
            {
                if (SlotVm == null || SlotVm.IsModuleAssigned == false)
                    return false;

                return true;
            }
        }

        public string ModuleName
        {
            get
            {
                // This property and the three below all return empty if any link in the
                // slot-to-module-type chain is null.
                if (SlotVm == null || SlotVm.ModuleEntry == null || SlotVm.ModuleEntry.EcModuleEntry == null || SlotVm.ModuleEntry.EcModuleEntry.ModuleType == null)
                    return String.Empty;

                return SlotVm.ModuleEntry.EcModuleEntry.ModuleType.Name;
            }
        }

        public string ModuleType
        {
            get
            {

                if (SlotVm == null || SlotVm.ModuleEntry == null || SlotVm.ModuleEntry.EcModuleEntry == null || SlotVm.ModuleEntry.EcModuleEntry.ModuleType == null)
                    return String.Empty;

                return SlotVm.ModuleEntry.EcModuleEntry.ModuleType.Type;
            }
        }

        public string ModuleClass
        {
            get
            {
                if (SlotVm == null || SlotVm.ModuleEntry == null || SlotVm.ModuleEntry.EcModuleEntry == null || SlotVm.ModuleEntry.EcModuleEntry.ModuleType == null)
                    return String.Empty;

                return SlotVm.ModuleEntry.EcModuleEntry.ModuleType.ModuleClass;
            }
        }

        public string ModuleIdent
        {
            get
            {
                if (SlotVm == null || SlotVm.ModuleEntry == null || SlotVm.ModuleEntry.EcModuleEntry == null || SlotVm.ModuleEntry.EcModuleEntry.ModuleType == null)
                    return String.Empty;

                // Shows the ident as 8-digit hex followed by decimal; for example, 4660 gives
                // "0x00001234 (4660)".
                return String.Format("0x{0:X8} ({0})", SlotVm.ModuleEntry.EcModuleEntry.ModuleType.ModuleIdent);

            }
        }

        public Dictionary<string, ViewModelBase> ViewModels { get; private set; }

        public ICommand AppendModuleCommand
        {
            get
            {
                // The can-execute delegates evaluate the CanX properties, and some of those also
                // toggle menu-item visibility each time WPF requeries them.
                return n_appendModuleCommand ??
                      (n_appendModuleCommand = new RelayCommand(param => AppendModule(), param => CanAppendModule));
            }
        }

        public ICommand AssignSlotCommand
        {
            get
            {
                return n_assignSlotCommand ??
                      (n_assignSlotCommand = new RelayCommand(param => AssignSlot(), param => CanAssignSlot));
            }
        }

        public ICommand InsertCommand
        {
            get
            {
                return n_insertCommand ??
                      (n_insertCommand = new RelayCommand(param => Insert(), param => CanInsert));
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                return n_removeCommand ??
                      (n_removeCommand = new RelayCommand(param => Remove(), param => CanRemove));
            }
        }

        public ICommand CutCommand
        {
            get
            {
                return n_cutCommand ??
                      (n_cutCommand = new RelayCommand(param => Cut(), param => CanCut));
            }
        }

        public ICommand CopyCommand
        {
            get
            {
                return n_copyCommand ??
                      (n_copyCommand = new RelayCommand(param => Copy(), param => CanCopy));
            }
        }

        public ICommand PasteCommand
        {
            get
            {
                return n_pasteCommand ??
                      (n_pasteCommand = new RelayCommand(param => Paste(), param => CanPaste));
            }
        }

        public ICommand Paste2Command
        {
            get
            {
                return n_paste2Command ??
                      (n_paste2Command = new RelayCommand(param => Paste2(), param => CanPaste2));
            }
        }


        #region Help Functions
        protected override void Init()
        {
            // Create viewmodels for each channel
            // Process Variables
            ViewModels["Variables"] = new EcViewModel.ItemVM.VariablesPdoListViewModel(ParentVm.DeviceVm, null, this);

            base.Init();
        }

        /// <summary>
        /// Disposes the child view models and then releases CustomProperties, ParentVm and SlotVm,
        /// so members that dereference them must not be used afterwards.
        /// </summary>
        protected override void OnDispose()
        {
            // Cleanup items
            foreach (var itemVm in ViewModels)
                itemVm.Value.Dispose();
            ViewModels.Clear();
            CustomProperties = null;

            ParentVm = null;
            SlotVm = null;
            base.OnDispose();
        }

        public static MdpSlotViewModel Create(MdpSlaveViewModel parentVm, EcSlaveMdp.Slot slotVm)
        {
            MdpSlotViewModel vm = new MdpSlotViewModel(parentVm, slotVm);
            vm.Init();
            return vm;
        }

        public void NotifyGenericDeviceNotification(NotificationCode code, object data, string[] msgs)
        {
            // Forwards the notification unchanged to every child view model in ViewModels.
            foreach (var itemVm in ViewModels)
                itemVm.Value.OnGenericDeviceNotification(code, data, msgs);
        }

        #endregion Help Functions

        /// <summary>
        /// An empty slot shows its name plus " [--]" in dark gray with the default image and keeps
        /// its current ImageData. An assigned slot shows "NNN: custom name [entry name]" in black
        /// with the slot and module images; for example, slot 2 with custom name "Axis" and entry
        /// "IO8" gives "002: Axis [IO8]".
        /// </summary>
        public void Update()
        {
            // update main element
            string slotName = SlotVm.Name;
            BitmapImage tmpImg = TreeViewItemViewModel.DEFAULT_IMG;
            Brush fontColor = Brushes.DarkGray;
            byte[] ecatIcon = ImageData;

            if (SlotVm.IsModuleAssigned)
            {
                slotName = String.Format("{0:D3}: {1} [{2}]", SlotVm.Nr, ParentVm.MdpData.GetCustomModuleNameOfSlot(SlotVm), SlotVm.ModuleEntry.Name);
                tmpImg = EcViewModel.ItemVM.CfgMdpViewModel.LoadSlotImage(SlotVm);
                fontColor = Brushes.Black;
                ecatIcon = SlotVm.ModuleEntry.ImageData;
            }
            else
            {
                slotName += String.Format(" [--]");
            }
            Text = slotName;
            Icon = tmpImg;
            TextColor = fontColor;
            ImageData = ecatIcon;
        }

        #region Context Menu
        #region Commands

        #region Append Module

        /// <summary>
        /// True only when this slot has a module entry, its Nr equals the last used slot index plus
        /// one, and Nr is below the slot count. For example, with last used index 2 and 8 slots,
        /// slot Nr 3 qualifies. This getter also shows or hides the append menu item as a side
        /// effect.
        /// </summary>
        bool CanAppendModule
        {
            get
            {
                EcCore.EcSlaveMdp mdpData = ParentVm.MdpData;
                System.Collections.ObjectModel.ReadOnlyCollection<EcCore.EcSlaveMdp.Slot> slots = mdpData.Slots;
                long lastFilledSlotIdx = mdpData.GetLastUsedSlotIdx();

                if (SlotVm.ModuleEntry != null && SlotVm.Nr == lastFilledSlotIdx + 1 && SlotVm.Nr < slots.Count)
                {
                    n_appendMenuItem.Visibility = Visibility.Visible;
                    return true;
                }
                n_appendMenuItem.Visibility = Visibility.Collapsed;
                return false;
            }
        }

        public void AppendModule()
        {
            if (CanAppendModule == false)
                return;

            // Asks the user for a module in append mode; a cancelled dialog or an unmatched entry
            // ends here.
            EcCore.EcSlaveMdp.ModuleEntry newModuleEntry = CallSlaveSelectDialog(true);
            if (newModuleEntry == null)
                return;

            // Search for next slot
            EcCore.EcSlaveMdp.Slot mdpSlot = FindNextSlot(SlotVm);
            if (mdpSlot == null)
                return;

            ParentVm.Slave.MdpData.ApplySlot(mdpSlot, newModuleEntry);
        }

        #endregion Append Module

        #region Assign Slot

        bool CanAssignSlot
        {
            get
            {
                // The assign entry is hidden whenever append is offered; the command itself is
                // enabled only for slots without a module entry.
                n_assignMenuItem.Visibility = CanAppendModule ? Visibility.Collapsed : Visibility.Visible;

                if (SlotVm.ModuleEntry != null)
                    return false;
                return true;
            }
        }

        public void AssignSlot()
        {
            if (CanAssignSlot == false)
                return;

            // Uses the insert-mode dialog and applies the choice to this slot itself.
            EcCore.EcSlaveMdp.ModuleEntry newModuleEntry = CallSlaveSelectDialog(false);
            if (newModuleEntry == null)
                return;

            ParentVm.Slave.MdpData.ApplySlot(SlotVm, newModuleEntry);
        }

        #endregion Assign Slot

        #region Insert

        bool CanInsert
        {
            get
            {
                // Requires a module on this slot, at least one slot without a module in the slave,
                // and slave support for slot-based device identification.
                if (SlotVm.ModuleEntry == null)
                    return false;

                if (ParentVm.Slave.MdpData.Slots.All(s => s.IsModuleAssigned) == true)
                    return false;

                if (ParentVm != null && ParentVm.Slave.IsSupported(EcSlave.EFeature.EDeviceIdentificationViaSlots))
                    return true;

                return false;
            }
        }

        public void Insert()
        {
            if (CanInsert == false)
                return;

            EcCore.EcSlaveMdp.ModuleEntry newModuleEntry = CallSlaveSelectDialog(false);
            if (newModuleEntry == null)
                return;

            // Same dialog and ApplySlot call as AssignSlot, but on an occupied slot;
            // MdpData.ApplySlot decides what happens to the existing module.
            ParentVm.Slave.MdpData.ApplySlot(SlotVm, newModuleEntry);
        }

        #endregion Insert

        #region Remove

        bool CanRemove
        {
            get
            {
                if (SlotVm.ModuleEntry != null)
                    return true;
                return false;
            }
        }

        public void Remove()
        {
            if (CanRemove == false)
                return;

            // The flag is true only when the slave supports slot-based identification and a
            // following slot exists; ClearSlot receives it.
            bool insert = false;
            if (ParentVm.Slave.IsSupported(EcSlave.EFeature.EDeviceIdentificationViaSlots) && FindNextSlot(SlotVm) != null)
                insert = true;

            ParentVm.Slave.MdpData.ClearSlot(SlotVm, insert);
        }

        #endregion Remove

        #region Cut

        bool CanCut
        {
            get
            {
                return SlotVm != null && SlotVm.ModuleEntry != null;
            }
        }

        public void Cut()
        {
            if (CanCut == false)
                return;

            // Writes the cut record to the clipboard, which also returns any previously cut slot
            // of this slave to black.
            MdpSlotViewModel.EcClipboard.SetSlot(MainDialogVm, ParentVm, SlotVm, EcClipboard.EOperation.ECut);

            // change font color in TreeView
            if (SlotVm != null)
            {
                // The slot's tree entry is grayed as the pending-cut mark; ResetPendingCutSlot
                // turns it black again on the next clipboard write or paste.
                MdpSlotViewModel subVm = ParentVm.FindViewModel(SlotVm);
                if (subVm != null)
                {
                    subVm.TextColor = Brushes.LightGray;
                    MainDialogVm.UpdateDeviceContextMenu();
                }
            }
        }

        #endregion Cut

        #region Copy

        bool CanCopy
        {
            get
            {
                return SlotVm != null && SlotVm.ModuleEntry != null;
            }
        }

        public void Copy()
        {
            if (CanCopy == false)
                return;

            // Unlike Cut, Copy marks no tree entry; it only fills the clipboard and refreshes the
            // device context menu.
            MdpSlotViewModel.EcClipboard.SetSlot(MainDialogVm, ParentVm, SlotVm, EcClipboard.EOperation.ECopy);

            MainDialogVm.UpdateDeviceContextMenu();
        }

        #endregion Copy

        #region Paste

        public bool CanPaste
        {
            get
            {
                // A dry run of Execute with tryOnly true, which reads and deserializes the
                // clipboard every time the command state is queried.
                if (MdpSlotViewModel.EcClipboard.Execute(ParentVm, SlotVm, true) == true)
                    return true;

                return false;
            }
        }

        public void Paste()
        {
            if (CanPaste == false)
                return;

            // Pastes into this slot itself.
            MdpSlotViewModel.EcClipboard.Execute(ParentVm, SlotVm, false);
        }

        #endregion Paste

        #region Paste 2

        bool CanPaste2
        {
            get
            {
                if (MdpSlotViewModel.EcClipboard.Execute(ParentVm, SlotVm, true) == true)
                    return true;

                return false;
            }
        }

        public void Paste2()
        {
            if (CanPaste2 == false)
                return;

            // Pastes into the slot after this one. The can-execute check validates only the
            // clipboard record, so on the final slot the command is enabled but does nothing.
            EcCore.EcSlaveMdp.Slot newSlot = FindNextSlot(SlotVm);
            if (newSlot == null)
                return;

            MdpSlotViewModel.EcClipboard.Execute(ParentVm, newSlot, false);
        }

        #endregion Paste 2



        #endregion Commands

        private EcCore.EcSlaveMdp.ModuleEntry CallSlaveSelectDialog(bool append)
        {
            // Shows the selection dialog modally, in append or insert mode, for this slave and
            // slot.
            var vmSlaveSelect = new SlaveSelectDialogViewModel(MainDialogVm.AppInstance.EniEngine) { Mode = append ? SlaveSelectDialogViewModel.EMode.EMdpSelectAppend : SlaveSelectDialogViewModel.EMode.EMdpSelectInsert, Slave = ParentVm.Slave, SlotVm = SlotVm };
            vmSlaveSelect.Init();
            DialogService.ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, vmSlaveSelect);

            if (vmSlaveSelect.DialogResult != DialogService.DialogResult.EOk)
                return null;

            // Maps the dialog's selection back to the entry instance in the parent's MdpData by
            // reference equality; returns null if nothing matches.
            foreach (var module in ParentVm.MdpData.Modules)
                foreach (var moduleEntry in module.ModuleEntries)
                    if (moduleEntry == vmSlaveSelect.SelectedDevice.ModuleEntry)
                        return moduleEntry;

            return null;
        }

        public override void OnOperationModeSwitch(OperationMode mode)
        {
            // The visible menu is replaced with the mode's set and collapsed when empty, which is
            // what happens in diagnose mode because that set gets no items here.
            MenuItemViewModel vm = mode == OperationMode.EConfig ? _CFG_CONTEXT_MENU : _DIAG_CONTEXT_MENU;

            ContextMenu.MenuItems.Clear();
            foreach (var item in vm.MenuItems)
                ContextMenu.MenuItems.Add(item);

            ContextMenu.Visibility = ContextMenu.MenuItems.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public override void OnLanguageSwitch()
        {
            // Both sets are retranslated, including the one not currently shown.
            LanguageSwitch(_CFG_CONTEXT_MENU);
            LanguageSwitch(_DIAG_CONTEXT_MENU);
        }

        private void BuildContextMenu()
        {
            BuildCfgModeContextMenu();
            BuildDiagModeContextMenu();
        }

        private void BuildDiagModeContextMenu()
        {
            var contextMenuList = _DIAG_CONTEXT_MENU.MenuItems;
        }

        /// <summary>
        /// The four module items are always added. The cut, copy and paste items are added only for
        /// slaves that support slot-based identification. "Paste Append" is bound to Paste2Command
        /// (next slot) and "Paste Insert" to PasteCommand (this slot).
        /// </summary>
        private void BuildCfgModeContextMenu()
        {
            var contextMenuList = _CFG_CONTEXT_MENU.MenuItems;

            n_appendMenuItem = new MenuItemViewModel { FallbackText = "Append Module", LanguageId = LanguageId.L_CONTEXTMENU_SLAVE_APPEND_MODULE, MenuIconFromRessources = "append.png", Command = AppendModuleCommand };
            contextMenuList.Add(n_appendMenuItem);

            n_assignMenuItem = new MenuItemViewModel { FallbackText = "Assign Module to Slot", LanguageId = LanguageId.L_CONTEXTMENU_SLAVE_ASSIGN_SLOT, MenuIconFromRessources = "append.png", Command = AssignSlotCommand };
            contextMenuList.Add(n_assignMenuItem);

            n_insertMenuItem = new MenuItemViewModel { FallbackText = "Insert Module", LanguageId = LanguageId.L_CONTEXTMENU_SLAVE_INSERT_MODULE, MenuIconFromRessources = "insert.png", Command = InsertCommand };
            contextMenuList.Add(n_insertMenuItem);

            n_removeMenuItem = new MenuItemViewModel { FallbackText = "Remove Module", LanguageId = LanguageId.L_CONTEXTMENU_SLAVE_REMOVE_MODULE, MenuIconFromRessources = "remove.png", Command = RemoveCommand };
            contextMenuList.Add(n_removeMenuItem);

            if (ParentVm.Slave.IsSupported(EcSlave.EFeature.EDeviceIdentificationViaSlots))
            {
                contextMenuList.Add(MenuItemViewModel.Separator);
                contextMenuList.Add(new MenuItemViewModel { FallbackText = "Cut Module", LanguageId = LanguageId.L_CONTEXTMENU_CUT_MODULE, InputGestureText = "Ctrl+X", MenuIconFromRessources = "cut.png", Command = CutCommand });
                contextMenuList.Add(new MenuItemViewModel { FallbackText = "Copy Module", LanguageId = LanguageId.L_CONTEXTMENU_COPY_MODULE, InputGestureText = "Ctrl+C", MenuIconFromRessources = "copy.png", Command = CopyCommand });
                contextMenuList.Add(new MenuItemViewModel { FallbackText = "Paste Append Module", LanguageId = LanguageId.L_CONTEXTMENU_PASTE_APPEND, InputGestureText = "Ctrl+V", MenuIconFromRessources = "new.png", Command = Paste2Command });
                contextMenuList.Add(new MenuItemViewModel { FallbackText = "Paste Insert Module", LanguageId = LanguageId.L_CONTEXTMENU_PASTE_INSERT, MenuIconFromRessources = "paste.png", Command = PasteCommand });
            }
        }
        #endregion Context Menu

        public override string[][] GetShortInfo()
        {
            // Three label/value rows: vendor, the fixed type "MDP Slot", and the translated module
            // description.
            string[][] desc = new String[3][];
            desc[0] = new String[] { LangMan[LanguageId.L_PROPERTIES_VENDOR].Text, ParentVm.SlaveVendor };
            desc[1] = new String[] { LangMan[LanguageId.L_PROPERTIES_TYPE].Text, "MDP Slot" };
            desc[2] = new String[] { LangMan[LanguageId.L_PROPERTIES_DESCRIPTION].Text, LangMan[LanguageId.L_TREENODE_MODULE].Text };

            return desc;
        }

        public override void UpdateSlaveState()
        {
            // In diagnose mode the icon follows the parent slave's EtherCAT state; any state other
            // than PREOP, SAFEOP or OP shows the init icon. Otherwise the slot image is used.
            // Either way the topology view is refreshed afterwards.
            if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                // The parent's "General" entry must be a DiagGeneralViewModel, or this cast
                // throws.
                DiagGeneralViewModel generalVm = (ItemVM.DiagGeneralViewModel)ParentVm.ViewModels["General"];
                switch (generalVm.CurrentStateAsEnum)
                {
                    case EcEtherCatState.ePREOP: Icon = EcViewModel.TreeVM.TreeViewItemViewModel.DIAG_DEVICE_PRE_OP_ICON; break;
                    case EcEtherCatState.eSAFEOP: Icon = EcViewModel.TreeVM.TreeViewItemViewModel.DIAG_DEVICE_SAFE_OP_ICON; break;
                    case EcEtherCatState.eOP: Icon = EcViewModel.TreeVM.TreeViewItemViewModel.DIAG_DEVICE_OP_ICON; break;
                    default: Icon = EcViewModel.TreeVM.TreeViewItemViewModel.DIAG_DEVICE_INIT_ICON; break;
                }
            }
            else
            {
                Icon = EcViewModel.ItemVM.CfgMdpViewModel.LoadSlotImage(SlotVm);
            }
            MainDialogVm.UpdateTopologyView(this, true);
        }

        public EcCore.EcSlaveMdp.Slot FindNextSlot(EcCore.EcSlaveMdp.Slot mdpSlot)
        {
            // Works by position in the slot's parent collection; returns null if the slot is not
            // found or is last. With 4 slots, index 3 gives null.
            System.Collections.ObjectModel.ReadOnlyCollection<EcCore.EcSlaveMdp.Slot> slots = mdpSlot.Parent.Slots;

            int currSlotIdx = slots.IndexOf(mdpSlot);
            if (currSlotIdx == -1)
                return null;

            if (currSlotIdx + 1 == slots.Count)
                return null;

            return slots[currSlotIdx + 1];
        }

        /// <summary>
        /// Static helpers that move slot cut and copy data through the system clipboard as XML,
        /// plus the record type they serialize.
        /// </summary>
        public class EcClipboard
        {
            #region Data
            public enum EOperation : int
            {
                EUnknown = 0,
                ECut,
                ECopy
            }

            /// <summary>
            /// Clipboard record. Time identifies it, Device is an index into IoDevices.Devices,
            /// Address and Type identify the slave, and ConfigFile holds the whole configuration as
            /// serialized when the record was made.
            /// </summary>
            [Serializable]
            public class MdpData
            {
                public DateTime Time { get; set; }
                public int Device { get; set; }
                public uint Address { get; set; }
                public string Type { get; set; }
                public uint SlotNr { get; set; }
                public uint ModuleIdent { get; set; }
                public EOperation Operation { get; set; }
                public byte[] ConfigFile { get; set; }
            }
            #endregion Data

            #region Helper
            /// <summary>
            /// Clipboard format key under which the XML string is stored and looked up.
            /// </summary>
            const string _SLOT_DATA_FORMAT = "EcEngineer_{DA5AAC03-4095-4E4E-9404-7AD0F93E736C}";
            /// <summary>
            /// Last record written or read in this process; GetMdpData returns this same object
            /// when the clipboard record has an equal Time.
            /// </summary>
            static MdpData n_lastMdpData = null;
            /// <summary>
            /// One serializer instance is shared by every write and read.
            /// </summary>
            static readonly XmlSerializer n_mdpDataSerializer = new XmlSerializer(typeof(MdpData));

            public static void SetSlot(MainDialogViewModel mainDialogVm, MdpSlaveViewModel slaveVm, EcCore.EcSlaveMdp.Slot slot, EOperation op)
            {
                // A wait cursor is shown while the full configuration is serialized; the finally
                // block restores the cursor even if serialization throws.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                try
                {
                    // Allow only one Cut Slot flagged
                    ResetPendingCutSlot(slaveVm, GetMdpData());

                    // Create clipboard data
                    MdpData mdpData = new MdpData()
                    {
                        Time = DateTime.Now,
                        Device = slaveVm.Slave.Device.AppInstance.IoDevices.Devices.IndexOf(slaveVm.Slave.Device),
                        Address = slaveVm.Slave.Address,
                        Type = slaveVm.Slave.Type,
                        SlotNr = slot.Nr,
                        ModuleIdent = slot.ModuleEntry.EcModuleEntry.ModuleType.ModuleIdent,
                        Operation = op,
                        ConfigFile = mainDialogVm.IoDevicesVm.SaveConfigurationToMemoryStream().ToArray()
                    };
                    // Cached before the write, so a later GetMdpData that reads back this Time
                    // returns this very object.
                    n_lastMdpData = mdpData;
                    using (StringWriter writer = new StringWriter())
                    {
                        n_mdpDataSerializer.Serialize(writer, mdpData);
                        // Stored as an XML string under the custom format, replacing whatever the
                        // clipboard held.
                        Clipboard.SetData(_SLOT_DATA_FORMAT, writer.ToString());
                    }
                }
                finally
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }

            /// <summary>
            /// Matches the recorded slave by address only; if found, the recorded slot's tree entry
            /// is turned black again.
            /// </summary>
            private static void ResetPendingCutSlot(MdpSlaveViewModel slaveVm, MdpData data)
            {
                // operation on same slave
                if (data == null || data.Address != slaveVm.Slave.Address)
                    return;

                EcSlaveMdp.Slot mdpSlot = slaveVm.Slave.MdpData.FindSlot(data.SlotNr);
                if (mdpSlot == null)
                    return;

                MdpSlotViewModel subVm = slaveVm.FindViewModel(mdpSlot);
                if (subVm != null)
                    subVm.TextColor = Brushes.Black;
            }

            /// <summary>
            /// Returns null when the format is absent, the data is not a string, or deserialization
            /// fails; both XML and invalid-operation exceptions are caught.
            /// </summary>
            private static MdpData GetMdpData()
            {
                if (Clipboard.ContainsData(_SLOT_DATA_FORMAT) == false)
                    return null;

                string xmlData = Clipboard.GetData(_SLOT_DATA_FORMAT) as string;
                if (xmlData == null)
                    return null;

                MdpData mdpData;
                try
                {
                    using (StringReader reader = new StringReader(xmlData))
                    using (XmlReader xmlReader = XmlReader.Create(reader))
                        mdpData = n_mdpDataSerializer.Deserialize(xmlReader) as MdpData;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
                catch (XmlException)
                {
                    return null;
                }

                if (mdpData == null)
                    return null;

                // An equal Time means this is the record last written or read, so the cached
                // object is returned; any other record replaces the cache.
                if (n_lastMdpData != null && n_lastMdpData.Time == mdpData.Time)
                    return n_lastMdpData;

                n_lastMdpData = mdpData;
                return mdpData;
            }

            /// <summary>
            /// With tryOnly true, only checks plausibility and changes nothing. With tryOnly false,
            /// a cut moves the module within this slave from the recorded slot number, and a copy
            /// reads the slot from the stored snapshot. Returns whether the chosen operation
            /// succeeded.
            /// </summary>
            public static bool Execute(MdpSlaveViewModel slaveVm, EcCore.EcSlaveMdp.Slot newSlot, bool tryOnly)
            {
                MdpData data = GetMdpData();
                if (data == null)
                    return false;

                // Check if we hit a plausible slot
                if (tryOnly == true)
                {
                    // A slave with every slot assigned can take no paste.
                    if (slaveVm.Slave.MdpData.Slots.All(s => s.IsModuleAssigned) == true)
                        return false;

                    // types need to be the same
                    if (data.Type.Equals(slaveVm.Slave.Type) == false)
                        return false;

                    // a cut and paste to another device is not supported
                    if (data.Operation == MdpSlotViewModel.EcClipboard.EOperation.ECut)
                    {
                        // device has to be equal
                        if (data.Device != slaveVm.Slave.Device.AppInstance.IoDevices.Devices.IndexOf(slaveVm.Slave.Device))
                            return false;

                        // address has to be equal
                        if (data.Address != slaveVm.Slave.Address)
                            return false;
                    }
                    // A copy passes with only the free-slot and type checks, so it may target
                    // another device or address.
                    return true;
                }

                if (data.Operation == EOperation.ECut)
                {
                    // For a cut, the source slot is looked up in the live slave, not in the
                    // snapshot.
                    EcSlaveMdp.Slot mdpSlot = slaveVm.Slave.MdpData.FindSlot(data.SlotNr);
                    if (mdpSlot == null)
                        return false;

                    ResetPendingCutSlot(slaveVm, data);
                    // Clearing the clipboard means a cut can be pasted only once.
                    Clipboard.Clear();

                    return slaveVm.Slave.MdpData.MoveModule(mdpSlot, newSlot);
                }

                // A copy reads from the stored snapshot, so it reflects the configuration at the
                // time Copy was chosen rather than the live state.
                EcAppInstance appInstance = new EcAppInstance();
                if (appInstance.IoDevices.Load(new System.IO.MemoryStream(data.ConfigFile), String.Empty) == false)
                    return false;

                // we have to find the slave by its address
                var foundSlave = appInstance.IoDevices.Devices[data.Device].Slaves.FirstOrDefault(slave2 => slave2.Address == data.Address);
                if (foundSlave == null)
                    return false;

                if (data.Operation == EOperation.ECopy)
                {
                    EcSlaveMdp.Slot mdpSlot = foundSlave.MdpData.FindSlot(data.SlotNr);
                    // The copy proceeds only if both the slot and a module entry with the recorded
                    // ident exist in the snapshot slave; only the slot is passed to CopyModule.
                    EcSlaveMdp.ModuleEntry modEntry = foundSlave.MdpData.FindModuleEntry(data.ModuleIdent);
                    if (mdpSlot != null && modEntry != null)
                    {
                        ResetPendingCutSlot(slaveVm, data);
                        return slaveVm.Slave.MdpData.CopyModule(mdpSlot, newSlot);
                    }
                }

                // Reached for EUnknown records or when the snapshot slot or entry is missing.
                return false;
            }
            #endregion Helper
        }
    }
}
