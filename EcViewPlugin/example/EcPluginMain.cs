/*
 * An example plugin. PluginManager loads every file of the install folder that matches
 * PluginSearchMask (EcViewPlugin*.dll), creates "<file name>.EcPluginMain", calls OnStartup, creates
 * the tab pages GetTabPlugins names ("<file name>.<page>") and lets UpdateMenu change the menus.
 * The plugin talks back through ExecuteCmd and LoadString, which PluginManager answers.
 */
using System;
using System.IO;
using System.Linq;

using EcResources.Logger;
using EcViewModel;
using EcViewPlugin;

namespace EcViewPluginExample
{
    /// <summary>
    /// Main class of the example plugin: one tab page, one menu item, and the commands they send.
    /// </summary>
    public class EcPluginMain : EcViewPluginBase
    {
        #region Constants
        /// <summary>Levels of EcCmd.ELogMsg (the program's Logger.LogLevel).</summary>
        private const int _LOG_INFO = 0;
        private const int _LOG_WARN = 1;

        /// <summary>File the example exports the ENI to.</summary>
        private static readonly string _ENI_FILE = Path.Combine(Path.GetTempPath(), "EcViewPluginExample.xml");
        #endregion

        #region Properties
        /// <summary>
        /// What the last command did. The tab page shows it; PluginManager creates the page again
        /// on each read of the tab's control, so state lives here and not in the page.
        /// </summary>
        public string LastResult { get; private set; }
        #endregion

        #region EcViewPluginBase
        public override string[] GetTabPlugins()
        {
            return new[] { "ExampleTab" };
        }

        public override void OnStartup()
        {
            LastResult = "Install folder: " + ExecuteCmd(EcCmd.EGetDirPath, new object[] { "InstallDir" });
            Log("Example plugin started. " + LastResult, _LOG_INFO);
        }

        public override void UpdateMenu(IEcViewMenuModifier modifier, EMenuType type, object menu)
        {
            if (type != EMenuType.EMain)
            {
                return;
            }
            // The entries of the main menu are the menus of the menu bar: the item goes to the last
            // one (Help). A new entry has to be of the program's type, MenuItemViewModel.
            object[] menus = modifier.GetItems(menu);
            MenuItemViewModel lastMenu = menus != null ? menus.LastOrDefault() as MenuItemViewModel : null;
            if (lastMenu == null)
            {
                return;
            }
            lastMenu.MenuItems.Add(new MenuItemViewModel
            {
                FallbackText = "Example plugin: " + LoadString((int)LogMsg.EC_EDIT_EXPORTENI),
                Command = new RelayCommand(param => ExportEni())
            });
        }
        #endregion

        #region Commands
        /// <summary>
        /// Scans the bus of the first master (EcCmd.EScanBus answers whether slaves were found).
        /// </summary>
        public bool ScanBus()
        {
            bool found = Equals(ExecuteCmd(EcCmd.EScanBus, null), true);
            LastResult = found ? "Scan: slaves found." : "Scan: no slave found.";
            Log("Example plugin. " + LastResult, found ? _LOG_INFO : _LOG_WARN);
            return found;
        }

        /// <summary>
        /// Exports the ENI of the first master to the temporary folder (EcCmd.EExportEni answers
        /// nothing, so the file tells whether it worked: a failed export leaves it empty).
        /// </summary>
        public bool ExportEni()
        {
            File.Delete(_ENI_FILE);
            ExecuteCmd(EcCmd.EExportEni, new object[] { _ENI_FILE });
            bool done = File.Exists(_ENI_FILE) && new FileInfo(_ENI_FILE).Length > 0;
            LastResult = done ? "ENI exported to " + _ENI_FILE : "ENI not exported.";
            Log("Example plugin. " + LastResult, done ? _LOG_INFO : _LOG_WARN);
            return done;
        }

        /// <summary>
        /// Sets one of the program's settings (EcCmd.ESetViewModelSettings: UseWelcomePage,
        /// UseEcLyserMode, UseWutMode, WorkingDirectory).
        /// </summary>
        public void SetUseWelcomePage(bool use)
        {
            ExecuteCmd(EcCmd.ESetViewModelSettings, new object[] { "UseWelcomePage", use });
            LastResult = "UseWelcomePage = " + use;
        }

        private void Log(string msg, int level)
        {
            ExecuteCmd(EcCmd.ELogMsg, new object[] { msg, level });
        }
        #endregion
    }
}
