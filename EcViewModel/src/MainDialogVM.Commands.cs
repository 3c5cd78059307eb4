/*
 * Command handlers of the main dialog view model, each paired with a Can… property that decides
 * whether it is offered. File commands (New, Load, Save, SaveAs) first run the save prompt or the
 * duplicate-slave check. They then unlock IoDevicesVm.IsLockCurrentFilename around the
 * configuration read or write, and handle the companion NAD file only when that step succeeds.
 * Clipboard and removal commands delegate to SelectedSlaveTreeNode, while device commands such as
 * scan, ENI and error counters delegate to SelectedDeviceTreeNodeRecursive. Mode, expert and edit
 * toggles copy menu check states into view-model properties, with mode changes routed through
 * SetMode.
 */
using System;
using EcResources.Logger;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using System.Diagnostics;
using System.IO;
using System.Threading;
using EcEniEngine;
using System.Collections.Generic;
using EcViewModel.TreeVM;
using System.Windows.Data;
using EcCore;
using System.Linq;
using EcViewModel.ItemVM;
using System.ComponentModel;
using EcResources.TextResources;
using EcBase;

namespace EcViewModel
{
    public partial class MainDialogViewModel
    {
        public bool CanNew { get { return true; } }

        /// <summary>
        /// Stops when ShowSaveDialog returns false, leaving the current project untouched.
        /// Otherwise it switches to configuration mode before Reset, so the tree is rebuilt in that
        /// mode.
        /// </summary>
        void New()
        {
            if (!this.ShowSaveDialog())
            {
                return;
            }
            SetMode(OperationMode.EConfig);

            this.Reset();
            UpdateStatusBar();
        }

        /// <summary>
        /// Scans only the top-level items of TreeViewModelCollection and selects the first
        /// DeviceViewModel whose wrapped device is the same reference as the given one. When
        /// nothing matches, the current selection is kept.
        /// </summary>
        public void SelectNodeByDevice(EcDevice device)
        {
            foreach (TreeViewSubItemViewModel item in TreeViewModelCollection)
            {
                DeviceViewModel deviceVm = item as DeviceViewModel;
                if (deviceVm != null && deviceVm.Device.Device == device)
                {
                    SelectedTreeNode = deviceVm;
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds an empty project around a single master loaded from the installed default EMI
        /// file. CurrentOpenFile is raised both before and after the rebuild, so bindings see the
        /// cleared state and then the name set by InitializeCurrentFileName.
        /// </summary>
        public void Reset()
        {
            IoDevicesVm.Reset();

            OnPropertyChanged("CurrentOpenFile");

            // Loops over a ToList copy, so the loop is unaffected if Remove changes
            // TreeViewModelCollection. Every top-level item is cast to DeviceViewModel, and any
            // other type would throw InvalidCastException here.
            foreach (TreeViewSubItemViewModel item in TreeViewModelCollection.ToList())
            {
                ((DeviceViewModel)item).Remove();
            }

            // reset style selection
            ICollectionView view = CollectionViewSource.GetDefaultView(_TREE_STYLES);
            if (view != null)
            {
                view.MoveCurrentToFirst();
            }

            // do not call AddDevice here, we want to skip the checks
            EcEmi defaultEmi = new EcEmi();
            // The loaded default keeps its file content except for the description and the
            // UnitName property, which are overwritten with MasterDescription and MasterName
            // before the device is added.
            defaultEmi.Load(Path.Combine(EcDefaultFileIo.GetInstallDir(), "EMI/default.emi"));
            defaultEmi.Description = MasterDescription;
            defaultEmi.MasterGrp.Properties["UnitName"].Value = MasterName;
            AddDevice(defaultEmi);
            
            SelectFirstDevice();

            // Listeners are notified only when someone has subscribed and the add above produced a
            // TopMaster.
            if (this.TreeViewUpdated != null && TopMaster != null)
            {
                this.TreeViewUpdated(this, EventArgs.Empty);
            }

            UpdateAvailWorkspaces();

            IoDevicesVm.InitializeCurrentFileName();

            OnPropertyChanged("CurrentOpenFile");

            // TopMaster is used without a null check here, unlike in the notification above. The
            // cycle time is applied only after the tree, workspaces and file name have been set
            // up.
            TopMaster.MasterCycleTime = MasterCycleTimeInCMI;
            // Clearing the flag last means the changes made while building the default tree are
            // not counted as unsaved edits.
            IoDevicesVm.ConfigurationChanged = false;
            SlaveViewModel.EcClipboard.ClearCutClipboard();
        }

        public bool CanLoad { get { return true; } }
        /// <summary>
        /// Asks about saving first, then offers an open dialog preset to the default configuration
        /// file name and filtered to the "ecc" extension via the localized format string.
        /// </summary>
        void Load()
        {
            if (!this.ShowSaveDialog())
            {
                return;
            }

            IOpenFileDialog openFileDialog = new OpenFileDialogViewModel();
            openFileDialog.FileName = EcDefaultSettings.CfgFileFullName;
            openFileDialog.Filter = String.Format(LangMan.LookupText(LangItem.IDCONFIGFILE), "ecc");
            openFileDialog.Title = LangMan.LookupText(LangItem.IDLOADPROJ);
            if (ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(this, openFileDialog))
            {                
                // The filename lock is released only for the duration of LoadConfiguration and
                // restored right after, whatever the result.
                SetMode(OperationMode.EConfig);
                IoDevicesVm.IsLockCurrentFilename = false;
                bool cfgResult = LoadConfiguration(openFileDialog.FileName, true);
                IoDevicesVm.IsLockCurrentFilename = true;
                // The NAD file, the revision checks and the master cycle time are applied only
                // after a successful configuration load, so a failed load leaves them unchanged.
                if (cfgResult)
                {
                    LoadEcNadFile(openFileDialog.FileName);
                    InitAllRevCheck();   //FW - Check for Updates Except Diag-ESI-Version
                    TopMaster.MasterCycleTime = MasterCycleTimeInCMI;
                }
            }
        }

        public bool CanSave { get { return CurrOpMode == OperationMode.EConfig; } }
        /// <summary>
        /// Refuses to save while duplicate slave data exists. Without a current file name it falls
        /// through to SaveAs, which repeats that check.
        /// </summary>
        bool Save()
        {
            if (this.CheckDuplicateSlaveDataShowMessage())
            {
                return false;
            }

            Boolean success = false;
            if (String.IsNullOrEmpty(IoDevicesVm.CurrentFilename))
            {
                success = SaveAs();
            }
            else
            {
                IoDevicesVm.IsLockCurrentFilename = false;
                success = SaveConfiguration(IoDevicesVm.CurrentFilename);
                IoDevicesVm.IsLockCurrentFilename = true;
                // The result reports only the configuration write. The NAD file is written
                // afterwards and does not affect the returned value.
                if (success)
                {
                    SaveEcNadFile(IoDevicesVm.CurrentFilename);
                }
            }
            return success;
        }

        public bool CanSaveAs { get { return CanSave; } }
        /// <summary>
        /// Returns false when the duplicate check fails or the user cancels the dialog. After a
        /// confirmed dialog, result is true, so the returned value equals cfgResult.
        /// </summary>
        bool SaveAs()
        {
            if (this.CheckDuplicateSlaveDataShowMessage())
            {
                return false;
            }

            ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
            saveFileDialog.FileName = EcDefaultSettings.CfgFileFullName;
            saveFileDialog.Filter = String.Format(LangMan.LookupText(LangItem.IDCONFIGFILE), "ecc");
            saveFileDialog.Title = LangMan.LookupText(LangItem.IDSAVEAS);
            Boolean result = ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(this, saveFileDialog);
            if (!result)
            {
                return result;
            }
            IoDevicesVm.IsLockCurrentFilename = false;
            Boolean cfgResult = SaveConfiguration(saveFileDialog.FileName);
            IoDevicesVm.IsLockCurrentFilename = true;
            if (cfgResult)
            {
                SaveEcNadFile(saveFileDialog.FileName);
            }
            return result && cfgResult;
        }

        public bool CanCut { get { return SelectedSlaveTreeNode != null && SelectedSlaveTreeNode.CanCut; } }
        void Cut()
        {
            if (SelectedSlaveTreeNode == null)
            {
                return;
            }
            SelectedSlaveTreeNode.Cut();
        }

        public bool CanCopy { get { return SelectedSlaveTreeNode != null && (SelectedSlaveTreeNode.CanCopyEbus || SelectedSlaveTreeNode.CanCopySingle); } }
        /// <summary>
        /// When both copy modes are allowed, copying the E-Bus takes precedence over copying the
        /// single node.
        /// </summary>
        void Copy()
        {
            if (SelectedSlaveTreeNode == null)
            {
                return;
            }

            if (SelectedSlaveTreeNode.CanCopyEbus)
            {
                SelectedSlaveTreeNode.CopyEbus();
            }
            else
            {
                SelectedSlaveTreeNode.CopySingle();
            }
        }

        public bool CanPaste { get { return SelectedSlaveTreeNode != null && (SelectedSlaveTreeNode.CanPasteAppend || SelectedSlaveTreeNode.CanPasteInsertBefore); } }
        /// <summary>
        /// When both paste modes are allowed, appending takes precedence over inserting before the
        /// selected node.
        /// </summary>
        void Paste()
        {
            if (SelectedSlaveTreeNode == null)
            {
                return;
            }
            if (SelectedSlaveTreeNode.CanPasteAppend)
            {
                SelectedSlaveTreeNode.PasteAppend();
            }
            else
            {
                SelectedSlaveTreeNode.PasteInsertBefore();
            }
        }

        public bool CanRemove { get { return SelectedSlaveTreeNode != null && SelectedSlaveTreeNode.CanRemove; } }
        void Remove()
        {
            if (SelectedSlaveTreeNode == null)
            {
                return;
            }

            SelectedSlaveTreeNode.Remove();
        }

        public bool CanEditEsiFiles { get { return true; } }
        /// <summary>
        /// The ESI editor gets the application's ENI engine, and its dialog result is not examined
        /// afterwards.
        /// </summary>
        void EditEsiFiles()
        {
            EditEsiFilesDialogViewModel editEsiFilesDialogViewModel = new EditEsiFilesDialogViewModel(_APP_INSTANCE.EniEngine, this);
            ServiceLocator.Resolve<IDialogService>().ShowDialog(this, editEsiFilesDialogViewModel);
        }

        public bool CanEditEmiFiles { get { return true; } }
        /// <summary>
        /// The EMI files, the welcome page (when one exists) and the master unit menu are refreshed
        /// only when the dialog closes with EOk.
        /// </summary>
        void EditEmiFiles()
        {
            EditEmiFilesDialogViewModel editEmiFilesDialogViewModel = new EditEmiFilesDialogViewModel(this);
            ServiceLocator.Resolve<IDialogService>().ShowDialog(this, editEmiFilesDialogViewModel);
            if (editEmiFilesDialogViewModel.DialogResult != DialogResult.EOk)
            {
                return;
            }

            PluginManager.UpdateEmiFiles();

            if (n_welcomePageViewModel != null)
            {
                n_welcomePageViewModel.Update();
            }

            this.BuildMasterUnitMenu();
        }

        /// <summary>
        /// Printing needs configuration mode, a loaded topology plugin and at least one slave
        /// (n_numberOfSlaves &gt; 0).
        /// </summary>
        public bool CanPrintTopology { get { return CurrOpMode == OperationMode.EConfig && PluginManager.TopologyPlugin != null && n_numberOfSlaves > 0; } }
        /// <summary>
        /// Runs the plugin's PreparePrinting on a new single-threaded-apartment thread, as WPF
        /// objects require, and blocks with Join until it ends. The result is passed back through
        /// the captured local variable, and stays null if the delegate never assigns it.
        /// </summary>
        object PreparePrinting(EcViewPlugin.EcViewPluginTopologyControl.Device device, String projectFile, String programVersion)
        {
            object prepared = null;
            Thread prepareThread = new Thread(new ThreadStart(delegate()
            {
                prepared = PluginManager.TopologyPlugin.PreparePrinting(device, projectFile, programVersion);
            }));
            prepareThread.SetApartmentState(ApartmentState.STA);
            prepareThread.Start();
            prepareThread.Join();
            return prepared;
        }
        /// <summary>
        /// Has two paths. With prepare support, a fresh topology model is built, prepared behind a
        /// progress dialog, and the prepared object is handed to PrintTopology. Without it,
        /// TopologyRootItem is created only if it does not exist yet, and PrintTopology receives
        /// null.
        /// </summary>
        void PrintTopology()
        {
            EcViewPlugin.EcViewPluginTopologyControl topologyPlugin = PluginManager.TopologyPlugin;
            if (topologyPlugin != null)
            {
                if (topologyPlugin.HasPreparePrintSupport)
                {
                    // The boolean argument is true only in diagnosis mode, so the model is built
                    // for the mode that is currently active.
                    TopologyViewModel rootDevice = TopologyViewModel.Create(TreeViewModelCollection, CurrOpMode == OperationMode.EDiagnose);
                    object prepared = null;
                    ProgressDialogViewModelHelper.Show(this, LangMan.LookupText(LangItem.IDTOPOPRINTPROG), () =>
                    {
                        prepared = PreparePrinting(rootDevice, IoDevicesVm.CurrentFilename, EcBaseDefaultSettings.ExecutableVersionString);
                    }, false);
                    topologyPlugin.PrintTopology(prepared, IoDevicesVm.CurrentFilename, EcBaseDefaultSettings.ExecutableVersionString);
                }
                else
                {
                    if (TopologyRootItem == null)
                    {
                        TopologyRootItem = TopologyViewModel.Create(TreeViewModelCollection, CurrOpMode == OperationMode.EDiagnose);
                    }
                    topologyPlugin.PrintTopology(null, IoDevicesVm.CurrentFilename, EcBaseDefaultSettings.ExecutableVersionString);
                }
            }
        }

        public bool CanExit { get { return true; } }
        /// <summary>Cancel.</summary>
        public void OnDiscardAndExit() 
        { 
            DiscardAndExit = true; 
            Exit(); 
        }

        /// <summary>Proceed.</summary>
        public void OnSaveAndExit() 
        { 
            SaveAndExit = true; 
            Exit(); 
        }

        /// <summary>Exit: Shortcut x-Button.</summary>
        public void Exit()
        {
            if (CheckDiagMode())
            {
                return;
            }

            // show duplicates message and clear list
            if (CheckDuplicateSlaveDataShowResetMessage() == ResetResult.Escape)
            {
                return;
            }

            OnRequestClose();
        }

        public bool CanSwitchLanguage { get { return LangMan.Languages.Count() > 1; } }
        /// <summary>
        /// Moves to the language after the active one and wraps to the first. Example with three
        /// languages where the active one is at index 2: i + 1 = 3 is not below 3, so index 0 is
        /// chosen. If the active key is not in the list, no language is set, but the refresh still
        /// runs.
        /// </summary>
        public void SwitchLanguage()
        {
            for (Int32 i = 0; i < LangMan.Languages.Count(); ++i)
            {
                if (LangMan.Languages[i] == LangMan.ActiveLanguageKey)
                {
                    SetLanguage(i + 1 < LangMan.Languages.Count() ? LangMan.Languages[i + 1] : LangMan.Languages[0]);
                    break;
                }
            }
            Refresh();
            // Each workspace is refreshed separately after the main view model, so workspace texts
            // also pick up the new language.
            foreach (WorkspaceViewModel workspace in _WORKSPACES)
            {
                workspace.Refresh();
            }
        }

        public bool CanSwitchTheme { get { return true; } }
        public void SwitchTheme()
        {
            // Cycles the theme enum through its values 0 to 4. For example, current value 4 gives
            // (4 + 1) % 5 = 0, the first theme again.
            Theme theme = (Theme)(((int)n_currentTheme + 1) % 5);
            SetTheme(theme);
        }

        public bool CanExportEni { get { return this.CurrOpMode == OperationMode.EConfig && this.SelectedDeviceTreeNodeRecursive != null && this.SelectedDeviceTreeNodeRecursive.CanGenerateEni; } }
        /// <summary>
        /// The duplicate check and the node conditions are repeated inside the method, so a direct
        /// call outside the command binding is guarded the same way.
        /// </summary>
        public void ExportEni()
        {
            if (this.CheckDuplicateSlaveDataShowMessage())
            {
                return;
            }

            if (this.SelectedDeviceTreeNodeRecursive != null && this.SelectedDeviceTreeNodeRecursive.CanGenerateEni)
            {
                this.SelectedDeviceTreeNodeRecursive.GenerateEni(false);
            }
        }

        /// <summary>
        /// Unlike export, import is not limited to configuration mode. It depends only on the
        /// selected device node.
        /// </summary>
        public bool CanImportEni { get { return this.SelectedDeviceTreeNodeRecursive != null && this.SelectedDeviceTreeNodeRecursive.CanImportEni; } }
        public void ImportEni()
        {
            if (!this.CanImportEni)
            {
                return;
            }

            this.SelectedDeviceTreeNodeRecursive.ImportEni();
        }

        public bool CanShowAboutDlg { get { return true; } }
        public void ShowAboutDlg()
        {
            AboutDialogViewModel aboutDialogVm = new AboutDialogViewModel();
            ServiceLocator.Resolve<IDialogService>().ShowDialog(this, aboutDialogVm);
        }

        /// <summary>
        /// Enabled only when a log file name is known and that file exists on disk. ShowLogFile
        /// repeats the check before passing a file URI to Process.Start.
        /// </summary>
        public bool CanShowLogFile { get { return EcAppManager.GlobalIoManager.GetLogFileName() != null && File.Exists(EcAppManager.GlobalIoManager.GetLogFileName()); } }
        public void ShowLogFile()
        {
            if (!this.CanShowLogFile)
            {
                return;
            }
            Process.Start("file:///" + EcAppManager.GlobalIoManager.GetLogFileName());
        }

        /// <summary>
        /// Follows the same pattern as the log file: a known name, an existing file, then a file
        /// URI passed to Process.Start.
        /// </summary>
        public bool CanShowUserManual { get { return EcAppManager.GlobalIoManager.GetUserManualFileName() != null && File.Exists(EcAppManager.GlobalIoManager.GetUserManualFileName()); } }
        public void ShowUserManual()
        {
            if (!this.CanShowUserManual)
            {
                return;
            }

            Process.Start("file:///" + EcAppManager.GlobalIoManager.GetUserManualFileName());
        }

        /// <summary>
        /// Uses the selected device node when there is one. Otherwise it falls back to the device
        /// of the selected slave node, and it is false when neither is available.
        /// </summary>
        public bool CanScanBus { get { return SelectedDeviceTreeNode != null ? SelectedDeviceTreeNode.CanScan : SelectedSlaveTreeNode != null && SelectedSlaveTreeNode.DeviceVm != null && SelectedSlaveTreeNode.DeviceVm.CanScan; } }
        public void ScanBus()
        {
            if (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanScan)
            {
                SelectedDeviceTreeNodeRecursive.Scan();
            }
        }

        public bool CanShowBusMismatchAnalyzer { get { return CurrOpMode == OperationMode.EConfig && TopSlaves.Count > 0; } }
        /// <summary>
        /// Gated on configuration mode and at least one top-level slave. The dialog is shown only
        /// when MismatchAnalyzerByMewtocol returns true, and its Files list is filled from the
        /// analyzer's output before display.
        /// </summary>
        void ShowBusMismatchAnalyzer()
        {
            List<MasterDiffDialogItem> mismatchConfigs;
            if (!TopMaster.MismatchAnalyzerByMewtocol(out mismatchConfigs))
            {
                return;
            }

            MasterDiffDialogViewModel masterDiffDialog = MasterDiffDialogViewModel.Create(this, TopMaster.Device.Device);
            IDialogService dialogService = ServiceLocator.Resolve<IDialogService>();
            masterDiffDialog.Files = mismatchConfigs;
            dialogService.ShowDialog(this, masterDiffDialog);
        }

        /// <summary>
        /// Show EoE endpoint data for selected slave
        /// </summary>
        public bool CanShowEoeEndpoint { get { return SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanShowEoeEndpoint; } }
        /// <summary>
        /// Repeats the Can check so that calls made outside the command binding do nothing on an
        /// unsuitable node.
        /// </summary>
        void ShowEoeEndpoint()
        {
            if (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanShowEoeEndpoint)
            {
                SelectedDeviceTreeNodeRecursive.ShowEoeEndpoint();
            }
        }

        /// <summary>
        /// Clear error counters on all devices except Master, which has no ErrorCounter Register
        /// </summary>
        public bool CanClearErrorCounters { get { return (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanClearErrorCounters); } }
        /// <summary>
        /// Delegates to the selected node, whose CanClearErrorCounters decides whether it has
        /// counters to clear.
        /// </summary>
        void ClearErrorCounters()
        {
            if (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanClearErrorCounters)
            {
                SelectedDeviceTreeNodeRecursive.ClearErrorCounters();
            }
        }

        public bool CanExportProcessVariables { get { return CurrOpMode == OperationMode.EConfig && SelectedDeviceTreeNodeRecursive != null; } }
        /// <summary>
        /// Returns early with no selected device. Null file name and format are passed through
        /// unchanged to the overload below.
        /// </summary>
        public void ExportProcessVariables(String fileName = null, String formatName = null)
        {
            if (SelectedDeviceTreeNodeRecursive == null)
            {
                return;
            }
            ExportProcessVariables(SelectedDeviceTreeNodeRecursive, fileName, formatName);
        }

        /// <summary>
        /// Throws if the device has no "Variables" entry of type VariablesPdoListViewModel.
        /// OnActivation runs before CanExport is read, and the export is skipped silently when
        /// CanExport is false.
        /// </summary>
        public void ExportProcessVariables(DeviceViewModel dvm, String fileName, String formatName)
        {
            dvm.Device.VerifyUpdateDependencies();    // in case of subordinate slaves which has not yet been opened

            VariablesPdoListViewModel vvm = (VariablesPdoListViewModel)dvm.ViewModels["Variables"];
            vvm.OnActivation();
            if (vvm.CanExport)
            {
                vvm.Export(fileName, formatName);
            }
        }

        public bool CanRefreshView { get { return true; } }
        /// <summary>
        /// At most one branch applies, because the mode does not change between them. A
        /// configuration refresh forces a full reload, while diagnosis refreshes only the active
        /// view and is skipped when there is none.
        /// </summary>
        void RefreshView()
        {
            if (CurrOpMode == OperationMode.EConfig) // do not use AskAndRefreshSlaves due to cyclic dependencies
            {
                ForceRefresh(true);
            }

            if (CurrOpMode == OperationMode.EDiagnose && n_activeView != null)
            {
                n_activeView.OnRefresh();
            }
        }

        public void ToggleMenuItem(MenuItemViewModel menuItem)
        {
            // Values of Param other than the two modes fall through without effect. The return and
            // the break end the method in the same way.
            switch ((OperationMode)(menuItem.Param))
            {
                case OperationMode.EConfig:
                    SetMode(OperationMode.EConfig);
                    return;

                case OperationMode.EDiagnose:
                    SetMode(OperationMode.EDiagnose);
                    break;
            }
        }

        public void ToggleExpertModeItem(MenuItemViewModel menuItem)
        {
            // The state is read from n_expertModeMenuItem, not from the menuItem argument.
            IsExpertModeOn = n_expertModeMenuItem.IsChecked;
        }

        /// <summary>
        /// Makes the two mode items behave like radio buttons. The item the user selected stays
        /// checked, and the other is unchecked only after SetMode succeeds. Both mode properties
        /// are then raised so that bound controls update together.
        /// </summary>
        public void ToggleCfgDgsModeItem(MenuItemViewModel menuItem, OperationMode mode)
        {
            if (!menuItem.IsChecked)
            {
                menuItem.IsChecked = true;  // User clicks on radiobutton -> always true
                return;
            }

            if (!SetMode(mode))
            {
                menuItem.IsChecked = false; // User cancels mode change -> back to initial value
                return;
            }

            if (mode == OperationMode.EConfig)
            {
                n_diagnosisModeMenuItem.IsChecked = false;
            }
            else
            {
                n_configurationModeMenuItem.IsChecked = false;
            }

            OnPropertyChanged("IsConfigurationModeOn");
            OnPropertyChanged("IsDiagnosisModeOn");
        }

        public void TogglePDOMappingEditItem(MenuItemViewModel menuItem)
        {
            IsPDOMappingEditOn = menuItem.IsChecked;
        }

        public void ToggleVariablesEditItem(MenuItemViewModel menuItem)
        {
            IsVariablesEditOn = menuItem.IsChecked;
        }

        public void ToggleInitCommandsEditItem(MenuItemViewModel menuItem)
        {
            IsInitCommandsEditOn = menuItem.IsChecked;
        }

        public void ToggleView(MenuItemViewModel menuItem, ViewModelBase viewModel)
        {
            // Collapsed, unlike Hidden, also frees the layout space of the view in WPF.
            viewModel.Visibility = menuItem.IsChecked ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Uses the same guard as Reset: the event is raised only when it has subscribers and a
        /// TopMaster exists.
        /// </summary>
        public void CallTreeViewUpdated()
        {
            if (this.TreeViewUpdated != null && TopMaster != null)
            {
                this.TreeViewUpdated(this, EventArgs.Empty);
            }
        }
    }
}
