/*
 * Backs a dialog that edits one CoE init command. The user either picks an entry from the parent's
 * upload or download object dictionary or types an index and subindex, and the view model fills in
 * the value, comment, enum choices and transition flags from that choice. The value is held in two
 * linked forms: the object InitCmdValue and its byte-array string InitCmdValueAsString. Setting
 * either one rewrites the other, through the bound CoeOdSubEntry or, when none is bound, through
 * OdTypeHelper. Apply stays disabled while another init command in the parent uses the same index
 * and subindex, and Apply or Cancel sets DialogResult before requesting close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows.Input;
using EcCore.EcSlaveEsi;
using static EcCore.EcSlaveCoe;
using EcResources.Logger;
using EcViewModel.DialogService;
using EcViewModel.ItemVM;
using EcResources.POU;

namespace EcViewModel.DialogsVM
{
    public class InitCmdEditDialogViewModel : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// uploadOrDownload true selects AccessMode[0] (upload/read) and false selects
        /// AccessMode[1] (download/write). Each argument check ends the constructor when
        /// InternalError.AssertArgument returns true for it, before any field is set.
        /// </summary>
        public InitCmdEditDialogViewModel(InitCmdsViewModel parent, InitCmd coeObject, bool uploadOrDownload)
        {
            if (InternalError.AssertArgument(parent != null, "InitCmdEditDialogViewModel: parent is null"))
                return;

            if (InternalError.AssertArgument(coeObject != null, "InitCmdEditDialogViewModel: coeObject is null"))
                return;

            n_parent = parent;
            n_coeObject = coeObject;

            InitCmdBoolEnumValues = new List<string>() { LangMan[20015].Text, LangMan[20016].Text };
            // The order of this list is relied on elsewhere: index 0 is compared as upload/read,
            // and index 1 as download/write by IsWriteAccess.
            AccessMode = new List<string>() { LangMan[3733].Text, LangMan[3734].Text };
            SelectedAccessMode = uploadOrDownload ? AccessMode[0] : AccessMode[1];

            // Starts as cancel, so a dialog closed without Apply reports ECancel.
            DialogResult = EcViewModel.DialogService.DialogResult.ECancel;
        }
        #endregion Constructor

        #region CleanUp
        /// <summary>
        /// Drops the parent and the cached commands; ApplyChangesCommand and CancelCommand would be
        /// recreated lazily if read again.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            n_parent = null;
            n_applyChangesCommand = null;
            n_cancelCommand = null;
        }
        #endregion

        #region Parent Object
        private InitCmdsViewModel n_parent;
        #endregion Parent Object

        #region Data Object

        private InitCmd n_coeObject;

        #endregion Data Object

        #region DialogResult

        public DialogResult DialogResult { get; private set; }

        #endregion DialogResult

        #region DialogCaption

        public string DialogCaption
        {
            get
            {
                // EditMode false gives text 3700 and true gives text 3701.
                return EditMode == false ? LangMan[3700].Text : LangMan[3701].Text;
            }
        }

        #endregion DialogCaption

        #region EditMode

        public bool EditMode { get; set; }
        
        #endregion EditMode

        #region CoE Dictionary

        public CoeOdViewModel Dictionary
        {
            get
            {
                // Compares the selected text against AccessMode[0]: upload picks the parent's
                // DictionaryUpload, anything else DictionaryDownload.
                if (n_selectedAccessMode == AccessMode[0])
                    return n_parent.DictionaryUpload;
                else
                    return n_parent.DictionaryDownload;
            }
        }

        /// <summary>
        /// Dictionary entry that drives value conversion and naming; while null, values are handled
        /// as raw byte strings by OdTypeHelper.
        /// </summary>
        public CoeOdSubEntry InitCmdCoeOdValue { get; set; }

        #endregion CoE Dictionary

        #region Index

        private uint n_index;

        /// <summary>
        /// Also raises IndexFromUser because both properties read the same field.
        /// </summary>
        public uint Index
        {
            get { return n_index; }
            set
            {
                if (n_index != value)
                {
                    n_index = value;
                    OnPropertyChanged("Index");
                    OnPropertyChanged("IndexFromUser");
                }
            }
        }

        /// <summary>
        /// User-typed index. The entry binding is cleared first, so the InitCmdValue assignment
        /// takes its no-entry branch and keeps the current text as raw bytes instead of
        /// interpreting it with the old entry. Only after that is Index changed.
        /// </summary>
        public uint IndexFromUser
        {
            get { return Index; }
            set
            {
                if (Index != value)
                {
                    InitCmdCoeOdValue = null;
                    InitCmdValue = OdTypeHelper.ConvertToByteArrayAsString(InitCmdValueAsString);
                    Index = value;
                    OnPropertyChanged("IndexFromUser");
                }
            }
        }
        #endregion Index

        #region SubIndex

        private uint n_subIndex;

        public uint SubIndex
        {
            get { return n_subIndex; }
            set
            {
                if (n_subIndex != value)
                {
                    n_subIndex = value;
                    OnPropertyChanged("SubIndex");
                    OnPropertyChanged("SubIndexFromUser");
                }
            }
        }

        /// <summary>
        /// User-typed subindex, handled in the same order as IndexFromUser: unbind the entry, keep
        /// the value as raw bytes, then change SubIndex.
        /// </summary>
        public uint SubIndexFromUser
        {
            get { return SubIndex; }
            set
            {
                if (SubIndex != value)
                {
                    InitCmdCoeOdValue = null;
                    InitCmdValue = OdTypeHelper.ConvertToByteArrayAsString(InitCmdValueAsString);
                    SubIndex = value;
                    OnPropertyChanged("SubIndexFromUser");
                }
            }
        }
        #endregion SubIndex

        #region Comment

        private string n_comment;
        public string Comment
        {
            get { return n_comment; }
            set
            {
                if (n_comment != value)
                {
                    n_comment = value;
                    OnPropertyChanged("Comment");
                }
            }
        }

        #endregion Comment

        #region DataAsString

        string n_dataAsString;

        public string DataAsString
        {
            get { return n_dataAsString; }
            set
            {
                if (n_dataAsString != value )
                {
                    n_dataAsString = value;
                    OnPropertyChanged("DataAsString");
                }
            }
        }

        #endregion DataAsString

        #region InitCmdValue
        
        /// <summary>
        /// Defaults to a boxed byte 0; the setter also turns null into byte 0.
        /// </summary>
        object n_initCmdValue = (byte)0;

        public object InitCmdValue
        {
            get { return n_initCmdValue; }
            set
            {
                // This is reference comparison on object, so two separately boxed equal numbers
                // still count as a change.
                if (n_initCmdValue != value)
                {
                    n_initCmdValue = (value != null ? value : (byte)0);

                    CoeOdSubEntry LocalInitCmdCoeOdValue = InitCmdCoeOdValue;
                    if (LocalInitCmdCoeOdValue != null)
                    {
                        // The backing field is written directly so the InitCmdValueAsString
                        // setter, with its dictionary lookup, does not run again from here.
                        n_initCmdValueAsString = LocalInitCmdCoeOdValue.ValueToByteArrayString(n_initCmdValue);
                        // Only true inside the SelectedItem setter, so values typed by the user do
                        // not overwrite a Comment they have edited.
                        if (n_duringSelectItem == true)
                            Comment = ((SelectedAccessMode == AccessMode[0] ? "Upload from " : "Download to ") + LocalInitCmdCoeOdValue.Name);

                        DataAsString = LocalInitCmdCoeOdValue.ValueToString(n_initCmdValue);
                        OnPropertyChanged("InitCmdValueAsString");
                    }
                    else
                    {
                        // Without an entry the string form is a plain byte conversion; a selected
                        // item or subitem still supplies the comment name, whether or not a
                        // selection is in progress.
                        n_initCmdValueAsString = OdTypeHelper.ConvertToByteArrayAsString(n_initCmdValue);

                        if (n_selectedItem != null)
                        {
                            if (n_selectedItem is CoeOdViewModelItem)
                                Comment = ((SelectedAccessMode == AccessMode[0] ? "Upload from " : "Download to ") + ((CoeOdViewModelItem)n_selectedItem).Name);

                            if (n_selectedItem is CoeOdViewModelSubItem)
                                Comment = ((SelectedAccessMode == AccessMode[0] ? "Upload from " : "Download to ") + ((CoeOdViewModelSubItem)n_selectedItem).Name);
                        }

                        OnPropertyChanged("InitCmdValueAsString");
                    }

                    OnPropertyChanged("InitCmdValue");
                }
            }
        }
        #endregion InitCmdValue

        #region InitCmdEnumValues

        /// <summary>
        /// Choices offered for the value, taken from the bound entry's EnumValues.
        /// </summary>
        private IEnumerable n_initCmdEnumValues;

        public IEnumerable InitCmdEnumValues
        {
            get { return n_initCmdEnumValues; }
            set
            {
                if (n_initCmdEnumValues != value)
                {
                    n_initCmdEnumValues = value;
                    OnPropertyChanged("InitCmdEnumValues");
                }
            }
        }

        #endregion InitCmdEnumValues

        #region InitCmdValueAsString

        private string n_initCmdValueAsString;

        /// <summary>
        /// Parses text into the value. When no entry is bound and Index is non-zero, it first looks
        /// the entry up in Dictionary.
        /// </summary>
        public string InitCmdValueAsString
        {
            get { return n_initCmdValueAsString; }
            set
            {
                if (n_initCmdValueAsString != value)
                {
                    n_initCmdValueAsString = value;
                    // A null assignment is stored without lookup or notification; CompleteAccess
                    // relies on this to force the next assignment to be treated as a change.
                    if (n_initCmdValueAsString == null)
                        return;

                    CoeOdSubEntry coeOdSubEntry = InitCmdCoeOdValue;

                    if (n_initCmdValueAsString != null)
                    {
                        if (coeOdSubEntry == null)
                        {
                            if (Index != 0)
                            {
                                if (Dictionary != null)
                                {
                                    if (Dictionary.Items != null)
                                    {
                                        // Example: Index 0x2000 with SubIndex 3 finds item 0x2000
                                        // and then scans its subitems for 3. With SubIndex 0 the
                                        // item's own entry is taken.
                                        foreach (CoeOdViewModelItem item in Dictionary.Items)
                                        {
                                            if (Index == item.Index)
                                            {
                                                if (SubIndex == 0)
                                                {
                                                    coeOdSubEntry = item.CoeOdEntry;
                                                    break;
                                                }
                                                if (item.SubItems != null)
                                                {
                                                    foreach (CoeOdViewModelSubItem subitem in item.SubItems)
                                                    {
                                                        if (SubIndex == subitem.SubIndex)
                                                        {
                                                            coeOdSubEntry = subitem.CoeOdEntry;
                                                            break;
                                                        }
                                                    }
                                                }
                                                // The search stops at the first item whose index
                                                // matches, so a missing subindex leaves no entry
                                                // bound.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // With complete access the value stays a raw byte string even if an entry was
                    // found. Otherwise the entry is bound before InitCmdValue is set, so that
                    // setter formats through the entry and replaces the text with the entry's own
                    // byte-string form.
                    if (coeOdSubEntry != null && CompleteAccess == false)
                    {
                        InitCmdCoeOdValue = coeOdSubEntry;
                        InitCmdEnumValues = coeOdSubEntry.EnumValues;
                        InitCmdValue = coeOdSubEntry.ByteArrayStringToValue(n_initCmdValueAsString);
                    }
                    else
                    {
                        InitCmdValue = OdTypeHelper.ConvertToByteArrayAsString(n_initCmdValueAsString);
                    }

                    OnPropertyChanged("InitCmdValueAsString");
                }
            }
        }
        #endregion InitCmdValueAsString

        #region TransitionItoP
        /// <summary>
        /// The five transition flags are plain notifying bools; the SelectedItem setter derives
        /// them from a subitem's read or write flags.
        /// </summary>
        private bool n_transitionItoP;

        public bool TransitionItoP
        {
            get { return n_transitionItoP; }
            set
            {
                if (n_transitionItoP != value)
                {
                    n_transitionItoP = value;
                    OnPropertyChanged("TransitionItoP");
                }
            }
        }
        #endregion TransitionItoP

        #region TransitionPtoS
        private bool n_transitionPtoS;

        public bool TransitionPtoS
        {
            get { return n_transitionPtoS; }
            set
            {
                if (n_transitionPtoS != value)
                {
                    n_transitionPtoS = value;
                    OnPropertyChanged("TransitionPtoS");
                }
            }
        }
        #endregion TransitionPtoS

        #region TransitionStoO
        private bool n_transitionStoO;

        public bool TransitionStoO
        {
            get { return n_transitionStoO; }
            set
            {
                if (n_transitionStoO != value)
                {
                    n_transitionStoO = value;
                    OnPropertyChanged("TransitionStoO");
                }
            }
        }
        #endregion TransitionStoO

        #region TransitionStoP
        private bool n_transitionStoP;

        public bool TransitionStoP
        {
            get { return n_transitionStoP; }
            set
            {
                if (n_transitionStoP != value)
                {
                    n_transitionStoP = value;
                    OnPropertyChanged("TransitionStoP");
                }
            }
        }
        #endregion TransitionStoP

        #region TransitionOtoS
        private bool n_transitionOtoS;

        public bool TransitionOtoS
        {
            get { return n_transitionOtoS; }
            set
            {
                if (n_transitionOtoS != value)
                {
                    n_transitionOtoS = value;
                    OnPropertyChanged("TransitionOtoS");
                }
            }
        }
        #endregion TransitionOtoS

        #region CompleteAccess
        private bool n_completeAccess;

        /// <summary>
        /// After the mode changes, the current text is reassigned through null so the
        /// InitCmdValueAsString setter runs its lookup and conversion again under the new mode. If
        /// the text was already null, both assignments are no-ops.
        /// </summary>
        public bool CompleteAccess
        {
            get { return n_completeAccess; }
            set
            {
                if (n_completeAccess != value)
                {
                    n_completeAccess = value;

                    string localInitCmdValueAsString = InitCmdValueAsString;
                    InitCmdValueAsString = null;
                    InitCmdValueAsString = localInitCmdValueAsString;

                    OnPropertyChanged("CompleteAccess");
                }
            }
        }
        #endregion CompleteAccess

        #region AccessMode
        private string n_selectedAccessMode;
        /// <summary>
        /// Two localized captions: index 0 means upload/read and index 1 means download/write.
        /// </summary>
        public List<String> AccessMode { get; set; }

        /// <summary>
        /// Also notifies the access flags, IsValueEnabled and Dictionary, so the bound view
        /// switches to the other dictionary.
        /// </summary>
        public string SelectedAccessMode
        {
            get { return n_selectedAccessMode; }

            set
            {
                if (n_selectedAccessMode != value)
                {
                    n_selectedAccessMode = value;
                    OnPropertyChanged("SelectedAccessMode");
                    OnPropertyChanged("IsWriteAccess");
                    OnPropertyChanged("IsReadAccess");
                    OnPropertyChanged("IsValueEnabled");
                    OnPropertyChanged("Dictionary");
                }
            }
        }

        private bool n_validate;

        /// <summary>
        /// Also notifies IsValueEnabled, because in read mode this flag decides whether the value
        /// can be edited.
        /// </summary>
        public bool Validate
        {
            get { return n_validate; }

            set
            {
                if (n_validate != value)
                {
                    n_validate = value;
                    OnPropertyChanged("Validate");
                    OnPropertyChanged("IsValueEnabled");
                }
            }
        }

        public bool IsWriteAccess
        {
            get
            {
                // Write access means the download caption, AccessMode[1], is selected.
                return SelectedAccessMode == AccessMode[1];
            }
        }

        public bool IsReadAccess
        {
            get
            {
                return IsWriteAccess == false;
            }
        }

        public bool IsValueEnabled
        {
            get
            {
                // The value is editable for writes, and for reads only when Validate is set.
                return IsWriteAccess || Validate;
            }
        }
        #endregion AccessMode

        #region SelectedItem
        private object n_selectedItem;

        /// <summary>
        /// The order of assignments matters. The entry is bound first so the InitCmdValue
        /// assignment formats through it and, with n_duringSelectItem set, fills Comment. Index and
        /// SubIndex are then set through the plain properties, which, unlike the FromUser variants,
        /// do not clear the entry.
        /// </summary>
        public object SelectedItem
        {
            get { return n_selectedItem; }
            set
            {
                if (n_selectedItem != value)
                {
                    n_selectedItem = value;
                    OnPropertyChanged("SelectedItem");

                    n_duringSelectItem = true;
                    if (n_selectedItem != null)
                    {
                        if (n_selectedItem is CoeOdViewModelItem)
                        {
                            CoeOdViewModelItem item = (CoeOdViewModelItem)n_selectedItem;
                            InitCmdCoeOdValue = item.CoeOdEntry;
                            InitCmdEnumValues = item.CoeOdEntry.EnumValues;
                            InitCmdValue = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(item.CoeOdEntry, null);
                            Index = item.Index;
                            // A top-level item always stands for subindex 0.
                            SubIndex = 0;
                        }
                        else if (n_selectedItem is CoeOdViewModelSubItem)
                        {
                            CoeOdViewModelSubItem subitem = (CoeOdViewModelSubItem)n_selectedItem;
                            InitCmdCoeOdValue = subitem.CoeOdEntry;
                            InitCmdEnumValues = subitem.CoeOdEntry.EnumValues;
                            InitCmdValue = CoeOdViewModelCoeOdTypeHelper.ConvertCoeOdEntry(subitem.CoeOdEntry, null);
                            // A subitem takes its index from its entry's parent.
                            Index = subitem.CoeOdEntry.Parent.Index;
                            SubIndex = subitem.SubIndex;

                            // Check Flags and activate according transition
                            TransitionItoP = false; // always false

                            // Transitions are set in priority order and the chain stops at the
                            // first one that is true; flags further down keep their earlier
                            // values. Example: write access with Write_Start but no Write_Pre
                            // gives PtoS false and StoO true, leaving OtoS and StoP as they were.
                            // Only subitem selections touch these flags.
                            TransitionPtoS = IsWriteAccess ? subitem.Flags2.Contains(ECoeOdFlags.Write_Pre) : subitem.Flags2.Contains(ECoeOdFlags.Read_Pre);

                            if (TransitionPtoS == false)
                            {
                                TransitionStoO = IsWriteAccess ? subitem.Flags2.Contains(ECoeOdFlags.Write_Start) : subitem.Flags2.Contains(ECoeOdFlags.Read_Start);
                                if (TransitionStoO == false)
                                {
                                    TransitionOtoS = IsWriteAccess ? subitem.Flags2.Contains(ECoeOdFlags.Write_End) : subitem.Flags2.Contains(ECoeOdFlags.Read_End);
                                    if (TransitionOtoS == false)
                                    {
                                        TransitionStoP = IsWriteAccess ? subitem.Flags2.Contains(ECoeOdFlags.Write_Start) : subitem.Flags2.Contains(ECoeOdFlags.Read_Start);
                                    }
                                }
                            }
                        }
                    }
                    // Cleared on every path, including a null selection, so later value edits no
                    // longer rewrite Comment.
                    n_duringSelectItem = false;
                }
            }
        }
        #endregion SelectedItem

        #region ScrolledItem
        private object n_scrolledItem;

        /// <summary>
        /// Only moves the view's scroll target, used by PreSelectItem; it changes neither the
        /// selection nor any value.
        /// </summary>
        public object ScrolledItem
        {
            get { return n_scrolledItem; }
            set
            {
                if (n_scrolledItem != value)
                {
                    n_scrolledItem = value;
                    OnPropertyChanged("ScrolledItem");
                }
            }
        }
        #endregion ScrolledItem

        #region Additional Commands

        /// <summary>
        /// Two localized captions built in the constructor for boolean values.
        /// </summary>
        public List<string> InitCmdBoolEnumValues { get; set; }

        #endregion Additional Commands

        #region ICommand MenuItems

        #region ApplyChangesCommand
        private ICommand n_applyChangesCommand;

        public ICommand ApplyChangesCommand
        {
            get
            {
                // Created on first read and cached until dispose. It can execute only while
                // CanApplyChanges is true.
                return n_applyChangesCommand ?? (n_applyChangesCommand = new RelayCommand(param => this.ApplyChanges(), param => this.CanApplyChanges));
            }
        }

        /// <summary>
        /// True only while the SelectedItem setter runs; InitCmdValue reads it to decide whether to
        /// set Comment.
        /// </summary>
        private bool n_duringSelectItem;

        /// <summary>
        /// Blocks duplicates. Example: if another InitCmd in the parent already uses 0x2000 with
        /// subindex 3, entering the same pair returns false. The command being edited is skipped by
        /// reference, and items whose object is not an InitCmd are ignored. With no other match the
        /// result is true.
        /// </summary>
        public bool CanApplyChanges
        {
            get
            {
                foreach (InitCmdsViewModelItem i in n_parent.Items)
                {
                    InitCmd initCmd = i.InitCmdObject as InitCmd;
                    if (initCmd != null && initCmd != n_coeObject)
                    {
                        if (initCmd.Index == Index && initCmd.SubIndex == SubIndex)
                            return false;
                    }
                }
                return true;
            }
        }

        #endregion ApplyChangesCommand

        #region CancelCommand
        private ICommand n_cancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                // Created on first read; whether it can run comes from the base CanClose.
                return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(param => this.Cancel(), param => this.CanClose));
            }
        }

        #endregion CancelCommand

        #endregion ICommand MenuItems

        #region Methods

        private void ApplyChanges()
        {
            // The result is set before the close request so anything reacting to the close already
            // sees EOk.
            DialogResult = EcViewModel.DialogService.DialogResult.EOk;
            OnRequestClose();
        }

        private void Cancel()
        {
            // Sets ECancel explicitly, the same as the initial value, then requests close.
            DialogResult = EcViewModel.DialogService.DialogResult.ECancel;
            OnRequestClose();
        }

        /// <summary>
        /// Scrolls the dictionary view to an entry without selecting it. subIndex 0, or a subindex
        /// that is not found, leaves the scroll on the top-level item. An index that is not found,
        /// or an empty Dictionary, leaves ScrolledItem unchanged.
        /// </summary>
        public void PreSelectItem(uint index, uint subIndex)
        {
            if (Dictionary != null && Dictionary.Items != null)
            {
                foreach (CoeOdViewModelItem item in Dictionary.Items)
                {
                    if (index == item.Index)
                    {
                        ScrolledItem = item;
                        if (subIndex > 0)
                        {
                            foreach (CoeOdViewModelSubItem subitem in item.SubItems)
                            {
                                if (subIndex == subitem.SubIndex)
                                {
                                    ScrolledItem = subitem;
                                    return;
                                }
                            }
                        }
                        return;
                    }
                }
            }
        }

        #endregion Methods

    }

}
