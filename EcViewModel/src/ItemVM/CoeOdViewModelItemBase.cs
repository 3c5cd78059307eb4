/*
 * Base view model for one CoE object dictionary row, holding its name, value, flags, type text,
 * state and the wrapped dictionary entry. Writability is decided by CanUpdate from the access
 * flags and the current EtherCAT state. When online, the Update command writes the value to the
 * slave immediately. When offline, it stores the value as an init command in the parent and
 * refreshes the row through CoeOdViewModelCoeOdTypeHelper. The Reset command deletes that init
 * command and recomputes the row, so the row falls back to the entry's own value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using EcCore;
using static EcCore.EcSlaveCoe;
using EcResources;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Base class to encapsulate the info about a SubItem
    /// </summary>
    #region CoeOdViewModelItemBase
    public class CoeOdViewModelItemBase : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// n_Parent is dereferenced by CanReset, Update and Reset for init command bookkeeping and
        /// slave writes, while n_DeviceVm is used only to report write errors.
        /// </summary>
        protected DeviceViewModel n_DeviceVm;
        protected CoeOdViewModel n_Parent;

        public CoeOdViewModelItemBase(DeviceViewModel deviceVm, CoeOdViewModel parent)
        {
            n_DeviceVm = deviceVm;
            n_Parent = parent;
        }
        #endregion Constructor

        #region Commands
        private RelayCommand n_updateCommand;

        /// <summary>
        /// sets the manually added value in the COE OD
        /// </summary>
        public ICommand UpdateCommand
        {
            // The command is created on first access and cached in the field, so bindings always
            // see the same instance; CanUpdate serves as its enable test.
            get { return n_updateCommand ?? (n_updateCommand = new RelayCommand(param => this.Update(), param => this.CanUpdate)); }
        }

        private RelayCommand n_resetCommand;

        /// <summary>
        /// resets the manually added value in the COE OD
        /// </summary>
        public ICommand ResetCommand
        {
            // Created and cached the same way as UpdateCommand; it is enabled only while CanReset
            // holds.
            get { return n_resetCommand ?? (n_resetCommand = new RelayCommand(param => this.Reset(), param => this.CanReset)); }
        }
        #endregion Commands

        #region Properties
        /// <summary>
        /// Name of the object (sub object) defined in the COE OD
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// object value (for e.g. EEPROM representation) - depends whether the device is online or not
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// enum values for e.g. combobox display
        /// </summary>
        public IEnumerable EnumValues { get; set; }

        /// <summary>
        /// flag whether or not the host is online
        /// </summary>
        public bool Online { get; set; }

        /// <summary>
        /// flags of the object
        /// </summary>
        public string Flags { get; set; }

        /// <summary>
        /// flags of the object as flags instead of strings
        /// </summary>
        public List<ECoeOdFlags> Flags2 { get; set; }

        /// <summary>
        /// type of the object defined in the COE OD
        /// </summary>
        public string TypeAsString { get; set; }

        /// <summary>
        /// from COE OD
        /// </summary>
        public object CoeEntry { get; set; }

        /// <summary>
        /// state of the host (PreOperational, SafeOperational, Operational)
        /// </summary>
        public EcEtherCatState State { get; set; }

        /// <summary>
        /// COE OD entry as sub entry
        /// </summary>
        public CoeOdSubEntry CoeOdEntry
        {
            // This is null whenever CoeEntry does not hold a CoeOdSubEntry; Update uses it only
            // after CoeOdEntryDiag has turned out null.
            get { return CoeEntry as CoeOdSubEntry; }
        }

        /// <summary>
        /// COE OD entry as diagnosis sub entry
        /// </summary>
        public CoeOd.SubEntry CoeOdEntryDiag
        {
            get { return CoeEntry as CoeOd.SubEntry; }
        }

        /// <summary>
        /// value as readable string
        /// </summary>
        private string n_valueAsString;
        public string ValueAsString
        {
            get { return n_valueAsString; }
            set
            {
                // The notification is raised only on a real text change, so Update and Reset can
                // reassign the same string without triggering extra binding refreshes.
                if (n_valueAsString != value)
                {
                    n_valueAsString = value;
                    OnPropertyChanged("ValueAsString");
                }
            }
        }

        /// <summary>
        /// value to write into the OD
        /// </summary>
        private object n_valueToWrite;
        public object ValueToWrite
        {
            get { return n_valueToWrite; }
            set
            {
                // Operands of type object compare by reference, so assigning an equal but
                // separately boxed value still counts as a change and raises the notification.
                if (n_valueToWrite != value)
                {
                    n_valueToWrite = value;
                    OnPropertyChanged("ValueToWrite");
                }
            }
        }

        /// <summary>
        /// font weight for highlighting
        /// </summary>
        private System.Windows.FontWeight n_fontWeight;
        public System.Windows.FontWeight FontWeight
        {
            get { return n_fontWeight; }
            set
            {
                if (n_fontWeight != value)
                {
                    n_fontWeight = value;
                    OnPropertyChanged("FontWeight");
                }
            }
        }

        public bool CanUpdate
        {
            get 
            {
                // With no flag list, no write permission is known, so editing stays disabled.
                if (Flags2 == null)
                    return false;
                if (Online)
                {
                    List<ECoeOdFlags> flags = this.Flags2;
                    // Online, the write flag must match the current state. For example,
                    // AccessWritePreOp alone allows writing in PreOperational but not in
                    // SafeOperational or Operational, and any other state returns false.
                    if (State == EcEtherCatState.Operational)
                    {
                        if (flags.Contains(ECoeOdFlags.AccessWriteOp))
                            return true;
                    }
                    else if (State == EcEtherCatState.PreOperational)
                    {
                        if (flags.Contains(ECoeOdFlags.AccessWritePreOp))
                            return true;
                    }
                    else if (State == EcEtherCatState.SafeOperational)
                    {
                        if (flags.Contains(ECoeOdFlags.AccessWriteSafeOp))
                            return true;
                    }
                }
                else
                {
                    // Offline edits become init commands, and this check uses only the
                    // PreOperational write flag.
                    if (Flags2.Contains(ECoeOdFlags.AccessWritePreOp))
                        return true;
                }
                return false;
            }
        }
        public bool CanReset
        {
            get 
            {
                
                // Reset is offered only for writable entries whose init command holds a value that
                // differs from the entry's current text, as judged by ConvertCoeOdEntryToModified.
                return this.CanUpdate && CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToModified(this.CoeOdEntry, this.n_Parent.SearchInitCommand(this.CoeOdEntry));
            }
        }
        #endregion Properties

        /// <summary>
        /// updates the entry via an expedited SDO communication
        /// </summary>
        private void Update()
        {
            if (Online)
            {
                // The wait cursor covers the synchronous slave write. Every exit from the online
                // branch clears it before any error is shown.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                uint Err;
                string sErrText;
                bool bResult = false;

                // A diagnosis entry is passed straight through. A CoeOdSubEntry is first copied
                // into a new CoeOd.SubEntry whose new parent Entry holds only the index and name,
                // because UpdateEntryToSlave is called with that type.
                if (CoeOdEntryDiag != null)
                {
                    bResult = n_Parent.UpdateEntryToSlave(CoeOdEntryDiag, this.n_valueToWrite, out Err, out sErrText);
                }
                else if (CoeOdEntry != null)
                {
                    CoeOd.SubEntry SubEntry = new CoeOd.SubEntry();
                    SubEntry.CoeOdObject = CoeOdEntry.CoeOdObject;
                    SubEntry.EnumValues = CoeOdEntry.EnumValues;
                    SubEntry.Flags = CoeOdEntry.Flags;
                    SubEntry.FlagsAsString = CoeOdEntry.FlagsAsString;
                    SubEntry.Name = CoeOdEntry.Name;

                    CoeOd.Entry Entry = new CoeOd.Entry();
                    Entry.Index = CoeOdEntry.Parent.Index;
                    Entry.Name = CoeOdEntry.Parent.Name;
                    Entry.Parent = null;
                    Entry.SubEntries = Entry.SubEntries;

                    SubEntry.Parent = Entry;
                    SubEntry.SubIndex = CoeOdEntry.SubIndex;
                    SubEntry.TypeAsString = CoeOdEntry.TypeAsString;
                    SubEntry.Value = CoeOdEntry.Value;
                    SubEntry.ValueAsString = CoeOdEntry.ValueAsString;

                    bResult = n_Parent.UpdateEntryToSlave(SubEntry, this.n_valueToWrite, out Err, out sErrText);
                }
                else
                {
                    // With no entry of either kind there is nothing to write, so the error is
                    // reported with code 0 and empty text.
                    Err = 0;
                    sErrText = string.Empty;
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    n_DeviceVm.ShowMasterError(3640, sErrText, Err);
                    return;
                }

                System.Windows.Input.Mouse.OverrideCursor = null;
                // On success, this branch leaves Value, the display text and the font weight
                // unchanged.
                if (!bResult)
                {
                    n_DeviceVm.ShowMasterError(3640, sErrText, Err);
                    return;
                }
            }
            else
            {
                // Offline, the edit is kept as the init command for this entry, which is created
                // if none exists yet, and the parent is marked as changed.
                n_Parent.ChangedItemValues = true;
                InitCmdsViewModelCoeItem initCmd = n_Parent.SearchInitCommand(this.CoeOdEntry);
                if (initCmd == null)
                {
                    initCmd = n_Parent.NewInitCommand(this.CoeOdEntry);
                    n_Parent.ChangedItemValues = true;
                }
                initCmd.UpdateValueToWrite(this.n_valueToWrite);
                // If the new value formats the same as the entry's current value, the init command
                // adds nothing, so Reset removes it again.
                bool success = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToModified(this.CoeOdEntry, n_Parent.SearchInitCommand(this.CoeOdEntry));

                if (!success)
                {
                    this.Reset();
                    return;
                }

                // Each display property is recomputed from the init command just written, which
                // keeps the value, text and bold weight consistent. CanReset is a computed
                // property, so its change has to be raised explicitly.
                this.Value = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(this.CoeOdEntry, n_Parent.SearchInitCommand(this.CoeOdEntry));
                this.ValueToWrite = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(this.CoeOdEntry, n_Parent.SearchInitCommand(this.CoeOdEntry));
                this.ValueAsString = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToString(this.CoeOdEntry, n_Parent.SearchInitCommand(this.CoeOdEntry));
                this.FontWeight = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToFontWeight(this.CoeOdEntry, n_Parent.SearchInitCommand(this.CoeOdEntry));
                this.OnPropertyChanged("CanReset");
            }
        }

        /// <summary>
        /// resets the entry
        /// </summary>
        private void Reset()
        {
            // The init command is deleted before the recomputation. If the following searches find
            // no command, the helpers fall back to the entry's own value, its string or a dash,
            // and Normal weight.
            n_Parent.ChangedItemValues = true;

            n_Parent.DeleteInitCommand(this.CoeOdEntry);

            this.Value = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(this.CoeOdEntry, n_Parent.SearchInitCommand(this.CoeOdEntry));
            this.ValueToWrite = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(this.CoeOdEntry, n_Parent.SearchInitCommand(this.CoeOdEntry));
            this.ValueAsString = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToString(this.CoeOdEntry, n_Parent.SearchInitCommand(this.CoeOdEntry));
            this.FontWeight = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntryToFontWeight(this.CoeOdEntry, n_Parent.SearchInitCommand(this.CoeOdEntry));
        }

        /// <summary>
        /// returns the value type as coe od datatype
        /// </summary>
        public EcCoeOdDataType GetValueType()
        {
            // Unknown is also returned when the entry exists but holds no value, so callers can
            // treat unread entries like untyped ones.
            if (CoeOdEntry == null || CoeOdEntry.Value == null)
                return EcCoeOdDataType.Unknown;

            return CoeOdEntry.Type;
        }


        /// <summary>
        /// A name and value pair for enum choices. Because ToString returns Name, a list that shows
        /// items as text displays the name, while Value holds the number.
        /// </summary>
        public class MyEnum
        {
            public string Name { get; set; }
            public uint Value { get; set; }

            public override string ToString() { return Name; }
        }
    }
    #endregion CoeOdViewModelItemBase
}
