/*
 * Carries out the main dialog's edit operations on devices, slaves and modular slots, turns core
 * errors into log entries, builds the main menu, keeps the status bar counts current and chooses
 * which workspaces are offered for the selected tree node. Each edit method hands the change to
 * the core object model and calls UpdateTreeView only when that change succeeded, returning null
 * or false otherwise. BuildMenu recreates every top-level menu and stores several items in fields,
 * and BuildMasterUnitMenu and BuildRecentFileMenu refill two of those fields later, returning
 * early until BuildMenu has created them. UpdateAvailWorkspaces empties the shared _WORKSPACES
 * list and refills it from the selected node type, the current operation mode and expert mode,
 * then lets plugins adjust the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EcResources;
using EcResources.Logger;
using EcBase.Config;
using System.Windows.Controls;
using EcViewModel.ItemVM;
using EcBase;
using EcViewModel.TreeVM;
using System.ComponentModel;
using System.Windows;
using EcCore;
using System.Diagnostics;
using System.Xml.Linq;
using System.Windows.Input;
using System.Windows.Forms;
using EcResources.Files;
using EcViewModel.TreeTabVM.SlaveVM;
using System.Diagnostics.CodeAnalysis;

namespace EcViewModel
{
    public partial class MainDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Handles the core's error.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="args">The arguments.</param>
        public void CoreErrorHandler(EcCore.EcCoreError error, params object[] args)
        {
            // In EcLyser mode, register and SoE errors end here before any conversion or logging;
            // in every other mode they fall through to the checks below like any other error.
            if (ViewModelSettings.UseEcLyserMode)
            {
                // Ignore some errors, because EcCore also dispatches them for unsupported features in the SII of slaves
                if (error == EcCoreError.ECA_REG_ERROR)
                    return;

                if (error == EcCoreError.ECA_SOE_ERROR)
                    return;
            }

            // ECA_INFO skips the LogMsg conversion and is logged at Info level; the params array
            // is formatted against "{0}", so only args[0] appears in the text and the call expects
            // at least one argument.
            if (error == EcCoreError.ECA_INFO)
            {
                Logger.LogMsg(LogLevel.Info, string.Format("{0}", args));
                return;
            }

            // The core error is mapped to a LogMsg once; the following checks compare that mapped
            // value, except the network checks, which test the raw core error.
            LogMsg logMsgError = ConvertCoreErrorToLogMsg(error);
            // This mapped message is dropped without any log entry, as are the I/O read and write
            // failures checked next.
            if (logMsgError == LogMsg.EC_SCAN_EXPECTS_ONLINE_STATE) // ignore message :)
                return;

            if (logMsgError == LogMsg.EC_IO_READ_FAILED || logMsgError == LogMsg.EC_IO_WRITE_FAILED)
                return;// ignore

            // ignore: Master state could not be set on master x. 'Line not up' (Link not connected or cable damaged)
            if (error == EcCoreError.ECA_EC_NETWORK_LINENOTUP || error == EcCoreError.ECA_EC_NETWORK_FAULT)         
                return;

            // Both arguments must be boxed DcSyncFreeRunMode values; each is turned into a
            // language table index by adding its numeric value to DC_SYNC_MODE_STR_START, so a
            // mode with value 2 reads the text stored at DC_SYNC_MODE_STR_START + 2.
            if (logMsgError == LogMsg.EC_SEG_DC_MODE_NOT_FOUND_IN_ENI)
            {
                // Logged as a warning with an explicit level instead of through the LogMsg
                // overload used for most other errors.
                Logger.LogMsg(LogLevel.Warn, String.Format(LangMan[(int)logMsgError].Text, LangMan[(int)((DcSyncFreeRunMode)args[0]) + (int)LogMsg.DC_SYNC_MODE_STR_START].Text, LangMan[(int)((DcSyncFreeRunMode)args[1]) + (int)LogMsg.DC_SYNC_MODE_STR_START].Text));
                return;
            }

            // args[0] is passed into the format unchanged, while args[1] and args[2] must be boxed
            // ImageType values that are offset by IMAGE_TYPE_STR_START to pick their localized
            // names.
            if (logMsgError == LogMsg.EC_UI_IMAGE_BUFFER_SIZE_MISMATCH)
            {
                Logger.LogMsg(LogLevel.Error, String.Format(LangMan[(int)logMsgError].Text, args[0], LangMan[(int)((EcResources.EcRadioGroup.ImageType)args[1]) + (int)LogMsg.IMAGE_TYPE_STR_START].Text, LangMan[(int)((EcResources.EcRadioGroup.ImageType)args[2]) + (int)LogMsg.IMAGE_TYPE_STR_START].Text));
                return;
            }

            // The emergency needs eleven arguments in this exact order and boxed type: ushort,
            // uint, uint, uint, ushort, byte, then five bytes; unboxing to any other type, such as
            // an int for the station address, throws InvalidCastException.
            if (logMsgError == LogMsg.EC_SLAVE_EEP_EMERGENCY)
            {
                var emcy = new EcEecManager.EmergencyError
                {
                    n_StationAddress = (ushort)args[0],
                    n_VendorId = (uint)args[1],
                    n_ProductCode = (uint)args[2],
                    n_RevisionNo = (uint)args[3],
                    n_ErrorCode = (ushort)args[4],
                    n_ErrorRegister = (byte)args[5],
                    n_Data = new byte[] { (byte)args[6], (byte)args[7], (byte)args[8], (byte)args[9], (byte)args[10] }
                };

                // The EEC manager gets the first chance to produce a text for the emergency; a
                // non-null text is logged as an alarm and ends the handling.
                string errMsg = EcEecManager.Instance.GetErrorMessage(emcy);
                if (errMsg != null)
                {
                    Logger.LogMsg(LogLevel.Alarm, errMsg);
                    return;
                }

                // Without a manager text, the generic emergency message is logged with every
                // field, the five data bytes spread out as separate arguments.
                Logger.LogMsg(LogMsg.EC_SLAVE_EEP_EMERGENCY,
                    emcy.n_StationAddress, emcy.n_VendorId, emcy.n_ProductCode, emcy.n_RevisionNo, emcy.n_ErrorCode,
                    emcy.n_ErrorRegister, emcy.n_Data[0], emcy.n_Data[1], emcy.n_Data[2], emcy.n_Data[3], emcy.n_Data[4]);
                return;
            }

            // For this message the error's name is used as the format string with the arguments
            // and logged at Alarm level behind a fixed prefix, instead of the generic path below.
            if (logMsgError == LogMsg.EC_RESOURCEMANAGER_NO_FREESLOT_FOUND)
            {
                Logger.LogMsg(LogLevel.Alarm, "Unknown Core error: " + String.Format(EcCoreErrorHelper.GetName(error), args));
                return;
            }

            // Every mapped error not handled above is logged with its own LogMsg and the original
            // arguments.
            Logger.LogMsg(logMsgError, args);
        }

        /// <summary>
        /// Add an EtherCAT device to EC-Engineer.
        /// </summary>
        /// <param name="emi">The EtherCAT master interface.</param>
        /// <returns>The device if successful, null if not.</returns>
        public EcDevice AddDevice(EcEmi emi)
        {
            // Creates a device for the given EMI, registers it with the application's IoDevices
            // and refreshes the tree; the returned value is whatever CreateDevice produced.
            var device = _APP_INSTANCE.IoDevices.CreateDevice(emi);
            _APP_INSTANCE.IoDevices.AddDevice(device);
            UpdateTreeView();
            return device;
        }

        /// <summary>
        /// Appends the slave.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="vendorId">The vendor id.</param>
        /// <param name="productCode">The product code.</param>
        /// <param name="revisionNo">The revision no.</param>
        /// <returns></returns>
        public EcSlave AppendSlave(EcDevice device, uint vendorId, uint productCode, uint revisionNo)
        {
            // Uses the one-argument AddSlave of the device, so the new slave is added to the
            // device without naming a neighbour.
            var slave = device.CreateSlave(vendorId, productCode, revisionNo);
            device.AddSlave(slave);
            UpdateTreeView();
            return slave;
        }

        /// <summary>
        /// Appends the slave.
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <param name="vendorId">The vendor id.</param>
        /// <param name="productCode">The product code.</param>
        /// <param name="revisionNo">The revision no.</param>
        /// <param name="outputPort">The output port. If not set, then the connection is added after this slave. Otherwise the connection is added after the given output port.</param>
        /// <returns></returns>
        public EcSlave AppendSlave(EcSlave slave, uint vendorId, uint productCode, uint revisionNo, EcPort outputPort = EcPort.P_NONE)
        {
            // The new slave is created before any port lookup; when a requested port is not found
            // it is never added and the tree is not refreshed.
            var newSlave = slave.Device.CreateSlave(vendorId, productCode, revisionNo);
            // P_NONE selects the two-argument AddSlave, which places the new slave after the given
            // slave without naming an output port.
            if (outputPort == EcPort.P_NONE)
            {
                // append without having an existing output port
                slave.Device.AddSlave(slave, newSlave);
            }
            else
            {
                // append with an existing output port
                var port = slave.Ports.FirstOrDefault(port1 => port1.ToEcPort() == outputPort);
                // The port lookup compares each port's ToEcPort value with outputPort and takes
                // the first match; no match makes the method return null.
                if (port == null)
                {
                    return null;
                }
                // The three-argument AddSlave connects the new slave behind the matched port of
                // the existing slave.
                slave.Device.AddSlave(slave, port, newSlave);
            }

            UpdateTreeView();
            return newSlave;
        }

        /// <summary>
        /// Adds the slave in between.
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <param name="vendorId">The vendor id.</param>
        /// <param name="productCode">The product code.</param>
        /// <param name="revisionNo">The revision no.</param>
        /// <param name="outputPort">The output port. If not set, then the connection is added after this slave. Otherwise the connection is added after the given output port.</param>
        /// <returns></returns>
        public EcSlave InsertSlave(EcSlave slave, uint vendorId, uint productCode, uint revisionNo, EcPort outputPort = EcPort.P_NONE)
        {
            // create new slave
            var newSlave = slave.Device.CreateSlave(vendorId, productCode, revisionNo);

            // Unlike AppendSlave, leaving outputPort at P_NONE asks
            // EcDevice.GetFirstCompatiblePort to pick a port that fits both the existing and the
            // new slave.
            EcSlave.SlavePort port;
            if (outputPort == EcPort.P_NONE)
            {
                // get first compatible port
                port = EcDevice.GetFirstCompatiblePort(slave, newSlave);
            }
            else
            {
                // use given port
                port = slave.Ports.FirstOrDefault(p => p.ToEcPort() == outputPort);
            }
            // Either branch can yield null, the compatible-port search as well as the explicit
            // lookup, and then nothing is inserted.
            if (port == null)
                return null; // port not found

            // insert slave after port
            slave.InsertAfterSlaves(new List<EcSlave> { newSlave }, port.Name);
            // InsertAfterSlaves takes a list and the port name, so the single new slave is wrapped
            // in a one-element list.
            UpdateTreeView();
            return newSlave;
        }

        /// <summary>
        /// Removes the slave.
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <returns></returns>
        public bool RemoveSlave(EcSlave slave)
        {
            // The device decides whether the slave can be removed; the tree is refreshed only when
            // removal succeeded.
            if (!slave.Device.RemoveSlave(slave))
            {
                return false;
            }
            UpdateTreeView();
            return true;
        }

        /// <summary>
        /// Moves the slave.
        /// </summary>
        /// <param name="src">The source slave.</param>
        /// <param name="dst">The destination/parent slave.</param>
        /// <param name="insert">When True, move inserts the source slave after the destination slave. When False, the slave is moved at the end of the last slave.</param>
        /// <returns></returns>
        public bool MoveSlave(EcSlave src, EcSlave dst, bool insert = false)
        {
            // The insert flag is passed straight to the source slave's MoveSlave, which performs
            // the move and reports success.
            if (!src.MoveSlave(dst, insert))
            {
                return false;
            }
            UpdateTreeView();
            return true;
        }

        /// <summary>
        /// Appends the module.
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <param name="slotNr">The slot number.</param>
        /// <param name="moduleType">Type of the module.</param>
        /// <returns></returns>
        public bool AppendModule(EcSlave slave, uint slotNr, string moduleType)
        {
            // A slave with no MdpData cannot hold modules, so all three module methods reject it
            // first.
            if (slave.MdpData == null)
            {
                return false;
            }

            var slot = slave.MdpData.FindSlot(slotNr);
            var moduleEntry = slave.MdpData.FindModuleEntry(moduleType);

            // The || chain short-circuits, so ApplySlot runs only when both the slot and the
            // module entry were found.
            if (slot == null || moduleEntry == null || !slave.MdpData.ApplySlot(slot, moduleEntry))
            {
                return false;
            }

            UpdateTreeView();
            return true;
        }

        /// <summary>
        /// Removes the module.
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <param name="slotNr">The slot number.</param>
        /// <returns></returns>
        public bool RemoveModule(EcSlave slave, uint slotNr)
        {
            if (slave.MdpData == null)
            {
                return false;
            }

            // Slots are looked up by number; an unknown slot number returns false before ClearSlot
            // is attempted.
            var slot = slave.MdpData.FindSlot(slotNr);
            if (slot == null)
            {
                return false;
            }

            // ClearSlot's result decides success; the tree is refreshed only after a cleared slot.
            if (!slave.MdpData.ClearSlot(slot))
            {
                return false;
            }
            UpdateTreeView();
            return true;
        }

        /// <summary>
        /// Moves the module.
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <param name="fromSlotNr">From slot nr.</param>
        /// <param name="toSlotNr">To slot nr.</param>
        /// <returns></returns>
        public bool MoveModule(EcSlave slave, uint fromSlotNr, uint toSlotNr)
        {
            if (slave.MdpData == null)
            {
                return false;
            }

            var srcSlot = slave.MdpData.FindSlot(fromSlotNr);
            var dstSlot = slave.MdpData.FindSlot(toSlotNr);
            // Both source and destination slot must exist before MdpData.MoveModule is called; any
            // failure leaves the tree untouched.
            if (srcSlot == null || dstSlot == null || !slave.MdpData.MoveModule(srcSlot, dstSlot))
            {
                return false;
            }

            UpdateTreeView();
            return true;
        }

        /// <summary>
        /// Casts every root of TreeViewModelCollection to DeviceViewModel, so a root of any other
        /// type throws InvalidCastException; each root gets String.Empty as the argument.
        /// </summary>
        public void UpdateDeviceContextMenu()
        {
            foreach (var tvm in TreeViewModelCollection)
            {
                ((DeviceViewModel)tvm).UpdateContextMenus(String.Empty);
            }
        }

        /// <summary>
        /// Adds one checkable item per available language, checking the one equal to the active
        /// language key at build time.
        /// </summary>
        private void BuildLanguagesMenu(MenuItemViewModel langMenuItem)
        {
            foreach (var lang in LangMan.Languages)
            {
                var menuItem = new MenuItemViewModel()
                {
                    FallbackText = lang.Name,
                    IsCheckable = true,
                    Param = lang
                };
                if (LangMan.ActiveLanguageKey == lang)
                    menuItem.IsChecked = true;

                // Each command captures its own language entry, so clicking an item calls
                // SetLanguage with that entry and true as the second argument.
                var tmpLang = lang;
                menuItem.Command = new RelayCommand((param) => { SetLanguage(tmpLang, true); });
                langMenuItem.MenuItems.Add(menuItem);
            }
        }

        private void BuildThemeMenuItem(MenuItemViewModel themeMenuItem, Theme theme)
        {
            var menuItem = new MenuItemViewModel()
            {
                FallbackText = ThemeHelper.GetDescription(theme),
                IsCheckable = true,
                Param = theme
            };
            // The theme parameter is captured by the command; the check state is set only at build
            // time here, from n_currentTheme.
            menuItem.Command = new RelayCommand((param) => { SetTheme(theme); });

            if (theme == n_currentTheme)
                menuItem.IsChecked = true;

            themeMenuItem.MenuItems.Add(menuItem);
        }

        private void BuildThemeMenu(MenuItemViewModel themeMenuItem)
        {
            // One menu item is built for each key of ALL_THEMES, in the order the collection
            // enumerates them.
            foreach (var item in ThemeManager.Instance.ALL_THEMES)	
            {
                BuildThemeMenuItem(themeMenuItem, item.Key);
            }
        }

        private void BuildLogLevelMenuItem(MenuItemViewModel themeMenuItem, int langId, LogLevel level)
        {
            var menuItem = new MenuItemViewModel()
            {
                FallbackText = level.ToString(),
                LanguageId = langId,
                IsCheckable = true,
                Param = level
            };
            // The command sets CurrentLogLevel and checks this item; it does not change the check
            // state of the other log level items.
            menuItem.Command = new RelayCommand((param) => { CurrentLogLevel = level; menuItem.IsChecked = true; });

            if (level == CurrentLogLevel)
                menuItem.IsChecked = true;

            themeMenuItem.MenuItems.Add(menuItem);
        }

        private void BuildLogLevelMenu(MenuItemViewModel logLevelMenuItem)
        {
            // Language ids are consecutive from LOG_LEVEL_STR_START: Info at +0, Warn at +1, Error
            // at +2 and Alarm at +3, so the language table must hold these texts in that order.
            BuildLogLevelMenuItem(logLevelMenuItem, (int)LogMsg.LOG_LEVEL_STR_START, LogLevel.Info);
            BuildLogLevelMenuItem(logLevelMenuItem, (int)LogMsg.LOG_LEVEL_STR_START + 1, LogLevel.Warn);
            BuildLogLevelMenuItem(logLevelMenuItem, (int)LogMsg.LOG_LEVEL_STR_START + 2, LogLevel.Error);
            BuildLogLevelMenuItem(logLevelMenuItem, (int)LogMsg.LOG_LEVEL_STR_START + 3, LogLevel.Alarm);
        }

        public void BuildMenu()
        {
            var menuItems = Menu.MenuItems;
            // Clearing the root items first makes BuildMenu safe to call again: every top-level
            // menu and every stored item field is replaced with a new instance.
            menuItems.Clear();

            // File Menu
            n_fileMenu = new MenuItemViewModel() { FallbackText = "File", LanguageId = (int)LogMsg.EC_MENU_FILE };
            n_fileMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "New",
                LanguageId = (int)LogMsg.EC_EDIT_NEW,
                InputGestureText = "Ctrl+N",
                MenuIconFromRessources = "new.png",
                Command = NewCommand
            });
            // The field is assigned before BuildMasterUnitMenu runs, because that method returns
            // at once while n_masterUnitMenu is null.
            n_masterUnitMenu = new MenuItemViewModel() { FallbackText = "Add Master Unit" };
            BuildMasterUnitMenu();
            n_fileMenu.MenuItems.Add(n_masterUnitMenu);
            n_fileMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "Open",
                LanguageId = (int)LogMsg.EC_WELCOME_BUTTON_LOAD,
                InputGestureText = "Ctrl+O",
                MenuIconFromRessources = "open.png",
                Command = LoadCommand
            });
            // As with the master unit menu, n_recentFileMenu must be set before
            // BuildRecentFileMenu can fill it.
            n_recentFileMenu = new MenuItemViewModel() { FallbackText = "Recent Files" };
            BuildRecentFileMenu();
            n_fileMenu.MenuItems.Add(n_recentFileMenu);
            n_fileMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "Save",
                LanguageId = (int)LogMsg.EC_EDIT_SAVE,
                InputGestureText = "Ctrl+S",
                MenuIconFromRessources = "export.png",
                Command = SaveCommand
            });
            n_fileMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "Save As",
                LanguageId = (int)LogMsg.EC_EDIT_SAVEAS,
                MenuIconFromRessources = "export.png",
                Command = SaveAsCommand
            });

            // Print appears only when the topology view is enabled and a topology plugin exists
            // that reports print support.
            if (ViewModelSettings.UseTopologyView && (PluginManager.TopologyPlugin != null && PluginManager.TopologyPlugin.HasPrintSupport))
            {
                n_fileMenu.MenuItems.Add(new MenuItemViewModel()
                {
                    FallbackText = "Print",
                    LanguageId = (int)LogMsg.EC_EDIT_PRINT,
                    Command = PrintTopologyCommand
                });
            }

            n_fileMenu.MenuItems.Add(MenuItemViewModel.Separator);
            n_fileMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "Export ENI",
                LanguageId = (int)LogMsg.EC_EDIT_EXPORTENI,
                Command = ExportEniCommand
            });
            n_fileMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "Import ENI",
                LanguageId = (int)LogMsg.EC_EDIT_IMPORTENI,
                Command = ImportEniCommand
            });
            n_fileMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "Export Process Variables",
                LanguageId = (int)LogMsg.EC_EDIT_EXPVARS,
                Command = ExportProcessVariablesCommand
            });

            n_fileMenu.MenuItems.Add(MenuItemViewModel.Separator);

            n_fileMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "ESI Manager",
                LanguageId = (int)LogMsg.EC_EDIT_ESIMANAGER,
                Command = EditEsiFilesCommand
            });
            n_fileMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "EMI Manager", Command = EditEmiFilesCommand });

            // The three exit items are kept in locals so the check after the plugin update can
            // find them again by reference.
            var discardMenuItem = new MenuItemViewModel()
            {
                FallbackText = "Discard and Exit",
                LanguageId = (int)LogMsg.EC_EDIT_DISCARD_AND_EXIT,
                Command = DiscardAndExitCommand
            };
            n_fileMenu.MenuItems.Add(discardMenuItem);

            var saveAndExitMenuItem = new MenuItemViewModel()
            {
                FallbackText = "Save and Exit",
                LanguageId = (int)LogMsg.EC_EDIT_SAVE_AND_EXIT,
                Command = SaveAndExitCommand
            };
            n_fileMenu.MenuItems.Add(saveAndExitMenuItem);

            var exitMenuItem = new MenuItemViewModel()
            {
                FallbackText = "Exit",
                LanguageId = (int)LogMsg.EC_EDIT_EXIT,
                InputGestureText = "Alt+F4",
                Command = ExitCommand
            };
            n_fileMenu.MenuItems.Add(exitMenuItem);

            menuItems.Add(n_fileMenu);

            // View Menu
            n_viewMenu = new MenuItemViewModel() { FallbackText = "View", LanguageId = (int)LogMsg.EC_MENU_VIEW };

            var messageWindowMenuItem = new MenuItemViewModel()
            {
                FallbackText = "Message Window",
                LanguageId = (int)LogMsg.EC_VIEW_MESSAGE,
                IsCheckable = true,
                IsChecked = true
            };
            // The command passes its own item and the message window view model to ToggleView; the
            // item starts checked, matching an initially shown window.
            messageWindowMenuItem.Command = new RelayCommand((param) => { ToggleView(messageWindowMenuItem, _MSG_WINDOW_VIEWMODEL); });
            n_viewMenu.MenuItems.Add(messageWindowMenuItem);

            var shortInfoWindowMenuItem = new MenuItemViewModel()
            {
                FallbackText = "Short-Info Window",
                LanguageId = (int)LogMsg.EC_VIEW_SHORTINFO,
                IsCheckable = true,
                IsChecked = true
            };
            shortInfoWindowMenuItem.Command = new RelayCommand((param) => { ToggleView(shortInfoWindowMenuItem, _SHORT_INFO_WINDOW_VIEWMODEL); });
            n_viewMenu.MenuItems.Add(shortInfoWindowMenuItem);

            n_viewMenu.MenuItems.Add(MenuItemViewModel.Separator);

            var refreshMenuItem = new MenuItemViewModel()
            {
                FallbackText = "Refresh",
                LanguageId = (int)LogMsg.EC_VIEW_REFRESH,
                InputGestureText = "F5",
                Command = RefreshViewCommand
            };
            n_viewMenu.MenuItems.Add(refreshMenuItem);

            menuItems.Add(n_viewMenu);

            // Network Menu
            n_networkMenu = new MenuItemViewModel() { FallbackText = "Network", LanguageId = (int)LogMsg.EC_MENU_NETWORK };
            n_networkMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "Scan EtherCAT Bus",
                LanguageId = (int)LogMsg.EC_SCAN_BUS,
                Command = ScanBusCommand
            });
            n_networkMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "Network-Mismatch-Analyzer",
                LanguageId = (int)LogMsg.EC_NETWORK_MISMATCH_ANALYZER,
                Command = ShowBusMismatchAnalyzerCommand
            });
            n_networkMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "EoE Endpoint", Command = ShowEoeEndpointCommand });
            n_networkMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "Clear Error Counters",
                LanguageId = (int)LogMsg.EC_CLEAR_ERROR_COUNTER,
                Command = ClearErrorCountersCommand
            });
            menuItems.Add(n_networkMenu);

            // Settings Menu
            n_settingsMenu = new MenuItemViewModel() { FallbackText = "Settings", LanguageId = (int)LogMsg.EC_MENU_SETTINGS };
            // This item has no command; it only groups the PDO mapping, variables and init
            // commands toggles as a submenu.
            n_enableSlaveEdit = new MenuItemViewModel()
            {
                FallbackText = "Enable Slave Edit",
                LanguageId = (int)LogMsg.EC_SLAVE_EDIT
            };
            // Each slave edit toggle takes its initial check state from the matching Is...EditOn
            // property at build time and hands itself to its toggle method when clicked.
            n_enablePDOMappingEditMenuItem = new MenuItemViewModel()
            {
                FallbackText = "PDO Mapping",
                LanguageId = (int)LogMsg.SLAVE_EDIT_PDO_ON,
                IsCheckable = true,
                IsChecked = IsPDOMappingEditOn
            };
            n_enablePDOMappingEditMenuItem.Command = new RelayCommand((param) => { TogglePDOMappingEditItem(n_enablePDOMappingEditMenuItem); });
            n_enableSlaveEdit.MenuItems.Add(n_enablePDOMappingEditMenuItem);
            
            n_enableVariablesEditMenuItem = new MenuItemViewModel
            {
                FallbackText = "Variables",
                LanguageId = (int)LogMsg.SLAVE_EDIT_VARIABLES_ON,
                IsCheckable = true,
                IsChecked = IsVariablesEditOn
            };
            n_enableVariablesEditMenuItem.Command = new RelayCommand((param) => { ToggleVariablesEditItem(n_enableVariablesEditMenuItem); });
            n_enableSlaveEdit.MenuItems.Add(n_enableVariablesEditMenuItem);

            n_enableInitCommandsEditMenuItem = new MenuItemViewModel
            {
                FallbackText = "Init Commands",
                LanguageId = (int)LogMsg.SLAVE_EDIT_INIT_COMMANDS_ON,
                IsCheckable = true,
                IsChecked = IsInitCommandsEditOn
            };
            n_enableInitCommandsEditMenuItem.Command = new RelayCommand((param) => { ToggleInitCommandsEditItem(n_enableInitCommandsEditMenuItem); });
            n_enableSlaveEdit.MenuItems.Add(n_enableInitCommandsEditMenuItem);
            
            // Expert, configuration and diagnosis items use literal language ids; configuration
            // and diagnosis share ToggleCfgDgsModeItem and differ only in the OperationMode they
            // pass.
            n_expertModeMenuItem = new MenuItemViewModel() { FallbackText = "Expert Mode", LanguageId = 303, IsCheckable = true, IsChecked = IsExpertModeOn };
            n_expertModeMenuItem.Command = new RelayCommand((param) => { ToggleExpertModeItem(n_expertModeMenuItem); });
            n_settingsMenu.MenuItems.Add(n_expertModeMenuItem);
            n_configurationModeMenuItem = new MenuItemViewModel() { FallbackText = "Configuration", LanguageId = 301, IsCheckable = true, IsChecked = IsConfigurationModeOn };
            n_configurationModeMenuItem.Command = new RelayCommand((param) => { ToggleCfgDgsModeItem(n_configurationModeMenuItem, OperationMode.EConfig); });
            n_settingsMenu.MenuItems.Add(n_configurationModeMenuItem);
            n_diagnosisModeMenuItem = new MenuItemViewModel() { FallbackText = "Diagnosis", LanguageId = 302, IsCheckable = true, IsChecked = IsDiagnosisModeOn };
            n_diagnosisModeMenuItem.Command = new RelayCommand((param) => { ToggleCfgDgsModeItem(n_diagnosisModeMenuItem, OperationMode.EDiagnose); });
            n_settingsMenu.MenuItems.Add(n_diagnosisModeMenuItem);
            n_settingsMenu.MenuItems.Add(MenuItemViewModel.Separator);
            n_settingsMenu.MenuItems.Add(n_enableSlaveEdit);
            n_settingsMenu.MenuItems.Add(MenuItemViewModel.Separator);
            // Language, theme and log level submenus are filled by the Build helpers above before
            // being attached.
            n_languagesMenuItem = new MenuItemViewModel() { FallbackText = "Language" };
            BuildLanguagesMenu(n_languagesMenuItem);
            n_settingsMenu.MenuItems.Add(n_languagesMenuItem);
            n_themeMenuItem = new MenuItemViewModel() { FallbackText = "Theme" };
            BuildThemeMenu(n_themeMenuItem);
            n_settingsMenu.MenuItems.Add(n_themeMenuItem);
            n_logLevelMenuItem = new MenuItemViewModel() { FallbackText = "Log Level" };
            BuildLogLevelMenu(n_logLevelMenuItem);
            n_settingsMenu.MenuItems.Add(n_logLevelMenuItem);

            menuItems.Add(n_settingsMenu);
   
            // Help Menu
            n_helpMenu = new MenuItemViewModel() { FallbackText = "Help", LanguageId = 40 };
            n_helpMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "User Manual", Command = ShowUserManualCommand });
            n_helpMenu.MenuItems.Add(new MenuItemViewModel()
            {
                FallbackText = "Show Log File",
                LanguageId = (int)LogMsg.EC_LOG_FILE_BUTTON,
                Command = ShowLogFileCommand
            });
            n_helpMenu.MenuItems.Add(MenuItemViewModel.Separator);
            n_helpMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "About", Command = ShowAboutDlgCommand });

            menuItems.Add(n_helpMenu);

            // Plugins receive the complete main menu after every built-in item exists, so they can
            // add, change or remove entries before the final exit check.
            PluginManager.UpdateMenu(EcViewPlugin.EcViewPluginBase.EMenuType.EMain, Menu);

            // Remove the discard and save exit items if all exit items are still in the file menu
            if (n_fileMenu.MenuItems.Contains(discardMenuItem) && n_fileMenu.MenuItems.Contains(saveAndExitMenuItem) && n_fileMenu.MenuItems.Contains(exitMenuItem))
            {
                // Discard-and-exit and save-and-exit are removed only while all three exit items
                // are still present; if a plugin removed any one of them, the remaining ones stay.
                n_fileMenu.MenuItems.Remove(discardMenuItem);
                n_fileMenu.MenuItems.Remove(saveAndExitMenuItem);
            }
        }

        /// <summary>
        /// Rebuilds only the master unit submenu; with no EMIs the submenu item itself gets an
        /// AddMasterUnitCommand with a null EMI and no children.
        /// </summary>
        public void BuildMasterUnitMenu()
        {
            // return if empty
            if (n_masterUnitMenu == null) return;

            // Clear all Items
            n_masterUnitMenu.MenuItems.Clear();

            if (EcEmiManager.Instance.Emis.Count == 0)
            {
                n_masterUnitMenu.Command = new WelcomePageViewModel.AddMasterUnitCommand(this, null);
                return;
            }

            foreach (var emi in EcEmiManager.Instance.Emis)
            {
                // One child per EMI, each with its own add command; the icon comes from the EMI's
                // 16x14 image data when present, otherwise from at.png.
                n_masterUnitMenu.MenuItems.Add(new MenuItemViewModel()
                {
                    FallbackText = emi.Description,
                    Command = new WelcomePageViewModel.AddMasterUnitCommand(this, emi),
                    Icon = emi.ImageData16X14 != null ? EcUtility.ArrayToImage(emi.ImageData16X14) : EcResourcesHelper.GetBitmapImage("at.png")
                });
                // Every EMI with a positive LanguageId overwrites the parent's LanguageId, so the
                // last such EMI in the list decides it.
                if (emi.LanguageId > 0)
                    n_masterUnitMenu.LanguageId = emi.LanguageId;
            }
        }

        /// <summary>
        /// Refreshes the welcome page, when one exists, before rebuilding the submenu.
        /// </summary>
        public void BuildRecentFileMenu()
        {
            // return if empty
            if (n_recentFileMenu == null) return;

            if (n_welcomePageViewModel != null)
                n_welcomePageViewModel.Update();

            // Clear all Items
            n_recentFileMenu.MenuItems.Clear();

            // A null or empty list yields a single placeholder item without a command.
            if (RecentFiles == null || RecentFiles.Count == 0)
            {
                n_recentFileMenu.MenuItems.Add(new MenuItemViewModel()
                {
                    FallbackText = "(empty)",
                    LanguageId = (int)LogMsg.EC_WELCOME_RECENT_ITEM_EMPTY
                });
                return;
            }


            foreach (var recentFile in RecentFiles)
            {
                var recentFileDis = recentFile;

                // clip the long paths
                if (recentFileDis.Length > 30)
                {
                    // Paths over 30 characters are shortened: the path is split on backslashes
                    // only, file names over 25 characters keep their first 15 and last 5
                    // characters, and one folder is kept only for paths with more than three
                    // parts. Example:
                    // C:\Projects\Plant\Line1\Config\machine_configuration_final.xml splits into 6
                    // parts, its 31-character file name becomes machine_configu...l.xml, and the
                    // display text is C:\Projects\..\machine_configu...l.xml.
                    var tSpl = recentFile.Split('\\');
                    var fn = Path.GetFileName(recentFile);
                    if (fn != null && fn.Length > 25)
                        fn = fn.Substring(0, 15) + "..." + fn.Substring(fn.Length - 5, 5);
                    recentFileDis = Path.GetPathRoot(recentFile) + (tSpl.Length > 3 ? tSpl[1] + "\\..\\" : string.Empty) + fn;
                }

                // The unshortened path is kept as tooltip and given to the load command, so
                // shortening affects only the displayed text.
                n_recentFileMenu.MenuItems.Add(new MenuItemViewModel()
                {
                    FallbackText = recentFileDis,
                    ToolTip = recentFile,
                    Command = new WelcomePageViewModel.LoadRecentFileCommand(this, recentFile)
                });
            }
        }

        /// <summary>
        /// Raises change notifications for both save properties so bound commands re-query them,
        /// then refreshes the status bar counts.
        /// </summary>
        public void CanSavePropertyChanged()
        {
            OnPropertyChanged("CanSave");
            OnPropertyChanged("CanSaveAs");
            UpdateStatusBar();
        }

        /// <summary>
        /// Updates the short info window.
        /// </summary>
        public void UpdateShortInfoWindow()
        {
            // The short info window is updated only when both it and a selected node exist;
            // otherwise the call does nothing.
            if (_SHORT_INFO_WINDOW_VIEWMODEL != null && (SelectedTreeNode != null))
            {
                _SHORT_INFO_WINDOW_VIEWMODEL.UpdateViewModel(SelectedTreeNode);
            }
        }

        public void UpdateStatusBar()
        {
            // NumberOfMasters is raised only when the count changed, which keeps repeated calls
            // from flooding bindings.
            if (TreeViewModelCollection.Count != n_numberOfMasters)
            {
                n_numberOfMasters = TreeViewModelCollection.Count;
                OnPropertyChanged("NumberOfMasters");
            }

            var numSlaves = 0;
            // Iterate all Masters
            foreach (var tvm in TreeViewModelCollection)
            {
                // Counts every child of a master plus the children of each child that is not an
                // MdpSlaveViewModel. Example: a master with three children, one of which is a
                // non-MDP node with two children, gives 3 + 2 = 5; if that child were an
                // MdpSlaveViewModel the total would be 3.
                numSlaves += tvm.Children.Where(child => !(child is MdpSlaveViewModel)).Sum(child => child.Children.Count);
                numSlaves += tvm.Children.Count;
            }

            if (numSlaves != n_numberOfSlaves)
            {
                n_numberOfSlaves = numSlaves;
                OnPropertyChanged("NumberOfSlaves");
            }
        }

        /// <summary>
        /// The list is emptied first and the selection is tested in the order device, slave, MDP
        /// slot, none; only the first non-null selection is used.
        /// </summary>
        private void UpdateAvailWorkspaces()
        {
            _WORKSPACES.Clear();

            if (SelectedDeviceTreeNode != null)
            {
                if (n_currOpMode == OperationMode.EConfig)
                {
                    UpdateAvailWorkspacesForMasterAndCfg();
                }
                else
                {
                    UpdateAvailWorkspacesForMasterAndDiag();
                }
                // Plugins adjust the list after the built-in workspaces are added, receiving the
                // tree type, whether configuration mode is active and the expert mode flag.
                PluginManager.UpdateWorkspaces(_WORKSPACES, PluginManager.ETreeType.Device, n_currOpMode == OperationMode.EConfig, n_expertModeOn);
            }
            else if (SelectedSlaveTreeNode != null)
            {
                if (n_currOpMode == OperationMode.EConfig)
                {
                    UpdateAvailWorkspacesForSlaveAndCfg();
                }
                else
                {
                    UpdateAvailWorkspacesForSlaveAndDiag();
                }
                PluginManager.UpdateWorkspaces(_WORKSPACES, PluginManager.ETreeType.Slave, n_currOpMode == OperationMode.EConfig, n_expertModeOn);
            }
            else if (SelectedMdpSlotTreeNode != null)
            {
                // For a slot, the properties workspace exists only in configuration mode, while
                // the variables info workspace is added in every mode.
                if (n_currOpMode == OperationMode.EConfig)
                {
                    _WORKSPACES.Add(_WORKSPACE_SLAVE_MDP_SLOT_PROPERTIES);
                }
                _WORKSPACES.Add(_WORKSPACE_SLAVE_MDP_VARIABLES_INFO);
                PluginManager.UpdateWorkspaces(_WORKSPACES, PluginManager.ETreeType.MdpSlot, n_currOpMode == OperationMode.EConfig, n_expertModeOn);
            }
            else
            {
                // With nothing selected, the root properties workspace is used, or the welcome
                // page when it is enabled and no master exists; only this branch enables and
                // activates a workspace here.
                WorkspaceViewModel workspace = _WORKSPACE_ROOT_PROPERTIES;

                if (ViewModelSettings.UseWelcomePage && TreeViewModelCollection.Count == 0)
                {
                    WelcomePage.Update();
                    workspace = _WORKSPACE_WELCOME_PAGE;
                }

                _WORKSPACES.Add(workspace);

                // Switch to the new workspace
                workspace.IsEnabled = true;
                SetActiveWorkspace(workspace);
            }
        }

        private void UpdateAvailWorkspacesForMasterAndCfg()
        {
            var masterVm = SelectedDeviceTreeNode;
            _WORKSPACES.Add(_WORKSPACE_DEVICE_PROPERTIES);

            // Device properties are always offered; the process image and expert workspaces need
            // at least one slave on the master.
            if (masterVm.Device.Device.Slaves.Count > 0)
            {
                _WORKSPACES.Add(_WORKSPACE_MASTER_PROCESS_IMAGE);

                if (n_expertModeOn)
                {
                    _WORKSPACES.Add(_WORKSPACE_MASTER_GENERAL);

                    // The slave-to-slave copy workspace additionally needs IsEnablePIDSX_ENG on
                    // top of expert mode.
                    if (IsEnablePIDSX_ENG)
                        _WORKSPACES.Add(_WORKSPACE_MASTER_SLAVE_TO_SLAVE_COPY);

                    // Configure DC workspace for all master
                    if (masterVm.Device != null && masterVm.Device.Emi != null && masterVm.Device.Emi.DcGrp.Visible)
                    {
                        // The DC workspace is added only when the master's EMI exists and its DC
                        // group is marked visible.
                        _WORKSPACES.Add(_WORKSPACE_MASTER_DC);
                    }
                }
            }
        }

        private void UpdateAvailWorkspacesForMasterAndDiag()
        {
            var masterVm = SelectedDeviceTreeNode;

            _WORKSPACES.Add(_WORKSPACE_MASTER_DIAG_GENERAL);

            _WORKSPACES.Add(_WORKSPACE_MASTER_PROCESS_IMAGE);
            // In expert mode the master's CoeOd view model is switched online, and outside EcLyser
            // mode IsMasterVersionSmaller is called with logging enabled while its return value is
            // not used.
            if (n_expertModeOn && masterVm != null)
            {
                ((CoeOdViewModel)masterVm.ViewModels["CoeOd"]).Online = true;
                if (!ViewModelSettings.UseEcLyserMode)
                {
                    masterVm.Device.Device.IsMasterVersionSmaller("02.07.00.00", log:true);
                }
            }
        }

        private void UpdateAvailWorkspacesForSlaveAndCfg()
        {
            // Returning early leaves the list empty here, but the caller still runs the plugin
            // update afterwards.
            var slave = SelectedSlaveTreeNode;
            if (slave == null || slave.Slave == null)
            {
                return;
            }

            var slaveIns = slave.Slave;
            _WORKSPACES.Add(_WORKSPACE_SLAVE_INFO);

            if (slaveIns.IsSupported(EcCore.EcSlave.EFeature.Mdp))
            {
                _WORKSPACES.Add(_WORKSPACE_SLAVE_MDP);
            }

            // Only if PDOs are mappable
            if (slaveIns.PdosData.SyncManagers.Count > 0)
            {
                // With sync managers present, expert mode always offers PDO mapping; otherwise it
                // is offered only when at least one input or output PDO exists.
                if (n_expertModeOn)
                    _WORKSPACES.Add(_WORKSPACE_SLAVE_PDO_MAPPING);
                else if (slaveIns.PdosData.InputPdos.Count > 0 || slaveIns.PdosData.OutputPdos.Count > 0)
                    _WORKSPACES.Add(_WORKSPACE_SLAVE_PDO_MAPPING);
            }

            _WORKSPACES.Add(_WORKSPACE_VARIABLES_INFO);

            // Add only if this slave is part of any group
            if (slaveIns.GroupOpIsGroupMember())
            {
                // The group workspace is added only for slaves that are members of a group.
                _WORKSPACES.Add(_WORKSPACE_SLAVE_HC);
            }

            if (slaveIns.IsSupported(EcCore.EcSlave.EFeature.EthernetOverEthercat))
            {
                _WORKSPACES.Add(_WORKSPACE_SLAVE_EOE);
            }

            if (n_expertModeOn)
            {
                _WORKSPACES.Add(_WORKSPACE_SLAVE_EXPERT_GENERAL);

                if (slaveIns.IsSupported(EcCore.EcSlave.EFeature.DistributedClocks))
                {
                    _WORKSPACES.Add(_WORKSPACE_SLAVE_DC);
                }

				// The init commands workspace appears when any one of these four features is
				// supported.
				if (slaveIns.IsSupported(EcCore.EcSlave.EFeature.CanOverEthercat) || slaveIns.IsSupported(EcCore.EcSlave.EFeature.FileAccessOverEthercat) || slaveIns.IsSupported(EcCore.EcSlave.EFeature.EthernetOverEthercat) || slaveIns.IsSupported(EcCore.EcSlave.EFeature.VendorSpecificOverEthercat))
                {
                    _WORKSPACES.Add(_WORKSPACE_SLAVE_COE_INIT_CMDS);
                }

                if (slaveIns.IsSupported(EcCore.EcSlave.EFeature.CoeObjectDictionary))
                {
                    var coeOdViewModel = ((CoeOdViewModel)SelectedSlaveTreeNode.ViewModels["CoeOd"]);
                    // In configuration mode the shared CoeOd view model is set offline, the
                    // counterpart of the diagnosis path that sets it online.
                    coeOdViewModel.Online = false;

                    _WORKSPACES.Add(_WORKSPACE_SLAVE_COE_OD);
                }
            }

            // XML workspace
            if (EcBaseDefaultSettings.EnableXmlSlaveSupport && slaveIns.XmlSlaveData.IsSupported)
            {
                ((SlaveCfgXmlSlaveTabViewModel)_WORKSPACE_SLAVE_XML).XmlSlaveName = slaveIns.XmlSlaveData.TabName;
                // The XML slave tab name is written into the workspace before it is added, so the
                // tab shows the selected slave's name.
                _WORKSPACES.Add(_WORKSPACE_SLAVE_XML);
            }
        }

        private void UpdateAvailWorkspacesForSlaveAndDiag()
        {
            var slave = SelectedSlaveTreeNode;

            // Diagnosis general and variables info are always offered, even when no slave node is
            // selected.
            _WORKSPACES.Add(_WORKSPACE_SLAVE_DIAG_GENERAL);
            _WORKSPACES.Add(_WORKSPACE_VARIABLES_INFO);

            if (n_expertModeOn)
            {
                _WORKSPACES.Add(_WORKSPACE_SLAVE_DIAG_ESC_REG);
                _WORKSPACES.Add(_WORKSPACE_SLAVE_DIAG_EEPROM);
                _WORKSPACES.Add(_WORKSPACE_SLAVE_DIAG_EX);
				if (slave != null && slave.Slave.IsSupported(EcCore.EcSlave.EFeature.DistributedClocks))
                {
                    _WORKSPACES.Add(_WORKSPACE_SLAVE_DIAG_DC);
                }
            }

			if (slave != null && slave.Slave.IsSupported(EcCore.EcSlave.EFeature.CanOverEthercat))
            {
                var coeOdViewModel = ((CoeOdViewModel)SelectedSlaveTreeNode.ViewModels["CoeOd"]);
                // Supporting CanOverEthercat switches the shared CoeOd view model online for
                // diagnosis.
                coeOdViewModel.Online = true;

                if (n_expertModeOn)
                {
                    if (!slave.Slave.IsSupported(EcSlave.EFeature.CanOverEthercat))
                    {
                        slave.Slave.Features.Add(EcSlave.EFeature.CanOverEthercat);
                        if (slave.Slave.IsSdoInfoSupported())
                        {
                            slave.Slave.Features.Add(EcSlave.EFeature.CoeSdoInfo);
                        }
                    }

                    // combined view or single view?
                    if (slave.Slave.IsSupported(EcSlave.EFeature.CanOverEthercat) && slave.Slave.IsSupported(EcSlave.EFeature.CoeSdoInfo))
                    {
                        // The combined CoE view is chosen when SDO info is supported or, failing
                        // that, outside EcLyser mode; the plain CoE diagnosis workspace remains
                        // only for EcLyser mode without SDO info.
                        _WORKSPACES.Add(_WORKSPACE_SLAVE_DIAG_COE_COMBINED);
                    }
                    else if (!ViewModelSettings.UseEcLyserMode && slave.Slave.IsSupported(EcSlave.EFeature.CanOverEthercat))
                    {
                        _WORKSPACES.Add(_WORKSPACE_SLAVE_DIAG_COE_COMBINED);
                    }
                    else
                    {
                        _WORKSPACES.Add(_WORKSPACE_SLAVE_DIAG_COE);
                    }
                }
                else
                {
                    // Outside expert mode the same object dictionary workspace as in configuration
                    // is shown, now with its view model online.
                    _WORKSPACES.Add(_WORKSPACE_SLAVE_COE_OD);
                }
            }

            // Slave History Path - Runtime Only
			if (slave != null && slave.Slave.IsSupported(EcCore.EcSlave.EFeature.Exceptions) && !ViewModelSettings.UseEcLyserMode)
            {
                // The history workspace needs the Exceptions feature and is not offered in EcLyser
                // mode.
                _WORKSPACES.Add(_WORKSPACE_SLAVE_DIAG_HISTORY);
            }

            if (ViewModelSettings.UseEcLyserMode)
            {
                // The AoE workspace is offered only in EcLyser mode and only for slaves supporting
                // AoE.
                if (slave != null && slave.Slave.IsSupported(EcSlave.EFeature.Aoe))
                {
                    _WORKSPACES.Add(_WORKSPACE_SLAVE_DIAG_AOE);
                }
            }
        }

        /// <summary>
        /// Notifies the given node before its children and then recurses depth-first, so every node
        /// below the starting node receives the new operation mode.
        /// </summary>
        private void NotifyTreeVm(TreeViewSubItemViewModel treeVm, OperationMode mode)
        {
            treeVm.OnOperationModeSwitch(mode);
            foreach (var childTreeVm in treeVm.Children)
            {
                NotifyTreeVm(childTreeVm, mode);
            }
        }
    }
}
