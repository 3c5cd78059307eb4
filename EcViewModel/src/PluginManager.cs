/*
 * Loads plug-in assemblies from the install folder and relays the host's events, menus,
 * command-line handling and custom-property edits to each loaded plug-in in load order.
 * LoadPlugins must run first: it stores the main dialog view model that most later calls depend
 * on, and it fills the plug-in list that every broadcast method walks. Plug-ins call back through
 * IEcViewPluginChanged (SendPluginNotification, LoadString, GetProcessImage, ExecuteCmd), and
 * ExecuteCmd turns their command codes into actions on the main dialog. Nested adapters expose
 * devices, slaves, variables, menus and the slave tree to plug-ins as opaque objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Forms;
using EcBase;
using EcCore;
using EcEniEngine;
using EcResources;
using EcViewModel.ItemVM;
using EcViewModel.TreeTabVM.RootVM;
using EcViewModel.TreeVM;
using EcViewPlugin;
using TreeNode = EcCore.TreeNode;
using UserControl = System.Windows.Controls.UserControl;

// ReSharper disable once CheckNamespace
namespace EcViewModel
{
	public class PluginManager : IEcViewPluginChanged
	{
		/// <summary>
		/// Loaded plug-ins in load order. Every broadcast method walks this list in that order, so
		/// earlier plug-ins act first and win in first-result lookups.
		/// </summary>
		private readonly List<Plugin> _PLUGINS = new List<Plugin>();
		private MainDialogViewModel n_mainDialogVm;
		private EcViewPluginTopologyControl n_topologyPlugin;
		/// <summary>
		/// Set before the load is tried, so a missing DLL or a null instance is never retried and
		/// the getter keeps returning null.
		/// </summary>
		private bool n_topologyPluginLoaded = false;

		/// <summary>
		/// Kind of the selected tree node, which decides the plug-in tab pages shown
		/// (ShowInMasterMode, ShowInSlaveMode, ShowInMdpMode of the plug-in's user control).
		/// </summary>
		public enum ETreeType
		{
			Device = 0,
			Slave = 1,
			MdpSlot = 2
		}

		/// <summary>
		/// Loads the topology control lazily on first access from EcTopology.dll beside the
		/// executing assembly. It is null when that file is absent or the type cannot be created.
		/// Only a successful instance is registered for plug-in callbacks.
		/// </summary>
		public EcViewPluginTopologyControl TopologyPlugin
		{
			get
			{
				if (!n_topologyPluginLoaded)
				{
					n_topologyPluginLoaded = true;
					string pluginFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\EcTopology.dll";
					if (File.Exists(pluginFile))
					{
						Assembly asm = Assembly.UnsafeLoadFrom(pluginFile);
						n_topologyPlugin = (EcViewPluginTopologyControl) asm.CreateInstance("EcTopology.EcTopologyCtrl");
						if (n_topologyPlugin != null)
						{
							n_topologyPlugin.SetPluginNotify(this);
						}
					}
				}
				return n_topologyPlugin;
			}
		}

		/// <summary>
		/// Stores the main dialog before any plug-in loads, because LoadPlugin passes it into each
		/// tab view model. It then loads every file matching the OEM search mask except
		/// EcViewPlugin.dll. The exclusion compares full paths built by plain concatenation.
		/// </summary>
		public void LoadPlugins(MainDialogViewModel mainDialogVm)
		{
			n_mainDialogVm = mainDialogVm;

			string pluginPath = EcDefaultFileIo.GetInstallDir();
			foreach (string file in
				Directory.EnumerateFiles(pluginPath, EcOemDataManager.Instance["PluginSearchMask"])
					.Where(file => !file.Equals(pluginPath + "EcViewPlugin.dll")))
			{
				LoadPlugin(file);
			}
		}

		/// <summary>
		/// Returns the view that the first owning plug-in maps the tab view model to. If no plug-in
		/// owns the workspace, the workspace itself is returned. If the owning plug-in's result is
		/// not a ViewModelBase, the method returns null.
		/// </summary>
		public ViewModelBase FindViewByTabViewModel(ViewModelBase workspace)
		{
			foreach (Plugin plugin in _PLUGINS.Where(plugin => plugin.Workspaces.Any(pluginWs => pluginWs.WorkspaceVm == workspace)))
			{
				return plugin.Main.FindViewByTabViewModel(workspace) as ViewModelBase;
			}
			return workspace;
		}

		/// <summary>
		/// Builds one flat list and hands the same list to every plug-in. The list holds the device
		/// entry first, then one entry per variable of each slave, then each slave's own entry
		/// followed by one entry per MDP slot. The variable entries use diagnosis variables when
		/// online and configuration variables otherwise.
		/// </summary>
		public void EditCustomProperties(EcDevice device, bool online)
		{
			List<IEcViewEditCustomProperties> list = new List<IEcViewEditCustomProperties>();
			// Device
			list.Add(new EcViewEditCustomProperties(device.CustomProperties, device));
			// Slaves
			foreach (EcSlave slave in device.Slaves)
			{
				foreach (EcSlaveVariables.Variable pv in online ? slave.VariablesData.DiagVariables : slave.VariablesData.CfgVariables)
				{
					IEcCustomPropertyList cpl = EcCustomPropertyList.CreateVariablesHelper(slave.CustomProperties, pv);
					list.Add(new EcViewEditCustomProperties(cpl, pv));
				}
			}
			// MDP Slaves
			foreach (EcSlave slave in device.Slaves)
			{
				list.Add(new EcViewEditCustomProperties(slave.CustomProperties, slave));
				// Slot entries are added only for slaves that support MDP slots. Other slaves
				// contribute just their own entry.
				if (slave.IsSupported(EcSlave.EFeature.MdpSlots))
				{
					foreach (EcMdpSlotEntry slot in slave.MdpSlotList)
					{
						IEcCustomPropertyList cpl = EcCustomPropertyList.CreateMdpSlavesHelper(slave.CustomProperties, slot.SlotNr);
						list.Add(new EcViewEditCustomProperties(cpl, slave, slot));
					}
				}
			}
			// Process Plugins
			foreach (Plugin plugin in _PLUGINS)
			{
				plugin.Main.EditCustomProperties(list);
			}
		}

		/// <summary>
		/// Asks plug-ins to check the configuration variables and sets or clears the device's
		/// Plugin error flag. Checking stops at the first plug-in that reports an error, so later
		/// plug-ins are not queried.
		/// </summary>
		public void OnVerifyDependencies(EcDevice device)
		{
			bool wasInError = device.ConfigDevice.ErrorStates.IsSet(EcBaseConfigDeviceErrorStates.EErrorState.Plugin);
			bool hasError = false;
			List<IEcViewEditCustomProperties> list = new List<IEcViewEditCustomProperties>();
			foreach (EcSlave slave in device.Slaves)
			{
				foreach (EcSlaveVariables.Variable pv in slave.VariablesData.CfgVariables)
				{
					IEcCustomPropertyList cpl = EcCustomPropertyList.CreateVariablesHelper(slave.CustomProperties, pv);
					list.Add(new EcViewEditCustomProperties(cpl, pv));
				}
			}
			foreach (Plugin plugin in _PLUGINS)
			{
				if (plugin.Main.CheckErrorStates(list))
				{
					hasError = true;
					break;
				}
			}
			if (hasError)
			{
				device.ConfigDevice.ErrorStates.Set(EcBaseConfigDeviceErrorStates.EErrorState.Plugin);
			}
			else
			{
				device.ConfigDevice.ErrorStates.Reset(EcBaseConfigDeviceErrorStates.EErrorState.Plugin);
			}
			// Success is reported only on the transition out of a plug-in error, and only when no
			// error state of any kind remains. If another error flag is still set, nothing is
			// reported.
			if (wasInError && device.ConfigDevice.ErrorStates.Get() == EcBaseConfigDeviceErrorStates.EErrorState.NoError)
			{
				n_mainDialogVm.AppInstance.ReportError(EcCoreError.DependencyChecksSucceeded);
			}
		}

		/// <summary>
		/// Appends each plug-in's tab pages that fit the selected tree type, config or diagnosis
		/// mode, and user or expert mode. After each plug-in, that plug-in reorders the whole
		/// collection, including workspaces added earlier.
		/// </summary>
		public void UpdateWorkspaces(ObservableCollection<WorkspaceViewModel> workspaces, ETreeType masterMode, bool configMode, bool expertMode)
		{
			foreach (Plugin plugin in _PLUGINS)
			{
				foreach (PluginWorkspace pluginWs in plugin.Workspaces)
				{
					// Skips the page unless one of its tree-type flags matches the current type.
					// For example, ShowInSlaveMode true with masterMode Slave passes, but the same
					// page with masterMode Device is skipped unless ShowInMasterMode is also set.
					if ((!pluginWs.ShowInMasterMode || masterMode != ETreeType.Device) && (!pluginWs.ShowInSlaveMode || masterMode != ETreeType.Slave) &&
						(!pluginWs.ShowInMdpMode || masterMode != ETreeType.MdpSlot))
					{
						continue;
					}

					// In config mode only the config branch is tried. The diagnosis branch applies
					// only when not in config mode. Within either branch exactly one of the expert
					// or user checks can match, so a page is added at most once.
					if (pluginWs.ShowInConfigMode && configMode)
					{
						if (pluginWs.ShowInExpertMode && expertMode)
						{
							workspaces.Add(pluginWs.WorkspaceVm);
						}
						if (pluginWs.ShowInUserMode && !expertMode)
						{
							workspaces.Add(pluginWs.WorkspaceVm);
						}
					}
					else if (pluginWs.ShowInDiagMode && !configMode)
					{
						if (pluginWs.ShowInExpertMode && expertMode)
						{
							workspaces.Add(pluginWs.WorkspaceVm);
						}
						if (pluginWs.ShowInUserMode && !expertMode)
						{
							workspaces.Add(pluginWs.WorkspaceVm);
						}
					}
				}
				// get all workspace
				List<object> newWorkspaces = workspaces.Cast<object>().ToList();
				// send list to plugin user code
				plugin.Main.SortWorkspaces(newWorkspaces);
				// transfer item back to collection
				workspaces.Clear();
				foreach (object ws in newWorkspaces)
				{
					workspaces.Add((WorkspaceViewModel) ws);
				}
			}
		}

		public void UpdateEmiFiles()
		{
			foreach (Plugin plugin in _PLUGINS)
			{
				plugin.Main.UpdateEmiFiles();
			}
		}

		public void UpdateMenu(EcViewPluginBase.EMenuType type, MenuItemViewModel menu)
		{
			// A single stateless modifier is shared by all plug-ins, and each one edits the same
			// menu in turn.
			EcViewMenuModifier modMenu = new EcViewMenuModifier();
			foreach (Plugin plugin in _PLUGINS)
			{
				plugin.Main.UpdateMenu(modMenu, type, menu);
			}
		}

		/// <summary>
		/// Returns the usage text of the first plug-in that supplies one, or null if none does.
		/// </summary>
		public string GetCmdLineUsageText()
		{
			foreach (Plugin plugin in _PLUGINS)
			{
				string text = plugin.Main.GetCmdLineUsageText();
				if (text != null)
				{
					return text;
				}
			}
			return null;
		}

		public void CheckCmdLineArgs(string[] args, bool guiIsVisible)
		{
			foreach (Plugin plugin in _PLUGINS)
			{
				plugin.Main.CheckCmdLineArgs(args, guiIsVisible);
			}
		}

		public void OnSaveConfiguration()
		{
			foreach (Plugin plugin in _PLUGINS)
			{
				plugin.Main.OnSaveConfiguration();
			}
		}

		public void OnGuiLoaded()
		{
			foreach (Plugin plugin in _PLUGINS)
			{
				plugin.Main.OnGuiLoaded();
			}
		}

		private void LoadPlugin(string file)
		{
			// create plugin main class
			string fname = Path.GetFileNameWithoutExtension(file);
			Assembly asm = Assembly.UnsafeLoadFrom(file);

			EcViewPluginBase pluginMain = (EcViewPluginBase) asm.CreateInstance(fname + ".EcPluginMain");
			if (pluginMain == null)
			{
				return;
			}
			Plugin plugin = new Plugin
			{
				Main = pluginMain,
				PluginAssembly = asm
			};
			// The plug-in gets its callback target and its startup call before it is listed, and
			// before any of its tab pages exist.
			plugin.Main.SetPluginNotify(this);
			plugin.Main.OnStartup();
			_PLUGINS.Add(plugin);
			// create workspace tab pages
			string[] pages = pluginMain.GetTabPlugins();
			if (pages != null)
			{
				foreach (string page in pages)
				{
					// Each page name returned by GetTabPlugins is a type name relative to the
					// file-name namespace. Pages whose type cannot be created are skipped.
					EcViewPluginUserControl pluginUc = (EcViewPluginUserControl) asm.CreateInstance(fname + "." + page);
					if (pluginUc == null)
					{
						continue;
					}
					pluginUc.Main = plugin.Main;
					// The visibility flags are copied once here. Later changes to the user
					// control's properties do not affect UpdateWorkspaces.
					PluginWorkspace pws = new PluginWorkspace
					{
						TabPage = pluginUc,
						TabPageName = fname + "." + page,
						ShowInMasterMode = pluginUc.ShowInMasterMode,
						ShowInSlaveMode = pluginUc.ShowInSlaveMode,
						ShowInMdpMode = pluginUc.ShowInMdpMode,
						ShowInConfigMode = pluginUc.ShowInConfigMode,
						ShowInDiagMode = pluginUc.ShowInDiagMode,
						ShowInUserMode = pluginUc.ShowInUserMode,
						ShowInExpertMode = pluginUc.ShowInExpertMode
					};
					pws.WorkspaceVm = new PluginTabViewModel(n_mainDialogVm, pluginUc);
					// The data context is set before OnLoaded, so the control can use its tab view
					// model during that call. The full type name stored above lets
					// RecreateUserControl build a fresh instance later.
					pluginUc.PluginDataContext = pws.WorkspaceVm;
					pluginUc.OnLoaded();
					plugin.Workspaces.Add(pws);
				}
			}
		}

		/// <summary>
		/// Notifications are dropped silently while there is no main dialog or no selected device.
		/// A non-null message is wrapped in a one-element array.
		/// </summary>
		public void SendPluginNotification(object data, string msg)
		{
			// e.g. call from MasterDialogViewModel constructor
			if (n_mainDialogVm == null)
			{
				return;
			}

			if (n_mainDialogVm.SelectedDeviceTreeNodeRecursive == null)
			{
				return;
			}
			n_mainDialogVm.SelectedDeviceTreeNodeRecursive.Device.SendGenericNotification(NotificationCode.PluginNotifyRequest, data,
				msg != null ? new[] {msg} : null);
		}

		public string LoadString(int langId)
		{
			return n_mainDialogVm.LangMan[langId].Text;
		}

		/// <summary>
		/// Returns one row per process variable of the device behind a topology node: name,
		/// "byte.bit" offset, data type and bit size. It returns null when the node is not backed
		/// by a device view model or the variables cannot be exported.
		/// </summary>
		public string[][] GetProcessImage(EcViewPluginTopologyControl.Device device, bool inputImage)
		{
			TopologyViewModel topology = device as TopologyViewModel;
			if (topology == null)
			{
				return null;
			}
			DeviceViewModel devVm = topology.Param as DeviceViewModel;
			if (devVm == null)
			{
				return null;
			}
			VariablesPdoListViewModel varVm = (VariablesPdoListViewModel) devVm.ViewModels["Variables"];
			varVm.Update();
			if (!varVm.CanExport)
			{
				return null;
			}
			List<string[]> csv = new List<string[]>();
			foreach (VariableViewModel pv in varVm.Variables)
			{
				// Input rows keep the non-editable variables and output rows keep the editable
				// ones. Everything else is skipped.
				if (inputImage == pv.IsEditable)
				{
					continue;
				}
				string val = string.Empty;
				val += pv.FullName + ";";
				// The bit offset is split into byte and bit, so an offset of 19 becomes "2.3".
				val += string.Format("{0}.{1:0};", pv.PdoBitOffset/8, pv.PdoBitOffset%8);
				val += pv.Datatype + ";";
				val += pv.PdoBitSize + ";";
				// TrimEnd drops trailing empty fields, so a row whose last values are empty has
				// fewer than four entries.
				csv.Add(val.TrimEnd(';').Split(';'));
			}
			return csv.ToArray();
		}

		/// <summary>
		/// Dispatches a plug-in command. ELoadConfiguration, ESetEmiFeature and several other
		/// commands read their arguments positionally from data. Load, scan and diagnosis-mode
		/// commands return a boxed bool, and lookup commands return the object they find. Every
		/// other command returns null.
		/// </summary>
		public object ExecuteCmd(EcCmd cmd, object[] data)
		{
			if (cmd == EcCmd.ELoadConfiguration)
			{
				// The data layout is configuration file, optional network-information file,
				// optional connect command, and optional ENI path. Missing trailing entries become
				// null.
				string cfgFile = (string) data[0];
				string niFile = (data.Length > 1) ? (string) data[1] : null;
				string remoteCmd = (data.Length > 2) ? (string) data[2] : null;
				string pReadFile = (data.Length > 3) ? (string) data[3] : null /*Path to ENI file for EcLyser demo mode*/;

				// When the configuration file does not exist but a network-information file is
				// given, a default device is built from it and saved under the requested name. The
				// load below then opens that new file.
				if (!File.Exists(cfgFile))
				{
					// stub file - create on the fly!
					if (niFile != null)
					{
						EcEmi emi = new EcEmi {FileName = niFile};
						emi.Load(niFile);
						EcAppInstance app = n_mainDialogVm.AppInstance;
						EcDevice dev = EcGuiDevice.CreateDefaultDevice(app, emi);
						app.IoDevices.AddDevice(dev);
						n_mainDialogVm.UpdateTreeView();
						n_mainDialogVm.SelectFirstDevice();
						// The filename lock is lifted only for this save, so the save can store
						// the file under cfgFile. The lock is restored right after.
						n_mainDialogVm.IoDevicesVm.IsLockCurrentFilename = false;
						bool succ = n_mainDialogVm.SaveConfiguration(cfgFile, true);
						n_mainDialogVm.IoDevicesVm.IsLockCurrentFilename = true;
						if (succ)
						{
							n_mainDialogVm.SaveEcNadFile(n_mainDialogVm.IoDevicesVm.CurrentFilename);
						}
					}
				}

				// A failed load skips the .nad load and the revision check, and no connection is
				// attempted.
				bool result = n_mainDialogVm.LoadConfiguration(cfgFile, true, true);

				if (result)
				{
					n_mainDialogVm.LoadEcNadFile(cfgFile);
					n_mainDialogVm.InitAllRevCheck();
				}

				if (result && remoteCmd != null)
				{
					// connect to EC master
					result = false;
					// Expects "KEY=value". Any key other than "REMOTE" is handled as a local
					// connection, and a string without exactly one '=' leaves result false.
					string[] cmdData = remoteCmd.Split('=');
					if (cmdData.Length == 2)
					{
						string[] remoteParts = cmdData[1].Split(':');
						if (cmdData[0].Equals("REMOTE"))
						{
							DeviceViewModel devVm = n_mainDialogVm.SelectedDeviceTreeNode;
							// remote Cmd string in the form:
							// "REMOTE=127.0.0.1:0x8888:0x01"
							// "REMOTE=127.0.0.1:8888:1"
							// "REMOTE=localhsot:8888:1"
							// "REMOTE=DeploymentPC:8888:1"
							if (remoteParts.Length == 3)
							{
								IPAddress ipAddress;
								// A host name is resolved by DNS, and the first IPv4 address is
								// used. A failed lookup, or no IPv4 result, leaves ipAddress null
								// and result false.
								if (!IPAddress.TryParse(remoteParts[0], out ipAddress))
								{
									// not an IP address, try DNS lookup	
									ipAddress = null;
									IPHostEntry hostEntry;
									try
									{
										hostEntry = Dns.GetHostEntry(remoteParts[0]);
									}
									catch (Exception)
									{
										hostEntry = null;
									}
									if (hostEntry != null && hostEntry.AddressList != null)
									{
										foreach (IPAddress addr in hostEntry.AddressList)
										{
											if (addr.AddressFamily == AddressFamily.InterNetwork)
											{
												// select first IPv4 address
												ipAddress = addr;
												break;
											}
										}
									}
								}
								if (ipAddress != null)
								{
									// Port and instance are stored as the given text, so "0x8888"
									// and "8888" both pass through unchanged.
									n_mainDialogVm.SelectedDeviceTreeNode.Device.Emi.RemoteSystemGrp["IPAddress"].Value = ipAddress.ToString();
									n_mainDialogVm.SelectedDeviceTreeNode.Device.Emi.RemoteSystemGrp["Port"].Value = remoteParts[1];
									n_mainDialogVm.SelectedDeviceTreeNode.Device.Emi.RemoteSystemGrp["MasterInstance"].Value = remoteParts[2];
									devVm.CurrentMode = EcDevice.MasterMode.Config;
									devVm.RemoteConnect();
									result = true;
								}
							}
						}
						else
						{
							DeviceViewModel devVm = n_mainDialogVm.SelectedDeviceTreeNode;
							// local Cmd string in the form:
							// "LOCAL=127.0.0.1:1"
							// "LOCAL=192.168.1.10:1"
							// "LOCAL=IP:Index"
							// 0 means: IP/Index not found!
							int index = 0;
							IPAddress ipAdr;
							if (IPAddress.TryParse(remoteParts[0], out ipAdr))
							{
								// Records the index of the adapter that owns the given IPv4
								// address. The break only leaves the address loop, so when several
								// adapters match, the last one wins. With no match, or no parsable
								// address, index stays 0 and the first adapter is used.
								for (int i = 0; i < devVm.NetworkAdapters.Count; i++)
								{
									// cache IPV4 address of network adapter
									IPInterfaceProperties interfaceProps = devVm.NetworkAdapters[i].NetworkAdapter.GetIPProperties();
									if (interfaceProps != null)
									{
										foreach (UnicastIPAddressInformation unicastAddress in interfaceProps.UnicastAddresses)
										{
											if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork &&
												unicastAddress.Address.Equals(ipAdr))
											{
												index = i;
												break;
											}
										}
									}
								}
							}

							// With no adapters at all, this check fails and result stays false.
							if (devVm.NetworkAdapters.Count > index)
							{
								// In EcLyser mode a local connection needs the ENI path from
								// data[3]. Otherwise the adapter is simply selected and connected.
								if (!ViewModelSettings.UseEcLyserMode || !string.IsNullOrEmpty(pReadFile))
								{
									devVm.SelectedNetworkAdapter = devVm.NetworkAdapters[index];
									if (ViewModelSettings.UseEcLyserMode)
									{
										// set path to eni file
										devVm.LocalEniFile = pReadFile;
									}
									devVm.CurrentMode = EcDevice.MasterMode.Config;
									devVm.LocalConnect();
									result = true;
								}
							}
						}
					}
				}
				return result;
			}
			// Export and scan need a first device. Without one they return false instead of null.
			if ((cmd == EcCmd.EExportEni || cmd == EcCmd.EExportProcessVariables || cmd == EcCmd.EScanBus) && n_mainDialogVm.GetFirstDevice() == null)
			{
				// no master to export or scan: a failed command
				return false;
			}
			if (cmd == EcCmd.EExportEni)
			{
				string niFile = (string) data[0]; // .ni
				// The .nad file is saved only after ENI generation succeeds. The command itself
				// returns null either way.
				if (n_mainDialogVm.GetFirstDevice().GenerateEni(niFile, false, true))
				{
					n_mainDialogVm.SaveEcNadFile(niFile);
				}
			}
			if (cmd == EcCmd.EExportProcessVariables)
			{
				string outCfgFile = (string) data[0];
				string exportFile = (string) data[1];
				n_mainDialogVm.ExportProcessVariables(n_mainDialogVm.GetFirstDevice(), outCfgFile, exportFile);
			}
			if (cmd == EcCmd.EScanBus)
			{
				n_mainDialogVm.ScanBus();
				// Reports success as "the scan found at least one slave".
				return n_mainDialogVm.GetFirstDevice().Device.Device.Slaves.Count > 0;
			}
			if (cmd == EcCmd.EEnableDiagMode)
			{
				return n_mainDialogVm.SetMode(OperationMode.EDiagnose);
			}
			if (cmd == EcCmd.EExit)
			{
				// Without data the exit code is 0.
				int exitCode = data != null ? (int) data[0] : 0;
				n_mainDialogVm.ApplicationExitCode = exitCode;
				n_mainDialogVm.Exit();
			}
			if (cmd == EcCmd.EHideToolBar)
			{
				n_mainDialogVm.ToolBar.Show = false;
			}
			if (cmd == EcCmd.ESetGlobalEmiFeature || cmd == EcCmd.ESetEmiFeature)
			{
				// The path is "Group.Name.Attribute" and needs at least three segments. For
				// example, "Master.CycleTime.Value" writes a value, and "Master.Group.Visible"
				// sets a group attribute. An unknown first segment changes nothing.
				string[] xmlpath = ((string) data[0]).Split('.');
				string value = (string) data[1];
				uint valInt;
				// hack: change cycle time of device
				if (cmd == EcCmd.ESetEmiFeature && data[0].Equals("Master.CycleTime.Value") && uint.TryParse(value, out valInt))
				{
					EcDevice device = n_mainDialogVm.SelectedDeviceTreeNodeRecursive.Device.Device;
					device.SettingsData.CycleTimeUs = valInt;
					device.SettingsUpdate(device.SettingsData, false);
				}

				// get list of all devices
				List<EcEmi> devices;
				// The global variant writes to every known EMI. The other variant writes only to
				// the selected device's EMI.
				if (cmd == EcCmd.ESetGlobalEmiFeature)
				{
					devices = EcEmiManager.Instance.Emis;
				}
				else
				{
					devices = new List<EcEmi>();
					devices.Add(n_mainDialogVm.SelectedDeviceTreeNodeRecursive.Device.Emi);
				}

				foreach (EcEmi emi in devices)
				{
					EcEmiGroup grp = null;
					if (xmlpath[0].Equals("Master"))
					{
						grp = emi.MasterGrp;
					}
					else if (xmlpath[0].Equals("LocalSystem"))
					{
						grp = emi.LocalSystemGrp;
					}
					else if (xmlpath[0].Equals("RemoteSystem"))
					{
						grp = emi.RemoteSystemGrp;
					}
					else if (xmlpath[0].Equals("DC"))
					{
						grp = emi.DcGrp;
					}
					else if (xmlpath[0].Equals("Features"))
					{
						grp = emi.FeaturesGrp;
					}
					else if (xmlpath[0].Equals("Params"))
					{
						grp = emi.ParamsGrp;
					}
					if (grp != null)
					{
						if (xmlpath[1].Equals("Group"))
						{
							// group attributes
							if (xmlpath[2].Equals("Fixed"))
							{
								// bool.Parse accepts only "true" or "false", ignoring case, and
								// throws on any other text.
								grp.Fixed = bool.Parse(value);
							}
							else if (xmlpath[2].Equals("Visible"))
							{
								grp.Visible = bool.Parse(value);
							}
						}
						else
						{
							if (xmlpath[2].Equals("Value"))
							{
								grp[xmlpath[1]].Value = value;
							}
							else if (xmlpath[2].Equals("Fixed"))
							{
								grp[xmlpath[1]].Fixed = bool.Parse(value);
							}
							else if (xmlpath[2].Equals("Visible"))
							{
								grp[xmlpath[1]].Visible = bool.Parse(value);
							}
						}
					}
				}
			}

			if (cmd == EcCmd.EGetEditCustomProperties)
			{
				// The variable view model is attached, so SetCustomProperty and OnPropertyChanged
				// refresh it.
				VariableViewModel vm = data[0] as VariableViewModel;
				if (vm != null)
				{
					return new EcViewEditCustomProperties(vm.CustomProperties, vm.ProcessVariable, vm);
				}
			}
			// Updates dependencies of the selected device. With no selection it forces a full
			// refresh instead.
			if (cmd == EcCmd.EUpdateDependencies)
			{
				if (n_mainDialogVm != null)
				{
					if (n_mainDialogVm.SelectedDeviceTreeNodeRecursive != null)
					{
						n_mainDialogVm.SelectedDeviceTreeNodeRecursive.Device.UpdateDependencies();
					}
					else
					{
						n_mainDialogVm.ForceRefresh(true);
					}
				}
			}
			if (cmd == EcCmd.ELogMsg)
			{
				string msg = data[0] as string;
				// The level defaults to 0 when omitted, and values above 3 are mapped to 0 before
				// the cast to Logger.LogLevel.
				int type = data.Length > 1 ? (int) data[1] : 0;
				if (msg != null)
				{
					if (type > 3)
					{
						// normalize
						type = 0;
					}
					if (n_mainDialogVm != null)
					{
						n_mainDialogVm.Logger.LogMsg((Logger.LogLevel) type, msg);
					}
				}
			}
			if (cmd == EcCmd.EGetViewTreeVisualizer)
			{
				// A selected slave takes precedence over the device's root slave. With neither
				// selected, the command returns null.
				if (n_mainDialogVm != null && n_mainDialogVm.SelectedSlaveTreeNode != null)
				{
					return new EcViewTreeVisualizer(n_mainDialogVm.SelectedSlaveTreeNode.Slave);
				}
				if (n_mainDialogVm != null && n_mainDialogVm.SelectedDeviceTreeNodeRecursive != null)
				{
					return new EcViewTreeVisualizer(n_mainDialogVm.SelectedDeviceTreeNodeRecursive.RootSlaveVm.Slave);
				}
			}
			if (cmd == EcCmd.ESetViewModelSettings)
			{
				string key = data[0] as string;
				if (key.Equals("UseWelcomePage"))
				{
					ViewModelSettings.UseWelcomePage = (bool) data[1];
				}
				// Besides the flag, EcLyser mode hides the ENI export button and switches the
				// config and diagnosis button captions to other language-table entries.
				if (key.Equals("UseEcLyserMode"))
				{
					ViewModelSettings.UseEcLyserMode = (bool) data[1];
					n_mainDialogVm.ToolBar.ExportEniBtn.Show = false;
					n_mainDialogVm.ToolBar.CfgBtn.LanguageId = 290000;
					n_mainDialogVm.ToolBar.DiagBtn.LanguageId = 290001;
				}
				if (key.Equals("WorkingDirectory"))
				{
					ViewModelSettings.WorkingDirectory = (string) data[1];
				}
				if (key.Equals("UseWutMode"))
				{
					ViewModelSettings.UseWutMode = (bool) data[1];
				}
			}
			if (cmd == EcCmd.EGetDirPath)
			{
				string key = data[0] as string;
				if (key.Equals("InstallDir"))
				{
					return EcDefaultFileIo.GetInstallDir();
				}
				if (key.Equals("AppDataDir"))
				{
					// Builds the shared application-data folder followed by the OEM product name,
					// with '/' separators and a trailing slash.
					return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/" +
						   EcOemDataManager.Instance["ProductName"] + "/";
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the plug-in workspace whose current page is uc and creates a fresh instance of the
		/// same type that keeps the old data context. The new control replaces TabPage, so a later
		/// call must pass the new control. It returns null when uc is not a plug-in page or the
		/// type cannot be created.
		/// </summary>
		public UserControl RecreateUserControl(WorkspaceViewModel ws, UserControl uc)
		{
			foreach (Plugin plugin in _PLUGINS)
			{
				foreach (PluginWorkspace pugWs in plugin.Workspaces)
				{
					if (pugWs.TabPage == uc)
					{
						EcViewPluginUserControl newUc = (EcViewPluginUserControl) plugin.PluginAssembly.CreateInstance(pugWs.TabPageName);
						if (newUc != null)
						{
							newUc.Main = plugin.Main;
							newUc.PluginDataContext = ((EcViewPluginUserControl) uc).PluginDataContext;
							newUc.OnLoaded();
							pugWs.TabPage = newUc;
							return newUc;
						}
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Ties one plug-in tab page to its tab view model and the visibility flags copied at load
		/// time.
		/// </summary>
		public class PluginWorkspace
		{
			public WorkspaceViewModel WorkspaceVm { get; set; }

			public EcViewPluginUserControl TabPage { get; set; }

			public string TabPageName { get; set; }

			public bool ShowInMasterMode { get; set; }

			public bool ShowInSlaveMode { get; set; }

			public bool ShowInMdpMode { get; set; }

			public bool ShowInConfigMode { get; set; }

			public bool ShowInDiagMode { get; set; }

			public bool ShowInUserMode { get; set; }

			public bool ShowInExpertMode { get; set; }
		}

		/// <summary>
		/// One loaded assembly, its main object and the tab pages created from it. Workspaces is
		/// created in the constructor and can only be filled, not replaced.
		/// </summary>
		public class Plugin
		{
			public Plugin()
			{
				Workspaces = new List<PluginWorkspace>();
			}

			public EcViewPluginBase Main { get; set; }

			public Assembly PluginAssembly { get; set; }

			public List<PluginWorkspace> Workspaces { get; private set; }
		}

		/// <summary>
		/// Lets plug-ins read and edit menus as opaque objects. Anything that is not a
		/// MenuItemViewModel gives null or false.
		/// </summary>
		public class EcViewMenuModifier : IEcViewMenuModifier
		{
			public object[] GetItems(object menu)
			{
				MenuItemViewModel menuVm = menu as MenuItemViewModel;
				if (menuVm == null)
				{
					return null;
				}
				return menuVm.MenuItems.Cast<object>().ToArray();
			}

			public string GetName(object menu)
			{
				MenuItemViewModel menuVm = menu as MenuItemViewModel;
				if (menuVm == null)
				{
					return null;
				}
				return menuVm.Text;
			}

			public bool Remove(object menu, object menuToRemove)
			{
				MenuItemViewModel menuVm = menu as MenuItemViewModel;
				MenuItemViewModel subItemVm = menuToRemove as MenuItemViewModel;
				if (menuVm == null || subItemVm == null)
				{
					return false;
				}
				return menuVm.MenuItems.Remove(subItemVm);
			}
		}

		#region Nested Types

		/// <summary>
		/// Wraps one custom-property target: the device, a slave, an MDP slot or a process
		/// variable. Each constructor fills exactly one property-list field, and that field decides
		/// which IsCustomPropertyOf method returns true. The key and value accessors check the
		/// variable list first, then slot, slave and device.
		/// </summary>
		public class EcViewEditCustomProperties : IEcViewEditCustomProperties
		{
			private readonly EcDevice _DEVICE;
			private readonly EcCustomPropertyList _DEVICE_CPL;

			private readonly EcSlave _SLAVE;
			private readonly EcCustomPropertyList _SLAVE_CPL;

			private readonly IEcCustomPropertyList _SLOT_CPL;
			private readonly EcMdpSlotEntry _SLOT;

			private readonly IEcCustomPropertyList _PV_CPL;
			private readonly EcSlaveVariables.Variable _PV;
			private readonly VariableViewModel _VVM;

			public EcViewEditCustomProperties(EcCustomPropertyList cp, EcDevice device)
			{
				_DEVICE = device;
				_DEVICE_CPL = cp;
			}

			public EcViewEditCustomProperties(EcCustomPropertyList cp, EcSlave slave)
			{
				_SLAVE = slave;
				_SLAVE_CPL = cp;
			}

			public EcViewEditCustomProperties(IEcCustomPropertyList cp, EcSlave slave, EcMdpSlotEntry slot)
			{
				_SLAVE = slave;
				_SLOT_CPL = cp;
				_SLOT = slot;
			}

			/// <summary>
			/// The owning slave is taken from the variable's parent, so GetSlaveName works for
			/// variable entries too.
			/// </summary>
			public EcViewEditCustomProperties(IEcCustomPropertyList cp, EcSlaveVariables.Variable processVariable, VariableViewModel vvm = null)
			{
				_SLAVE = processVariable.Parent.Slave;
				_PV_CPL = cp;
				_PV = processVariable;
				_VVM = vvm;
			}

			public bool IsCustomPropertyOfDevice()
			{
				return _DEVICE_CPL != null;
			}

			public bool IsCustomPropertyOfSlave()
			{
				return _SLAVE_CPL != null;
			}

			public bool IsCustomPropertyOfMdpSlot()
			{
				return _SLOT_CPL != null;
			}

			public bool IsCustomPropertyOfVariable()
			{
				return _PV_CPL != null;
			}

			public bool IsAlignmentEntry()
			{
				return _PV != null && _PV.IsAlignmentEntry;
			}

			public string GetSlaveName()
			{
				return _SLAVE != null ? _SLAVE.Description : null;
			}

			public string GetSlotName()
			{
				return _SLOT != null ? _SLOT.SlotName : null;
			}

			public string GetVariablePath()
			{
				return _PV != null ? _PV.Path : null;
			}

			public string GetVariableName()
			{
				return _PV != null ? _PV.Name : null;
			}

			/// <summary>
			/// When EditCompleteVariableName is off, this returns the path followed by the name.
			/// Otherwise it returns the custom name, or an empty string if none is set.
			/// </summary>
			public string GetVariableCustomName()
			{
				if (_PV != null)
				{
					if (!_PV.Parent.Slave.Device.Emi.MasterGrp["EditCompleteVariableName"]
						.GetAsBoolean(EcEmiProperty.EObject.Custom))
					{
						// return complete variable name including path!
						return _PV.Path + _PV.Name;
					}
					return _PV.CustomName ?? string.Empty;
				}
				return null;
			}

			public string GetVariableDefaultName()
			{
				if (_PV == null || _PV.Pdo == null || _PV.PdoEntry == null)
				{
					return null;
				}

				// A missing entry name becomes "[-]", so the result still has three dotted parts.
				string name = _PV.PdoEntry.Name ?? "[-]";

				// e.g. Drive.PDO0x1A00.Entry0x6000
				return string.Format("{0}.{1}.{2}", _PV.Parent.Slave.Name, _PV.Pdo.Name, name);
			}

			public void SetVariableCustomName(string variableName, bool skipUpdateDependencies = false)
			{
				if (_PV != null)
				{
					bool completeName = _PV.Parent.Slave.Device.Emi.MasterGrp["EditCompleteVariableName"].GetAsBoolean(EcEmiProperty.EObject.Custom);
					// The same EditCompleteVariableName flag tells WriteName how to treat the
					// given text, matching what GetVariableCustomName returned.
					_PV.Parent.WriteName(_PV, variableName, completeName, skipUpdateDependencies);
				}
			}

			public string GetVariableComment()
			{
				return _PV != null ? _PV.Comment : null;
			}

			public void SetVariableComment(string variableComment)
			{
				if (_PV != null)
				{
					_PV.Parent.WriteComment(_PV, variableComment);
				}
			}

			public bool ContainsCustomPropertyKey(string id)
			{
				if (_PV_CPL != null)
				{
					return _PV_CPL.ContainsKey(id);
				}
				if (_SLOT_CPL != null)
				{
					return _SLOT_CPL.ContainsKey(id);
				}
				if (_SLAVE_CPL != null)
				{
					return _SLAVE_CPL.ContainsKey(id);
				}
				return _DEVICE_CPL != null && _DEVICE_CPL.ContainsKey(id);
			}

			public string[] GetCustomPropertiesKeys()
			{
				if (_PV_CPL != null)
				{
					return _PV_CPL.Keys;
				}
				if (_SLOT_CPL != null)
				{
					return _SLOT_CPL.Keys;
				}
				if (_SLAVE_CPL != null)
				{
					return _SLAVE_CPL.Keys;
				}
				if (_DEVICE_CPL != null)
				{
					return _DEVICE_CPL.Keys;
				}
				return null;
			}

			public string GetCustomProperty(string key)
			{
				if (_PV_CPL != null)
				{
					return _PV_CPL[key];
				}
				if (_SLOT_CPL != null)
				{
					return _SLOT_CPL[key];
				}
				if (_SLAVE_CPL != null)
				{
					return _SLAVE_CPL[key];
				}
				if (_DEVICE_CPL != null)
				{
					return _DEVICE_CPL[key];
				}
				return null;
			}

			/// <summary>
			/// Writes to every non-null list. The constructors set only one, so only that target
			/// changes. An attached variable view model is refreshed afterwards.
			/// </summary>
			public void SetCustomProperty(string key, string val)
			{
				if (_PV_CPL != null)
				{
					// because that's a HashTable property, don't use HasKey()
					_PV_CPL[key] = val;
				}
				if (_SLOT_CPL != null)
				{
					_SLOT_CPL[key] = val;
				}
				if (_SLAVE_CPL != null)
				{
					_SLAVE_CPL[key] = val;
				}
				if (_DEVICE_CPL != null)
				{
					_DEVICE_CPL[key] = val;
				}
				if (_VVM != null)
				{
					_VVM.Refresh();
				}
			}

			public void OnPropertyChanged(string propertyName)
			{
				if (_VVM != null)
				{
					_VVM.Refresh();
				}
			}
		}

		/// <summary>
		/// Gives plug-ins the slave tree below a start slave and its slave groups as opaque
		/// objects. Groups and slaves are computed once in the constructor, so later topology
		/// changes need a new instance.
		/// </summary>
		public class EcViewTreeVisualizer : IEcViewTreeVisualizer
		{
			private readonly List<EcSlave> _SLAVE_LIST = new List<EcSlave>();
			private IEnumerable<EcBaseSlaveGroup> n_groups;

			public EcViewTreeVisualizer(EcSlave slave)
			{
				// Dependencies are verified before the walk, so the groups reflect the current
				// configuration.
				slave.Device.VerifyUpdateDependencies();
				WriteGraph(slave);
			}

			private void WriteGraph(EcSlave startSlave)
			{
				List<EcBaseConfigSlave> slaves = new List<EcBaseConfigSlave>();
				foreach (EcBaseTreeNode<EcSlave> node in startSlave.PhysicalTreeNode.PreOrderTraversalEnumerator)
				{
					// Nodes without a parent are skipped. Only nodes that have a parent appear in
					// the slave list.
					if (node.Parent == null)
					{
						continue;
					}
					_SLAVE_LIST.Add(node.Value);
					slaves.Add(node.Value.SlaveConfig);
				}

				n_groups = EcBaseDependencyEni.CreateSlaveGroups(slaves);
			}

			public IList<object> GetGroups()
			{
				return n_groups.Cast<object>().ToList();
			}

			/// <summary>
			/// Returns null when the group has no settings or no hot-connect settings.
			/// </summary>
			public ushort? GetHcIdentificationValue(object group)
			{
				EcBaseConfigSlaveGroupSettings settings = ((EcBaseSlaveGroup) group).GroupSettings;
				if (settings == null || settings.HotConnectGroupSettings == null)
				{
					return null;
				}
				return settings.HotConnectGroupSettings.IdentificationValue;
			}

			/// <summary>
			/// With separate offsets the input offset is used, or 0 if unset. Otherwise the shared
			/// PdiOffset applies, so PdiOffset 256 gives 256 for both input and output.
			/// </summary>
			public uint GetPdiInOffset(object group)
			{
				EcBaseConfigSlaveGroupSettings settings = ((EcBaseSlaveGroup) group).GroupSettings;
				if (settings == null)
				{
					return 0;
				}
				if (settings.UseSeperateInOutOffset)
				{
					return settings.PdiInOffset.HasValue ? settings.PdiInOffset.Value : 0;
				}
				return settings.PdiOffset;
			}

			public uint GetPdiOutOffset(object group)
			{
				EcBaseConfigSlaveGroupSettings settings = ((EcBaseSlaveGroup) group).GroupSettings;
				if (settings == null)
				{
					return 0;
				}
				if (settings.UseSeperateInOutOffset)
				{
					return settings.PdiOutOffset.HasValue ? settings.PdiOutOffset.Value : 0;
				}
				return settings.PdiOffset;
			}

			public uint GetGroupNo(object group)
			{
				return ((EcBaseSlaveGroup) group).GroupNo;
			}

			/// <summary>
			/// Group number 0 marks the default group.
			/// </summary>
			public bool IsDefaultGroup(object group)
			{
				return ((EcBaseSlaveGroup) group).GroupNo == 0;
			}

			/// <summary>
			/// Maps each configuration slave of the group back to its slave object by reference, in
			/// group order. Configuration slaves that are not in the walked list are left out.
			/// </summary>
			public IList<object> GetGroupSlaves(object group)
			{
				EcBaseSlaveGroup slaveGroup = (EcBaseSlaveGroup) group;

				List<EcSlave> slaves = new List<EcSlave>();
				foreach (EcBaseConfigSlave slave in slaveGroup.Slaves)
				{
					foreach (EcSlave slave2 in _SLAVE_LIST)
					{
						if (slave2.SlaveConfig != slave)
						{
							continue;
						}
						slaves.Add(slave2);
						break;
					}
				}

				return slaves.Cast<object>().ToList();
			}

			public IList<object> GetSlaves()
			{
				return _SLAVE_LIST.Cast<object>().ToList();
			}

			public uint GetSlavePhysAddr(object slave)
			{
				return ((EcSlave) slave).Address;
			}

			public IList<object> GetSlavePorts(object slave)
			{
				return ((EcSlave) slave).Ports.Cast<object>().ToList();
			}

			public int GetSlaveAutoIncAddr(object slave)
			{
				return ((EcSlave) slave).AutoIncrementAddress;
			}

			public string GetSlaveType(object slave)
			{
				return ((EcSlave) slave).Type;
			}

			public string GetSlaveName(object slave)
			{
				return ((EcSlave) slave).Description;
			}

			public bool IsMasterNode(object slave)
			{
				return ((EcSlave) slave).IsRootSlave;
			}

			public int GetPortIndex(object port)
			{
				return ((EcSlave.SlavePort) port).Index;
			}

			public string GetPortIndexAsString(object port)
			{
				return EcSlave.SlavePort.GetPortShortName(((EcSlave.SlavePort) port).Name);
			}

			public bool IsEthernetPort(object port)
			{
				return ((EcSlave.SlavePort) port).Type == EcSlave.SlavePort.PortType.Ethernet;
			}

			public bool IsEbusPort(object port)
			{
				return ((EcSlave.SlavePort) port).Type == EcSlave.SlavePort.PortType.EtherCAT;
			}

			public bool IsMdpPort(object port)
			{
				return ((EcSlave.SlavePort) port).Type == EcSlave.SlavePort.PortType.Mdp;
			}

			public bool IsOutputPort(object port)
			{
				return ((EcSlave.SlavePort) port).IsOutput;
			}

			public object GetConnectedSlave(object port)
			{
				return ((EcSlave.SlavePort) port).ConnectedSlave;
			}
		}

		#endregion
	}
}
