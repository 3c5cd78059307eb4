/*
 * Switches the main dialog between configuration and diagnosis modes and keeps the dependent views
 * in step with the current mode. A timer handler animates the status icons and polls
 * communication-failure flags. When a flag is set, it stops the background worker, shows a warning
 * and falls back to configuration mode. SetMode uses SwitchFromConfigToDiag to validate and
 * perform the switch in either direction, and that method wraps the tree rebuild in a backup and
 * restore of per-slave settings keyed by slave name. The remaining members map the selected tab to
 * its backing view and keep the active workspace, tree style and topology view consistent after
 * changes. They also apply language and theme choices across menus, toolbars and views.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using EcCore;
using EcResources;
using EcEniEngine;
using EcViewModel.DialogsVM;
using EcViewModel.TreeTabVM.DeviceVM;
using EcViewModel.TreeTabVM.RootVM;
using EcViewModel.TreeTabVM.SlaveVM;
using EcViewModel.TreeTabVM.SlotVM;
using EcViewModel.TreeVM;
using EcViewModel.ItemVM;
using EcViewModel.DialogService;
using EcResources.Language;
using System;
using System.Windows.Media;
namespace EcViewModel
{
    public partial class MainDialogViewModel: ViewModelBase
    {
        //---------------------------
        // Operation Mode
        //---------------------------
        private void UpdateOnTimer(object sender, EventArgs e)
        {
            // The message window is refreshed on every tick before any other work, so it keeps
            // updating even when the handler returns early because there is no top master.
            this.MessageWindowViewModel.Update();

            //Timer Animation
            if(n_timerCounter++ >= 1)
            {
                if(n_currOpMode == OperationMode.EDiagnose)
                {
                    // With no device selected, guiDevice stays null and the both-warning branch
                    // below is taken.
                    EcGuiDevice guiDevice = SelectedDeviceTreeNodeRecursive != null ? SelectedDeviceTreeNodeRecursive.Device : null;
                    // The icons blink only while the selected device's link is connected and its
                    // last process data update succeeded; otherwise both stay on the warning icon.
                    if(guiDevice != null && guiDevice.Device.IsLinkConnected && guiDevice.Device.LastProcessDataUpdateWasSuccessful)
                    {
                        // The left icon's current value decides the next state, so OK and warning
                        // swap sides each time this branch runs, which makes the icons blink.
                        if(CurrentStatusIconLeft == ViewModelSettings.STATUS_ICON_DIAG_OK)
                        {
                            CurrentStatusIconLeft = ViewModelSettings.STATUS_ICON_DIAG_WARN;
                            CurrentStatusIconRight = ViewModelSettings.STATUS_ICON_DIAG_OK;
                        }
                        else
                        {
                            CurrentStatusIconLeft = ViewModelSettings.STATUS_ICON_DIAG_OK;
                            CurrentStatusIconRight = ViewModelSettings.STATUS_ICON_DIAG_WARN;
                        }
                    }
                    else
                    {
                        CurrentStatusIconLeft = ViewModelSettings.STATUS_ICON_DIAG_WARN;
                        CurrentStatusIconRight = ViewModelSettings.STATUS_ICON_DIAG_WARN;
                    }
                }
                else
                {
                    // Outside diagnosis mode both sides show the configuration icon, which also
                    // replaces any blink state left over from diagnosis mode.
                    CurrentStatusIconLeft = ViewModelSettings.STATUS_ICON_CONFIG;
                    CurrentStatusIconRight = ViewModelSettings.STATUS_ICON_CONFIG;
                }

                n_timerCounter = 0;
            }

            // The flag is consumed here: one warning is shown, the mode falls back to
            // configuration, and the flag is cleared so later ticks do not repeat this.
            if(HasErrorDiagModeComm)
            {
                // Cancellation is requested and the loop then waits until IsBusy clears before the
                // reference is dropped.
                if(this.m_worker != null)
                {
                    m_worker.Dispose();
                    m_worker.CancelAsync();

                    while(m_worker.IsBusy)
                    {
                        // Pumping messages keeps the UI thread processing events while it waits,
                        // including any completion callbacks posted to it.
                        System.Windows.Forms.Application.DoEvents();
                    }

                    m_worker = null;
                }

                EcFuncs.DisplayDoEvents();

                string strMbMsg = string.Empty;
                // The text comes from the language manager, so it follows the active language.
                strMbMsg += LangMan[1070].Text;

                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(
                    this,
                    strMbMsg,
                    EcDefaultSettings.ProductName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                // SetMode runs while the flag is still true. This matters because the close-error
                // box in SwitchFromConfigToDiag is suppressed while HasErrorDiagModeComm is set,
                // so the user sees only this warning.
                SetMode(OperationMode.EConfig);
                HasErrorDiagModeComm = false;
            }

            // This repeats the same shutdown sequence for the second flag with a different
            // message. If both flags are set on one tick, both boxes appear, and the second
            // SetMode returns at once because the mode is already EConfig.
            if(HasNetSlaveDiagModeComm)
            {
                if(this.m_worker != null)
                {
                    m_worker.Dispose();
                    m_worker.CancelAsync();

                    while(m_worker.IsBusy)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }

                    m_worker = null;
                }

                EcFuncs.DisplayDoEvents();

                string strMbMsg = string.Empty;
                strMbMsg += LangMan[1071].Text;

                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(
                    this,
                    strMbMsg,
                    EcDefaultSettings.ProductName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                SetMode(OperationMode.EConfig);
                HasNetSlaveDiagModeComm = false;
            }

            // Everything above has already run by this point; only the child-state refresh and the
            // notifications need a top master.
            if(TopMaster == null)
            {
                return;
            }

            // Child state is refreshed on every tick, independent of the animation counter.
            TopMaster.UpdateChildrenState();

            if(HasStateChangeDiagMode)
            {
                // The General diagnosis view is told that slave adding completed, so it refreshes
                // its displayed information.
                DiagGeneralViewModel diagGeneralViewModel = (DiagGeneralViewModel)TopMaster.ViewModels["General"];
                //update diagnosis info - General
                if(diagGeneralViewModel != null)
                {
                    diagGeneralViewModel.OnGenericDeviceNotification(NotificationCode.SlaveAddingCompleted, null, string.Empty);
                }

                // Only direct children of the top master that are SlaveViewModel instances get the
                // state-change notification; other node types are skipped.
                foreach(TreeViewSubItemViewModel node in TopMaster.Children)
                {
                    SlaveViewModel slave = node as SlaveViewModel;
                    if(slave != null)
                    {
                        slave.NotifyGenericDeviceNotification(NotificationCode.StateChangeCompleted, null, null);
                    }
                }

                HasStateChangeDiagMode = false;
            }
        }

        /// <summary>
        /// Set the operation mode to specified mode.
        /// </summary>
        /// <param name="mode">The mode to change to</param>
        public bool SetMode(OperationMode mode)
        {
            // Asking for the current mode does nothing and reports success. No notifications are
            // raised, which makes repeated requests harmless.
            if(n_currOpMode == mode)
            {
                return true;
            }

            // Leaving diagnosis stops the background worker before any switch work runs, so the
            // worker is not running while the configuration is restored.
            if(mode == OperationMode.EConfig)
            {
                BackgroundWorkerEnd();
            }

            // On failure, the mode field keeps its old value, but CurrOpMode is still raised so
            // bindings re-read that old value.
            if(SwitchFromConfigToDiag(mode) == false)
            {
                OnPropertyChanged("CurrOpMode");
                return false;
            }

            // The new mode is committed only after the switch has succeeded.
            n_currOpMode = mode;
            OnPropertyChanged("CurrOpMode");
            n_configurationModeMenuItem.IsChecked = (mode == OperationMode.EConfig);
            n_diagnosisModeMenuItem.IsChecked = (mode == OperationMode.EDiagnose);

            // Each top-level node is resolved to its device, and nodes that do not resolve are
            // skipped.
            foreach(TreeViewSubItemViewModel deviceNode in TreeViewModelCollection)
            {
                DeviceViewModel device = FindDeviceByNode(deviceNode);
                if(device != null)
                {
                    device.UpdateChildrenState();
                    PluginManager.EditCustomProperties(device.Device.Device, true);
                }
            }

            UpdateAvailWorkspaces();
            NotifyTreeVm(IoDevicesVm, n_currOpMode);

            OnPropertyChanged("CurrentOperationMode");

            // This call uses the defaults (no item, force true). In topology style it rebuilds the
            // topology; in any other style it only marks the topology as changed.
            UpdateTopologyView();
            Menu.Update(string.Empty);
            SelectFirstDevice();

            // The worker starts last, after the tree, workspaces and menu already reflect
            // diagnosis mode.
            if(mode == OperationMode.EDiagnose)
            {
                BackgroundWorkerStart();
            }

            return true;
        }
        /// <summary>
        /// Handles both directions of the switch. The EConfig branch always returns true. The
        /// EDiagnose branch returns false when any check or device configuration fails, and any
        /// other mode value returns false.
        /// </summary>
        private bool SwitchFromConfigToDiag(OperationMode mode)
        {
            string toAddError;

            //Case 1: Switch from Diag to Config Mode
            if(mode == OperationMode.EConfig)
            {
                // Restores the configuration that BackupConfigFromConfigMode saved when diagnosis
                // mode was entered.
                IoDevicesVm.RestoreConfigFromConfigMode();

                foreach(TreeViewSubItemViewModel node in TreeViewModelCollection)
                {
                    DeviceViewModel device = FindDeviceByNode(node);
                }

                // The close warning appears only when closing fails, no communication-error flag
                // is pending and the close supplied error text.
                if((DelegateEcDiagnosisModeClose(out toAddError) != EC_FUNC_RESULT.EC_FUNC_RESULT_NO_ERROR) && (HasErrorDiagModeComm == false) && (!String.IsNullOrEmpty(toAddError)))
                {
                    System.Windows.MessageBox.Show(toAddError, EC_APPLICATION_TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // The tree is rebuilt and the diagnosis flag cleared first. RestoreTreeView then
                // reapplies the per-slave values saved by BackUpTreeView to the tree as it stands
                // after the update.
                UpdateTreeView();
                iS_DIAGNOSIS_MODEON = false;
                RestoreTreeView();

                // Temporary work files are deleted only once diagnosis mode has been left.
                EcFuncs.DeleteWorkFolderForTempFiles();

                SelectFirstDevice();
                return true;
            }
            //Case 2: Switch from Config to Diag Mode
            else if(mode == OperationMode.EDiagnose)
            {
                bool isErrorOccured = false;
                bool isNoSlave = false;
                bool isNoAxis = false;
                
                // A failed pre-check blocks the switch only when it supplies error text. A failure
                // with empty text leaves isErrorOccured false and goes on to the mismatch
                // analysis.
                if(DelegateEcDiagnosisModePreCheck(out isNoSlave, out isNoAxis, out toAddError) != EC_FUNC_RESULT.EC_FUNC_RESULT_NO_ERROR)
                {
                    if(!String.IsNullOrEmpty(toAddError))
                    {
                        System.Windows.MessageBox.Show(toAddError, EC_APPLICATION_TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
                        isErrorOccured = true;
                    }
                }
                else
                {
                    // The no-slave case is checked before the no-axis case, so at most one of the
                    // two messages is shown.
                    if(isNoSlave == true)
                    {
                        ServiceLocator.Resolve<IDialogService>().ShowMessageBox(
                            this,
                            LangMan[1072].Text,
                            EcDefaultSettings.ProductName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        isErrorOccured = true;
                    }
                    else if(isNoAxis == true)
                    {
                        ServiceLocator.Resolve<IDialogService>().ShowMessageBox(
                            this,
                            LangMan[5630].Text,
                            EcDefaultSettings.ProductName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        isErrorOccured = true;
                    }
                }

                if(isErrorOccured == false)
                {
                    List<MasterDiffDialogItem> mismatchItemList;
                    // A missing top master or a failed analysis refuses the switch without showing
                    // any message from this method.
                    if(TopMaster == null || TopMaster.MismatchAnalyzerByMewtocol(out mismatchItemList) == false)
                    {
                        return false;
                    }

                    // An empty result, or a first item without a bus slave name, is treated as
                    // unusable and aborts the switch with a warning.
                    if((mismatchItemList.Count() == 0) || string.IsNullOrEmpty(mismatchItemList[0].BusSlave))
                    {
                        System.Windows.MessageBox.Show(LangMan[25014].Text, EC_APPLICATION_TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    //No Match
                    else if(mismatchItemList.Exists(x => x.Color == Brushes.Red))
                    {
                        ServiceLocator.Resolve<IDialogService>().ShowMessageBox(
                            this,
                            LangMan[4112].Text,
                            EcDefaultSettings.ProductName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        MasterDiffDialogViewModel diag = MasterDiffDialogViewModel.Create(this, TopMaster.Device.Device);
                        var dlgSvc = ServiceLocator.Resolve<IDialogService>();
                        diag.Files = mismatchItemList;

                        dlgSvc.ShowDialog(this, diag);

                        isErrorOccured = true;
                    }
                }

                if(isErrorOccured == true)
                {
                    return false;
                }

                // The backup is taken only after every check has passed, so a refused switch never
                // overwrites an earlier backup.
                IoDevicesVm.BackupConfigFromConfigMode();
                BackUpTreeView();

                // For one device node with children A (MDP, 2 children), B (1 child) and C (no
                // children), the first sum counts children of B and C only, giving 1. Adding 3
                // direct children gives a total of 4.
                int slaveServoSum = 0;
                foreach(TreeViewSubItemViewModel node in TreeViewModelCollection)
                {
                    slaveServoSum += node.Children.Where(child => !(child is MdpSlaveViewModel)).Sum(child => child.Children.Count);
                    slaveServoSum += node.Children.Count;
                }

                n_numberOfSlavesInConfig = (uint)slaveServoSum;

                if(isErrorOccured == false)
                {
                    foreach(TreeViewSubItemViewModel node in TreeViewModelCollection)
                    {
                        // Every node must resolve to a device and configure successfully. The
                        // first failure stops the loop, so later devices are not configured.
                        DeviceViewModel device = FindDeviceByNode(node);
                        if(device == null)
                        {
                            ServiceLocator.Resolve<IDialogService>().ShowMessageBox(
                            this,
                            LangMan[327].Text,
                            EcDefaultSettings.ProductName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                            isErrorOccured = true;
                            break;
                        }

                        if(device.Configure() == false)
                        {
                            isErrorOccured = true;
                            break;
                        }
                    }
                }

                // On failure, the method runs its own EConfig branch to restore the backed-up
                // configuration, close diagnosis and rebuild the tree. It then returns false so
                // SetMode keeps the old mode.
                if(isErrorOccured == true)
                {
                    SwitchFromConfigToDiag(OperationMode.EConfig);
                    return false;
                }
                else
                {
                    // Same order as the configuration branch: rebuild, set the flag, then reapply
                    // the saved per-slave values.
                    UpdateTreeView();
                    iS_DIAGNOSIS_MODEON = true;
                    RestoreTreeView();
                    return true;
                }
            }

            // Reached only for a mode value other than EConfig or EDiagnose.
            return false;
        }

        //---------------------------
        // IO Devices
        //---------------------------

        public EcIoDevices LoadIoDevicesFromConfigTree()
        {
            return IoDevicesVm.LoadIoDevicesFromConfigTree();
        }

        //---------------------------
        // Application Events
        //---------------------------

        public bool OnExit(bool showSaveDialog = true)
        {
            // Diagnosis mode is left first, so the worker is stopped and the configuration
            // restored before any save. The method returns true only when ShowSaveDialog returns
            // false, and in that case the loggers stay registered.
            if(n_currOpMode == OperationMode.EDiagnose)
            {
                SetMode(OperationMode.EConfig);
            }

            // DiscardAndExit takes precedence over SaveAndExit. With neither set and
            // showSaveDialog false, the method exits without saving.
            if(DiscardAndExit)
            {
                // nothing to do
            }
            else if(SaveAndExit)
            {
                Save();
            }
            else
            {
                if(showSaveDialog)
                {
                    if(ShowSaveDialog() == false)
                    {
                        return true;
                    }
                }
            }

            // Both loggers are unregistered before the log file is closed, so nothing is written
            // to it after it closes.
            Logger.UnregisterLogger(MemoryLogger);
            Logger.UnregisterLogger(LogFileLogger);
            LogFileLogger.Close();
            return false;
        }

        //---------------------------------
        // Workspace and Menu Item Management
        //---------------------------------

        public void OnCurrentChanged(object sender, EventArgs e)
        {
            // Handles a change of current item in the workspace view. The tab view model is
            // activated first, then its backing view is looked up, stored as the active view and
            // activated.
            ListCollectionView collection = sender as ListCollectionView;
            ViewModelBase viewModel = null;

            if(collection != null)
            {
                viewModel = collection.CurrentItem as ViewModelBase;
            }
            // When the sender is not a ListCollectionView, or its current item is not a
            // ViewModelBase, nothing changes, including n_activeView.
            if(viewModel == null)
            {
                return;
            }

            viewModel.OnActivation();

            // n_activeView becomes null when no backing view matches, so IsActiveView then returns
            // true only for null.
            n_activeView = FindViewByTabViewModel(viewModel);
            if(n_activeView != null)
            {
                n_activeView.OnActivation();
            }
        }


        public ViewModelBase FindViewByTabViewModel(ViewModelBase tabViewModel)
        {
            // A multi-tab is replaced by its active sub-workspace, and a plugin tab by the view
            // the plugin manager finds. All type checks below apply to that resolved object.
            if(tabViewModel is MultiTabViewModel)
            {
                tabViewModel = (tabViewModel as MultiTabViewModel).ActiveSubWorkspace;
            }
            if(tabViewModel is PluginTabViewModel)
            {
                tabViewModel = PluginManager.FindViewByTabViewModel(tabViewModel);
            }

            // Root, welcome and device property tabs have no backing view.
            if(tabViewModel is RootPropertiesTabViewModel)
            {
                return null;
            }
            if(tabViewModel is WelcomePageTabViewModel)
            {
                return null;
            }

            if(tabViewModel is DevicePropertiesTabViewModel)
            {
                return null;
            }

            // Selections are tried in order: device, then slave, then MDP slot. With a device
            // selected and a tab type that the device block does not handle, such as PDO mapping,
            // the slave block is tried next.
            DeviceViewModel deviceVM = SelectedDeviceTreeNode;
            if(deviceVM != null)
            {
                if(tabViewModel is SlaveCfgGeneralExpertTabViewModel)
                {
                    return null;
                }
                else if(tabViewModel is SlaveCfgVariablesInfoTabViewModel)
                {
                    return deviceVM.ViewModels["Variables"];
                }

                else if(tabViewModel is MasterCfgDcTabViewModel)
                {
                    return null;
                }
                else if(tabViewModel is SlaveDiagGeneralTabViewModel)
                {
                    return deviceVM.ViewModels["General"];
                }
                else if(tabViewModel is SlaveCfgCoeOdTabViewModel)
                {
                    return deviceVM.ViewModels["CoeOd"];
                }
                else if(tabViewModel is SlaveDiagHistoryTabViewModel)
                {
                    return deviceVM.ViewModels["History"];
                }
                else if(tabViewModel is MasterCfgSlaveToSlaveCopyTabViewModel)
                {
                    return deviceVM.ViewModels["SlaveToSlave"];
                }
            }

            SlaveViewModel slaveVM = SelectedSlaveTreeNode;
            if(slaveVM != null)
            {
                if(tabViewModel is SlaveInfoTabViewModel)
                {
                    return null;
                }

                else if(tabViewModel is SlaveCfgGeneralExpertTabViewModel)
                {
                    return null;
                }

                else if(tabViewModel is SlaveCfgVariablesInfoTabViewModel)
                {
                    return slaveVM.ViewModels["Variables"];
                }
                else if(tabViewModel is SlaveCfgCoeOdTabViewModel)
                {
                    return slaveVM.ViewModels["CoeOd"];
                }
                else if(tabViewModel is SlaveCfgPdoMappingTabViewModel)
                {
                    return slaveVM.ViewModels["Pdos"];
                }
                else if(tabViewModel is SlaveCfgCoEInitCmdsTabViewModel)
                {
                    return slaveVM.ViewModels["InitCmds"];
                }
                else if(tabViewModel is SlaveCfgDcTabViewModel)
                {
                    return slaveVM.ViewModels["Dc"];
                }
                else if(tabViewModel is SlaveCfgHcTabViewModel)
                {
                    return slaveVM.ViewModels["Group"];
                }
                else if(tabViewModel is SlaveCfgEoETabViewModel)
                {
                    // The EoE tab maps to the same "InitCmds" view as the CoE init command tab.
                    return slaveVM.ViewModels["InitCmds"];
                }
                else if(tabViewModel is SlaveCfgMdpTabViewModel)
                {
                    return slaveVM.ViewModels["Mdp"];
                }
                else if(tabViewModel is SlaveCfgXmlSlaveTabViewModel)
                {
                    return slaveVM.ViewModels["XmlSlave"];
                }
                else if(tabViewModel is SlaveDiagGeneralTabViewModel)
                {
                    return slaveVM.ViewModels["General"];
                }
                else if(tabViewModel is SlaveDiagExTabViewModel)
                {
                    return slaveVM.ViewModels["Extended"];
                }
                else if(tabViewModel is SlaveDiagEscRegTabViewModel)
                {
                    return slaveVM.ViewModels["EscReg"];
                }
                else if(tabViewModel is SlaveDiagEepromTabViewModel)
                {
                    return slaveVM.ViewModels["Eeprom"];
                }
                else if(tabViewModel is SlaveDiagAoeTabViewModel)
                {
                    return slaveVM.ViewModels["Aoe"];
                }
                else if(tabViewModel is SlaveDiagHistoryTabViewModel)
                {
                    return slaveVM.ViewModels["History"];
                }
                else if(tabViewModel is SlaveDiagDcTabViewModel)
                {
                    return slaveVM.ViewModels["DcDiag"];
                }
            }

            // MDP slot tabs are checked last, and only property and variable tabs are handled
            // there.
            MdpSlotViewModel mdpSlotVM = SelectedMdpSlotTreeNode;
            if(mdpSlotVM != null)
            {
                if(tabViewModel is MdpSlotPropertiesTabViewModel)
                {
                    return null;
                }
                else if(tabViewModel is SlaveCfgVariablesInfoTabViewModel)
                {
                    return mdpSlotVM.ViewModels["Variables"];
                }
            }
            // Null means no view matched for the current selection.
            return null;
        }

        public void OnCurrentTreeStyleTabChanged(object sender, EventArgs e)
        {
            // Applies the chosen tree style to every top-level node. The direct cast requires
            // every node in TreeViewModelCollection to be a DeviceViewModel.
            TreeStyleViewModel tsvm = null;
            ListCollectionView collection = sender as ListCollectionView;
            if(collection != null)
            {
                tsvm = collection.CurrentItem as TreeStyleViewModel;
            }
            // Nothing happens without an application instance or when the current item is not a
            // TreeStyleViewModel.
            if(tsvm == null || _APP_INSTANCE == null)
            {
                return;
            }

            foreach(TreeViewSubItemViewModel deviceNode in TreeViewModelCollection)
            {
                ((DeviceViewModel)deviceNode).TreeStyle = tsvm.TreeStyle;
            }

            n_currentTreeStyle = tsvm.TreeStyle;

            // Entering topology style passes force false, so the topology is rebuilt only if it
            // was marked as changed while another style was shown.
            if(n_currentTreeStyle == ETreeStyle.ETopoMode)
            {
                UpdateTopologyView(null, false);
            }

            // Both visibility properties are raised so the bound views switch between tree and
            // topology.
            OnPropertyChanged("IsTreeViewVisible");
            OnPropertyChanged("IsTopologyViewVisible");
        }

        public bool IsActiveView(ViewModelBase view)
        {
            return view == n_activeView;
        }

        /// <summary>
        /// Handler for the notification from any device about some change in the configuration
        /// </summary>
        /// <param name="sender">Device sending the notification.</param>
        /// <param name="e">Changed property.</param>
        public void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Change notifications are ignored while no tree node is selected.
            if(SelectedTreeNode == null)
            {
                return;
            }

            //filter out the change events of the status icons
            if(e != null)
            {
                // Status icons change every second timer tick, so filtering them out avoids
                // rebuilding the workspaces that often.
                if((e.PropertyName.Equals("CurrentStatusIconLeft")) || (e.PropertyName.Equals("CurrentStatusIconRight")))
                {
                    return;
                }
            }

            // The active workspace is captured before UpdateAvailWorkspaces rebuilds the list.
            // This lets FindWorkspaceToActivate reselect the same tab or an equivalent one.
            WorkspaceViewModel wsActive = GetActiveWorkspace();
            UpdateAvailWorkspaces();

            if(Workspaces.Count == 0)
            {
                return;
            }

            // OnCurrentChanged is called directly with the default view, so activation runs for
            // the current item even if no CurrentChanged event was raised.
            OnCurrentChanged(CollectionViewSource.GetDefaultView(Workspaces), null);
            SetActiveWorkspace(FindWorkspaceToActivate(wsActive));
            UpdateShortInfoWindow();
            UpdateStatusBar();
            Menu.Update(string.Empty);
        }

        public void ActivateFirstWorkspace()
        {
            // The null and count checks make this a no-op when there are no workspaces.
            if(Workspaces != null && Workspaces.Count > 0)
            {
                SetActiveWorkspace(Workspaces[0]);
            }
        }

        public WorkspaceViewModel FindWorkspaceToActivate(WorkspaceViewModel workspace)
        {                        
            // Falls back in this order: same instance, same runtime type, same display name, then
            // the first workspace, or null when the list is empty. A replaced Variables tab
            // instance is therefore found again by its type.
            if(workspace == null)
            {
                return (Workspaces.Count > 0) ? Workspaces[0] : null;
            }
            if(Workspaces.Contains(workspace))
            {
                return workspace;
            }
            foreach(WorkspaceViewModel ws in Workspaces)
            {
                if(ws.GetType() == workspace.GetType())
                {
                    return ws;
                }
            }
            foreach(WorkspaceViewModel ws in Workspaces)
            {
                if(ws.DisplayName.Equals(workspace.DisplayName))
                {
                    return ws;
                }
            }
            return (Workspaces.Count > 0) ? Workspaces[0] : null;
        }

        public void UpdateTreeView()
        {
            // The cached selections are cleared before the rebuild so no stale node stays
            // selected.
            n_selectedTreeNode = null;
            n_selectedTreeDeviceAndSlaveNode = null;
            n_selectedTreeDeviceAndSlaveAndMdpNode = null;

            _IO_DEVICES_VIEWMODEL.Update();
            UpdateAvailWorkspaces();
            if(TreeViewChanged != null)
            {
                TreeViewChanged(this, null);
            }
            // Reapplying the current tree style through its default view sets TreeStyle on the
            // device nodes after the update and refreshes the topology if needed.
            OnCurrentTreeStyleTabChanged(CollectionViewSource.GetDefaultView(_TREE_STYLES), null);
        }

        /// <summary>
        /// Captures the per-slave settings that RestoreTreeView reapplies after a tree rebuild.
        /// </summary>
        private void BackUpTreeView()
        {
            if(TopMaster == null)
            {
                return;
            }
            // New dictionaries are made on every call, keyed by SlaveName. Dictionary.Add throws
            // on a duplicate key, so slave names must be unique across all devices, including
            // sub-slaves.
            axisNoList = new Dictionary<string, int>();
            dispNameList = new Dictionary<string, string>();
            pimDataList = new Dictionary<string, ObservableCollection<PamameterIndexMappingItem>>();
            nodeAddressDiscriminationList = new Dictionary<string, SlaveViewModel.EnumNodeAddressDiscrimination>();
            connectedAxesCountList = new Dictionary<string, ushort>();
            for(int i = 0; i < IoDevicesVm.Children.Count; i++)
            {
                DeviceViewModel device = (DeviceViewModel)IoDevicesVm.Children[i];

                for(int j = 0; j < IoDevicesVm.Children[i].Children.Count; j++)
                {
                    // Second-level nodes and their children are cast to SlaveViewModel, so every
                    // node at those levels must be one.
                    SlaveViewModel slave = (SlaveViewModel)IoDevicesVm.Children[i].Children[j];

                    axisNoList.Add(slave.SlaveName, slave.AxisNo);
                    dispNameList.Add(slave.SlaveName, slave.DispSlaveName);
                    // The parameter mapping collection is stored by reference, so later edits to
                    // that same collection are visible on restore.
                    pimDataList.Add(slave.SlaveName, slave.ParameterIndexMappingList);
                    nodeAddressDiscriminationList.Add(slave.SlaveName, slave.NodeAddressDiscrimination);
                    connectedAxesCountList.Add(slave.SlaveName, slave.ConnectedAxesCount);

                    foreach(SlaveViewModel mdpSlave in slave.Children)
                    {
                        axisNoList.Add(mdpSlave.SlaveName, mdpSlave.AxisNo);
                        dispNameList.Add(mdpSlave.SlaveName, mdpSlave.DispSlaveName);
                        pimDataList.Add(mdpSlave.SlaveName, mdpSlave.ParameterIndexMappingList);
                        nodeAddressDiscriminationList.Add(mdpSlave.SlaveName, mdpSlave.NodeAddressDiscrimination);
                        connectedAxesCountList.Add(mdpSlave.SlaveName, mdpSlave.ConnectedAxesCount);
                    }
                }
            }
        }

        private void RestoreTreeView()
        {
            // Runs only after a backup exists. The five dictionaries are created together in
            // BackUpTreeView, so checking two of them is enough there.
            if(axisNoList == null || dispNameList == null)
            {
                return;
            }

            for(int i = 0; i < IoDevicesVm.Children.Count; i++)
            {
                DeviceViewModel device = (DeviceViewModel)IoDevicesVm.Children[i];

                for(int j = 0; j < IoDevicesVm.Children[i].Children.Count; j++)
                {
                    SlaveViewModel slave = (SlaveViewModel)IoDevicesVm.Children[i].Children[j];

                    // Slaves whose names were not backed up keep their current values.
                    // RaisePortNameChanged is called after all fields are set.
                    if(axisNoList.Keys.ToList().Contains(slave.SlaveName))
                    {
                        slave.AxisNo = axisNoList[slave.SlaveName];
                        slave.DispSlaveName = dispNameList[slave.SlaveName];
                        slave.ParameterIndexMappingList = pimDataList[slave.SlaveName];
                        slave.NodeAddressDiscrimination = nodeAddressDiscriminationList[slave.SlaveName];
                        slave.ConnectedAxesCount = connectedAxesCountList[slave.SlaveName];
                        slave.RaisePortNameChanged();
                    }

                    foreach(SlaveViewModel mdpSlave in slave.Children)
                    {
                        if(axisNoList.Keys.ToList().Contains(mdpSlave.SlaveName))
                        {
                            mdpSlave.AxisNo = axisNoList[mdpSlave.SlaveName];
                            mdpSlave.DispSlaveName = dispNameList[mdpSlave.SlaveName];
                            mdpSlave.ParameterIndexMappingList = pimDataList[mdpSlave.SlaveName];
                            mdpSlave.NodeAddressDiscrimination = nodeAddressDiscriminationList[mdpSlave.SlaveName];
                            mdpSlave.ConnectedAxesCount = connectedAxesCountList[mdpSlave.SlaveName];
                            mdpSlave.RaisePortNameChanged();
                        }
                    }
                }
            }
        }

        private TopologyViewModel FindTopoDevice(TopologyViewModel item, TreeViewSubItemViewModel searchItem)
        {
            // Depth-first search that returns the first node whose Param is the same reference as
            // searchItem. Children that are not TopologyViewModel are skipped.
            if(item.Param != null && item.Param == searchItem)
            {
                return item;
            }
            foreach(var dev in item.Children)
            {
                if(dev is TopologyViewModel)
                {
                    TopologyViewModel topoViewModel = dev as TopologyViewModel;
                    TopologyViewModel topoViewModelBackup = FindTopoDevice(topoViewModel, searchItem);
                    if(topoViewModelBackup != null)
                    {
                        return topoViewModelBackup;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Call this method when the topology change
        /// </summary>
        /// <param name="item">Device with the topology change</param>
        public void UpdateTopologyView(TreeViewSubItemViewModel item = null, bool force = true)
        {
            // With an item, only that node's topology entry is updated. The plugin is notified for
            // the node and its parent only when Update returns true, and no full rebuild follows.
            if(item != null)
            {
                if(TopologyRootItem != null && PluginManager.TopologyPlugin != null)
                {
                    TopologyViewModel device = FindTopoDevice(TopologyRootItem, item);
                    if(device != null && device.Update())
                    {
                        PluginManager.TopologyPlugin.OnTopoNodeChanged(device);
                        if(device.Parent != null)
                        {
                            PluginManager.TopologyPlugin.OnTopoNodeChanged(device.Parent);
                        }
                    }
                }
                return;
            }

            // Without an item, the full topology is rebuilt in topology style when forced or
            // marked changed. In any other style it is only marked, so the next switch to topology
            // style rebuilds it once.
            if(n_currentTreeStyle == ETreeStyle.ETopoMode)
            {
                if(force || n_topologyChanged)
                {
                    n_topologyChanged = false;
                    TopologyRootItem = TopologyViewModel.Create(TreeViewModelCollection, n_currOpMode == OperationMode.EDiagnose);
                }
            }
            else
            {
                n_topologyChanged = true;
            }
        }

        public void SetActiveWorkspace(WorkspaceViewModel workspace)
        {
            if(workspace == null)
            {
                return;
            }
            // A workspace not in the list is replaced by the first one, so at least one workspace
            // must exist.
            if(!Workspaces.Contains(workspace))
            {
                workspace = Workspaces[0];
            }

            // The selection is changed through the same default collection view that
            // GetActiveWorkspace reads.
            var view = CollectionViewSource.GetDefaultView(Workspaces);
            if(view != null)
            {
                view.MoveCurrentTo(workspace);
            }
        }

        public WorkspaceViewModel GetActiveWorkspace()
        {
            WorkspaceViewModel selectedWorkspaceViewModel = null;
            var view = CollectionViewSource.GetDefaultView(Workspaces);
            if(view != null)
            {
                selectedWorkspaceViewModel = view.CurrentItem as WorkspaceViewModel;
            }
            return selectedWorkspaceViewModel;
        }

        /// <summary>
        /// Update a specific menu item and all its submenu item
        /// </summary>
        /// <param name="menuItemViewModel">Menu item to initialize.</param>
        public void RefreshMenu(MenuItemViewModel menuItemViewModel)
        {
            // Walks the menu recursively, refreshing each parent before its submenus; null
            // submenus are skipped.
            menuItemViewModel.OnLanguageSwitch();
            foreach(MenuItemViewModel subMenu in menuItemViewModel.MenuItems)
            {
                if(subMenu != null)
                {
                    RefreshMenu(subMenu);
                }
            }
        }

        /// <summary>
        /// Change the datamember Langugae to the specified value
        /// </summary>
        /// <param name="langItem">Language to change to.</param>
        /// <param name="rebuildCache">Rebuild the device description cache for the new language.</param>
        public void SetLanguage(EcLanguageItem langItem, bool rebuildCache = false)
        {
            // Each language menu entry's Param must be an EcLanguageItem, and only the entry equal
            // to langItem is checked.
            foreach(MenuItemViewModel langMenu in n_languagesMenuItem.MenuItems)
            {
                EcLanguageItem lang = (EcLanguageItem)langMenu.Param;
                langMenu.IsChecked = (lang == langItem) ? true : false;
            }

            // The active language is set before anything is refreshed, so every refreshed text is
            // taken from the new language.
            LangMan.ActiveLanguageKey = langItem;
            _APP_INSTANCE.LanguageTag = langItem.Key.ToString();

            // The device description cache is rebuilt only on request and outside UseEcLyserMode.
            // The rebuild runs under a progress dialog and reads the active key set above.
            if(!ViewModelSettings.UseEcLyserMode && rebuildCache)
            {
                ProgressDialogViewModelHelper.Show(this, LangMan[841].Text, (System.Action)(() => {
                    EcEsiManager.Create(_APP_INSTANCE.EniEngine).BuildCache(LangMan.ActiveLanguageKey.Key.ToString(), null);
                }), false);
            }

            Refresh();
            RefreshMenu(Menu);

            if(_TOOL_BAR_VIEWMODEL != null)
            {
                _TOOL_BAR_VIEWMODEL.OnLanguageSwitch();
            }

            foreach(TreeStyleViewModel treeStyleVM in _TREE_STYLES)
            {
                treeStyleVM.Refresh();
            }

            if(_IO_DEVICES_VIEWMODEL != null)
            {
                _IO_DEVICES_VIEWMODEL.Update();
            }

            if(_WORKSPACES != null)
            {
                foreach(WorkspaceViewModel ws in _WORKSPACES)
                {
                    ws.Refresh();
                }
            }

            if(SelectedTreeNode != null)
            {
                SelectedTreeNode.Refresh();
                UpdateShortInfoWindow();
            }

            if(_MSG_WINDOW_VIEWMODEL != null)
            {
                // The message window is cleared before it is refreshed, so messages shown in the
                // previous language are dropped.
                _MSG_WINDOW_VIEWMODEL.Clear();
                _MSG_WINDOW_VIEWMODEL.Refresh();
            }
        }

        //---------------------------------
        // Theme Menu Item Management
        //---------------------------------

        /// <summary>
        /// Change the current theme to the specified theme
        /// </summary>
        /// <param name="theme">Theme to change to</param>
        public void SetTheme(Theme theme)
        {
            // The theme is stored and its menu entry checked before ThemeManager loads it.
            n_currentTheme = theme;
            foreach (MenuItemViewModel themeMenu in n_themeMenuItem.MenuItems)
            {
                Theme item = (Theme)themeMenu.Param;

                themeMenu.IsChecked = (item == theme) ? true : false;
            }
            ThemeManager.Instance.LoadTheme(theme);
        }

        public void UpdateViewModel()
        {
            // The tree is rebuilt before the status bar is updated, so the status bar reflects the
            // rebuilt tree.
            UpdateTreeView();
            UpdateStatusBar();
        }
    }

}
