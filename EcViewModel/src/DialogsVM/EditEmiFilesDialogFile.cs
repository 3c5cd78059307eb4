/*
 * Translates between an EcEmi object and an editable tree for the EMI dialog, and back again.
 * Convert(EcEmi) builds fixed top-level group entries. Each group holds child entries whose Name
 * strings act as keys. Convert(EditEmiFilesDialogFile) reads the tree back purely through those
 * same names via the string indexers, so both methods must agree on every name. The copy
 * constructor deep-copies the tree, reparenting each entry so that its upward EmiFile walk reaches
 * the new file. Entry read-only state, display text and value normalisation all hang off this
 * parent chain.
 */
using EcCore;
using EcResources;
using System.Linq;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// EMI-Datei Objekt das im Dialog zum Editieren von EMI-Dateien genutzt wird
    /// </summary>
    public class EditEmiFilesDialogFile
    {
        /// <summary>
        /// Cache behind the Icon getter. It stays null until Icon is first read and is never reset
        /// afterwards, so a later change to IconAsBytes does not alter an already built Icon.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage n_icon;

        /// <summary>
        /// Initialisiert eine neue Instanz der EditEmiFilesDialogFile Klasse.
        /// </summary>
        public EditEmiFilesDialogFile()
        {
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der EditEmiFilesDialogFile Klasse.
        /// </summary>
        /// <param name="emi">EMI-Datei</param>
        public EditEmiFilesDialogFile(EditEmiFilesDialogFile emi)
        {
            // Assigning the array copies only the reference, so the copy and the source share the
            // same icon bytes. n_icon is not taken over, so the copy builds its own image on first
            // Icon access. ReadOnly is not assigned here, so the copy starts with false.
            this.IconAsBytes = emi.IconAsBytes;
            this.Name = emi.Name;
            this.Description = emi.Description;
            // A fresh collection is required because the parameterless constructor leaves Entries
            // null. The copy must not share the source's collection.
            this.Entries = new System.Collections.ObjectModel.ObservableCollection<EditEmiFilesDialogEntry>();
            
            foreach (EditEmiFilesDialogEntry entry in emi.Entries)
            {
                // Passing this as parent makes each copied entry's EmiFile walk end at the new
                // file rather than the source. IsReadOnly on copied entries therefore reads this
                // instance's ReadOnly. Copy keeps parameter entries as
                // EditEmiFilesDialogEntryParamGrp with Description and Visible, so Convert back
                // still writes them.
                this.Entries.Add(entry.Copy(this));
            }
        }

        #region Properties

        /// <summary>
        /// Liefert das Icon
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage Icon
        {
            // Built once and then cached in n_icon.
            get
            {
                // When IconAsBytes holds data, the image is decoded from those bytes. When it is
                // null, a bundled resource image is used instead, so Icon is not left empty just
                // because no bytes are set.
                return n_icon ?? (n_icon = IconAsBytes != null ? EcUtility.ArrayToImage(IconAsBytes) :
                    EcResourcesHelper.GetBitmapImage("at.png"));
            }
        }

        /// <summary>
        /// Liefert oder setzt das Icon als Byte-Feld
        /// </summary>
        public byte[] IconAsBytes
        {
            // Raw icon bytes, taken from EcEmi.ImageData16X14 in Convert and written back by
            // reference in the reverse Convert.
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
        /// Liefert oder setzt die Beschreibung
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Liefert oder setzt einen Wert der kennzeichnet ob etwas nur lesbar ist
        /// </summary>
        public bool ReadOnly
        {
            // Entries read this through their EmiFile walk. An entry whose walk does not reach a
            // file reports IsReadOnly true regardless of this value. Convert(EcEmi) sets it from
            // EcEmi.ReadOnly.
            get;
            set;
        }

        /// <summary>
        /// Liefert den letzten EMI-Datei-Eintrag
        /// </summary>
        public EditEmiFilesDialogEntry LastEntry
        {
            get
            {
                // Enumerable.Last throws InvalidOperationException on an empty collection, and
                // fails if Entries is still null. Convert calls it only right after adding a
                // group, so there it always returns the group just added.
                return this.Entries.Last();
            }
        }

        /// <summary>
        /// Liefert oder setzt die Einträge
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<EditEmiFilesDialogEntry> Entries
        {
            // Null after the parameterless constructor until Convert or the copy constructor
            // assigns a collection.
            get;
            set;
        }

        /// <summary>
        /// Liefert einen EMI-Datei-Eintrag
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>EMI-Datei-Eintrag</returns>
        public EditEmiFilesDialogEntry this[string name]
        {
            get
            {
                // Returns the first entry whose Name matches exactly, using case-sensitive ordinal
                // string comparison. It returns null when none matches, so the chained lookups in
                // the reverse Convert throw NullReferenceException for any missing group or child
                // name. Every entry needs a non-null Name, because Equals is called on it. With
                // duplicate names, only the first is ever found.
                return this.Entries.FirstOrDefault(child => child.Name.Equals(name));
            }
        }

        #endregion Properties

        #region Convert

        /// <summary>
        /// Konvertiert das Ec-EMI-Datei-Objekt in einen view-modellspezifischen EMI-Datei-Objekt
        /// </summary>
        /// <param name="emi">Ec-EMI-Datei-Objekt</param>
        /// <returns>view-modellspezifischer EMI-Datei-Objekt</returns>
        public static EditEmiFilesDialogFile Convert(EcEmi emi)
        {
            // Builds the dialog tree from an EcEmi. The fixed groups come first, in the order
            // MasterGrp, LocalSystemGrp, RemoteSystemGrp, DcGrp, FeaturesGrp, then ParamsGrp last.
            EditEmiFilesDialogFile tempVMFile = new EditEmiFilesDialogFile();
            tempVMFile.Name = emi.Name;
            if (emi.FileName != null &&
               emi.FileName.LastIndexOf('\\') != -1)
            {   
                tempVMFile.Name = emi.FileName.Substring(emi.FileName.LastIndexOf('\\') + 1);
            }

            // Only the byte array reference is stored; the image itself is built lazily by Icon.
            tempVMFile.IconAsBytes = emi.ImageData16X14;
            tempVMFile.Name = emi.Name;
            tempVMFile.Description = emi.Description;
            tempVMFile.Entries = new System.Collections.ObjectModel.ObservableCollection<EditEmiFilesDialogEntry>();
            // Carried over so that every entry's IsReadOnly reflects whether the source EMI is
            // read-only.
            tempVMFile.ReadOnly = emi.ReadOnly;
            #region generate the gui entries of the EMI-File

            #region General parameters

            // Groups are parented to the file and their children to the group just added. An
            // entry's EmiFile walk therefore needs two steps, well within the five-level limit.
            // LangId drives DisplayName and ToolTip through the language manager. Because the
            // initializer runs Name, then LangId, then the value setter, the value setter's
            // DataType assignment is the one that sticks.
            tempVMFile.Entries.Add(new EditEmiFilesDialogEntry(tempVMFile) { Name = "MasterGrp", LangId = 5574 });
            // ValueForFixedOrVisible stores the flag as the text "True" or "False" and switches
            // DataType to Boolean. The reverse Convert reads the flag back through the same
            // property.
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.MasterGrp.Visible});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "LockGroup", LangId = 5580, ValueForFixedOrVisible = emi.MasterGrp.Fixed});
            // A plain Value assignment keeps the String DataType set by the entry constructor, so
            // UnitName is edited as free text.
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "UnitName", LangId = 5551, Value = emi.MasterGrp["UnitName"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowUnitName", LangId = 5552, ValueForFixedOrVisible = emi.MasterGrp["UnitName"].Visible});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "LockUnitName", LangId = 5581, ValueForFixedOrVisible = emi.MasterGrp["UnitName"].Fixed});
            // ValueAsUInt32 normalises the text and sets DataType to Number. For example, "1000"
            // stays "1000", while "abc", "-5" or null all become "0", because uint.TryParse fails
            // on them.
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "CycleTime", LangId = 5553, ValueAsUInt32 = emi.MasterGrp["CycleTime"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowCycleTime", LangId = 5554, ValueForFixedOrVisible = emi.MasterGrp["CycleTime"].Visible});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "LockCycleTime", LangId = 5582, ValueForFixedOrVisible = emi.MasterGrp["CycleTime"].Fixed});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "CycleTimeList", LangId = 5555, Value = emi.MasterGrp["CycleTimeList"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "InitCmdsRetries", LangId = 5556, ValueAsUInt32 = emi.MasterGrp["InitCmdsRetries"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "MaxSlaveCount", LangId = 5557, ValueAsUInt32 = emi.MasterGrp["MaxSlaveCount"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "SlaveStartAddress", LangId = 5558, ValueAsUInt32 = emi.MasterGrp["SlaveStartAddress"].Value});
            // ValueAsBool maps "1" or any casing of "true" to "True" and everything else to
            // "False". For example, "TRUE" becomes "True", while "yes" or null become "False". It
            // also marks the entry Boolean, so its IsChecked setter takes effect.
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "MdpScan", LangId = 5559, ValueAsBool = emi.MasterGrp["MdpScan"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ByteAlignProcessImage", LangId = 5560, ValueAsBool = emi.MasterGrp["ByteAlignProcessImage"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "EditCompleteVariableName", LangId = 5591, ValueAsBool = emi.MasterGrp["EditCompleteVariableName"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ProcessImageWithHeaders", LangId = 5592, ValueAsBool = emi.MasterGrp["ProcessImageWithHeaders"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "OutputPortPhysics", LangId = 5593, Value = emi.MasterGrp["OutputPortPhysics"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "OutputPortVendorId", LangId = 5594, Value = emi.MasterGrp["OutputPortVendorId"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "WordAlignEthercatDatagrams", LangId = 5597, ValueAsBool = emi.MasterGrp["WordAlignEthercatDatagrams"].Value});
            // Same layout as MasterGrp, with ShowGroup and LockGroup first. Group entries reuse
            // child names such as ShowGroup, which is fine because lookups are always scoped to
            // one group.
            tempVMFile.Entries.Add(new EditEmiFilesDialogEntry(tempVMFile) { Name = "LocalSystemGrp", LangId = 5575 });
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.LocalSystemGrp.Visible});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "LockGroup", LangId = 5580, ValueForFixedOrVisible = emi.LocalSystemGrp.Fixed});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "NetworkAdapter", LangId = 5561, ValueAsUInt32 = emi.LocalSystemGrp["NetworkAdapter"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowNetworkAdapter", LangId = 5562, ValueForFixedOrVisible = emi.LocalSystemGrp["NetworkAdapter"].Visible});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "LockNetworkAdapter", LangId = 5583, ValueForFixedOrVisible = emi.LocalSystemGrp["NetworkAdapter"].Fixed});
            // Remote settings. IPAddress stays a String entry, while Port and MasterInstance are
            // normalised to unsigned numbers.
            tempVMFile.Entries.Add(new EditEmiFilesDialogEntry(tempVMFile) { Name = "RemoteSystemGrp", LangId = 5576 });
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.RemoteSystemGrp.Visible});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "LockGroup", LangId = 5580, ValueForFixedOrVisible = emi.RemoteSystemGrp.Fixed});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "IPAddress", LangId = 5563, Value = emi.RemoteSystemGrp["IPAddress"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowIPAddress", LangId = 5564, ValueForFixedOrVisible = emi.RemoteSystemGrp["IPAddress"].Visible});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "LockIPAddress", LangId = 5584, ValueForFixedOrVisible = emi.RemoteSystemGrp["IPAddress"].Fixed});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "Port", LangId = 5565, ValueAsUInt32 = emi.RemoteSystemGrp["Port"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowPort", LangId = 5566, ValueForFixedOrVisible = emi.RemoteSystemGrp["Port"].Visible});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "LockPort", LangId = 5585, ValueForFixedOrVisible = emi.RemoteSystemGrp["Port"].Fixed});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "MasterInstance", LangId = 5567, ValueAsUInt32 = emi.RemoteSystemGrp["MasterInstance"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowMasterInstance", LangId = 5568, ValueForFixedOrVisible = emi.RemoteSystemGrp["MasterInstance"].Visible});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "LockMasterInstance", LangId = 5586, ValueForFixedOrVisible = emi.RemoteSystemGrp["MasterInstance"].Fixed});
            // DcGrp has a ShowGroup entry but no LockGroup. The Fixed flag of ClockAdjustment is
            // exposed under the name FixedClockAdjustment, which the reverse Convert reads by that
            // exact name.
            tempVMFile.Entries.Add(new EditEmiFilesDialogEntry(tempVMFile) { Name = "DcGrp", LangId = 5577 });
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.DcGrp.Visible});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ClockAdjustment", LangId = 5569, ValueAsUInt32 = emi.DcGrp["ClockAdjustment"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "FixedClockAdjustment", LangId = 5570, ValueForFixedOrVisible = emi.DcGrp["ClockAdjustment"].Fixed});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ContinuousPropagationCompensation", LangId = 5587, ValueAsBool = emi.DcGrp["ContinuousPropagationCompensation"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "SyncWindowMonitoring", LangId = 5588, ValueAsBool = emi.DcGrp["SyncWindowMonitoring"].Value});
            // FeaturesGrp has no Show or Lock entries; each of its children is a Boolean flag
            // normalised through ValueAsBool.
            tempVMFile.Entries.Add(new EditEmiFilesDialogEntry(tempVMFile) { Name = "FeaturesGrp", LangId = 5578 });
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "FoE", LangId = 5571, ValueAsBool = emi.FeaturesGrp["FoE"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "SoE", LangId = 5596, ValueAsBool = emi.FeaturesGrp["SoE"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ExportVariables", LangId = 5572, ValueAsBool = emi.FeaturesGrp["ExportVariables"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ExportSlaveNameWithType", LangId = 5573, ValueAsBool = emi.FeaturesGrp["ExportSlaveNameWithType"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "LockVariables", LangId = 5589, ValueAsBool = emi.FeaturesGrp["LockVariables"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowVariableChart", LangId = 5590, ValueAsBool = emi.FeaturesGrp["ShowVariableChart"].Value});
            tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntry(tempVMFile.LastEntry) { Name = "ShowVariableComments", LangId = 5595, ValueAsBool = emi.FeaturesGrp["ShowVariableComments"].Value});
            // ParamsGrp is added last, so LastEntry refers to it for the rest of this method.
            tempVMFile.Entries.Add(new EditEmiFilesDialogEntry(tempVMFile) { Name = "ParamsGrp", LangId = 5579 });

            // Among the groups built here, this is the only one marked GroupIsChangeable.
            tempVMFile.LastEntry.GroupIsChangeable = true;
            // Each dictionary key is used to fetch its EcEmiProperty again through the ParamsGrp
            // indexer. Children appear in the dictionary's enumeration order.
            foreach (System.Collections.Generic.KeyValuePair<string, EcEmiProperty> kvp in emi.ParamsGrp.Properties)
            {
                // Parameter children use the subclass so that they can hold Description and
                // Visible. Unlike the fixed entries, their DataType is copied from the source
                // property and not derived from a value setter.
                tempVMFile.LastEntry.Children.Add(new EditEmiFilesDialogEntryParamGrp(tempVMFile.LastEntry)
                {
                    Name = emi.ParamsGrp[kvp.Key].Name,
                    Value = emi.ParamsGrp[kvp.Key].Value,
                    DataType = emi.ParamsGrp[kvp.Key].DataType,
                    Description = emi.ParamsGrp[kvp.Key].Description,
                    Visible = emi.ParamsGrp[kvp.Key].Visible
                });
            }

            #endregion General parameters

            #endregion generate the gui entries of the EMI-File

            // The returned tree has exactly the group and child names that the reverse Convert
            // looks up.
            return tempVMFile;
        }

        #endregion Convert

        #region Convert
        /// <summary>
        /// Konvertiert das view-modellspezifische EMI-Datei-Objekt in ein Ec-EMI-Datei-Objekt
        /// </summary>
        /// <param name="file">view-modellspezifische EMI-Datei-Objekt</param>
        /// <returns>Ec-EMI-Datei-Objekt</returns>
        public static EcEmi Convert(EditEmiFilesDialogFile file)
        {
            // Rebuilds an EcEmi solely from entries found by name. The tree must therefore have
            // the shape that Convert(EcEmi) or the copy constructor produces, or a lookup yields
            // null and the chained indexer throws. The ReadOnly state of the tree is not written
            // back.
            EcEmi emiDataOut = new EcEmi();
            // The new EcEmi shares the same byte array as the dialog file.
            emiDataOut.ImageData16X14 = file.IconAsBytes;
            emiDataOut.Name = file.Name;
            emiDataOut.Description = file.Description;

            // ValueForFixedOrVisible parses the stored text: "True" in any casing, or "1", gives
            // true, and anything else gives false.
            emiDataOut.MasterGrp.Visible = file["MasterGrp"]["ShowGroup"].ValueForFixedOrVisible;
            emiDataOut.MasterGrp.Fixed = file["MasterGrp"]["LockGroup"].ValueForFixedOrVisible;

            // Text values are written back unchanged. Numeric and Boolean entries already hold
            // normalised text from the setters used in Convert(EcEmi).
            emiDataOut.MasterGrp["UnitName"].Value = file["MasterGrp"]["UnitName"].Value;
            emiDataOut.MasterGrp["UnitName"].Visible = file["MasterGrp"]["ShowUnitName"].ValueForFixedOrVisible;
            emiDataOut.MasterGrp["UnitName"].Fixed = file["MasterGrp"]["LockUnitName"].ValueForFixedOrVisible;

            emiDataOut.MasterGrp["CycleTime"].Value = file["MasterGrp"]["CycleTime"].Value;
            emiDataOut.MasterGrp["CycleTime"].Visible = file["MasterGrp"]["ShowCycleTime"].ValueForFixedOrVisible;
            emiDataOut.MasterGrp["CycleTime"].Fixed = file["MasterGrp"]["LockCycleTime"].ValueForFixedOrVisible;

            emiDataOut.MasterGrp["CycleTimeList"].Value = file["MasterGrp"]["CycleTimeList"].Value;

            emiDataOut.MasterGrp["InitCmdsRetries"].Value = file["MasterGrp"]["InitCmdsRetries"].Value;
            emiDataOut.MasterGrp["MaxSlaveCount"].Value = file["MasterGrp"]["MaxSlaveCount"].Value;
            emiDataOut.MasterGrp["SlaveStartAddress"].Value = file["MasterGrp"]["SlaveStartAddress"].Value;
            emiDataOut.MasterGrp["MdpScan"].Value = file["MasterGrp"]["MdpScan"].Value;
            emiDataOut.MasterGrp["ByteAlignProcessImage"].Value = file["MasterGrp"]["ByteAlignProcessImage"].Value;
            emiDataOut.MasterGrp["EditCompleteVariableName"].Value = file["MasterGrp"]["EditCompleteVariableName"].Value;
            emiDataOut.MasterGrp["ProcessImageWithHeaders"].Value = file["MasterGrp"]["ProcessImageWithHeaders"].Value;

            emiDataOut.MasterGrp["OutputPortPhysics"].Value = file["MasterGrp"]["OutputPortPhysics"].Value;
            emiDataOut.MasterGrp["OutputPortVendorId"].Value = file["MasterGrp"]["OutputPortVendorId"].Value;

            emiDataOut.MasterGrp["WordAlignEthercatDatagrams"].Value = file["MasterGrp"]["WordAlignEthercatDatagrams"].Value;

            // Same pattern as MasterGrp: group flags first, then the single NetworkAdapter value
            // with its own Show and Lock flags.
            emiDataOut.LocalSystemGrp.Visible = file["LocalSystemGrp"]["ShowGroup"].ValueForFixedOrVisible;
            emiDataOut.LocalSystemGrp.Fixed = file["LocalSystemGrp"]["LockGroup"].ValueForFixedOrVisible;
            emiDataOut.LocalSystemGrp["NetworkAdapter"].Value = file["LocalSystemGrp"]["NetworkAdapter"].Value;
            emiDataOut.LocalSystemGrp["NetworkAdapter"].Visible = file["LocalSystemGrp"]["ShowNetworkAdapter"].ValueForFixedOrVisible;
            emiDataOut.LocalSystemGrp["NetworkAdapter"].Fixed = file["LocalSystemGrp"]["LockNetworkAdapter"].ValueForFixedOrVisible;

            // Each remote setting writes its Value, then its Visible and Fixed flags from the
            // matching Show and Lock entries.
            emiDataOut.RemoteSystemGrp.Visible = file["RemoteSystemGrp"]["ShowGroup"].ValueForFixedOrVisible;
            emiDataOut.RemoteSystemGrp.Fixed = file["RemoteSystemGrp"]["LockGroup"].ValueForFixedOrVisible;
            emiDataOut.RemoteSystemGrp["IPAddress"].Value = file["RemoteSystemGrp"]["IPAddress"].Value;
            emiDataOut.RemoteSystemGrp["IPAddress"].Visible = file["RemoteSystemGrp"]["ShowIPAddress"].ValueForFixedOrVisible;
            emiDataOut.RemoteSystemGrp["IPAddress"].Fixed = file["RemoteSystemGrp"]["LockIPAddress"].ValueForFixedOrVisible;
            emiDataOut.RemoteSystemGrp["Port"].Value = file["RemoteSystemGrp"]["Port"].Value;
            emiDataOut.RemoteSystemGrp["Port"].Visible = file["RemoteSystemGrp"]["ShowPort"].ValueForFixedOrVisible;
            emiDataOut.RemoteSystemGrp["Port"].Fixed = file["RemoteSystemGrp"]["LockPort"].ValueForFixedOrVisible;
            emiDataOut.RemoteSystemGrp["MasterInstance"].Value = file["RemoteSystemGrp"]["MasterInstance"].Value;
            emiDataOut.RemoteSystemGrp["MasterInstance"].Visible = file["RemoteSystemGrp"]["ShowMasterInstance"].ValueForFixedOrVisible;
            emiDataOut.RemoteSystemGrp["MasterInstance"].Fixed = file["RemoteSystemGrp"]["LockMasterInstance"].ValueForFixedOrVisible;

            // Only the group's Visible flag is written, since the tree has no LockGroup entry
            // under DcGrp. The per-property Fixed comes from FixedClockAdjustment.
            emiDataOut.DcGrp.Visible = file["DcGrp"]["ShowGroup"].ValueForFixedOrVisible;
            emiDataOut.DcGrp["ClockAdjustment"].Value = file["DcGrp"]["ClockAdjustment"].Value;
            emiDataOut.DcGrp["ClockAdjustment"].Fixed = file["DcGrp"]["FixedClockAdjustment"].ValueForFixedOrVisible;
            emiDataOut.DcGrp["ContinuousPropagationCompensation"].Value = file["DcGrp"]["ContinuousPropagationCompensation"].Value;
            emiDataOut.DcGrp["SyncWindowMonitoring"].Value = file["DcGrp"]["SyncWindowMonitoring"].Value;

            // FeaturesGrp writes values only; neither group nor per-property Visible or Fixed
            // flags are set here.
            emiDataOut.FeaturesGrp["FoE"].Value = file["FeaturesGrp"]["FoE"].Value;
            emiDataOut.FeaturesGrp["SoE"].Value = file["FeaturesGrp"]["SoE"].Value;
            emiDataOut.FeaturesGrp["ExportVariables"].Value = file["FeaturesGrp"]["ExportVariables"].Value;
            emiDataOut.FeaturesGrp["ExportSlaveNameWithType"].Value = file["FeaturesGrp"]["ExportSlaveNameWithType"].Value;
            emiDataOut.FeaturesGrp["LockVariables"].Value = file["FeaturesGrp"]["LockVariables"].Value;
            emiDataOut.FeaturesGrp["ShowVariableChart"].Value = file["FeaturesGrp"]["ShowVariableChart"].Value;
            emiDataOut.FeaturesGrp["ShowVariableComments"].Value = file["FeaturesGrp"]["ShowVariableComments"].Value;


            //alle vorherigen Eintraege loeschen
            emiDataOut.ParamsGrp.Properties.Clear();
            //alle Parameter anlegen
            foreach (EditEmiFilesDialogEntry entry in file["ParamsGrp"].Children)
            {
                // The properties dictionary is cleared first, so parameters removed in the dialog
                // are dropped. This first pass creates an empty EcEmiProperty for every name,
                // owned by ParamsGrp, before any values are set in the second pass.
                emiDataOut.ParamsGrp.AddProperty(entry.Name, new EcEmiProperty(emiDataOut.ParamsGrp));
            }
            //alle Werte setzen
            foreach (EditEmiFilesDialogEntry entry in file["ParamsGrp"].Children)
            {
                // Each entry is fetched again by name, so with duplicate names the first entry's
                // data is used. Children that are not EditEmiFilesDialogEntryParamGrp are skipped,
                // and their property keeps the defaults from the first pass.
                EditEmiFilesDialogEntryParamGrp tempEntryAsProperty = file["ParamsGrp"][entry.Name] as EditEmiFilesDialogEntryParamGrp;
                if (tempEntryAsProperty != null)
                {
                    // Name, Value, DataType, Description and Visible are copied from the entry as
                    // edited in the dialog.
                    emiDataOut.ParamsGrp[entry.Name].Name = tempEntryAsProperty.Name;
                    emiDataOut.ParamsGrp[entry.Name].Value = tempEntryAsProperty.Value;
                    emiDataOut.ParamsGrp[entry.Name].DataType = tempEntryAsProperty.DataType;
                    emiDataOut.ParamsGrp[entry.Name].Description = tempEntryAsProperty.Description;
                    emiDataOut.ParamsGrp[entry.Name].Visible = tempEntryAsProperty.Visible;
                }
            }

            // The result is a new EcEmi; the dialog tree and any earlier EcEmi are not modified.
            return emiDataOut;
        }
        #endregion Convert
    }
}
