/*
 * Serves as the main window's view model. The constructor builds the application instance, the
 * loggers and error hooks, each workspace tab view model, the plugins, the menu, the tree styles
 * and a 500 ms UI timer, and calls UpdateAvailWorkspaces last, once all of them exist. Actions are
 * exposed as ICommand properties. Each one creates its RelayCommand on first read, caches it in a
 * backing field, and pairs an action method with a CanXxx predicate. Tree selection is kept in
 * three backing fields that the selection setters update together. OnDispose undoes the
 * constructor's own PropertyChanged and timer hooks and clears the tab collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;

using EcBase;
using EcCore;
using EcResources;
using EcResources.Language;
using EcResources.Logger;

using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;
using EcViewModel.TreeTabVM.DeviceVM;
using EcViewModel.TreeTabVM.RootVM;
using EcViewModel.TreeTabVM.SlaveVM;
using EcViewModel.TreeTabVM.SlotVM;

using EcViewModel.TreeVM;
using static EcViewPlugin.EcViewPluginTopologyControl;
using Res = EcResources;

namespace EcViewModel
{
    public partial class MainDialogViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Operation mode currently in effect. SetCfgModeCommand and SetDiagModeCommand both ask
        /// for a change through SetMode, one with EConfig and one with EDiagnose.
        /// </summary>
        private OperationMode n_currOpMode;
        /// <summary>
        /// The three edit switches, for PDO mapping, variables and init commands, all start off.
        /// </summary>
        private bool n_isPDOMappingEditOn = false;
        private bool n_isVariablesEditOn = false;
        private bool n_isInitCommandsEditOn = false;

        
        #region Workspaces
        /// <summary>
        /// Tabs currently offered in the workspace area. The constructor attaches OnCurrentChanged
        /// to this collection's default view, and OnDispose clears the collection.
        /// </summary>
        private readonly ObservableCollection<WorkspaceViewModel> _WORKSPACES;
        #endregion

        #region TopologyView

        /// <summary>
        /// Topology view state: the root item, the selected device, and a changed flag that starts
        /// false.
        /// </summary>
        private TopologyViewModel n_topologyRootItem;
        private Device n_topologySelectedItem;
        private bool n_topologyChanged = false;
        #endregion


        #region Dialog Variables

        /// <summary>
        /// Dialog mode starts false. n_activeView is typed as ViewModelBase, so it can hold any
        /// view model type.
        /// </summary>
        private bool n_dialogMode = false;
        private ViewModelBase n_activeView;
        private WelcomePageViewModel n_welcomePageViewModel;
        /// <summary>
        /// Created in the constructor with a 500 ms interval and wired to UpdateOnTimer.
        /// n_timerCounter starts at zero.
        /// </summary>
        private readonly DispatcherTimer _TIMER;
        private int n_timerCounter = 0;
        private BitmapImage n_currentStatusIconLeft;
        private BitmapImage n_currentStatusIconRight;

        /// <summary>
        /// Selection property for slaves only. It shares n_selectedTreeNode with SelectedTreeNode
        /// instead of keeping a field of its own.
        /// </summary>
        public SlaveViewModel SelectedSlaveTreeNode
        {
            // The `as` cast returns null whenever the stored node is not a SlaveViewModel, for
            // example while a device is selected.
            get { return n_selectedTreeNode as SlaveViewModel; }
            set
            {
                // All three selection fields are written directly rather than through their
                // properties, so only "SelectedSlaveTreeNode" is raised here. Selecting slave S
                // leaves S in n_selectedTreeNode, n_selectedTreeDeviceAndSlaveNode and
                // n_selectedTreeDeviceAndSlaveAndMdpNode.
                n_selectedTreeNode = value;
                n_selectedTreeDeviceAndSlaveNode = value;
                n_selectedTreeDeviceAndSlaveAndMdpNode = value;
                OnPropertyChanged("SelectedSlaveTreeNode");
            }
        }
        #endregion

        #region Engine Variables

        // Init of all components
        private readonly EcAppInstance _APP_INSTANCE;
        /// <summary>
        /// Holds the manager instance. The plugins themselves are loaded by the static
        /// PluginManager.LoadPlugins call in the constructor.
        /// </summary>
        private readonly PluginManager _PLUGIN_MANAGER;
        private Theme n_currentTheme;
        /// <summary>
        /// Backing field for the log level. The constructor sets it through CurrentLogLevel to
        /// LogLevel.Info rather than writing this field.
        /// </summary>
        private LogLevel n_currentLogLevel;
        #endregion



        /// <summary>
        /// Root of the menu tree. It is readonly, and BuildMenu fills it during construction.
        /// </summary>
        private readonly MenuItemViewModel _MENU;

        

        /// <summary>
        /// Top-level menus and edit-enable items. They have no initializer here, so they stay null
        /// until code elsewhere assigns them.
        /// </summary>
        private MenuItemViewModel n_fileMenu;
        private MenuItemViewModel n_viewMenu;
        private MenuItemViewModel n_networkMenu;
        private MenuItemViewModel n_settingsMenu;
        private MenuItemViewModel n_helpMenu;
        private MenuItemViewModel n_enableSlaveEdit;
        private MenuItemViewModel n_enablePDOMappingEditMenuItem;
        private MenuItemViewModel n_enableVariablesEditMenuItem;
        private MenuItemViewModel n_enableInitCommandsEditMenuItem;
        /// <summary>
        /// Expert mode and status bar visibility both start true.
        /// </summary>
        private bool n_expertModeOn = true;
        private bool n_statusBarVisible = true;
        /// <summary>
        /// These items are created by field initializers, so they are non-null before the
        /// constructor body, and BuildMenu, run.
        /// </summary>
        private MenuItemViewModel n_languagesMenuItem = new MenuItemViewModel();
        private MenuItemViewModel n_themeMenuItem = new MenuItemViewModel();
        private MenuItemViewModel n_logLevelMenuItem = new MenuItemViewModel();
        private MenuItemViewModel n_masterUnitMenu = new MenuItemViewModel();
        private MenuItemViewModel n_recentFileMenu = new MenuItemViewModel();
        private MenuItemViewModel n_expertModeMenuItem = new MenuItemViewModel();
        private MenuItemViewModel n_configurationModeMenuItem = new MenuItemViewModel();
        private MenuItemViewModel n_diagnosisModeMenuItem = new MenuItemViewModel();
        /// <summary>
        /// Master and slave counts belong to each instance. n_numberOfSlavesInConfig is static, so
        /// every MainDialogViewModel shares one value, which starts at zero.
        /// </summary>
        private int n_numberOfMasters;
        private int n_numberOfSlaves;
        static uint n_numberOfSlavesInConfig = 0;

        #region TreeView

        /// <summary>
        /// Backing fields read by SelectedTreeNode (and SelectedSlaveTreeNode), by
        /// SelectedDeviceAndSlaveTreeNode, and by SelectedDeviceAndSlaveAndMdpTreeNode, in that
        /// order.
        /// </summary>
        TreeViewItemViewModel n_selectedTreeNode;
        TreeViewItemViewModel n_selectedTreeDeviceAndSlaveNode;
        TreeViewItemViewModel n_selectedTreeDeviceAndSlaveAndMdpNode;

        #endregion

        #region TreeStyle
        /// <summary>
        /// Tree style choices. The two-level style is always present, and the topology style is
        /// added only when ViewModelSettings.UseTopologyView is set.
        /// </summary>
        private readonly ObservableCollection<TreeStyleViewModel> _TREE_STYLES;
        private ETreeStyle n_currentTreeStyle;

        /// <summary>
        /// Starts at zero.
        /// </summary>
        private int n_lastTreeCount = 0;
        #endregion

        #region IoDevices
        /// <summary>
        /// The IO device, message window, short info and toolbar view models are built once in the
        /// constructor and, being readonly, are never replaced.
        /// </summary>
        private readonly IoDevicesViewModel _IO_DEVICES_VIEWMODEL;
        #endregion

        #region ErrorMemory
        /// <summary>
        /// The message window is built from the same MemoryLogger instance that is registered with
        /// Logger, so it reads what that logger keeps.
        /// </summary>
        private readonly MessageWindowViewModel _MSG_WINDOW_VIEWMODEL;
        private readonly ShortInfoWindowViewModel _SHORT_INFO_WINDOW_VIEWMODEL;
        #endregion

        #region ToolBar
        private readonly ToolBarViewModel _TOOL_BAR_VIEWMODEL;
        #endregion
        #endregion



        #region Workspace Root

        /// <summary>
        /// Root-level tabs for the root properties and the welcome page.
        /// </summary>
        private readonly WorkspaceViewModel _WORKSPACE_ROOT_PROPERTIES;

        private readonly WorkspaceViewModel _WORKSPACE_WELCOME_PAGE;

        #endregion

        #region Workspace Devices and Master

        /// <summary>
        /// Several master tabs reuse slave tab types. The general tab is a
        /// SlaveCfgGeneralExpertTabViewModel, the process image tab is a
        /// SlaveCfgVariablesInfoTabViewModel built with true, and the diagnosis tabs are slave
        /// diagnosis types. Each is a separate instance from its slave counterpart.
        /// </summary>
        private readonly WorkspaceViewModel _WORKSPACE_DEVICE_PROPERTIES;
        private readonly WorkspaceViewModel _WORKSPACE_MASTER_GENERAL;
        private readonly WorkspaceViewModel _WORKSPACE_MASTER_PROCESS_IMAGE;
        private readonly WorkspaceViewModel _WORKSPACE_MASTER_DC;
        private readonly WorkspaceViewModel _WORKSPACE_MASTER_COE_OD;
        private readonly WorkspaceViewModel _WORKSPACE_MASTER_SLAVE_TO_SLAVE_COPY;
        private readonly WorkspaceViewModel _WORKSPACE_MASTER_DIAG_GENERAL;
        private readonly WorkspaceViewModel _WORKSPACE_MASTER_DIAG_HISTORY;

        #endregion

        #region Workspace Slave

        /// <summary>
        /// _WORKSPACE_SLAVE_MDP_VARIABLES_INFO and _WORKSPACE_VARIABLES_INFO are two distinct
        /// SlaveCfgVariablesInfoTabViewModel instances, both built with false.
        /// </summary>
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_MDP_SLOT_PROPERTIES;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_MDP_VARIABLES_INFO;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_INFO;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_EXPERT_GENERAL;
        private readonly WorkspaceViewModel _WORKSPACE_VARIABLES_INFO;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_PDO_MAPPING;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_MDP;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_COE_INIT_CMDS;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_DC;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_HC;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_COE_OD;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_EOE;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_XML;

        /// <summary>
        /// The EEPROM and combined CoE fields are MultiTabViewModel wrappers with two sub-tabs
        /// each. _WORKSPACE_SLAVE_DIAG_COE is a standalone SlaveDiagCoeTabViewModel built with
        /// false.
        /// </summary>
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_DIAG_GENERAL;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_DIAG_ESC_REG;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_DIAG_EEPROM;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_DIAG_EX;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_DIAG_AOE;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_DIAG_HISTORY;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_DIAG_DC;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_DIAG_COE;
        private readonly WorkspaceViewModel _WORKSPACE_SLAVE_DIAG_COE_COMBINED;
        #endregion

        #region Commands

        #region MainToolBar

        /// <summary>
        /// Lazy pattern used by every command here. The first read builds the RelayCommand and
        /// stores it in n_scanBus, and later reads return that same object, so bindings see one
        /// stable instance. CanScanBus supplies the enable condition.
        /// </summary>
        public ICommand ScanBusCommand
        {
            get
            {
                return n_scanBus ?? (n_scanBus = new RelayCommand(
                    param => ScanBus(),
                    param => CanScanBus));
            }
        }

        public ICommand ShowBusMismatchAnalyzerCommand
        {
            get
            {
                // Same lazy pattern, cached in n_showBusMismatchAnalyzer, with
                // CanShowBusMismatchAnalyzer as the predicate.
                return n_showBusMismatchAnalyzer ?? (n_showBusMismatchAnalyzer =
                    new RelayCommand(param => ShowBusMismatchAnalyzer(), param => CanShowBusMismatchAnalyzer));
            }
        }

        public ICommand ShowEoeEndpointCommand
        {
            get
            {
                // Cached in n_showEoeEndpoint and paired with CanShowEoeEndpoint.
                return n_showEoeEndpoint ?? (n_showEoeEndpoint =
                    new RelayCommand(param => ShowEoeEndpoint(), param => CanShowEoeEndpoint));
            }
        }
        #endregion

        /// <summary>
        /// Only an execute delegate is passed. Unlike most commands here, this one is given no
        /// CanExecute predicate.
        /// </summary>
        public ICommand SetCfgModeCommand
        {
            get
            {
                return n_setCfgModeCommand ?? (n_setCfgModeCommand = new RelayCommand(
                                                                                param =>
                                                                                    {
                                                                                        SetMode(
                                                                                                OperationMode.
                                                                                                    EConfig);
                                                                                    }
                                                                                        )
                               );
            }
        }

        /// <summary>
        /// Mirrors SetCfgModeCommand, also without a predicate. The two differ only in the mode
        /// handed to SetMode.
        /// </summary>
        public ICommand SetDiagModeCommand
        {
            get
            {
                return n_setDiagModeCommand ?? (n_setDiagModeCommand = new RelayCommand(
                                                                                param =>
                                                                                    {
                                                                                        SetMode(
                                                                                                OperationMode.
                                                                                                    EDiagnose);
                                                                                    }
                                                                                        )
                               );
            }
        }

        /// <summary>
        /// Command for clear Error Counters
        /// </summary>
        public ICommand ClearErrorCountersCommand
        {
            get
            {
                // Cached in n_clearErrorCounters, which is declared further down with the other
                // command fields.
                return n_clearErrorCounters ?? (n_clearErrorCounters =
                    new RelayCommand(param => ClearErrorCounters(), param => CanClearErrorCounters));
            }
        }

        /// <summary>
        /// Command for export ENI data
        /// </summary>
        public ICommand ExportEniCommand
        {
            get
            {
                // The ENI export and import commands are cached in n_exportEniCommand and
                // n_importEniCommand, declared further down.
                return n_exportEniCommand ?? (n_exportEniCommand = new RelayCommand(param => ExportEni(),
                                                                                param => CanExportEni));
            }
        }

        /// <summary>
        /// Command for import ENI data
        /// </summary>
        public ICommand ImportEniCommand
        {
            get
            {
                return n_importEniCommand ?? (n_importEniCommand = new RelayCommand(param => ImportEni(),
                                                                                param => CanImportEni));
            }
        }

        #region Settings Menu commands

        public ICommand SwitchLangCommand
        {
            get
            {
                // Cached in n_switchLanguageCommand, which is declared later in the SwitchLanguage
                // Command region.
                return n_switchLanguageCommand ?? (n_switchLanguageCommand = new RelayCommand(param => SwitchLanguage(),
                                                                                               param => CanSwitchLanguage
                                              ));
            }
        }

        public ICommand SwitchThemeCommand
        {
            get
            {
                // Cached in n_switchThemeCommand, which is declared later in the SwitchTheme
                // Command region.
                return n_switchThemeCommand ?? (n_switchThemeCommand = new RelayCommand(param => SwitchTheme(),
                                                                                         param => CanSwitchTheme)
                              );
            }
        }

        #endregion

        public ICommand ExportProcessVariablesCommand
        {
            get
            {
                // On this command path ExportProcessVariables receives null for both of its
                // arguments.
                return n_exportProcessVariables ?? (n_exportProcessVariables = new RelayCommand(
                                                                                        param =>
                                                                                        ExportProcessVariables(null, null),
                                                                                        param =>
                                                                                        CanExportProcessVariables));
            }
        }

        public ICommand RefreshViewCommand
        {
            get
            {
                // Cached in n_refreshView and enabled by CanRefreshView.
                return n_refreshView ?? (n_refreshView = new RelayCommand(param => RefreshView(),
                                                                                        param => CanRefreshView));
            }
        }
        #endregion


        #region Static Configuration Dictionaries

        //Contains axes count of each slave
        public static Dictionary<string, int> axisNoList;
        //Contains Display Names Order -> CountAxes of each slave
        public static Dictionary<string, string> dispNameList;
        //Contains each Slave -> List <NodeAddress+PIM>
        public static Dictionary<string, ObservableCollection<PamameterIndexMappingItem>> pimDataList
            = new Dictionary<string, ObservableCollection<PamameterIndexMappingItem>>();
        //Contains each slave -> EnumNodeAddressDiscrimination
        public static Dictionary<string, SlaveViewModel.EnumNodeAddressDiscrimination> nodeAddressDiscriminationList
            = new Dictionary<string, SlaveViewModel.EnumNodeAddressDiscrimination>();
        //Contains each slave -> ConnectedAxesCount
        public static Dictionary<string, ushort> connectedAxesCountList
            = new Dictionary<string, ushort>();

        #endregion



				#region Constructors

				/// <summary>
				/// Construction order matters. _APP_INSTANCE must exist before the language tag,
				/// the error hooks and IoDevicesViewModel use it. MemoryLogger must exist before
				/// MessageWindowViewModel receives it. Every readonly workspace field must be
				/// assigned before UpdateAvailWorkspaces runs at the end.
				/// </summary>
				public MainDialogViewModel()
				{
					#region Init of all components
            _APP_INSTANCE = new EcAppInstance();
            
            
            #region Init Language Instance

            // Looks for the LangMan.Languages entry that is the very same object as
            // LangMan.ActiveLanguageKey, comparing references rather than values, and stores that
            // entry's Key as text in LanguageTag. The loop stops at the first match, and if
            // nothing matches, LanguageTag is not set here.
            for (int i = 0; i < LangMan.Languages.Count; i++)
                        {
                            if (!ReferenceEquals(LangMan.Languages[i], LangMan.ActiveLanguageKey)) continue;
                            _APP_INSTANCE.LanguageTag = LangMan.Languages[i].Key.ToString();
                            break;
                        }
            #endregion
            #region Init Logger

            // Two sinks feed one LogManager: MemoryLogger, which is later handed to
            // MessageWindowViewModel, and a FileLogger on the path from GetLogFileName. The
            // FileLogger's last argument is 10*1024*1024 = 10,485,760 bytes.
            MemoryLogger = new MemoryLogger();
            LogFileLogger = new FileLogger(EcAppManager.GlobalIoManager.GetLogFileName(), true, 10*1024*1024);
            Logger = new LogManager();
            Logger.RegisterLogger(MemoryLogger);
            Logger.RegisterLogger(LogFileLogger);

            //events for error callbacks
            _APP_INSTANCE.EniEngine.ErrorEvent += EniEngineErrorHandler;
            // Errors from the ENI engine and from the application instance are routed to
            // EniEngineErrorHandler and CoreErrorHandler.
            _APP_INSTANCE.ErrorEvent += CoreErrorHandler;
            #endregion

            #region EtherCAT Constant Naming

            // Replaces the display names of BoolConstants entries 0 and 1 with texts from the
            // language table, so they follow the language active at construction.
            EcSlaveCoe.OdTypeHelper.BoolConstants[0].Name = EcLanguageManager.Instance[20015].Text;
            EcSlaveCoe.OdTypeHelper.BoolConstants[1].Name = EcLanguageManager.Instance[20016].Text;
            #endregion

            EcGdi.Init();

            // Built from the application instance's IoDevices, so it depends on _APP_INSTANCE
            // being created first.
            _IO_DEVICES_VIEWMODEL = IoDevicesViewModel.Create(this, _APP_INSTANCE.IoDevices);

            _MSG_WINDOW_VIEWMODEL = new MessageWindowViewModel(MemoryLogger);

            _SHORT_INFO_WINDOW_VIEWMODEL = new ShortInfoWindowViewModel();

            _TOOL_BAR_VIEWMODEL = new ToolBarViewModel(this);

            // The handler is attached to the default collection view, the one WPF uses when the
            // collection itself is bound. OnCurrentChanged therefore fires whenever that view's
            // current item moves.
            _WORKSPACES = new ObservableCollection<WorkspaceViewModel>();
            CollectionViewSource.GetDefaultView(_WORKSPACES).CurrentChanged += OnCurrentChanged;

            #region event handling
            // Subscribes to its own property changes. OnDispose removes this handler.
            PropertyChanged += OnPropertyChanged;
            #endregion
            #region Root Viewmodels

            // Each tab view model receives this main view model as its first constructor argument.
            _WORKSPACE_ROOT_PROPERTIES = new RootPropertiesTabViewModel(this);
            _WORKSPACE_WELCOME_PAGE = new WelcomePageTabViewModel(this);

            #endregion


            #region Device and Master Viewmodels

            _WORKSPACE_DEVICE_PROPERTIES = new DevicePropertiesTabViewModel(this);

            
            // The master general tab reuses the slave expert general type as a separate instance.
            _WORKSPACE_MASTER_GENERAL = new SlaveCfgGeneralExpertTabViewModel(this);
            // Built with true, whereas the slave variables tabs pass false.
            _WORKSPACE_MASTER_PROCESS_IMAGE = new SlaveCfgVariablesInfoTabViewModel(this, true);
            _WORKSPACE_MASTER_DC = new MasterCfgDcTabViewModel(this);
            // Built with false like the slave CoE OD tab. The combined diagnosis tab creates its
            // own SlaveCfgCoeOdTabViewModel with true.
            _WORKSPACE_MASTER_COE_OD = new SlaveCfgCoeOdTabViewModel(this, false);
            

            _WORKSPACE_MASTER_DIAG_HISTORY = new SlaveDiagHistoryTabViewModel(this);
            #endregion


          // Assigned outside the Device and Master region, but still before UpdateAvailWorkspaces,
          // like every other workspace field.
          _WORKSPACE_MASTER_SLAVE_TO_SLAVE_COPY = new MasterCfgSlaveToSlaveCopyTabViewModel(this);

            _WORKSPACE_MASTER_DIAG_GENERAL = new SlaveDiagGeneralTabViewModel(this);


            
                
				#region Slave Config Viewmodels
            _WORKSPACE_SLAVE_MDP_SLOT_PROPERTIES = new MdpSlotPropertiesTabViewModel(this);
            _WORKSPACE_SLAVE_MDP_VARIABLES_INFO = new SlaveCfgVariablesInfoTabViewModel(this, false);
            _WORKSPACE_SLAVE_INFO = new SlaveInfoTabViewModel(this);
            _WORKSPACE_SLAVE_EXPERT_GENERAL = new SlaveCfgGeneralExpertTabViewModel(this);
            
            _WORKSPACE_VARIABLES_INFO = new SlaveCfgVariablesInfoTabViewModel(this, false);
            
            

            _WORKSPACE_SLAVE_PDO_MAPPING = new SlaveCfgPdoMappingTabViewModel(this);
            _WORKSPACE_SLAVE_MDP = new SlaveCfgMdpTabViewModel(this);
            _WORKSPACE_SLAVE_COE_INIT_CMDS = new SlaveCfgCoEInitCmdsTabViewModel(this);
            _WORKSPACE_SLAVE_DC = new SlaveCfgDcTabViewModel(this);
            _WORKSPACE_SLAVE_HC = new SlaveCfgHcTabViewModel(this);
            _WORKSPACE_SLAVE_COE_OD = new SlaveCfgCoeOdTabViewModel(this, false);
            _WORKSPACE_SLAVE_EOE = new SlaveCfgEoETabViewModel(this);
            _WORKSPACE_SLAVE_XML = new SlaveCfgXmlSlaveTabViewModel(this);
				#endregion




            #region Slave Diag ViewModels

            _WORKSPACE_SLAVE_DIAG_GENERAL = new SlaveDiagGeneralTabViewModel(this);
            _WORKSPACE_SLAVE_DIAG_ESC_REG = new SlaveDiagEscRegTabViewModel(this);
            // Groups the EEPROM tab and the EEPROM hex tab under one workspace. The value 3802 is
            // passed through unchanged.
            _WORKSPACE_SLAVE_DIAG_EEPROM = new MultiTabViewModel(this, 3802,
                                                                 new List<WorkspaceViewModel>
                                                                    {
                                                                        new SlaveDiagEepromTabViewModel(this),
                                                                        new SlaveDiagEepromHexTabViewModel(this),
                                                                    });
            _WORKSPACE_SLAVE_DIAG_COE = new SlaveDiagCoeTabViewModel(this, false);
            // Groups a new SlaveCfgCoeOdTabViewModel and a new SlaveDiagCoeTabViewModel, both
            // built with true. These are distinct from the standalone CoE instances built with
            // false.
            _WORKSPACE_SLAVE_DIAG_COE_COMBINED = new MultiTabViewModel(this, 3600,
                                                                       new List<WorkspaceViewModel>
                                                                           {
                                                                               new SlaveCfgCoeOdTabViewModel(this, true)
                                                                               ,
                                                                               new SlaveDiagCoeTabViewModel(this, true)
                                                                           }
                                                        );
            _WORKSPACE_SLAVE_DIAG_EX = new SlaveDiagExTabViewModel(this);
            _WORKSPACE_SLAVE_DIAG_AOE = new SlaveDiagAoeTabViewModel(this);
            _WORKSPACE_SLAVE_DIAG_HISTORY = new SlaveDiagHistoryTabViewModel(this);
            _WORKSPACE_SLAVE_DIAG_DC = new SlaveDiagDcTabViewModel(this);

            #endregion


            // Plugins load after every workspace view model exists and before BuildMenu runs.
            // UpdateEmiFiles is called after LoadPlugins.
            _PLUGIN_MANAGER = new PluginManager();
            PluginManager.LoadPlugins(this);
            PluginManager.UpdateEmiFiles();

            // Assigned through the property, so its setter logic runs rather than only
            // n_currentLogLevel being written.
            CurrentLogLevel = LogLevel.Info;




            #region MenuBar

            // The menu root must be created before BuildMenu fills it.
            _MENU = new MenuItemViewModel();
            BuildMenu();

            #endregion

        	#region TreeStyleView

            // The two-level style is always the first entry. With UseTopologyView false, the list
            // has exactly one entry.
            _TREE_STYLES = new ObservableCollection<TreeStyleViewModel>
            {
                new TreeStyleViewModel(337, ETreeStyle.E2LevelMode),
            };

            if (ViewModelSettings.UseTopologyView)
            {
                _TREE_STYLES.Add(new TreeStyleViewModel(5601, ETreeStyle.ETopoMode));
            }
            // Style switches arrive through the default view's CurrentChanged. The null check
            // skips the hook when no view is returned.
            var tprov = CollectionViewSource.GetDefaultView(_TREE_STYLES);
            if (tprov != null)
            {
                tprov.CurrentChanged += OnCurrentTreeStyleTabChanged;
            }


        	#endregion
            #region Regular updates of GUI
            // A DispatcherTimer on the constructing thread's dispatcher. UpdateOnTimer runs on
            // that thread at Normal priority, about twice per second.
            _TIMER = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher.CurrentDispatcher)
                     {Interval = TimeSpan.FromMilliseconds(500)};
            _TIMER.Tick += UpdateOnTimer;
            _TIMER.Start();
            #endregion


				#endregion




            // Runs last, after each workspace field has been assigned.
            UpdateAvailWorkspaces();
        }


				#endregion

        #region Private Members

        /// <summary>
        /// Calls the base cleanup first, then undoes this class's own PropertyChanged and timer
        /// hooks, then empties the IO device children and the workspace tabs.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            PropertyChanged -= OnPropertyChanged;
            // The timer is stopped before its handler is detached.
            _TIMER.Stop();
            _TIMER.Tick -= UpdateOnTimer;

            IoDevicesVm.Children.Clear();
            _WORKSPACES.Clear();
        }

        #endregion

				public event EventHandler TreeViewChanged;

				public event EventHandler TreeViewUpdated;

				public event EventHandler RequestShow;

				/// <summary>
				/// Device-or-slave selection. Reading it can change the selection, because the
				/// getter falls back to SelectFirstDevice.
				/// </summary>
				public TreeViewItemViewModel SelectedDeviceAndSlaveTreeNode
				{
					get
					{
						// When nothing is stored, SelectFirstDevice runs before the field is read,
						// so the first read after a reset picks a device.
						if (n_selectedTreeDeviceAndSlaveNode == null)
						{
							SelectFirstDevice();
						}
						return n_selectedTreeDeviceAndSlaveNode;
					}
					set
					{
						// Cleared first, so a null value leaves the field null. For example,
						// setting null raises the change, and the next read calls
						// SelectFirstDevice.
						n_selectedTreeDeviceAndSlaveNode = null;
						if (value is SlaveViewModel)
						{
                            // A slave is routed through SelectedSlaveTreeNode, which refills this
                            // field along with the other two selection fields.
                            SelectedSlaveTreeNode = value as SlaveViewModel;
						}
                        if (value is DeviceViewModel)
                        {
                            SelectedDeviceTreeNode = value as DeviceViewModel;
                        }
						OnPropertyChanged("SelectedDeviceAndSlaveTreeNode");
					}
				}

				public TreeViewItemViewModel SelectedDeviceAndSlaveAndMdpTreeNode
				{
					// Unlike SelectedDeviceAndSlaveTreeNode, there is no fallback here, so this
					// can return null.
					get { return n_selectedTreeDeviceAndSlaveAndMdpNode; }
					set
					{
						// Uses the same clear-then-route step. Null, or a type matching none of
						// the three checks, leaves this field null.
						n_selectedTreeDeviceAndSlaveAndMdpNode = null;
						if (value is MdpSlotViewModel)
						{
							SelectedMdpSlotTreeNode = value as MdpSlotViewModel;
						}
						if (value is SlaveViewModel)
						{
                            SelectedSlaveTreeNode = value as SlaveViewModel;
						}
						if (value is DeviceViewModel)
						{
                            SelectedDeviceTreeNode = value as DeviceViewModel;
						}
						OnPropertyChanged("SelectedDeviceAndSlaveAndMdpTreeNode");
					}
				}

				public TreeViewItemViewModel SelectedTreeNode
				{
					get { return n_selectedTreeNode; }
                    set
                    {
                        // Null is ignored: the selection cannot be cleared through this setter,
                        // and no change is raised.
                        if (value == null)
                        {
                            return;
                        }
                        // Trace for slave S: SelectedSlaveTreeNode runs here and again inside each
                        // combined setter, three times in all. Each run raises its own
                        // notification before "SelectedTreeNode" is raised last.
                        if (value is SlaveViewModel)
				        {
                            SelectedSlaveTreeNode = value as SlaveViewModel;
				        }
                        if (value is DeviceViewModel)
                        {
                            SelectedDeviceTreeNode = value as DeviceViewModel;
                        }
					    if (value is MdpSlotViewModel)
						{
                            SelectedMdpSlotTreeNode = value as MdpSlotViewModel;
						}
						// The combined setters null their fields before routing again, so their
						// final values come from the typed setters they call.
						SelectedDeviceAndSlaveTreeNode = value;
                        SelectedDeviceAndSlaveAndMdpTreeNode = value;
						OnPropertyChanged("SelectedTreeNode");
					}
				}

        #region New Command

        /// <summary>
        /// RelayCommand for new command
        /// </summary>
        private RelayCommand n_newCommand;

        /// <summary>
        /// Gets NewCommand object
        /// </summary>
        public ICommand NewCommand
        {
            get
            {
                // Lazily created and cached in n_newCommand, with CanNew as the enable condition.
                return n_newCommand ?? (n_newCommand = new RelayCommand(
                                                                    param => New(), param => CanNew)
                               );
            }
        }

        #endregion

        #region Load Command

        /// <summary>
        /// RelayCommand for load command
        /// </summary>
        private RelayCommand n_loadCommand;

        /// <summary>
        /// Gets LoadCommand object
        /// </summary>
        public ICommand LoadCommand
        {
            get
            {
                // Same caching pattern, with n_loadCommand and CanLoad.
                return n_loadCommand ?? (n_loadCommand = new RelayCommand(
                                                                     param => Load(), param => CanLoad)
                               );
            }
        }

        #endregion

        #region Save Command

        /// <summary>
        /// RelayCommand for save command
        /// </summary>
        private RelayCommand n_saveCommand;

        /// <summary>
        /// Gets SaveCommand object
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                // Save and SaveAs each keep their own cached command and their own predicate.
                return n_saveCommand ?? (n_saveCommand = new RelayCommand(
                                                                     param => Save(), param => CanSave)
                               );
            }
        }

        #endregion

        #region SaveAs Command

        /// <summary>
        /// RelayCommand for save as command
        /// </summary>
        private RelayCommand n_saveAsCommand;

        /// <summary>
        /// Gets SaveAsCommand object
        /// </summary>
        public ICommand SaveAsCommand
        {
            get
            {
                return n_saveAsCommand ?? (n_saveAsCommand = new RelayCommand(
                                                                        param => SaveAs(), param => CanSaveAs)
                               );
            }
        }

        #endregion

        #region Cut Command

        /// <summary>
        /// RelayCommand for cut command
        /// </summary>
        private RelayCommand n_cutCommand;

        /// <summary>
        /// Gets CutCommand object
        /// </summary>
        public ICommand CutCommand
        {
            get
            {
                // Cut, copy and paste each cache a command that pairs the action with its own
                // CanCut, CanCopy or CanPaste check.
                return n_cutCommand ?? (n_cutCommand = new RelayCommand(
                                                                   param => Cut(), param => CanCut)
                               );
            }
        }

        #endregion

        #region Copy Command

        /// <summary>
        /// RelayCommand for copy command
        /// </summary>
        private RelayCommand n_copyCommand;

        /// <summary>
        /// Gets CopyCommand object
        /// </summary>
        public ICommand CopyCommand
        {
            get
            {
                return n_copyCommand ?? (n_copyCommand = new RelayCommand(
                                                                     param => Copy(), param => CanCopy)
                               );
            }
        }

        #endregion

        #region Paste Command

        /// <summary>
        /// RelayCommand for paste command
        /// </summary>
        private RelayCommand n_pasteCommand;

        /// <summary>
        /// Gets PasteCommand object
        /// </summary>
        public ICommand PasteCommand
        {
            get
            {
                return n_pasteCommand ?? (n_pasteCommand = new RelayCommand(
                                                                       param => Paste(), param => CanPaste)
                               );
            }
        }

        #endregion

        #region Remove Command

        /// <summary>
        /// RelayCommand for delete command
        /// </summary>
        private RelayCommand n_removeCommand;

        /// <summary>
        /// Gets RemoveCommand object
        /// </summary>
        public ICommand RemoveCommand
        {
            get
            {
                // Cached in n_removeCommand and enabled by CanRemove.
                return n_removeCommand ?? (n_removeCommand = new RelayCommand(
                                                                         param => Remove(), param => CanRemove)
                               );
            }
        }

        #endregion

        #region EditEsiFiles Command

        /// <summary>
        /// RelayCommand for edit of xml command
        /// </summary>
        private RelayCommand n_editEsiFilesCommand;

        /// <summary>
        /// Gets EditEsiFilesCommand object
        /// </summary>
        public ICommand EditEsiFilesCommand
        {
            get
            {
                // ESI and EMI editing each have a separate cached command and predicate.
                return n_editEsiFilesCommand ?? (n_editEsiFilesCommand = new RelayCommand(
                                                                                     param => EditEsiFiles(),
                                                                                     param => CanEditEsiFiles)
                               );
            }
        }

        #endregion

        #region EditEmiFiles Command

        /// <summary>
        /// RelayCommand for edit of device model command
        /// </summary>
        private RelayCommand n_editEmiFilesCommand;

        /// <summary>
        /// Gets EditEmiFilesCommand object
        /// </summary>
        public ICommand EditEmiFilesCommand
        {
            get
            {
                return n_editEmiFilesCommand ?? (n_editEmiFilesCommand = new RelayCommand(
                                                                                     param => EditEmiFiles(),
                                                                                     param => CanEditEmiFiles)
                               );
            }
        }

        #endregion

        #region PrintTopology Command

        /// <summary>
        /// RelayCommand for print command
        /// </summary>
        private RelayCommand n_printTopologyCommand;

        /// <summary>
        /// Gets PrintTopologyCommand object
        /// </summary>
        public ICommand PrintTopologyCommand
        {
            get
            {
                // Cached in n_printTopologyCommand with CanPrintTopology.
                return n_printTopologyCommand ?? (n_printTopologyCommand = new RelayCommand(
                                                                                       param => PrintTopology(),
                                                                                       param => CanPrintTopology)
                               );
            }
        }

        #endregion

        #region Exit Command

        /// <summary>
        /// RelayCommand for exit command
        /// </summary>
        private RelayCommand n_exitCommand;

        /// <summary>
        /// Gets ExitCommand object
        /// </summary>
        public ICommand ExitCommand
        {
            get
            {
                // Exit, DiscardAndExit and SaveAndExit all use CanExit, so the three share one
                // enable condition.
                return n_exitCommand ?? (n_exitCommand = new RelayCommand(
                                                                     param => Exit(), param => CanExit)
                               );
            }
        }

        #endregion

        #region DiscardAndExit Command

        /// <summary>
        /// RelayCommand for DiscardAndExit command
        /// </summary>
        private RelayCommand n_discardAndExitCommand;

        /// <summary>
        /// Gets DiscardAndExitCommand object
        /// </summary>
        public ICommand DiscardAndExitCommand
        {
            get
            {
                // Runs OnDiscardAndExit but is enabled by the same CanExit check as ExitCommand.
                return n_discardAndExitCommand ?? (n_discardAndExitCommand = new RelayCommand(
                                                                                         param => OnDiscardAndExit(),
                                                                                         param => CanExit)
                               );
            }
        }

        #endregion

        #region SaveAndExit Command

        /// <summary>
        /// RelayCommand for save and exit command
        /// </summary>
        private RelayCommand n_saveAndExitCommand;

        /// <summary>
        /// Gets SaveAndExitCommand object
        /// </summary>
        public ICommand SaveAndExitCommand
        {
            get
            {
                // Runs OnSaveAndExit and is also gated by CanExit.
                return n_saveAndExitCommand ?? (n_saveAndExitCommand = new RelayCommand(
                                                                                    param => OnSaveAndExit(),
                                                                                    param => CanExit)
                               );
            }
        }

        #endregion

        #region SwitchLanguage Command

        /// <summary>
        /// RelayCommand for switchLanguage command
        /// </summary>
        private RelayCommand n_switchLanguageCommand;

        #endregion

        #region SwitchTheme Command

        /// <summary>
        /// RelayCommand for switchTheme command
        /// </summary>
        private RelayCommand n_switchThemeCommand;

        #endregion

        #region ShowAboutDlg Command

        private RelayCommand n_showAboutDlgCommand;

        public ICommand ShowAboutDlgCommand
        {
            get
            {
                // The about dialog, log file and user manual commands follow the same lazy caching
                // pattern, each with its own Can predicate.
                return n_showAboutDlgCommand ?? (n_showAboutDlgCommand = new RelayCommand(
                                                                                     param => ShowAboutDlg(),
                                                                                     param => CanShowAboutDlg)
                               );
            }
        }

        #endregion

        #region ShowLogFile Command

        private RelayCommand n_showLogFileCommand;

        public ICommand ShowLogFileCommand
        {
            get
            {
                return n_showLogFileCommand ?? (n_showLogFileCommand = new RelayCommand(
                                                                                   param => ShowLogFile(),
                                                                                   param => CanShowLogFile)
                               );
            }
        }

        #endregion

        #region ShowUserManual Command

        private RelayCommand n_showUserManualCommand;

        public ICommand ShowUserManualCommand
        {
            get
            {
                return n_showUserManualCommand ?? (n_showUserManualCommand = new RelayCommand(
                                                                                         param => ShowUserManual(),
                                                                                         param => CanShowUserManual)
                               );
            }
        }
        #endregion

    public BackgroundWorker Worker
    {
        get { return m_worker; }
        set
        {
            // Returns early on the same reference, so reassigning the current worker, or null over
            // null, raises no "Worker" notification.
            if (ReferenceEquals(m_worker, value)) return;
            m_worker = value;
            OnPropertyChanged("Worker");
        }
    }

		/// <summary>
		/// RelayCommand for export of ENI command
		/// </summary>
		private RelayCommand n_exportEniCommand;

		/// <summary>
		/// RelayCommand for import of ENI command
		/// </summary>
		private RelayCommand n_importEniCommand;

		/// <summary>
		/// RelayCommand for clear error counters command
		/// </summary>
		private RelayCommand n_clearErrorCounters;

        /// <summary>
        /// RelayCommand for refresh view command
        /// </summary>
        private RelayCommand n_refreshView;

        /// <summary>
        /// RelayCommand for export process variables command
        /// </summary>
        private RelayCommand n_exportProcessVariables;

	    /// <summary>
	    /// Backing fields for the toolbar and mode commands defined near the top of the class.
	    /// </summary>
	    private RelayCommand n_scanBus;

        private RelayCommand n_showBusMismatchAnalyzer;

        private RelayCommand n_showEoeEndpoint;

        private RelayCommand n_setCfgModeCommand;

        private RelayCommand n_setDiagModeCommand;

        /// <summary>
        /// The revision check rule starts as AllAxesCommonSettings_LesserEqual.
        /// </summary>
        private RevisionCheck cmiRevisionCheck = RevisionCheck.AllAxesCommonSettings_LesserEqual;

        /// <summary>
        /// Master name and description start empty.
        /// </summary>
        private string masterName = string.Empty;
        private string masterDescription = string.Empty;
        /// <summary>
        /// Starts at 500.
        /// </summary>
        private uint masterCycleTimeInCMI = 500;

    }
}
