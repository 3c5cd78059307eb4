/*
 * Holds the input of a dialog that creates or edits a slave variable: name, data type, group,
 * count, array flag and comment. Data types come from the slave's XML data when that is supported,
 * which also hides the create-as-array option; otherwise they come from the generated CoE types.
 * ApplyChanges and Cancel set DialogResult before requesting close, and the caller reads the
 * properties afterwards. Groups starts empty, and the caller can preselect entries by exact name
 * with the two select methods.
 */
using System;
using System.Collections.Generic;
using EcBase;
using EcCore;
using OdDataType = EcCore.EcSlaveCoe.OdDataType;
using EcResources.Language;
using EcResources.Logger;
using EcViewModel.DialogService;
using System.Windows.Input;

namespace EcViewModel.DialogsVM {

    // This file contains view model for variable edit dialog.
    public class VariableEditDialogViewModel : ViewModelBase {

        #region Constructor.

        public VariableEditDialogViewModel(EcSlave slave) 
        {
            // After an early return the lists stay null and DialogResult keeps its default value.
            if (InternalError.AssertArgument(slave != null, "VariableEditDialogViewModel: slave is null"))
                return;

            // The result starts as cancel, so closing the dialog any way other than ApplyChanges
            // reads as cancelled.
            DialogResult = DialogService.DialogResult.ECancel;
            ShowCreateAsArray = true;
            n_count = 1;

            if (slave.XmlSlaveData.IsSupported) {
                n_datatypes = slave.XmlSlaveData.GetDataTypes();
                ShowCreateAsArray = false;
            } else {
                n_datatypes = EcSlaveCoe.CoeGenOdDataTypes(slave);
            }
            // With an empty type list, SelectedDatatype is left unset.
            if (n_datatypes.Count > 0) 
                n_selectedDatatype = n_datatypes[0];

            n_groups = new List<string>();
        }

        protected override void OnDispose() {
            base.OnDispose();
            n_applyChangesCommand = null;
            n_cancelCommand = null;
        }

        #endregion

        #region Properties.

        public DialogService.DialogResult DialogResult { get; private set; }
        public bool EditMode { get; set; }

        /// <summary>
        /// Setting EditMode raises no change notification, so the view sees the caption as it
        /// stands when it reads this property.
        /// </summary>
        public string DialogCaption {
            get {
                return EditMode ? LangMan[2261].Text : LangMan[2260].Text;
            }
        }

        private string n_name;
        public string Name {
            get { return n_name; }
            set {
                if (n_name != value) {
                    n_name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private List<OdDataType> n_datatypes;
        public List<OdDataType> Datatypes {
            get { return n_datatypes; }
            set {
                if (n_datatypes != value) {
                    n_datatypes = value;
                    OnPropertyChanged("Datatypes");
                }
            }
        }

        private OdDataType n_selectedDatatype;
        public OdDataType SelectedDatatype {
            get { return n_selectedDatatype; }
            set {
                if (n_selectedDatatype != value) {
                    n_selectedDatatype = value;
                    OnPropertyChanged("SelectedDatatype");
                }
            }
        }

        private List<string> n_groups;
        public List<string> Groups {
            get { return n_groups; }
            set {
                if (n_groups != value) {
                    n_groups = value;
                    OnPropertyChanged("Groups");
                }
            }
        }

        private string n_selectedGroup;
        public string SelectedGroup {
            // While nothing has been chosen, the first group is returned without being stored, so
            // the backing field stays null.
            get { return (n_selectedGroup == null && Groups.Count > 0) ? Groups[0]
                             : n_selectedGroup; }
            set {
                if (n_selectedGroup != value) {
                    n_selectedGroup = value;
                    OnPropertyChanged("SelectedGroup");
                }
            }
        }

        private uint n_count;
        public uint Count {
            get { return n_count; }
            set {
                if (n_count != value) {
                    n_count = value;
                    OnPropertyChanged("Count");
                }
            }
        }

        private bool n_handleAsArray;
        public bool HandleAsArray {
            get { return n_handleAsArray; }
            set {
                if (n_handleAsArray != value) {
                    n_handleAsArray = value;
                    OnPropertyChanged("HandleAsArray");
                }
            }
        }

        private string n_comment;
        public string Comment {
            get { return n_comment; }
            set {
                if (n_comment != value) {
                    n_comment = value;
                    OnPropertyChanged("Comment");
                }
            }
        }

        public bool ShowComments { get; set; }
        public bool ShowCreateAsArray { get; set; }

        #endregion

        #region Commands.

        private ICommand n_applyChangesCommand;
        public ICommand ApplyChangesCommand {
            get {
                return n_applyChangesCommand ?? (n_applyChangesCommand = new RelayCommand(
                       param => ApplyChanges(),
                       param => CanApplyChanges));
            }
        }

        private ICommand n_cancelCommand;
        public ICommand CancelCommand {
            get {
                return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(
                       param => Cancel(),
                       param => CanClose));
            }
        }

        #endregion

        #region Commands check.

        /// <summary>
        /// The checks apply only when HandleAsArray is set. For example, a 16-bit type with Count 3
        /// gives 48 bits, 48 % 8 = 0, so it is allowed; a 12-bit type with Count 3 gives 36 bits,
        /// 36 % 8 = 4, so it is rejected.
        /// </summary>
        public bool CanApplyChanges {
            get {
                // Check if this variable can be handled as an array...
                if (HandleAsArray) {
                    // Datatype must have least 8 bit..
                    if (SelectedDatatype.BitSize < 8)
                        return false;

                    // Array length must be in byte allignment...
                    if ((SelectedDatatype.BitSize * Count) % 8 > 0)
                        return false;
                }
                return true;
            }
        }

        #endregion

        #region Commands actions.

        private void ApplyChanges() {
            DialogResult = DialogService.DialogResult.EOk;
            OnRequestClose();
        }

        private void Cancel() {
            DialogResult = DialogService.DialogResult.ECancel;
            OnRequestClose();
        }

        #endregion

        #region Methode.

        /// <summary>
        /// The match is exact and case-sensitive, and the first match wins; with no match the
        /// current selection stays as it is.
        /// </summary>
        public void SelectGroupByName(string name) {
            foreach (string g in Groups) {
                if (g.Equals(name)) {
                    SelectedGroup = g;
                    break;
                }
            }
        }

        /// <summary>
        /// Matches on OdDataType.Name with the same rules: exact, first match wins, and no change
        /// when nothing matches.
        /// </summary>
        public void SelectDataTypeByName(string name) {
            foreach (OdDataType s in Datatypes) {
                if (s.Name.Equals(name)) {
                    SelectedDatatype = s;
                    break;
                }
            }
        }

        #endregion
    }
}
