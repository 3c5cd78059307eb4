/*
 * Lets the user pick a master unit from the descriptions of EcEmiManager.Instance.Emis, with the
 * first one preselected. OkPressed records whether the dialog was closed with OK. Afterwards,
 * GetSelectedEmi maps the chosen description back to an EcEmi by comparing strings.
 */
using EcCore;
using System.Collections.Generic;
using System.Windows.Input;

namespace EcViewModel.DialogsVM
{
    public class SelectMasterUnitDialogViewModel : ViewModelBase
    {
        #region Constructor...

        public SelectMasterUnitDialogViewModel()
        {
            n_masterUnits = new List<string>();

            // The list keeps the manager's order, so index 0 here matches Emis[0], which is also
            // the fallback in GetSelectedEmi.
            foreach (EcEmi emi in EcEmiManager.Instance.Emis)
                n_masterUnits.Add(emi.Description);
            
            // Reading index 0 needs at least one EMI; with an empty list this throws
            // ArgumentOutOfRangeException.
            n_selectedMasterUnit = n_masterUnits[0];
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            n_okCommand = null;
            n_cancelCommand = null;
        }

         #endregion

        #region Properties...

        /// <summary>
        /// Gets or sets master units.
        /// </summary>
        private List<string> n_masterUnits;
        public List<string> MasterUnits
        {
            get { return n_masterUnits; }
            set {
                if (n_masterUnits != value) {
                    n_masterUnits = value;
                    OnPropertyChanged("MasterUnits");
                }
            }
        }

        /// <summary>
        /// Gets or sets selected master unit.
        /// </summary>
        private object n_selectedMasterUnit;
        /// <summary>
        /// The property is typed object so the view can bind any selected item; GetSelectedEmi
        /// compares it through ToString.
        /// </summary>
        public object SelectedMasterUnit
        {
            get { return n_selectedMasterUnit; }
            set {
                if (n_selectedMasterUnit != value) {
                    n_selectedMasterUnit = value;
                    OnPropertyChanged("SelectedMasterUnit");
                }
            }
        }

        #endregion

        #region Commands...

        /// <summary>
        /// Gets ok command.
        /// </summary>
        private ICommand n_okCommand;
        public ICommand OkCommand
        {
            get {
                return n_okCommand ?? (n_okCommand = new RelayCommand(
                       param => Ok(),
                       param => CanOk));
            }
        }

        /// <summary>
        /// Gets cancel command.
        /// </summary>
        private ICommand n_cancelCommand;
        public ICommand CancelCommand
        {
            get {
                return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(
                       param => Cancel(),
                       param => CanClose));
            }
        }

        #endregion

        #region Commands check

        protected bool CanOk
        {
            get {
                return true;
            }
        }

        #endregion

        #region Commands actions

        /// <summary>
        /// Only Ok sets this flag; closing through Cancel or any other way leaves it false.
        /// </summary>
        public bool OkPressed { get; set; }

        private void Ok()
        {
            OkPressed = true;
            OnRequestClose();
        }

        private void Cancel()
        {
            OnRequestClose();
        }

        /// <summary>
        /// Returns the first EMI whose Description equals the selected text, so with duplicate
        /// descriptions the first match wins. A null selection or no match falls back to Emis[0].
        /// </summary>
        public EcEmi GetSelectedEmi()
        {
            if (SelectedMasterUnit != null)
            {
                foreach (EcEmi emi in EcEmiManager.Instance.Emis)
                    if (SelectedMasterUnit.ToString().Equals(emi.Description))
                        return emi;
            }

            return EcEmiManager.Instance.Emis[0];
        }

        #endregion
    }
}
