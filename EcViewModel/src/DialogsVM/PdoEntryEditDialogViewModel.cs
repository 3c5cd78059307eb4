/*
 * Backs a dialog that creates or edits a PDO entry. Init builds an object dictionary view filtered
 * to Rx or Tx objects, fills the data type list from the slave and preselects the type whose name
 * matches PdoEntry.Datatype. In new mode it also proposes the next free index. Picking a
 * dictionary object or subobject copies its name, index, subindex and type into the editable
 * fields. Changing the data type rebuilds the swap options, which depend on its bit size. PdoEntry
 * and EditMode must be set before Init, because Init and the swap update read them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EcCore;
using EcViewModel.DialogService;
using EcViewModel.ItemVM;
using EcViewModel.TreeVM;
using OdDataType = EcCore.EcSlaveCoe.OdDataType;
using PdoEntry = EcCore.EcSlavePdo.PdoEntry;

namespace EcViewModel.DialogsVM
{
    public class PdoEntryEditDialogViewModel : ViewModelBase
    {
        private ICommand n_applyChangesCommand;
        private ICommand n_cancelCommand;
        private string n_name;
        private string n_comment;
        private uint n_index;
        private uint n_subIndex;
        private List<OdDataType> n_datatypes;
        private OdDataType n_selectedDatatype;
        private List<string> n_swaptypes;
        private string n_selectedSwaptype;
        private object n_selectedItem;

        public ICommand ApplyChangesCommand
        {
            // Created once on first access and reused; Apply is enabled only while Name is
            // non-empty.
            get { return n_applyChangesCommand ?? (n_applyChangesCommand = new RelayCommand(param => ApplyChanges(), param => CanApplyChanges)); }
        }

        public ICommand CancelCommand
        {
            get { return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(param => Cancel(), param => CanClose)); }
        }

        #region ViewProperties

        public string DialogCaption
        {
            // Chooses between two localized captions depending on EditMode.
            get { return EditMode ? LangMan[3551].Text : LangMan[3550].Text; }
        }

        public string Name
        {
            get { return n_name; }
            set
            {
                if (n_name == value) return;
                n_name = value;
                OnPropertyChanged("Name");
            }
        }
            
        public string Comment
        {
            get { return n_comment; }
            set
            {
                if (n_comment == value) return;
                n_comment = value;
                OnPropertyChanged("Comment");
            }
        }

        public uint Index
        {
            get { return n_index; }
            set
            {
                if (n_index == value) return;
                n_index = value;
                OnPropertyChanged("Index");
            }
        }

        public uint SubIndex
        {
            get { return n_subIndex; }
            set
            {
                if (n_subIndex == value) return;
                n_subIndex = value;
                OnPropertyChanged("SubIndex");
            }
        }

        public List<OdDataType> Datatypes
        {
            get { return n_datatypes; }
            set
            {
                if (n_datatypes == value) return;

                n_datatypes = value;
                OnPropertyChanged("Datatypes");
            }
        }

        public OdDataType SelectedDatatype
        {
            get { return n_selectedDatatype; }
            set
            {
                if (n_selectedDatatype == value) return;
                // The field is assigned before UpdateSwapDataTypes runs, because that method reads
                // BitLen, which is derived from this field.
                n_selectedDatatype = value;
                UpdateSwapDataTypes();
                OnPropertyChanged("SelectedDatatype");
                OnPropertyChanged("BitLen");
            }
        }

        public uint BitLen
        {
            // Yields 0 while disposing or with no type selected. Since 0 passes both modulo checks
            // in UpdateSwapDataTypes, all swap options are offered then.
            get { return isDisposing || n_selectedDatatype == null ? 0 : n_selectedDatatype.BitSize; }
        }

        public List<string> Swaptypes
        {
            get { return n_swaptypes; }
            set
            {
                if (n_swaptypes == value) return;
                n_swaptypes = value;
                OnPropertyChanged("Swaptypes");
            }
        }

        public string SelectedSwaptype
        {
            get { return n_selectedSwaptype; }
            set
            {
                if (n_selectedSwaptype == value) return;
                n_selectedSwaptype = value;
                OnPropertyChanged("SelectedSwaptype");
            }
        }
        #endregion

        public DialogResult DialogResult { get; private set; }
        public PdoEntry PdoEntry { get; set; }
        public bool EditMode { get; set; }

        public bool NewMode
        {
            get { return !EditMode; }
        }

        public object SelectedItem
        {
            get { return n_selectedItem; }
            set
            {
                if (n_selectedItem == value) return;
                n_selectedItem = value;
                UpdatePdoEntryWithDictionaryData();
                // An empty property name tells bindings that every property may have changed,
                // since dictionary data can update name, index, subindex, type and swap list at
                // once.
                OnPropertyChanged(string.Empty);
            }
        }

        public bool CanApplyChanges
        {
            get
            {
                return !string.IsNullOrEmpty(Name);
            }
        }

        public PdoEntryEditDialogViewModel()
        {
            // The result stays ECancel unless ApplyChanges runs.
            DialogResult = DialogResult.ECancel;
        }

        public CoeOdViewModel Dictionary { get; set; }

        private void ApplyChanges()
        {
            DialogResult = DialogResult.EOk;
            OnRequestClose();
        }

        private void Cancel()
        {
            DialogResult = DialogResult.ECancel;
            OnRequestClose();
        }

        public void Init(EcSlave slave, bool isOutput, ReadOnlyCollection<PdoEntry> pdoEntries)
        {
            // isOutput selects the ERx filter; otherwise the ETx filter is used.
            Dictionary = new CoeOdViewModel(null, null, slave, null, isOutput ? CoeOdViewModel.CoeOdFilter.ERx : CoeOdViewModel.CoeOdFilter.ETx);
            Dictionary.UpdateOds();

            n_datatypes = slave.CoeGenOdDataTypes();
            if (n_datatypes.Count > 0)
            {
                // Assigned through the field, bypassing the setter, as the fallback when no type
                // name matches PdoEntry.Datatype. The loop then applies only the first match
                // through the setter.
                n_selectedDatatype = n_datatypes[0];
                foreach (var odi in Datatypes.Where(datatype => datatype.Name.Equals(PdoEntry.Datatype)))
                {
                    SelectedDatatype = odi;
                    break;
                }
            }

            // Needed because the fallback assignment skipped the setter's swap update; when a
            // match was found, this simply rebuilds the same list again.
            UpdateSwapDataTypes();

            if (!EditMode)
            {
                // Search the highest pdo entry index and use by default the next
                uint maxIndex = pdoEntries.Aggregate<PdoEntry, uint>(0, (current, locPdoEntry) => Math.Max(current, locPdoEntry.Index));
                // With a seed of 0, entries with indexes 5 and 9 give 10, and an empty collection
                // gives 1.
                Index = maxIndex + 1;
                SubIndex = 0;
            }
        }

        private void UpdatePdoEntryWithDictionaryData()
        {
            // A null selection, or any other item type, leaves the fields unchanged.
            if (n_selectedItem == null) return;
            if (n_selectedItem is CoeOdViewModelItem)
            {
                var item = (CoeOdViewModelItem) n_selectedItem;
                Name = item.Name;
                Index = item.Index;
                var buildinDataType = item.GetValueType();

                // A whole object is treated as subindex 0.
                SubIndex = 0;
                // The type is matched by comparing list names with the name generated for the
                // item's built-in value type.
                foreach (var odi in Datatypes.Where(datatype => datatype.Name.Equals(EcCoeOdDataTypeHelper.GetName(buildinDataType, 0))))
                {
                    SelectedDatatype = odi;
                    break;
                }
            }
            else if (n_selectedItem is CoeOdViewModelSubItem)
            {
                var item = (CoeOdViewModelSubItem) n_selectedItem;
                Name = item.Name;
                // A subobject takes its index from its parent object and keeps its own subindex.
                Index = item.CoeOdEntry.Parent.Index;
                SubIndex = item.SubIndex;
                var buildinDataType = item.GetValueType();
                foreach (var odi in Datatypes.Where(datatype => datatype.Name.Equals(EcCoeOdDataTypeHelper.GetName(buildinDataType, 0))))
                {
                    SelectedDatatype = odi;
                    break;
                }
            }
        }

        private void UpdateSwapDataTypes()
        {
            var tmp = new List<string> { LangMan[3562].Text };
            // An 8-bit type gets only the first option, a 16-bit type two options, and 32- or
            // 64-bit types all four.
            if (BitLen % 16 == 0)
                tmp.Add(LangMan[3563].Text);
            if (BitLen % 32 == 0)
            {
                tmp.Add(LangMan[3564].Text);
                tmp.Add(LangMan[3565].Text);
            }

            Swaptypes = tmp;

            // SwapData is used as a position in the rebuilt list; if it is beyond the options
            // allowed for the current size, the first option is chosen. For example, SwapData 3
            // with a 16-bit type (2 options) selects position 0.
            n_selectedSwaptype = Swaptypes[(int)PdoEntry.SwapData < Swaptypes.Count ? (int)PdoEntry.SwapData : 0];
            // Raised explicitly because the field was assigned directly, bypassing the
            // SelectedSwaptype setter.
            OnPropertyChanged("SelectedSwaptype");
        }
    }
}
