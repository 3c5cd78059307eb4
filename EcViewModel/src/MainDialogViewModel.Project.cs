/*
 * Reads command-line switches and loads and saves the project configuration for the main dialog
 * view model. Before the GUI is shown, switches only turn on hidden feature flags. Once it is
 * visible, they open a configuration, enter diagnose mode or show usage, and every argument is
 * then passed on to the plugin manager. Loading resets the model, fills IoDevicesVm (optionally
 * behind a progress dialog), migrates legacy custom properties, lets the plugin adjust each
 * device, and accepts the result only if exactly one root node remains. Saving serializes into
 * memory first and writes the file only when that succeeds, then updates the recent-file list and
 * the ".nam" name file.
 */
using System;
using System.Collections.Generic;
using EcCore;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;
using System.IO;
using System.Windows;
using System.Windows.Data;
using EcResources.Logger;
using EcEniEngine;
using EcResources.TextResources;
using EcBase;
using System.Linq;

namespace EcViewModel
{
    public partial class MainDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Does different work depending on guiIsVisible. When false, only the three feature
        /// switches are read. When true, configuration, diagnose and help switches are handled, and
        /// feature switches passed then are ignored. A null or empty args array skips both
        /// branches, but the plugin manager is still called with the same args.
        /// </summary>
        public void CheckCmdLineArgs(string[] args, Boolean guiIsVisible)
        {
            if (args != null && args.Length > 0)
            {
                if (!guiIsVisible)
                {
                    foreach (String arg in args)
                    {
                        // Upper-casing makes matching case-insensitive, and StartsWith makes it a
                        // prefix match, so "/adminX" also sets the admin flag.
                        String argUpr = arg.ToUpper();

                        if (argUpr.StartsWith("/ENIBUILDER"))
                        {
                            EnableEniBuilderSupport = true;
                        }

                        if (argUpr.StartsWith("/ESI2C"))
                        {
                            EnableEsi2CSupport = true;
                        }

                        if (argUpr.StartsWith("/ADMIN"))
                        {
                            EnableAdminMode = true;
                        }
                    }
                }
                else
                {
                    foreach (String arg in args)
                    {
                        String argUpr = arg.ToUpper();

                        // "/CFG=" is five characters long, so Substring(5) on the original,
                        // non-upper-cased argument keeps the path's case: "/cfg=proj.xml" yields
                        // "proj.xml".
                        if (argUpr.StartsWith("/CFG="))
                        {
                            // UpdateRecentFiles returns early while IsLockCurrentFilename is true.
                            // Clearing the lock lets this load enter the recent-file list. It is
                            // set back to true whatever the outcome, so later UpdateRecentFiles
                            // calls do nothing until something clears it again.
                            IoDevicesVm.IsLockCurrentFilename = false;
                            Boolean loaded = LoadConfiguration(arg.Substring(5), true);
                            IoDevicesVm.IsLockCurrentFilename = true;
                            if (loaded)
                            {
                                // The NAD file and the revision check run only after the
                                // configuration itself has loaded; a failed load leaves both
                                // untouched.
                                LoadEcNadFile(arg.Substring(5));
                                InitAllRevCheck();   //FW - Check for Updates Except Diag-ESI-Version
                            }
                        }
                        else if (argUpr.StartsWith("/DIAG"))
                        {
                            SetMode(OperationMode.EDiagnose);
                        }
                        else if (argUpr.Equals("/?") || argUpr.Equals("/HELP"))
                        {
                            // must be called directly after ShowDialog, otherwise the aboutbox cannot find its owner
                            EcViewModel.DialogService.ServiceLocator.Resolve<EcViewModel.DialogService.IDialogService>().
                                ShowMessageBox(this, PluginManager.GetCmdLineUsageText() ?? LangMan.LookupText(LangItem.IDUSAGE), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else if (!argUpr.StartsWith("/"))
                        {
                            // Any argument without a leading "/" is taken as a configuration path
                            // and handled the same way as "/CFG=". Unrecognized "/" switches fall
                            // through every branch and are ignored.
                            IoDevicesVm.IsLockCurrentFilename = false;
                            Boolean loaded = LoadConfiguration(arg, true);
                            IoDevicesVm.IsLockCurrentFilename = true;
                            if (loaded)
                            {
                                LoadEcNadFile(arg);
                                InitAllRevCheck();   //FW - Check for Updates Except Diag-ESI-Version
                            }
                        }
                    }
                }
            }
            // delegate to plugin, so plugin switch can be triggered via a command line argument
            PluginManager.CheckCmdLineArgs(args, guiIsVisible);
        }

        /// <summary>
        /// Only the arguments are upper-cased, so param must be passed in upper case: "DIAG"
        /// matches "/diag2", but "diag" never matches. args must not be null, because Select throws
        /// ArgumentNullException on a null source.
        /// </summary>
        public static Boolean IsCmdLineParamSet(String[] args, String param)
        {
            return args.Select(arg => arg.ToUpper()).
                Any (argUpr => argUpr.StartsWith("/" + param));
        }

        /// <summary>
        /// Loads synchronously with no progress dialog and skips the ".nam" name file. Recent files
        /// are still updated and the changed flag is still cleared.
        /// </summary>
        public Boolean LoadConfigurationOnlyEcc(string filename)
        {
            return LoadConfiguration(filename, false, false);
        }

        /// <summary>
        /// A missing or unreadable file makes File.Open throw; the exception is logged and false is
        /// returned. On success the name file is the configuration path plus ".nam" ("a.xml" gives
        /// "a.xml.nam"). ConfigurationChanged is cleared afterwards so a freshly loaded project
        /// does not count as modified.
        /// </summary>
        public Boolean LoadConfiguration(string filename, Boolean performAsync = true, Boolean isLoadNAM = true)
        {
            Stream stream = null;
            try
            {
                stream = File.Open(filename, FileMode.Open, FileAccess.Read);
                if (LoadConfiguration(stream, filename, performAsync))
                {
                    UpdateRecentFiles(filename);
                    if (isLoadNAM)
                    {
                        LoadNameFile(filename + ".nam");
                    }
                    IoDevicesVm.ConfigurationChanged = false;
                    return true;
                }
                else
                {
                    /// error messages already thrown inside LoadConfiguration_
                    return false;
                }
            }
            catch (Exception excp)
            {
                Logger.LogException(LogLevel.IMPORTANT, "Project could not be loaded", excp);
            }
            finally
            {
                // Runs on success, failure and exception alike, so the file handle is released
                // before the display name is re-applied.
                if (stream != null)
                {
                    stream.Close();
                }

                // hack to undo changed flag (develop only)
                Boolean lastFlag = IoDevicesVm.ConfigurationChanged;
                // The changed flag is captured before this assignment and restored after it, so
                // re-applying MasterName to the master's display name leaves the flag as it was.
                if (TopMaster != null)
                {
                    TopMaster.DispDeviceName = MasterName;
                }
                IoDevicesVm.ConfigurationChanged = lastFlag;
            }
            return false;
        }

        /// <summary>
        /// Scans in collection order and selects the first DeviceViewModel. If none exists, the
        /// current selection stays unchanged.
        /// </summary>
        public void SelectFirstDevice()
        {
            foreach (TreeViewSubItemViewModel item in TreeViewModelCollection)
            {
                if (item is DeviceViewModel)
                {
                    SelectedTreeNode = (DeviceViewModel)item;
                    return;
                }
            }
        }

        /// <summary>
        /// Unlike SelectFirstDevice, this looks only at index 0. It returns null when the
        /// collection is empty or that first node is not a DeviceViewModel.
        /// </summary>
        public DeviceViewModel GetFirstDevice()
        {
            if (TreeViewModelCollection.Count > 0)
            {
                return TreeViewModelCollection[0] as DeviceViewModel;
            }
            else
            {
                return null;
            }
        }

        //Load Config and perform a backup before for restoring the state
        public Boolean LoadConfigurationWithBackup(Stream stream, String configName, Boolean performAsync = true)
        {
            //Backup current state:
            MemoryStream backupStream = IoDevicesVm.SaveConfigurationToMemoryStream();
            // The backup must be taken before the stream overload runs, because that overload
            // calls Reset() first and discards the current model.
            String backupFilename = IoDevicesVm.CurrentFilename;

            //Try loading Config
            if (LoadConfiguration(stream, configName, performAsync))
            {
                return true;
            }
            else
            {
                if (backupStream != null)
                {
                    //Restore the original state
                    backupStream.Position = 0;
                    // The saved stream was left at its end, so Position is reset to 0 before
                    // reading. The restore goes straight through IoDevicesVm, without Reset or a
                    // progress dialog, and the views are then rebuilt from the restored model.
                    IoDevicesVm.LoadConfiguration(backupStream, backupFilename, true);
                    UpdateViewModel();
                    OnPropertyChanged("CurrentOpenFile");
                    SelectFirstDevice();
                }

                //Reset of everything other is done outside, i.e. when the Emergency-Mode for Diag opens
            }

            return false;
        }

        public Boolean LoadConfiguration(Stream stream, String configName, Boolean performAsync = true)
        {
            // The model is cleared before loading. Every failure path below therefore leaves an
            // empty project, not the previous one.
            Reset();

            Boolean loaded = false;
            if (performAsync)
            {
                // The lambda writes the outer loaded variable while the progress dialog runs it.
                // If the helper itself returns false, the method returns false without logging and
                // with the model already reset.
                if (!ProgressDialogViewModelHelper.Show(this, LangMan.LookupText(LangItem.IDLOADCFGPROG), () => { loaded = IoDevicesVm.LoadConfiguration(stream, configName, true); }, true))
                {
                    return false;
                }
            }
            else
            {
                loaded = IoDevicesVm.LoadConfiguration(stream, configName, true);
            }

            if (loaded)
            {
                /// Update view, so that Model is consistent (e.g. new AppGroups are built):
                UpdateViewModel();

                /// Backwards compatibility:
                /// Treatment of legacy configurations, taking variable description instead of item description:
                if (ViewModelSettings.UseWutMode)
                {
                    // Migrates legacy data in WUT mode. Per-variable properties stored on the
                    // device are copied into the owning slave's list, but only under names the
                    // slave lacks, so existing slave values win.
                    foreach (TreeViewSubItemViewModel node in TreeViewModelCollection)
                    {
                        DeviceViewModel deviceVm = node as DeviceViewModel;
                        if (deviceVm != null && deviceVm.Device.Device.CustomProperties.CountAll() > 0)
                        {
                            foreach (EcSlaveVariables.Variable variable in deviceVm.Device.Device.GetProcessVariables())
                            {
                                IEcCustomPropertyList properties = EcCustomPropertyList.CreateVariablesHelper(deviceVm.Device.Device.CustomProperties, variable);
                                foreach (String name in properties.Keys)
                                {
                                    IEcCustomPropertyList varProperties = EcCustomPropertyList.CreateVariablesHelper(variable.Parent.Slave.CustomProperties, variable);
                                    if (!varProperties.ContainsKey(name))
                                    {
                                        varProperties[name] = properties[name];
                                    }
                                }
                            }
                            // Clearing the device-level list after copying makes the next load
                            // find zero properties, so the migration is not repeated.
                            deviceVm.Device.Device.CustomProperties.ClearAll();
                        }
                    }
                }

                /// Treatment of sdm files:
                foreach (TreeViewSubItemViewModel node in TreeViewModelCollection)
                {
                    DeviceViewModel deviceVm = node as DeviceViewModel;
                    if (deviceVm != null)
                    {
                        // Every device gets a turn with the plugin. The second argument tells it
                        // whether the application is currently in diagnose mode.
                        PluginManager.EditCustomProperties(deviceVm.Device.Device, CurrOpMode == OperationMode.EDiagnose);
                    }
                }

                // This prevents a crash!
                if (TopMaster == null || IoDevicesVm.Children.Count != 1)
                {
                    Logger.LogError("Project could not be loaded. The format of this file is invalid.");
                    Reset();
                    UpdateAvailWorkspaces();
                    SelectFirstDevice();
                    return false;
                }

                SelectFirstDevice();

                // The topology view is rebuilt only while the topology tree style is active; other
                // styles take their data from the tree collection.
                if (n_currentTreeStyle == ETreeStyle.ETopoMode)
                {
                    UpdateTopologyView();
                }

                if (!ViewModelSettings.UseEcLyserMode)
                {
                    Logger.LogMsg(LogMsg.MSG4003_CONFIG_LOADED, configName);
                }
                // Raised so the window title, which is built from CurrentFilename, shows the newly
                // loaded file.
                OnPropertyChanged("CurrentOpenFile");
                return true;
            }
            else
            {
                // On failure the model stays in the state Reset() left it in; only the error
                // message is logged here.
                Logger.LogMsg(LogMsg.MSG4203_CONFIG_LOAD_ERR, configName);
                return false;
            }
        }

        /// <summary>
        /// Same as SaveConfiguration but without writing the ".nam" name file.
        /// </summary>
        public bool SaveConfigurationOnlyEcc(string filename)
        {
            return SaveConfiguration(filename, false);
        }

        public bool SaveConfiguration(string filename, Boolean isCreateNam = true)
        {
            try
            {
                // Serializing into memory first means the file on disk is overwritten only when
                // the whole configuration was produced successfully. UpdateChildren(false) first
                // brings the master's children up to date before they are written.
                using (MemoryStream stream = new MemoryStream())
                {
                    TopMaster.UpdateChildren(false);
                    if (SaveConfiguration(stream, filename))
                    {
                        File.WriteAllBytes(filename, stream.ToArray());
                        UpdateRecentFiles(filename);
                        // Recent files, the plugin notification and the name file are handled only
                        // after File.WriteAllBytes returns without throwing.
                        PluginManager.OnSaveConfiguration();
                        if (isCreateNam)
                        {
                            CreateNameFile(filename + ".nam");
                        }
                        return true;
                    }
                    else
                    {
                        /// error messages already thrown inside SaveConfiguration_
                        return false;
                    }
                }
            }
            catch (Exception excp)
            {
                Logger.LogException(LogLevel.IMPORTANT, "Project could not be saved", excp);
            }
            return false;
        }

        /// <summary>
        /// Writes through IoDevicesVm, refreshes the title binding and logs the result. The success
        /// message is suppressed in EcLyser mode; the failure message is always logged.
        /// </summary>
        public Boolean SaveConfiguration(Stream stream, String configName)
        {
            if (IoDevicesVm.SaveConfiguration(stream, configName))
            {
                OnPropertyChanged("CurrentOpenFile");
                if (!ViewModelSettings.UseEcLyserMode)
                {
                    Logger.LogMsg(LogMsg.MSG4004_CONFIG_SAVED, configName);
                }
                return true;
            }
            else
            {
                Logger.LogMsg(LogMsg.MSG4202_CFG_SAVE_ERR, configName);
            }
            return false;
        }

        /// <summary>
        /// Returns true when the caller may continue (for example close or replace the project). An
        /// unnamed project with no slaves passes without a prompt. If the user answers No, the
        /// result is true and the changes are discarded. Cancel, or Yes followed by a failed
        /// Save(), returns false.
        /// </summary>
        public Boolean ShowSaveDialog()
        {
            if (String.IsNullOrEmpty(IoDevicesVm.CurrentFilename) && TopSlaves.Count == 0)
            {
                return true;
            }
            else if (IoDevicesVm.ConfigurationChanged && ApplicationExitCode == 0 && !ViewModelSettings.UseEcLyserMode)  // no Dialog in case of System exit with errors
            {
                MessageBoxResult saveResult = EcViewModel.DialogService.ServiceLocator.Resolve<EcViewModel.DialogService.IDialogService>().
                    ShowMessageBox(this, LangMan.LookupText(LangItem.IDASKUNSAVED), EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (saveResult == MessageBoxResult.Cancel)
                {
                    return false;
                }
                else if (saveResult == MessageBoxResult.Yes)
                {
                    if (!Save())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public void ShowDialog()
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            EventHandler handler = RequestShow;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps a most-recently-used list of at most six entries, with filename first and an
        /// existing entry for the same name dropped. Comparison is case-sensitive. Example: [b, a,
        /// c, d, e, f, g] with filename a gives [a, b, c, d, e, f]; the loop stops once six entries
        /// are collected.
        /// </summary>
        public void UpdateRecentFiles(string filename)
        {
            if (IoDevicesVm.IsLockCurrentFilename)
            {
                return;
            }

            List<String> newList = new List<string> { filename };

            if (RecentFiles != null)
            {
                foreach (String item in RecentFiles)
                {
                    if (!item.Equals(filename))
                    {
                        newList.Add(item);
                    }

                    if (newList.Count >= 6)
                    {
                        break;
                    }
                }
            }

            RecentFiles = newList;
            BuildRecentFileMenu();
        }

        public Boolean CheckRestrictionsGracefully(DateTime p_installDate)
        {
            // The trial lasts 60 days from the install date, and the warning window is the 7 days
            // before its end. With install on day 0, the limit is day 60 and x is day 53. Days 54
            // to 60 warn and return true, day 61 onward reports expiry and returns false, and days
            // up to 53 show the end date and return true.
            DateTime limitDate = p_installDate.AddDays(60);

            var x = limitDate - new TimeSpan(7, 0, 0, 0);
            if (x < DateTime.Today && DateTime.Today <= limitDate)
            {
                EcViewModel.DialogService.ServiceLocator.Resolve<EcViewModel.DialogService.IDialogService>().
                    ShowMessageBox(this, LangMan.LookupText(LangItem.IDGOINGEXPIRE), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (limitDate < DateTime.Today)
            {
                EcViewModel.DialogService.ServiceLocator.Resolve<EcViewModel.DialogService.IDialogService>().
                    ShowMessageBox(this, LangMan.LookupText(LangItem.IDEXPIRED), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }
            else
            {
                string strDate = String.Format(LangMan.LookupText(LangItem.IDTRIALMSGDATE), limitDate.Day, limitDate.Month, limitDate.Year);
                EcViewModel.DialogService.ServiceLocator.Resolve<EcViewModel.DialogService.IDialogService>().
                    ShowMessageBox(this, String.Format(LangMan.LookupText(LangItem.IDTRIALMSGEND), strDate), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return true;
        }

        public void CheckScreenResolution()
        {
            // Warns when either screen dimension is below 800×600. The plugin is told the GUI has
            // loaded in both cases.
            if (SystemParameters.PrimaryScreenWidth < 800 || SystemParameters.PrimaryScreenHeight < 600)
            {
                EcViewModel.DialogService.ServiceLocator.Resolve<EcViewModel.DialogService.IDialogService>().
                ShowMessageBox(this, LangMan.LookupText(LangItem.IDTOOSMALLDISPLAY), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            PluginManager.OnGuiLoaded();
        }

        public void ForceRefresh(Boolean forceUpdateDependencies = false)
        {
            foreach (TreeViewSubItemViewModel item in TreeViewModelCollection)
            {
                DeviceViewModel deviceVm = item as DeviceViewModel;
                if (deviceVm != null)
                {
                    // Recomputing dependencies first means the UpdateDependenciesNeeded check
                    // below sees the current state. Children are rebuilt only for devices that
                    // still report they need it.
                    if (forceUpdateDependencies)
                    {
                        deviceVm.Device.UpdateDependencies();
                    }
                    if (deviceVm.Device.Device.UpdateDependenciesNeeded)
                    {
                        deviceVm.UpdateChildren(false);
                    }
                }
            }
            // Re-runs the current-workspace handler against the default view of Workspaces, as if
            // the selection had changed, so the active workspace is rebuilt.
            OnCurrentChanged(CollectionViewSource.GetDefaultView(Workspaces), null);

            // An empty property name tells WPF bindings that every property of this object may
            // have changed.
            OnPropertyChanged(String.Empty);
        }

        public void ForceGuiRefresh()
        {
            // The value is flipped on each call, so every call is a real change that bindings
            // react to, whatever the previous value was.
            ForceRepaint = !ForceRepaint;
            OnPropertyChanged("ForceRepaint");
        }
    }
}
