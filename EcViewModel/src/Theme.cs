/*
 * The colour themes the main window can load; ThemeManager maps each to its resource files.
 */
namespace EcViewModel
{
    /// <summary>
    /// Colour theme of the user interface.
    /// </summary>
    public enum Theme
    {
        EOffice2010Blue,
        EIgTheme,
        EOffice2K7Black,
        EOffice2K7Silver,
        ELunaNormal
    }
}
