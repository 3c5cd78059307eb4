// Stand-in for the engine (EcResources.Language): not the real engine.
// The text and tooltip of one text id in the active language, as EcLanguageManager answers them.
namespace EcResources.Language
{
    /// <summary>
    /// Text and tooltip of a text id.
    /// </summary>
    public class EcLanguageTextItem
    {
        #region Constructor
        internal EcLanguageTextItem(string text, string tooltip)
        {
            Text = text;
            Tooltip = tooltip;
        }
        #endregion

        #region Public Properties
        public string Text { get; private set; }

        public string Tooltip { get; private set; }
        #endregion
    }
}
