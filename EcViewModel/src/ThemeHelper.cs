/*
 * Extension methods that look a Theme up in ThemeManager's table; an unlisted theme makes the
 * dictionary indexer throw KeyNotFoundException.
 */
using System.Windows;

namespace EcViewModel
{
    public static class ThemeHelper
    {
        #region methods

        public static ThemeDescriptor GetDescriptor(this Theme theme)
        {
            return ThemeManager.Instance.ALL_THEMES[theme];
        }

        public static string GetDescription(this Theme theme)
        {
            return GetDescriptor(theme).n_Description;
        }
        #endregion
    }
}
