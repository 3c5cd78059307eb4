// Stand-in for the engine (EcCore): not the real engine.
// A master-unit description (EMI): name, description, icon and six property groups, read from and
// written to a plain XML file (.emi). A new EcEmi carries the stand-in's default properties.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace EcCore
{
    public class EcEmi
    {
        #region Constants

        internal const string ROOT_ELEMENT = "EcMasterUnit";

        #endregion

        #region Constructors

        public EcEmi()
        {
            Name = "Master";
            Description = "EtherCAT Master";
            MasterGrp = new EcEmiGroup("Master");
            LocalSystemGrp = new EcEmiGroup("LocalSystem");
            RemoteSystemGrp = new EcEmiGroup("RemoteSystem");
            DcGrp = new EcEmiGroup("DC");
            FeaturesGrp = new EcEmiGroup("Features");
            ParamsGrp = new EcEmiGroup("Params");
            DefineDefaults();
        }

        #endregion

        #region Properties

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>The file this master unit was read from or saved to; null for a new one.</summary>
        public string FileName { get; set; }

        public byte[] ImageData16X14 { get; set; }

        /// <summary>Language text id of the master-unit menu (0 = none).</summary>
        public int LanguageId { get; set; }

        /// <summary>True for the master units installed with the program (&lt;install&gt;/EMI); one imported from elsewhere can be saved.</summary>
        public bool ReadOnly { get; internal set; }

        public EcEmiGroup MasterGrp { get; private set; }

        public EcEmiGroup LocalSystemGrp { get; private set; }

        public EcEmiGroup RemoteSystemGrp { get; private set; }

        public EcEmiGroup DcGrp { get; private set; }

        public EcEmiGroup FeaturesGrp { get; private set; }

        public EcEmiGroup ParamsGrp { get; private set; }

        private EcEmiGroup[] Groups
        {
            get { return new[] { MasterGrp, LocalSystemGrp, RemoteSystemGrp, DcGrp, FeaturesGrp, ParamsGrp }; }
        }

        #endregion

        #region Load, save, export

        /// <summary>Reads a master-unit file; throws when the file is missing or not an EMI file.</summary>
        public void Load(string fileName)
        {
            var document = XDocument.Load(fileName);
            FromXml(document.Root);
            FileName = fileName;
            ReadOnly = string.Equals(Path.GetDirectoryName(Path.GetFullPath(fileName)), Path.GetFullPath(EcEmiManager.InstalledDirectory),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Writes this master unit into the user's EMI store (its own file there, or a new one named after it).</summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(FileName) || !EcEmiManager.IsInStore(FileName))
            {
                FileName = EcEmiManager.NewStoreFileName(Name);
            }
            Export(FileName);
            ReadOnly = false;
        }

        /// <summary>Writes this master unit to the given file.</summary>
        public void Export(string fileName)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            new XDocument(ToXml()).Save(fileName);
        }

        internal XElement ToXml()
        {
            var root = new XElement(ROOT_ELEMENT,
                new XAttribute("Name", Name ?? string.Empty),
                new XAttribute("Description", Description ?? string.Empty),
                new XAttribute("LanguageId", LanguageId));
            if (ImageData16X14 != null && ImageData16X14.Length > 0)
            {
                root.Add(new XElement("ImageData16x14", ToHex(ImageData16X14)));
            }
            foreach (var group in Groups)
            {
                root.Add(group.ToXml());
            }
            return root;
        }

        internal void FromXml(XElement root)
        {
            if (root == null || root.Name.LocalName != ROOT_ELEMENT)
            {
                throw new InvalidDataException("Not a master unit (EMI) file.");
            }
            Name = (string)root.Attribute("Name") ?? Name;
            Description = (string)root.Attribute("Description") ?? Description;
            int languageId;
            LanguageId = int.TryParse((string)root.Attribute("LanguageId"), out languageId) ? languageId : 0;
            var image = root.Element("ImageData16x14");
            ImageData16X14 = image != null ? FromHex(image.Value) : null;
            foreach (var xml in root.Elements("Group"))
            {
                var group = Groups.FirstOrDefault(g => g.Name == (string)xml.Attribute("Name"));
                if (group != null)
                {
                    group.FromXml(xml);
                }
            }
        }

        #endregion

        #region Helpers

        private void DefineDefaults()
        {
            const EcEmiProperty.EDataType S = EcEmiProperty.EDataType.String;
            const EcEmiProperty.EDataType I = EcEmiProperty.EDataType.Integer;
            const EcEmiProperty.EDataType B = EcEmiProperty.EDataType.Boolean;

            MasterGrp.Define("UnitName", S, string.Empty);
            MasterGrp.Define("CycleTime", I, "1000");
            MasterGrp.Define("CycleTimeList", S, "250;500;1000;2000;4000;10000");
            MasterGrp.Define("InitCmdsRetries", I, "3");
            MasterGrp.Define("MaxSlaveCount", I, "0");
            MasterGrp.Define("SlaveStartAddress", I, "1");
            MasterGrp.Define("MdpScan", B, "true");
            MasterGrp.Define("ByteAlignProcessImage", B, "false");
            MasterGrp.Define("EditCompleteVariableName", B, "false");
            MasterGrp.Define("ProcessImageWithHeaders", B, "false");
            MasterGrp.Define("OutputPortPhysics", S, "Y");
            MasterGrp.Define("OutputPortVendorId", S, string.Empty);
            MasterGrp.Define("WordAlignEthercatDatagrams", B, "false");

            LocalSystemGrp.Define("NetworkAdapter", I, "0");

            RemoteSystemGrp.Define("IPAddress", S, "127.0.0.1");
            RemoteSystemGrp.Define("Port", I, "6000");
            RemoteSystemGrp.Define("MasterInstance", I, "0");

            DcGrp.Define("ClockAdjustment", I, "0");
            DcGrp.Define("ContinuousPropagationCompensation", B, "false");
            DcGrp.Define("SyncWindowMonitoring", B, "false");

            FeaturesGrp.Define("FoE", B, "true");
            FeaturesGrp.Define("SoE", B, "true");
            FeaturesGrp.Define("ExportVariables", B, "true");
            FeaturesGrp.Define("ExportSlaveNameWithType", B, "false");
            FeaturesGrp.Define("LockVariables", B, "false");
            FeaturesGrp.Define("ShowVariableChart", B, "true");
            FeaturesGrp.Define("ShowVariableComments", B, "true");
        }

        internal static string ToHex(byte[] data)
        {
            var text = new StringBuilder(data.Length * 2);
            foreach (var b in data)
            {
                text.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        internal static byte[] FromHex(string text)
        {
            text = new string((text ?? string.Empty).Where(Uri.IsHexDigit).ToArray());
            var data = new byte[text.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = byte.Parse(text.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return data;
        }

        #endregion
    }
}
