using EcCore;
using EcResources.Language;
using System.Collections.ObjectModel;
using System.Linq;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// EMI-Datei-Eintrag Objekt das im Dialog zum Editieren von EMI-Dateien genutzt wird
    /// </summary>
    public class EditEmiFilesDialogEntry
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der EditEmiFilesDialogEntry Klasse.
        /// </summary>
        /// <param name="parent">übergeordnete Instanz (für Hirarchie)</param>
        public EditEmiFilesDialogEntry(object parent)
        {
            this.Parent = parent;
            this.DataType = EcEmiProperty.EDataType.String;
            this.Children = new ObservableCollection<EditEmiFilesDialogEntry>();
        }
        
        /// <summary>
        /// Kopiert diese Instanz
        /// </summary>
        /// <param name="parent">übergeordnete Instanz (für Hirarchie)</param>
        /// <returns>Kopie</returns>
        public EditEmiFilesDialogEntry Copy(object parent)
        {
            // A parameter entry stays one, with its description and visibility, so a copied master
            // unit still writes its parameters (EditEmiFilesDialogFile.Convert).
            EditEmiFilesDialogEntryParamGrp paramEntry = this as EditEmiFilesDialogEntryParamGrp;
            EditEmiFilesDialogEntry entryCopy = (paramEntry != null) ?
                new EditEmiFilesDialogEntryParamGrp(parent) { Description = paramEntry.Description, Visible = paramEntry.Visible } :
                new EditEmiFilesDialogEntry(parent);
            entryCopy.Name = Name;
            entryCopy.Value = Value;
            entryCopy.GroupIsChangeable = GroupIsChangeable;
            entryCopy.DataType = DataType;
            entryCopy.LangId = LangId;
            
            foreach (EditEmiFilesDialogEntry child in Children)
            {
                entryCopy.Children.Add(child.Copy(entryCopy));
            }

            return entryCopy;
        }
        #region Properties

        /// <summary>
        /// Liefert die übergeordnete Instanz (für Hirarchie)
        /// </summary>
        public object Parent
        {
            get; private set;
        }

        /// <summary>
        /// Liefert oder setzt einen Wert der anzeigt ob das Gruppen-Element bearbeitbar ist
        /// </summary>
        public bool GroupIsChangeable
        {
            get;
            set;
        }

        /// <summary>
        /// Liefert oder setzt den Namen
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Liefert oder setzt den Wert
        /// </summary>
        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// Liefert oder setzt den Wert als Boolean für Sichtbarkeit oder Sperre
        /// </summary>
        public bool ValueForFixedOrVisible
        {
            get
            {
                return ParseBoolean(Value);
            }
            set
            {
                Value = value ? "True" : "False";
                DataType = EcEmiProperty.EDataType.Boolean;
            }
        }

        /// <summary>
        /// Liefert oder setzt den Wert als Text
        /// </summary>
        public string ValueAsUInt32
        {
            get
            {
                uint valueAsUInt32;
                return uint.TryParse(Value, out valueAsUInt32) ? valueAsUInt32.ToString() : "0";
            }
            set
            {
                uint valueAsUInt32;
                Value = uint.TryParse(value, out valueAsUInt32) ? valueAsUInt32.ToString() : "0";
                DataType = EcEmiProperty.EDataType.Number;
            }
        }

        /// <summary>
        /// Liefert oder setzt den Wert als Text
        /// </summary>
        public string ValueAsBool
        {
            get
            {
                return ParseBoolean(Value) ? "True" : "False";
            }
            set
            {
                Value = ParseBoolean(value) ? "True" : "False";
                DataType = EcEmiProperty.EDataType.Boolean;
            }
        }

        private static bool ParseBoolean(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.ToLower().Equals("true"))
                    return true;

                if (value.Equals("1"))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Liefert oder setzt den Datentyp
        /// </summary>
        public EcEmiProperty.EDataType DataType
        {
            get;
            set;
        }

        /// <summary>
        /// Liefert oder setzt die LanguageId
        /// </summary>
        public int LangId
        {
            get;
            set;
        }

        /// <summary>
        /// Liefert den Anzeigenamen
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (LangId > 0)
                {
                    return EcLanguageManager.Instance[LangId].Text;
                }
                else
                {
                    return Name;
                }
            }
        }

        /// <summary>
        /// Liefert den Tooltip
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (LangId > 0)
                {
                    return EcLanguageManager.Instance[LangId].Tooltip;
                }
                else
                {
                    return Name;
                }
            }
        }

        /// <summary>
        /// Liefert einen Wert der kennzeichnet ob der Datentyp Boolean ist
        /// </summary>
        public bool IsBoolean
        {
            get
            {
                return DataType == EcEmiProperty.EDataType.Boolean;
            }
        }

        /// <summary>
        /// Liefert einen Wert der kennzeichnet ob etwas nur lesbar ist
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (EmiFile == null || EmiFile.ReadOnly)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Liefert die EMI-Datei
        /// </summary>
        public EditEmiFilesDialogFile EmiFile
        {
            get
            {
                EditEmiFilesDialogEntry tempParent = this;
                //Die Hirarchie ist maximal 5 Stufen tief
                for (int i = 0; i < 5; i++)
                {
                    if (tempParent.Parent is EditEmiFilesDialogFile)
                    {
                        return tempParent.Parent as EditEmiFilesDialogFile;
                    }
                    else if (tempParent.Parent is EditEmiFilesDialogEntry)
                        tempParent = (tempParent.Parent as EditEmiFilesDialogEntry);
                    else
                        break;
                }
                return null;
            }
        }

        /// <summary>
        /// Liefert oder setzt den Check-Status
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return ParseBoolean(Value);
            }
            set
            {
                if (!IsBoolean)
                    return;
                
                Value = value ? "True" : "False";
            }
        }

        /// <summary>
        /// Liefert die letzte Unterinstanz
        /// </summary>
        public EditEmiFilesDialogEntry LastChild
        {
            get
            {
                return this.Children.Last();
            }
        }

        /// <summary>
        /// Liefert oder setzt die Unterinstanzen
        /// </summary>
        public ObservableCollection<EditEmiFilesDialogEntry> Children
        {
            get;
            set;
        }
        #endregion Properties

        #region Index

        /// <summary>
        /// Liefert eine Unterinstanz mittels Namen
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>Unterinstanz</returns>
        public EditEmiFilesDialogEntry this[string name]
        {
            get
            {
                return this.Children.FirstOrDefault(child => child.Name.Equals(name));
            }
        }

        #endregion Index
    }

    /// <summary>
    /// EMI-Datei-ParameterGrp-Eintrag Objekt das im Dialog zum Editieren von EMI-Dateien genutzt wird
    /// </summary>
    public class EditEmiFilesDialogEntryParamGrp : EditEmiFilesDialogEntry
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der EditEmiFilesDialogEntryParamGrp Klasse.
        /// </summary>
        /// <param name="parent">übergeordnete Instanz (für Hirarchie)</param>
        public EditEmiFilesDialogEntryParamGrp(object parent) : base(parent)
        {
        }

        /// <summary>
        /// Liefert oder setzt die Beschreibung
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Liefert oder setzt die Sichtbarkeit
        /// </summary>
        public bool Visible
        {
            get;
            set;
        }
    }
}
