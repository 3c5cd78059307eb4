/*
 * Applies WPF themes from embedded XAML resources. A singleton maps each Theme value to a
 * descriptor listing its files. LoadTheme clears the application's merged dictionaries, then
 * parses each listed file from the "Themes" resources and merges the files in list order. It
 * finishes by merging Main.xaml. It needs Application.Current to be set.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Markup;

namespace EcViewModel
{
    public class ThemeManager
    {
        private static ThemeManager n_instance;

        public static ThemeManager Instance
        {
            get
            {
                // The instance is created on first access.
                return n_instance ?? (n_instance = new ThemeManager());
            }
        }
        public readonly Dictionary<Theme, ThemeDescriptor> ALL_THEMES = new Dictionary<Theme, ThemeDescriptor>();
        
        #region constructor
        private ThemeManager()
        {
            // The static descriptor fields are initialized before any instance is constructed, so
            // none of these values is null. Adding the same key twice would throw.
            ALL_THEMES.Add(Theme.EOffice2010Blue, OFFICE2010_BLUE_THEME);
            ALL_THEMES.Add(Theme.EIgTheme, IG_THEME);
            ALL_THEMES.Add(Theme.EOffice2K7Black, OFFICE2K7_BLACK_THEME);
            ALL_THEMES.Add(Theme.EOffice2K7Silver, OFFICE2K7_SILVER_THEME);
            ALL_THEMES.Add(Theme.ELunaNormal, LUNA_THEME);
        }
        #endregion

        private void LoadThemeFile(string fileName)
        {
            // A missing resource throws FileNotFoundException naming the file. At that point
            // LoadTheme has already cleared the dictionaries and merged the files listed before
            // it.
            Stream stream = EcResources.EcResourcesHelper.GetEmbeddedResourceStream("Themes", fileName);
            if (stream == null)
            {
                throw new FileNotFoundException(fileName);
            }

            ResourceDictionary themeResources;
            using (stream)
            {
                // The cast throws InvalidCastException if the XAML root is not a
                // ResourceDictionary. The stream is disposed once parsing ends.
                themeResources = (ResourceDictionary)XamlReader.Load(stream);
            }
            Application.Current.Resources.MergedDictionaries.Add(themeResources);
        }

        public void LoadTheme(Theme theme)
        {
            // Clearing first keeps the previous theme's keys from lingering. It removes every
            // merged dictionary, including ones not added by this class.
            Application.Current.Resources.MergedDictionaries.Clear();

            ThemeDescriptor themeDescriptor = theme.GetDescriptor();
            foreach (string fileName in themeDescriptor.n_ThemeFileNames)
            {
                LoadThemeFile(fileName);
            }
            // Main.xaml is merged last, so among the merged dictionaries its definitions win for
            // any key also defined by the theme files.
            LoadThemeFile("Main.xaml");
        }

        /// <summary>
        /// File lists are merged in the order written.
        /// </summary>
        private static readonly ThemeDescriptor OFFICE2010_BLUE_THEME = new ThemeDescriptor()
        {
            n_Description = "Office 2010 Blue Theme",
            n_ThemeFileNames = { "Theme_Office2010Blue.xaml", "Office2010Blue.xamMenu.xaml", "Office2010Blue.xamDataTree.xaml", "Office2010Blue.xamGrid.xaml" }
        };

        private static readonly ThemeDescriptor IG_THEME = new ThemeDescriptor()
        {
            n_Description = "IG Theme",
            n_ThemeFileNames = { "Theme_IGTheme.xaml", "IG.xamMenu.xaml", "IG.xamDataTree.xaml", "IG.xamGrid.xaml" }
        };

        private static readonly ThemeDescriptor OFFICE2K7_BLACK_THEME = new ThemeDescriptor()
        {
            n_Description = "Office 2007 Black Theme",
            n_ThemeFileNames = { "Theme_Office2k7BlackBrushes.xaml" }
        };

        private static readonly ThemeDescriptor OFFICE2K7_SILVER_THEME = new ThemeDescriptor()
        {
            n_Description = "Office 2007 Silver Theme",
            n_ThemeFileNames = { "Theme_Office2k7Silver.xaml" }
        };

        private static readonly ThemeDescriptor LUNA_THEME = new ThemeDescriptor()
        {
            n_Description = "Luna Theme",
            n_ThemeFileNames = { "Theme_LunaNormal.xaml" }
        };
    }
}
