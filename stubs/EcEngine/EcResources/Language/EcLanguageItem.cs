// Stand-in for the engine (EcResources.Language): not the real engine.
// One language of EcLanguageManager.Languages: its culture (Key, whose ToString, e.g. "en-US", is the
// language tag handed to the ESI cache) and its name for the language menu.
using System.Globalization;

namespace EcResources.Language
{
    /// <summary>
    /// A language the texts can be shown in.
    /// </summary>
    public class EcLanguageItem
    {
        #region Constructor
        internal EcLanguageItem(CultureInfo culture)
        {
            Key = culture;
            CultureInfo language = (culture.IsNeutralCulture || culture.Parent == CultureInfo.InvariantCulture) ? culture : culture.Parent;
            Name = language.NativeName;
        }
        #endregion

        #region Public Properties
        /// <summary>The culture of the language; ToString gives its tag (e.g. "ja-JP").</summary>
        public CultureInfo Key { get; private set; }

        /// <summary>Name of the language in itself (e.g. "English", "日本語").</summary>
        public string Name { get; private set; }
        #endregion

        #region Public Methods
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
