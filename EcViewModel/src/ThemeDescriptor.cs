/*
 * Data holder pairing a theme's display text with its resource file names.
 */
using System.Collections.Generic;

namespace EcViewModel
{
    public class ThemeDescriptor
    {
        #region fields

        public string n_Description;
        public IList<string> n_ThemeFileNames = new List<string>();
        #endregion
    }
}
