using EcCore;
using EcViewModel.DialogService;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// ViewModel des Dialoges zum Bearbeiten eines Emi-Gruppen Eintrages
    /// </summary>
    public class EditEmiGroupDialogViewModel : ViewModelBase
    {
        // Liefert oder setzt den Dialogtitel
        public string DialogCaption { get; set; }

        // Liefert oder setzt ob ein PropertyEintrag verändert werden soll.
        public bool PropertyMode { get; set; }

        // Verfuegbare Parameternamen
        public List<string> Names { get; set; }

        // Verfuegbare Parameterbeschreibungen
        public List<string> Descriptions { get; set; }

        #region private Member

        private string n_name;
        private string n_description;
        private List<string> n_dataTypes;
        private string n_selectedDataType;
        private bool n_visible;

        #endregion private Member

        #region Commands

        private ICommand n_applyChangesCommand;
        private ICommand n_cancelCommand;

        #endregion Commands

        #region Properties

        /// <summary>
        /// Liefert das Dialoganswer
        /// </summary>
        public DialogResult DialogResult
        {
            get;
            private set;
        }

        /// <summary>
        /// Liefert oder setzt  den Namen
        /// </summary>
        public string Name
        {
            get { return n_name; }
            set
            {
                if (n_name != value)
                {
                    n_name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Liefert oder setzt die Beschreibung
        /// </summary>
        public string Description
        {
            get { return n_description; }
            set
            {
                if (n_description != value)
                {
                    n_description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Liefert oder setzt die Datentypen
        /// </summary>
        public List<string> DataTypes
        {
            get { return n_dataTypes; }
            set
            {
                if (n_dataTypes != value)
                {
                    n_dataTypes = value;
                    OnPropertyChanged("DataTypes");
                }
            }
        }

        /// <summary>
        /// Liefert oder setzt den ausgewählten Datentypen
        /// </summary>
        public string SelectedDataType
        {
            get { return n_selectedDataType; }
            set
            {
                if (n_selectedDataType != value)
                {
                    n_selectedDataType = value;
                    OnPropertyChanged("SelectedDataType");
                }
            }
        }

        /// <summary>
        /// Liefert oder setzt den Datentyp
        /// </summary>
        public EcEmiProperty.EDataType DataType
        {
            get
            {
                return n_selectedDataType != null ? EcEmiManagerHelper.Parse(EcEmiProperty.EDataType.String, n_selectedDataType) : EcEmiProperty.EDataType.String;
            }
            set
            {
                DataTypes = new List<string>();
                DataTypes.Add(EcEmiManagerHelper.GetName(EcEmiProperty.EDataType.String));
                DataTypes.Add(EcEmiManagerHelper.GetName(EcEmiProperty.EDataType.Boolean));
                DataTypes.Add(EcEmiManagerHelper.GetName(EcEmiProperty.EDataType.Number));

                if (value == EcEmiProperty.EDataType.Number)
                    n_selectedDataType = DataTypes[2];
                else if (value == EcEmiProperty.EDataType.Boolean)
                    n_selectedDataType = DataTypes[1];
                else
                    n_selectedDataType = DataTypes[0];

                OnPropertyChanged("DataType");
            }
        }

        /// <summary>
        /// Liefert oder setzt die Sichtbarkeit
        /// </summary>
        public bool Visible
        {
            get { return n_visible; }
            set
            {
                if (n_visible != value)
                {
                    n_visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="EditEmiGroupDialogViewModel" /> Klasse.
        /// </summary>
        public EditEmiGroupDialogViewModel()
        {
            Name = string.Empty;
            Description = string.Empty;
            DataType = EcEmiProperty.EDataType.String;
            Visible = true;

            DialogResult = DialogResult.ECancel;
        }
        #endregion Constructors

        protected override void OnDispose()
        {
            base.OnDispose();

            // clear all commands
            n_applyChangesCommand = null;
            n_cancelCommand = null;
        }

        #region DelegateCommands
        /// <summary>
        /// DelegateCommand liefert den Befehl zum Übernehmen der Eingaben.
        /// </summary>
        public ICommand ApplyChangesCommand
        {
            get
            {
                return n_applyChangesCommand ?? (n_applyChangesCommand = new RelayCommand(param => this.ApplyChanges(), param => CanApplyChanges));
            }
        }

        /// <summary>
        /// DelegateCommand liefert den Befehl zum Schliessen des Dialogs.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(param => this.Cancel(), param => CanClose));
            }
        }
        #endregion DelegateCommands
        #region CanCommands
        
        /// <summary>
        /// Liefert einen Wert, der gesetzt wird, wenn der Dialog gültig ist.
        /// </summary>
        public bool CanApplyChanges
        {
            get
            {
                if (string.IsNullOrEmpty(Name))
                    return false;

                if (string.IsNullOrEmpty(Description))
                    return false;

                if (Names != null && !Names.All(name => !Name.Equals(name)))
                    return false;

                if (Descriptions != null)
                    return Descriptions.All(desc => !Description.Equals(desc));

                return true;
            }
        }
        #endregion CanCommands
        #region Command implementation

        /// <summary>
        /// Übernehmen der Eingaben.
        /// </summary>
        private void ApplyChanges()
        {
            DialogResult = DialogResult.EOk;
            
            OnRequestClose();
        }

        /// <summary>
        /// Verwerfen der Eingaben.
        /// </summary>
        private void Cancel()
        {
            DialogResult = DialogResult.ECancel;
            
            OnRequestClose();
        }
        #endregion Command implementation
    }
}
