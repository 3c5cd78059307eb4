/*
 * Lets the user assign modules to the slots of a modular slave and clear them again. Update
 * rebuilds the slot wrappers from the slave's MDP data on every refresh and keeps the selection by
 * slot number, but builds the module tree only once. The commands call ApplySlot and ClearSlot,
 * which change MdpData directly and do not rebuild the slot list. The MdpMpaScan feature decides
 * the rules: with it, modules stack into successive slots; without it, only empty slots accept a
 * module, and entries that don't fit are greyed. Refresh is deferred while the view is inactive.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;
using EcCore;
using EcResources;

namespace EcViewModel.ItemVM
{
    public class CfgMdpViewModel : ViewModelBase
    {
        #region -------------------------  Members  ------------------------------

        /// <summary>
        /// Shared fallback icon for slots, modules and entries whose image data is missing or does
        /// not convert.
        /// </summary>
        protected static BitmapImage n_DefaultImg = ViewModelSettings.CONFIG_DEVICE_ICON;

        private readonly MainDialogViewModel _MAIN_DIALOG_VM;
        private readonly DeviceViewModel _DEVICE_VM;
        private readonly EcSlave _SLAVE;

        /// <summary>
        /// Replaced by a new collection on every Update.
        /// </summary>
        private ObservableCollection<CfgMdpViewModelSlotVm> n_slots;
        private CfgMdpViewModelSlotVm n_selectedSlot;
        private ObservableCollection<CfgMdpViewModelModuleVm> n_modules;
        /// <summary>
        /// Typed as object because the tree selection can be a module or an entry; only an entry
        /// can be applied.
        /// </summary>
        private object n_selectedModule;
        /// <summary>
        /// Mirrors MdpData.DownloadSlotConfiguration; the setter compares against it so the model
        /// is written only on a change.
        /// </summary>
        private bool n_downloadSlotConfiguration;
        /// <summary>
        /// Starts true so the first activation loads the data.
        /// </summary>
        private bool n_isRefreshPending;

        private RelayCommand n_applySlotCommand;
        private RelayCommand n_clearSlotCommand;
        private RelayCommand n_importCommand;

        #endregion


        #region ------------------------- Commands ----------------------------

        public ICommand ApplySlotCommand
        {
            get
            {
                // Created on first access; it stays null if first requested during disposal.
                if (n_applySlotCommand == null && !isDisposing)
                    n_applySlotCommand = new RelayCommand(param => ApplySlot(), param => CanApplySlot);

                return n_applySlotCommand;
            }
        }

        public ICommand ClearSlotCommand
        {
            get
            {
                if (n_clearSlotCommand == null && !isDisposing)
                    n_clearSlotCommand = new RelayCommand(param => ClearSlot(), param => CanClearSlot);

                return n_clearSlotCommand;
            }
        }

        public ICommand ImportCommand
        {
            get
            {
                if (n_importCommand == null && !isDisposing)
                    n_importCommand = new RelayCommand(param => Import(), param => CanImport);

                return n_importCommand;
            }
        }

        #endregion // Commands


        #region -------------------------  Properties  ------------------------------

        public ObservableCollection<CfgMdpViewModelSlotVm> Slots
        {
            get { return n_slots; }
            set
            {
                if (n_slots != value)
                {
                    n_slots = value;
                    OnPropertyChanged("Slots");
                }
            }
        }

        public CfgMdpViewModelSlotVm SelectedSlot
        {
            get { return n_selectedSlot; }
            set
            {
                if (n_selectedSlot != value)
                {
                    // Greying depends on the selected slot, so module colors are recomputed before
                    // the change is announced.
                    n_selectedSlot = value;
                    UpdateModuleColor();
                    OnPropertyChanged("SelectedSlot");
                }
            }
        }

        public ObservableCollection<CfgMdpViewModelModuleVm> Modules
        {
            get { return n_modules; }
            set
            {
                if (n_modules != value)
                {
                    n_modules = value;
                    OnPropertyChanged("Modules");
                }
            }
        }

        public object SelectedModule
        {
            get { return n_selectedModule; }
            set
            {
                if (n_selectedModule != value)
                {
                    n_selectedModule = value;
                    OnPropertyChanged("SelectedModule");
                }
            }
        }

        public bool DownloadSlotConfiguration
        {
            get { return n_downloadSlotConfiguration; }
            set
            {
                if (n_downloadSlotConfiguration != value)
                {
                    n_downloadSlotConfiguration = value;
                    // Writes through to the slave's MDP data. Update also sets this property, but
                    // that writes only when the value differs from the cached field.
                    _SLAVE.MdpData.SetDownloadSlotConfiguration(value);
                    OnPropertyChanged("DownloadSlotConfiguration");
                }
            }
        }

        public bool CanApplySlot
        {
            get
            {
                if (isDisposing)
                    return false;

                if (SelectedSlot == null)
                    return false;

                // A module header in the tree cannot be applied; only an entry can.
                CfgMdpViewModelModuleEntryVm moduleEntryVm = SelectedModule as CfgMdpViewModelModuleEntryVm;
                if (moduleEntryVm == null)
                    return false;

                if (_SLAVE.IsSupported(EcSlave.EFeature.MdpMpaScan))
                {
                    // MDP supports module stacking
                    if (_SLAVE.MdpData.Slots.All(s => s.IsModuleAssigned))
                        return false;

                    // In stacking mode the apply is refused once every slot holds a module;
                    // otherwise the model decides for the selected slot.
                    return _SLAVE.MdpData.IsModuleAllowed(SelectedSlot.SlotData, moduleEntryVm.ModuleEntryData);
                }
                else
                {
                    // MDP only supports one module per slave and module assignment must be y order of the modular slaves.
                    return
                        (SelectedSlot.SlotData.ModuleEntry == null &&
                         _SLAVE.MdpData.IsModuleAllowed(SelectedSlot.SlotData, moduleEntryVm.ModuleEntryData));
                }
            }
        }

        public bool CanClearSlot
        {
            get
            {
                return !isDisposing && SelectedSlot != null;
            }
        }

        public bool CanImport
        {
            get
            {
                return !isDisposing;
            }
        }

        #endregion


        #region -------------------------  Constructor  ------------------------------

        /// <summary>
        /// Constructor.
        /// </summary>
        public CfgMdpViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            this._MAIN_DIALOG_VM = mainDialogVm;
            this._DEVICE_VM      = deviceVm;
            this._SLAVE          = slave;

            n_isRefreshPending = true;
        }

        #endregion


        #region ------------------------- Member Functions ----------------------------

        public void ApplySlot()
        {
            var slotVm = SelectedSlot;
            if (slotVm == null) return;

            CfgMdpViewModelModuleEntryVm moduleEntryVm = SelectedModule as CfgMdpViewModelModuleEntryVm;
            if (moduleEntryVm == null) return;

            ApplySlot(slotVm, moduleEntryVm);
        }

        public void ClearSlot()
        {
            if (SelectedSlot == null) return;

            ClearSlot(SelectedSlot);
        }

        public void Import()
        {
            // Scans MDP rather than PDO data; the GUI refresh is skipped when the scan returns
            // false.
            if (!_DEVICE_VM.PdoOrMdpScan(_SLAVE, pdoScan:false))
                return;
            _MAIN_DIALOG_VM.ForceGuiRefresh();
        }

        #region ------------------------- GUI Refresh ----------------------------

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
        /// Refresh
        /// </summary>
        public override void OnRefresh()
        {
            Update();
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.CfgUpdateRequest)
            {
                // The main dialog is asked directly whether this view is the active one; if not,
                // the refresh waits for the next activation.
                if (_MAIN_DIALOG_VM != null && _MAIN_DIALOG_VM.IsActiveView(this))
                {
                    Update();
                    return;
                }

                n_isRefreshPending = true;
            }
        }

        #endregion


        public void ApplySlot(CfgMdpViewModelSlotVm slotVm, CfgMdpViewModelModuleEntryVm moduleEntryVm)
        {
            _SLAVE.MdpData.ApplySlot(slotVm.SlotData, moduleEntryVm.ModuleEntryData);
            // In stacking mode, after applying, the selection moves to the following slot if it is
            // empty, so modules can be added one after another. Example: applying to slot 2 of
            // four while slot 3 is empty selects slot 3; the last slot never moves the selection.
            if (_SLAVE.IsSupported(EcSlave.EFeature.MdpMpaScan))
            {
                // select the next slot if it has no module assigned yet
                for (int i = 0; i < (Slots.Count - 1); i++)
                {
                    if (Slots[i].SlotData.Nr == slotVm.SlotData.Nr)
                    {
                        if (Slots[i + 1].SlotData.ModuleEntry == null)
                            SelectedSlot = Slots[i + 1];
                        break;
                    }
                }
            }
        }

        public void ClearSlot(CfgMdpViewModelSlotVm slotVm)
        {
            bool popAllModules = false;
            // Only in stacking mode with MoveSubsequentModules set: if the slot after the cleared
            // one holds a module, the user is asked. Yes passes popAllModules as true, No clears
            // with false, and Cancel leaves everything unchanged. Clearing the last slot never
            // prompts.
            if (_SLAVE.IsSupported(EcSlave.EFeature.MdpMpaScan) && ViewModelSettings.MoveSubsequentModules)
            {
                // get the next slot index for unstacking
                for (int i = 0; i < (Slots.Count - 1); i++)
                {
                    if (Slots[i] == slotVm)
                    {
                        // check whether next slot has a module assigned
                        if (Slots[i+1].SlotData.ModuleEntry != null)
                        {
                            MessageBoxResult result = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_MAIN_DIALOG_VM, LangMan[2804].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                            if (result == MessageBoxResult.Yes)
                                popAllModules = true;
                            else if (result == MessageBoxResult.Cancel)
                                return;
                        }
                    }
                }
            }
            _SLAVE.MdpData.ClearSlot(slotVm.SlotData, popAllModules);
        }

        public int GetLastUsedSlotIdx()
        {
            // Returns the index of the last slot that has a module, or -1 if none has one.
            // Example: slots that are occupied, empty, occupied and empty return 2.
            var lastUsedSlotIdx = 0;
            var currentSlotIdx = -1;
            foreach (CfgMdpViewModelSlotVm slot in Slots)
            {
                // last used slot found?
                if (slot.SlotData.ModuleEntry != null)
                    currentSlotIdx = lastUsedSlotIdx;

                lastUsedSlotIdx++;
            }

            return currentSlotIdx;
        }

        /// <summary>
        /// In a Master/ Feature/ Slot model, the scan operation adapts the data set of the Slaves with the content of the Master/ Feature/ Slot model.
        /// The visualization of the selected Slave supports this process by showing an icon for the new characteristics of the Slot after the scan.
        /// </summary>
        /// <param name="slot">The slot to get the image for</param>
        /// <returns>The image to show for the slot</returns>
        public static BitmapImage LoadSlotImage(EcSlaveMdp.Slot slot)
        {
            // A module entry's image takes precedence over the slot's own image; the default icon
            // is used when the chosen data converts to null.
            BitmapImage bitmapImage = slot.ModuleEntry != null ?
                (BitmapImage)EcUtility.ArrayToImage(slot.ModuleEntry.ImageData) :
                (BitmapImage)EcUtility.ArrayToImage(slot.ImageData);

            if (bitmapImage != null)
                return bitmapImage;

            return n_DefaultImg;
        }

        /// <summary>
        /// Update the content of the view model.
        /// </summary>
        public void Update()
        {
            // Device dependencies are verified before MdpData is read; a slave without MDP data
            // leaves the view unchanged.
            _SLAVE.Device.VerifyUpdateDependencies();

            EcSlaveMdp mdpData = _SLAVE.MdpData;
            if (mdpData == null) return;

            // Update slots
            CfgMdpViewModelSlotVm selectedSlot = this.SelectedSlot;
            ObservableCollection<CfgMdpViewModelSlotVm> slotVms = new ObservableCollection<CfgMdpViewModelSlotVm>();
            foreach (EcSlaveMdp.Slot slot in mdpData.Slots)
            {
                // An occupied slot shows as "Slot [Module] (Description)"; an empty one shows as
                // the slot name followed by " [--]".
                CfgMdpViewModelSlotVm slotVm = new CfgMdpViewModelSlotVm
                {
                    Name = slot.ModuleEntry != null ? string.Format("{0} [{1}] ({2})", slot.Name, slot.ModuleEntry.Name, slot.ModuleEntry.Description) : slot.Name + " [--]",
                    Image = LoadSlotImage(slot),
                    SlotData = slot,
                };
                slotVms.Add(slotVm);

                // The new wrapper with the same slot number replaces the old selection. If no slot
                // matches, the old wrapper stays selected.
                if (selectedSlot != null && selectedSlot.SlotData.Nr == slot.Nr)
                    selectedSlot = slotVm;
            }
            this.Slots = slotVms;

            // On the first Update the selection is null, so the setter does not call
            // UpdateModuleColor here. That method iterates Modules, which is built only below.
            this.SelectedSlot = selectedSlot;

            // The module catalog is built only on the first Update and reused afterwards.
            if (this.Modules == null)
            {
                // Update modules
                ObservableCollection<CfgMdpViewModelModuleVm> moduleVms = new ObservableCollection<CfgMdpViewModelModuleVm>();
                foreach (EcSlaveMdp.Module module in mdpData.Modules)
                {
                    CfgMdpViewModelModuleVm moduleVm = new CfgMdpViewModelModuleVm
                        {
                            Name = module.Name,
                            IsExpanded = true,
                            Image = (module.ImageData != null) ? (BitmapImage)EcUtility.ArrayToImage(module.ImageData) : n_DefaultImg,
                            Entries = new List<CfgMdpViewModelModuleEntryVm>()
                        };
                    moduleVms.Add(moduleVm);
                    foreach (EcSlaveMdp.ModuleEntry moduleEntry in module.ModuleEntries)
                    {
                        // Entry names separate the name and the description with a tab.
                        CfgMdpViewModelModuleEntryVm moduleEntryVm = new CfgMdpViewModelModuleEntryVm
                        {
                            Name = moduleEntry.Name + "\t(" + moduleEntry.Description + ")",
                            Image = (moduleEntry.ImageData != null) ? (BitmapImage)EcUtility.ArrayToImage(moduleEntry.ImageData) : n_DefaultImg,
                            ModuleEntryData = moduleEntry
                        };
                        moduleVm.Entries.Add(moduleEntryVm);
                    }
                }
                this.Modules = moduleVms;
            }

            // Update other data
            this.DownloadSlotConfiguration = mdpData.DownloadSlotConfiguration;
            // Called after the selection is restored, so the colors match it.
            UpdateModuleColor();
        }

        public void UpdateModuleColor()
        {
            foreach (CfgMdpViewModelModuleVm moduleVm in this.Modules)
            {
                foreach (CfgMdpViewModelModuleEntryVm entryVm in moduleVm.Entries)
                {
                    // In stacking mode every entry is black. Otherwise an entry is grey when no
                    // slot is selected, the slot is occupied, or the module is not allowed there,
                    // matching CanApplySlot's non-stacking rule.
                    if (_SLAVE.IsSupported(EcSlave.EFeature.MdpMpaScan))
                    {
                        entryVm.TextColor = new SolidColorBrush(Colors.Black);
                    }
                    else if (SelectedSlot == null ||
                             SelectedSlot.SlotData.ModuleEntry != null ||
                             !_SLAVE.MdpData.IsModuleAllowed(SelectedSlot.SlotData, entryVm.ModuleEntryData))
                    {
                        entryVm.TextColor = new SolidColorBrush(Colors.Gray);
                    }
                    else
                    {
                        entryVm.TextColor = new SolidColorBrush(Colors.Black);
                    }
                }
            }
        }

        #endregion
    }


    #region -------------------------  Wrapper Classes For Bindings  ------------------------------

    /// <summary>
    /// Common display data for slot, module and entry wrappers. Only TextColor raises a change
    /// notification, so Image, Name and IsExpanded are set when the wrapper is created.
    /// </summary>
    public class CfgMdpViewModelBaseVm : ViewModelBase
    {
        public BitmapImage Image { get; set; }
        public string Name { get; set; }
        public bool IsExpanded { get; set; }
        public Brush TextColor
        {
            get { return n_textColor; }
            set
            {
                if (n_textColor != value)
                {
                    n_textColor = value;
                    OnPropertyChanged("TextColor");
                }
            }
        }
        private Brush n_textColor = new SolidColorBrush(Colors.Black);
    }


    public class CfgMdpViewModelSlotVm : CfgMdpViewModelBaseVm
    {
        /// <summary>
        /// The model slot; its Nr identifies the slot across rebuilds.
        /// </summary>
        public EcSlaveMdp.Slot SlotData { get; set; }
    }


    public class CfgMdpViewModelModuleVm : CfgMdpViewModelBaseVm
    {
        /// <summary>
        /// A plain list filled once when Update builds the module tree.
        /// </summary>
        public List<CfgMdpViewModelModuleEntryVm> Entries { get; set; }
    }


    public class CfgMdpViewModelModuleEntryVm : CfgMdpViewModelBaseVm
    {
        /// <summary>
        /// The model entry that is passed to MdpData when a slot is applied.
        /// </summary>
        public EcSlaveMdp.ModuleEntry ModuleEntryData { get; set; }
    }

    #endregion // Wrapper Classes For Bindings
}
