// Stand-in for the engine (EcResources.Language): not the real engine.
// Texts by id in the active language. Without a text table every id answers "Text(<id>)" with an empty
// tooltip, as EcViewPluginBase.LoadString answers without a host; the ids that the program uses as
// file dialog filters answer a filter ("Files (*.x)|*.x|..."), since the dialog rejects any other text,
// and the ids that it fills with String.Format answer "Text(<id>)" followed by one placeholder per value
// it fills ("Text(348) {0} {1}"), so that the values show.
// A table for a language is the optional file <data folder>/Language/<tag>.txt (e.g. ja-JP.txt), UTF-8,
// one "id<TAB>text[<TAB>tooltip]" per line, '#' starting a comment line, \n and \t standing for line
// feed and tab; ids missing there answer as without a table. The languages are English (en-US) and
// Japanese (ja-JP) plus one per table file of another culture; the first active one is that of the
// user's UI culture, else English.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;


namespace EcResources.Language
{
    /// <summary>
    /// Language list, active language and texts by id.
    /// </summary>
    public class EcLanguageManager
    {
        #region Constants
        private const string _TABLE_FOLDER = "Language";
        private const string _TABLE_EXTENSION = ".txt";
        private static readonly string[] _BUILT_IN_LANGUAGES = { "en-US", "ja-JP" };

        /// <summary>
        /// Texts the program sets as a file dialog Filter (the dialog throws on a text without "|");
        /// {0} is the file extension the caller fills in.
        /// </summary>
        private static readonly Dictionary<int, string> _FILTER_TEXTS = new Dictionary<int, string>
        {
            { 342, "ENI files (*.{0})|*.{0}|All files (*.*)|*.*" },
            { 822, "ESI files (*.xml)|*.xml|All files (*.*)|*.*" },
            { 2242, "CSV files (*.csv)|*.csv|All files (*.*)|*.*" },
            { 2253, "CSV files (*.csv)|*.csv|All files (*.*)|*.*" },
            { 2255, "C header files (*.h)|*.h|All files (*.*)|*.*" },
            { 3354, "All files (*.*)|*.*" },
            { 3680, "CoE object dictionary files (*.coe)|*.coe|All files (*.*)|*.*" },
            { 3832, "EEPROM files (*.bin)|*.bin|All files (*.*)|*.*" },
            { 5032, "EMI files (*.emi)|*.emi|All files (*.*)|*.*" },
            { (int)TextResources.LangItem.IDCONFIGFILE, "Configuration files (*.{0})|*.{0}|All files (*.*)|*.*" },
        };

        /// <summary>
        /// Texts the program fills with String.Format, and the number of values its callers fill in.
        /// </summary>
        private static readonly Dictionary<int, int> _FORMAT_VALUE_COUNTS = new Dictionary<int, int>
        {
            // DeviceViewModel.ShowMasterError: error text, error code
            { 321, 2 },
            { 336, 2 },
            { 3150, 2 },
            { 3357, 2 },
            { 3358, 2 },
            { 3450, 2 },
            { 3451, 2 },
            { 3640, 2 },
            { 3670, 2 },
            { 3671, 2 },
            { 3830, 2 },
            { 3835, 2 },
            { 5830, 2 },
            { 5831, 2 },
            { 5933, 2 },
            // messages
            { 3, 1 },       // unknown ENI-engine error
            { 334, 1 },     // maximum slave count
            { 1061, 3 },    // master state not set: error text, error code, state
            { 4245, 2 },    // address range: lowest, highest
            { 25018, 2 },
            { 25025, 4 },   // slave not in the catalogue: address, vendor id, product code, revision
            { (int)TextResources.LangItem.IDTRIALMSGDATE, 3 },    // day, month, year
            { (int)TextResources.LangItem.IDTRIALMSGEND, 1 },     // end date
            { (int)Logger.LogMsg.MSG4209, 1 },                      // ESI file not read: file
            { (int)Logger.LogMsg.EC_SEG_DC_MODE_NOT_FOUND_IN_ENI, 2 },  // DC modes
            { (int)Logger.LogMsg.EC_UI_IMAGE_BUFFER_SIZE_MISMATCH, 3 }, // size, image types
            // dialogs and tab pages
            { 348, 2 },     // copy of a master unit: name or description, attempt
            { 349, 2 },
            { 532, 1 },     // slave selection: slave name
            { 533, 1 },
            { 534, 1 },
            { 539, 1 },
            { 602, 1 },     // About: version
            { 611, 1 },     // About: date
            { 816, 1 },     // ESI manager: file count
            { 825, 4 },     // ESI manager: file, vendor id, product code, revision
            { 826, 5 },     // the same and the other file
            { 2034, 1 },    // axis number
            { LangItem.EcLanguageID.IE_AXIS_NO_ASSIGNED_DETAIL, 1 },
            { 2515, 1 },    // DC: cycle time of the sync unit in ms
            { 2526, 1 },
            { 5003, 1 },    // EMI dialog: file count
            { 5927, 2 },    // diagnosis history: messages, maximum
            { LangRes.Cnc_38, 1 },  // watchdog time in ms
        };
        #endregion

        #region M_Variables
        private static readonly object _INSTANCE_LOCK = new object();
        private static EcLanguageManager n_instance;

        private readonly ReadOnlyCollection<EcLanguageItem> _LANGUAGES;
        private volatile EcLanguageItem n_activeLanguage;
        private volatile Dictionary<int, EcLanguageTextItem> n_texts;
        #endregion

        #region Constructor
        private EcLanguageManager()
        {
            List<EcLanguageItem> languages = _BUILT_IN_LANGUAGES.Select(tag => new EcLanguageItem(CultureInfo.GetCultureInfo(tag))).ToList();
            foreach (CultureInfo culture in FindTableCultures())
            {
                if (!languages.Any(lang => lang.Key.Name.Equals(culture.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    languages.Add(new EcLanguageItem(culture));
                }
            }
            _LANGUAGES = languages.AsReadOnly();

            string uiLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            ActiveLanguageKey = _LANGUAGES.FirstOrDefault(lang => lang.Key.TwoLetterISOLanguageName == uiLanguage) ?? _LANGUAGES[0];
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The one language manager (created on first use; it reads the language folder then).
        /// </summary>
        public static EcLanguageManager Instance
        {
            get
            {
                lock (_INSTANCE_LOCK)
                {
                    return n_instance ?? (n_instance = new EcLanguageManager());
                }
            }
        }

        /// <summary>
        /// The languages, in menu order.
        /// </summary>
        public ReadOnlyCollection<EcLanguageItem> Languages
        {
            get { return _LANGUAGES; }
        }

        /// <summary>
        /// The active language, one of Languages; setting it loads that language's table.
        /// </summary>
        public EcLanguageItem ActiveLanguageKey
        {
            get
            {
                return n_activeLanguage;
            }
            set
            {
                if (value == null || !_LANGUAGES.Contains(value))
                {
                    throw new ArgumentException("Not one of EcLanguageManager.Languages.", "value");
                }
                n_texts = LoadTable(value.Key);
                n_activeLanguage = value;
            }
        }

        /// <summary>
        /// Text and tooltip of a text id in the active language.
        /// </summary>
        public EcLanguageTextItem this[int id]
        {
            get
            {
                EcLanguageTextItem item;
                if (n_texts.TryGetValue(id, out item))
                {
                    return item;
                }
                string filter;
                if (_FILTER_TEXTS.TryGetValue(id, out filter))
                {
                    return new EcLanguageTextItem(filter, String.Empty);
                }
                string text = "Text(" + id.ToString(CultureInfo.InvariantCulture) + ")";
                int count;
                if (_FORMAT_VALUE_COUNTS.TryGetValue(id, out count))
                {
                    for (int i = 0; i < count; i++)
                    {
                        text += " {" + i.ToString(CultureInfo.InvariantCulture) + "}";
                    }
                }
                return new EcLanguageTextItem(text, String.Empty);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Text of a resource text (LangItem values are text ids too).
        /// </summary>
        public string LookupText(TextResources.LangItem item)
        {
            return this[(int)item].Text;
        }
        #endregion

        #region Private Methods
        private static string GetTableFolder()
        {
            return Path.Combine(EcCore.EcDefaultFileIo.GetDataDir(), _TABLE_FOLDER);
        }

        /// <summary>
        /// Cultures named by the table files in the language folder (names that are no culture are skipped).
        /// </summary>
        private static IEnumerable<CultureInfo> FindTableCultures()
        {
            string folder = GetTableFolder();
            if (!Directory.Exists(folder))
            {
                yield break;
            }
            foreach (string file in Directory.GetFiles(folder, "*" + _TABLE_EXTENSION).OrderBy(name => name, StringComparer.Ordinal))
            {
                CultureInfo culture = null;
                try
                {
                    culture = CultureInfo.GetCultureInfo(Path.GetFileNameWithoutExtension(file));
                }
                catch (CultureNotFoundException)
                {
                    // Not a language table.
                }
                if (culture != null && culture != CultureInfo.InvariantCulture)
                {
                    yield return culture;
                }
            }
        }

        /// <summary>
        /// Reads the table of a language; empty when there is no file. Lines that do not start with a
        /// number and a tab are skipped.
        /// </summary>
        private static Dictionary<int, EcLanguageTextItem> LoadTable(CultureInfo culture)
        {
            Dictionary<int, EcLanguageTextItem> texts = new Dictionary<int, EcLanguageTextItem>();
            string file = Path.Combine(GetTableFolder(), culture.Name + _TABLE_EXTENSION);
            if (!File.Exists(file))
            {
                return texts;
            }
            foreach (string line in File.ReadAllLines(file, System.Text.Encoding.UTF8))
            {
                if (line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                string[] parts = line.Split('\t');
                int id;
                if (parts.Length < 2 || !Int32.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    continue;
                }
                texts[id] = new EcLanguageTextItem(Unescape(parts[1]), parts.Length > 2 ? Unescape(parts[2]) : String.Empty);
            }
            return texts;
        }

        private static string Unescape(string text)
        {
            return text.Replace("\\n", "\n").Replace("\\t", "\t");
        }
        #endregion
    }
}
