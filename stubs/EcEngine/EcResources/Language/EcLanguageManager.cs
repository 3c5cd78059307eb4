// Stand-in for the engine (EcResources.Language): not the real engine.
// Texts by id in the active language. Without a text table every id answers "Text(<id>)" with an empty
// tooltip, as EcViewPluginBase.LoadString answers without a host; only the ids that the program uses as
// file dialog filters answer a filter ("Files (*.x)|*.x|..."), since the dialog rejects any other text.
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
                return new EcLanguageTextItem("Text(" + id.ToString(CultureInfo.InvariantCulture) + ")", String.Empty);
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
