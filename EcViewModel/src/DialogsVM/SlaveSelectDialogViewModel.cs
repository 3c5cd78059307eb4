/*
 * A view model for a dialog that chooses a device from the ESI catalog, or a module for a slot, to
 * append to or insert at an existing slave, or to pick for EEPROM use. The caller sets Slave, Mode
 * and optionally SlotVm, then calls Init, which fills the output ports, builds the vendor list,
 * picks a vendor and loads the device tree once. Later changes to output port, vendor, search text
 * or the hidden-slaves flag all go through ReloadDevices. ReloadDevices builds the tree from the
 * slot's modules when the MDP port is selected, and otherwise from the ESI manager. While
 * reloading, Mode can switch between ESlaveSelectAppend and EMdpOrSlaveSelectAppend. After Ok,
 * callers read GetSelectedSlaves or GetSelectedModules.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using EcBase;
using EcCore;
using EcEniEngine;
using EcResources;

namespace EcViewModel.DialogsVM
{
	public class SlaveSelectDialogViewModel : ViewModelBase
	{
		#region Members

		/// <summary>
		/// Title, icon, texts and output-port filtering all depend on this value.
		/// EMdpOrSlaveSelectAppend is also what ESlaveSelectAppend turns into when the MDP tree is
		/// loaded, and it turns back when the catalog tree is loaded.
		/// </summary>
		public enum EMode
		{
			ESlaveSelectAppend,
			ESlaveSelectInsert,
			EMdpSelectAppend,
			EMdpSelectInsert,
			EMdpOrSlaveSelectAppend,
			EEepromSelect
		}

		/// <summary>
		/// Only devices of this vendor ID can have their group hidden by IsSafetyGroup.
		/// </summary>
		public const uint VENDOR_ID_BACKHOFF = 0x00000002;

	    private ICommand n_okCommand;
		private ICommand n_cancelCommand;

	    /// <summary>
	    /// Created once in the constructor; every vendor, group and device query in the reload
	    /// paths goes through it.
	    /// </summary>
	    private readonly EcEsiManagerEx _ESI_MANAGER;

		private SlaveSelectDialogVendor n_selectedVendor;
		private IList<SlaveSelectDialogVendor> n_allVendors;
		/// <summary>
		/// Raw multi-selection from the view; SelectedDevice is derived from it only when it holds
		/// exactly one item.
		/// </summary>
		private IList<object> n_selectedDevices;
		private SlaveSelectDialogDevice n_selectedDevice;
		/// <summary>
		/// Tree bound to the view: vendor nodes, each with groups, each with devices or modules.
		/// </summary>
		private IList<SlaveSelectDialogVendor> n_devices;
		private bool n_expandAll;
		
		private string n_searchItem = "";
		private bool n_showHiddenSlaves;
		private bool n_numberOfAddedSlavesEnabled;
		private Int32 n_numberOfAddedSlaves;

		private ObservableCollection<OutputPort> n_outputPorts;
		private OutputPort n_selectedOutputPort;
		private EMode n_selectionMode;

		#endregion

		#region Classes

		public class OutputPort
		{
			public string Name { get; set; }
			public EcSlave.SlavePort Port { get; set; }
		}

		public class SlaveSelectDialogGroup
		{
			public SlaveSelectDialogGroup()
			{
			}

			/// <summary>
			/// Re-filters the whole devices sequence by vendor and group id, so callers may pass
			/// devices of other vendors and groups.
			/// </summary>
			public SlaveSelectDialogGroup(EcEsiManager.DeviceGroup deviceGroup, uint vendorId, IEnumerable<EcEsiManager.Device> devices)
			{
				Name = deviceGroup.Name;
				Icon = EcUtility.ArrayToImage(deviceGroup.ImageData);
				Devices = devices.Cast<EcEsiManager.Device>()
					.Where(device => device.VendorId == vendorId)
					.Where(device => device.GroupId == deviceGroup.Id)
					.Select(device => new SlaveSelectDialogDevice
						{
							DeviceRow = device,
							RevisionNo = device.RevisionNo,
							Name = device.Name,
							Description = device.Description,
							Icon = EcUtility.ArrayToImage(device.ImageData),
							PortPhysics = device.Physics
						}).ToList();
			}

			public string Name { get; set; }
			public BitmapImage Icon { get; set; }
			public List<SlaveSelectDialogDevice> Devices { get; set; }
		}

		public class SlaveSelectDialogVendor
		{
			/// <summary>
			/// True only for the given vendor ID combined with a group whose Id equals "Safety";
			/// such groups are left out of the tree.
			/// </summary>
			private static bool IsSafetyGroup(EcEsiManager.Device deviceRow, EcEsiManager.DeviceGroup groupRow)
			{
				return deviceRow.VendorId == VENDOR_ID_BACKHOFF && groupRow.Id.Equals("Safety");
			}

			/// <summary>
			/// When devices is null, as in ReloadVendors, only the header fields are set and Groups
			/// stays null; the reselect loop in ReloadDevices skips such vendors.
			/// </summary>
			public SlaveSelectDialogVendor(EcEsiManagerEx esiManager, EcEsiManager.Vendor vendor, EcEsiManager.Device[] devices = null)
			{
				VendorId = vendor.Id;
				Name = vendor.Name;
				Icon = EcUtility.ArrayToImage(vendor.ImageData);

				if (devices == null)
				{
					return;
				}

				var groups = esiManager.GetDeviceGroupsOfVendor(VendorId);
				if (groups == null)
				{
					return;
				}

				// Inner-joins devices to groups by group id, so devices whose group is not found
				// are dropped. Each group that keeps a matching device becomes one node. Example:
				// A and B in g1 and C in g2 give two nodes, g1 {A, B} and g2 {C}.
				Groups = devices.Cast<EcEsiManager.Device>()
					.Join(groups.Cast<EcEsiManager.DeviceGroup>(), device => device.GroupId, deviceGroup => deviceGroup.Id, (device, deviceGroup) => new { device, deviceGroup })
					.Where(e => e.device.VendorId == vendor.Id)
					.Where(e => !IsSafetyGroup(e.device, e.deviceGroup))
					.GroupBy(e => e.deviceGroup, e => e.device)
					.Select(groupGrp => new SlaveSelectDialogGroup(groupGrp.Key, vendor.Id, devices)).ToList();
			}

			public uint VendorId { get; set; }
			public string Name { get; set; }
			public BitmapImage Icon { get; set; }
			public List<SlaveSelectDialogGroup> Groups { get; set; }
		}

		public class SlaveSelectDialogDevice
		{
			public EcEsiManager.Device DeviceRow { get; set; }
			public EcSlaveMdp.ModuleEntry ModuleEntry { get; set; }
			public string Name { get; set; }
			public string Description { get; set; }
			public uint? RevisionNo { get; set; }
			public BitmapImage Icon { get; set; }
		    public string PortPhysics { get; set; }
        }
		#endregion

		/// <summary>
		/// Slot whose parent modules feed the MDP tree; while null, MDP-type ports are not offered
		/// and AcceptModule rejects every module.
		/// </summary>
		public EcSlaveMdp.Slot SlotVm { get; set; }

		/// <summary>
		/// DialogResult starts as ECancel, so a close without Ok reports cancel.
		/// </summary>
		public SlaveSelectDialogViewModel(EcBaseEniEngine eniEngine)
		{
		    _ESI_MANAGER = EcEsiManagerEx.Create(eniEngine); 
		    NumberOfAddedSlaves = 1;
			n_showHiddenSlaves = false;
			DialogResult = DialogService.DialogResult.ECancel;
		}

		#region ICommands

		public ICommand OkCommand
		{
			get
			{
				// Created on first access; Ok is enabled only while CanOk holds.
				return n_okCommand ?? (n_okCommand = new RelayCommand(param => Ok(), param => CanOk));
			}
		}

		public ICommand CancelCommand
		{
			get
			{
				return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(param => Cancel(), param => CanClose));
			}
		}

		#endregion

		#region ICommands-Available-Helper

		/// <summary>
		/// True only when exactly one device or module is chosen, because SelectedDevices sets
		/// SelectedDevice only for a single item.
		/// </summary>
		public bool CanOk
		{
			get
			{
				return SelectedDevice != null;
			}
		}

		#endregion

		#region Properties Handling

		public string Title
		{
			get
			{
				// Slave is read before the mode check, so Slave must be set before this is bound,
				// even in EEPROM mode.
				var slaveName = Slave.DisplayName;
				if (Mode == EMode.EEepromSelect)
				{
					return LangMan[537].Text;
				}
				if (Mode == EMode.EMdpSelectInsert)
				{
					return string.Format(LangMan[539].Text, slaveName);
				}
				if ((Mode == EMode.EMdpOrSlaveSelectAppend) || (Mode == EMode.EMdpSelectAppend))
				{
					return string.Format(LangMan[533].Text, slaveName);
				}
				if (Mode == EMode.ESlaveSelectInsert)
				{
					return string.Format(LangMan[534].Text, slaveName);
				}
				if (Mode == EMode.ESlaveSelectAppend)
				{
					return string.Format(LangMan[532].Text, slaveName);
				}
				return string.Empty;
			}
		}

		public BitmapImage TitleIcon
		{
			get
			{
				// Both insert modes get the insert icon; every other mode, EEPROM included, gets
				// the append icon.
				if ((Mode == EMode.ESlaveSelectInsert) || (Mode == EMode.EMdpSelectInsert))
				{
					return EcResourcesHelper.GetBitmapImage("insert.png");
				}
				return EcResourcesHelper.GetBitmapImage("append.png");
			}
		}

		public string UserTextHead
		{
			get
			{
				if ((Mode == EMode.EMdpOrSlaveSelectAppend) || (Mode == EMode.EMdpSelectAppend) || (Mode == EMode.EMdpSelectInsert))
				{
					return LangMan[535].Text;
				}
				return LangMan[501].Text;
			}
		}

		public string UserText
		{
			get
			{
				if (Mode == EMode.EEepromSelect)
				{
					return LangMan[504].Text;
				}
				if ((Mode == EMode.EMdpOrSlaveSelectAppend) || (Mode == EMode.EMdpSelectAppend) || (Mode == EMode.EMdpSelectInsert))
				{
					return LangMan[536].Text;
				}
				return LangMan[502].Text;
			}
		}

		public Boolean EepromMode
		{
			get
			{
				return Mode == EMode.EEepromSelect;
			}
		}

		public Boolean SlaveSelectMode
		{
			get
			{
				return (Mode == EMode.ESlaveSelectAppend) || (Mode == EMode.ESlaveSelectInsert || (Mode == EMode.EEepromSelect));
			}
		}

		public Boolean ShowNumberOfSlave
		{
			get
			{
				return (Mode == EMode.ESlaveSelectAppend) || (Mode == EMode.ESlaveSelectInsert);
			}
		}

		public EMode Mode
		{
			get
			{
				return n_selectionMode;
			}
			// Raises changes for the text and flag properties derived from Mode so their bindings
			// refresh when a reload path switches the mode.
			set
			{
				if (n_selectionMode != value)
				{
					n_selectionMode = value;
					OnPropertyChanged("Mode");
					OnPropertyChanged("TitleIcon");
					OnPropertyChanged("Title");
					OnPropertyChanged("UserTextHead");
					OnPropertyChanged("UserText");
					OnPropertyChanged("SlaveSelectMode");
					OnPropertyChanged("ShowNumberOfSlave");
				}
			}
		}

		public EcSlave Slave { get; set; }

		public IList<SlaveSelectDialogVendor> Devices
		{
			get
			{
				return n_devices;
			}
			set
			{
				n_devices = value;
				OnPropertyChanged("Devices");
				// With at most one vendor node, flipping the flag forces a change notification
				// even if ExpandAll was already true.
				if (n_devices.Count <= 1)
				{
					//hack-ish but sadly WPF has no built in functionality to handle this
					ExpandAll = false;
					ExpandAll = true;
				}
			}
		}

		public IList<SlaveSelectDialogVendor> Vendors
		{
			get
			{
				return n_allVendors;
			}
			set
			{
				if (n_allVendors != value)
				{
					n_allVendors = value;
					OnPropertyChanged("Vendors");
				}
			}
		}

		public SlaveSelectDialogVendor SelectedVendor
		{
			get
			{
				return n_selectedVendor;
			}
			// Reloads the tree before announcing the new vendor, so bindings see the matching
			// devices.
			set
			{
				if (n_selectedVendor != value)
				{
					n_selectedVendor = value;
					ReloadDevices(n_selectedVendor);
					OnPropertyChanged("SelectedVendor");
				}
			}
		}

		/// <summary>
		/// Keeps only output ports valid for the mode. MDP-type ports are dropped without a slot,
		/// ports that already have a connected slave are dropped in the append modes, and only the
		/// MDP-named port is kept in the MDP append and insert modes. Example: in
		/// ESlaveSelectAppend with B connected and C free, only C is listed.
		/// </summary>
		private void FillOutputPorts()
		{
			var outputPorts = new ObservableCollection<OutputPort>();
			foreach (var port in Slave.Ports)
			{
				if (port.IsOutput)
				{
					if ((SlotVm == null) && (port.Type == EcSlave.SlavePort.PortType.MDP))
					{
						continue;
					}
					if (((Mode == EMode.ESlaveSelectAppend) || (Mode == EMode.EMdpOrSlaveSelectAppend) || (Mode == EMode.EMdpSelectAppend)) && (port.ConnectedSlave != null))
					{
						continue;
					}
					if (((Mode == EMode.EMdpSelectInsert) || (Mode == EMode.EMdpSelectAppend)) && (port.Name != EcSlave.SlavePort.PortName.MDP))
					{
						continue;
					}
					outputPorts.Add(new OutputPort { Name = GetPortName(port), Port = port });
				}
			}
			OutputPorts = outputPorts;
		}

		/// <summary>
		/// Builds a "name, type" label from language texts, with "Unknown" for unmatched values;
		/// ports of type None get only the name.
		/// </summary>
		private string GetPortName(EcSlave.SlavePort port)
		{
			var portName = "Unknown";
			if (port.Name == EcSlave.SlavePort.PortName.A)
			{
				portName = LangMan[2021].Text;
			}
			else if (port.Name == EcSlave.SlavePort.PortName.B)
			{
				portName = LangMan[2022].Text;
			}
			else if (port.Name == EcSlave.SlavePort.PortName.C)
			{
				portName = LangMan[2023].Text;
			}
			else if (port.Name == EcSlave.SlavePort.PortName.D)
			{
				portName = LangMan[2024].Text;
			}
            else if(port.Name == EcSlave.SlavePort.PortName.MDP)
            {
                portName= LangMan[2025].Text;
            }
			var portTypeName = "Unknown";
			if (port.Type == EcSlave.SlavePort.PortType.EBUS)
			{
				portTypeName = LangMan[2030].Text;
			}
			else if (port.Type == EcSlave.SlavePort.PortType.MII)
			{
				portTypeName = LangMan[2031].Text;
			}
			else if (port.Type == EcSlave.SlavePort.PortType.MDP)
			{
				portTypeName = LangMan[2032].Text;
			}

			if (port.Type == EcSlave.SlavePort.PortType.None)
			{
				return portName;
			}

			return string.Format("{0}, {1}", portName, portTypeName);
		}

		public ObservableCollection<OutputPort> OutputPorts
		{
			get
			{
				return n_outputPorts;
			}
			set
			{
				if (n_outputPorts != value)
				{
					n_outputPorts = value;
					OnPropertyChanged("OutputPorts");
				}
			}
		}

		public OutputPort SelectedOutputPort
		{
			get
			{
				return n_selectedOutputPort;
			}
			// Switching to the MDP port narrows the vendors to the slave's vendor, and leaving it
			// restores all vendors. The first vendor, the synthetic all-vendors entry, is then
			// chosen through the field, so the tree is reloaded only once, with reselect.
			set
			{
				if (n_selectedOutputPort != value)
				{
					var oldValue = n_selectedOutputPort;

					n_selectedOutputPort = value;
					OnPropertyChanged("SelectedOutputPort");

					if ((n_selectedOutputPort != null) && (n_selectedOutputPort.Port.Name == EcSlave.SlavePort.PortName.MDP))
					{
						Vendors = ReloadVendors(Slave.VendorId);
					}
					if ((oldValue != null) && (oldValue.Port.Name == EcSlave.SlavePort.PortName.MDP))
					{
						Vendors = ReloadVendors(null);
					}

					n_selectedVendor = Vendors.FirstOrDefault();
					OnPropertyChanged("SelectedVendor");

					// A cleared port leaves the tree as it was, because ReloadDevices needs a
					// selected port.
					if (n_selectedOutputPort != null)
					{
						ReloadDevices(SelectedVendor, true);
					}
				}
			}
		}

		public Boolean ExpandAll
		{
			get
			{
				return n_expandAll;
			}
			set
			{
				if (n_expandAll != value)
				{
					n_expandAll = value;
					OnPropertyChanged("ExpandAll");
				}
			}
		}

		public IList<object> SelectedDevices
		{
			get
			{
				return n_selectedDevices;
			}
			set
			{
				if (n_selectedDevices != value)
				{
					n_selectedDevices = value;

					OnPropertyChanged("SelectedDevices");
					// Several items, or an item that is not a SlaveSelectDialogDevice, leave
					// SelectedDevice null, which disables Ok.
					if ((SelectedDevices != null) && (SelectedDevices.Count == 1))
					{
						SelectedDevice = SelectedDevices[0] as SlaveSelectDialogDevice;
					}
					else
					{
						SelectedDevice = null;
					}
				}
			}
		}

		public SlaveSelectDialogDevice SelectedDevice
		{
			get
			{
				return n_selectedDevice;
			}
			set
			{
				// Updates the count controls for the new device before announcing the change.
				if (n_selectedDevice != value)
				{
					n_selectedDevice = value;
					CheckNumberOfAddedSlavesEnabled();
					OnPropertyChanged("SelectedDevice");
				}
			}
		}

		public string SearchItem
		{
			get
			{
				return n_searchItem;
			}
			set
			{
				// Reloads without reselect, so in the catalog path the previous device selection
				// is dropped.
				if (n_searchItem != value)
				{
					n_searchItem = value;
					ReloadDevices(SelectedVendor);
				}
			}
		}

		/// <summary>
		/// Devices that cannot be added several times lock the count back to 1. Clearing the
		/// selection leaves both the flag and the count as they were.
		/// </summary>
		private void CheckNumberOfAddedSlavesEnabled()
		{
			if (n_selectedDevice == null)
			{
				return;
			}
			if (Slave.IsPossibleToAddMultipleDevices(n_selectedDevice.DeviceRow, n_selectedDevice.PortPhysics))
			{
				NumberOfAddedSlavesEnabled = true;
			}
			else
			{
				NumberOfAddedSlavesEnabled = false;
				NumberOfAddedSlaves = 1;
			}
		}

		public Boolean NumberOfAddedSlavesEnabled
		{
			get
			{
				return n_numberOfAddedSlavesEnabled;
			}
			set
			{
				if (n_numberOfAddedSlavesEnabled != value)
				{
					n_numberOfAddedSlavesEnabled = value;
					OnPropertyChanged("NumberOfAddedSlavesEnabled");
				}
			}
		}

		public Int32 NumberOfAddedSlaves
		{
			get
			{
				return n_numberOfAddedSlaves;
			}
			set
			{
				if (n_numberOfAddedSlaves != value)
				{
					n_numberOfAddedSlaves = value;
					OnPropertyChanged("NumberOfAddedSlaves");
				}
			}
		}

		public DialogService.DialogResult DialogResult { get; set; }

		public Boolean ShowHiddenSlaves
		{
			get
			{
				return n_showHiddenSlaves;
			}
			set
			{
				// Reloads with reselect, so the chosen device stays selected if it is still
				// listed.
				if (n_showHiddenSlaves != value)
				{
					n_showHiddenSlaves = value;
					ReloadDevices(SelectedVendor, true);
					OnPropertyChanged("ShowHiddenSlaves");
				}
			}
		}
		#endregion

		#region Public Functions

		/// <summary>
		/// For slaves that the EcFuncs vendor and product check matches, the last input PDO goes to
		/// SM 3 and the last output PDO to SM 2. All other PDOs get no SM, every PDO loses its
		/// Mandatory value, and each one is rewritten with a new empty index list. Example: three
		/// inputs give Sm null, null, 3.
		/// </summary>
		public static void SetPdosDefaultValue(ref EcSlave slave)
        {
            if (EcFuncs.isPanasonicA5B_A6B(slave.VendorId, slave.ProductCode))
            {
				for (int i = 0; i < slave.PdosData.InputPdos.Count; i++)
				{
					if (i == slave.PdosData.InputPdos.Count - 1)
					{
						slave.PdosData.InputPdos[i].Sm = 3;
						slave.PdosData.InputPdos[i].Mandatory = null;
					}
					else
					{
						slave.PdosData.InputPdos[i].Sm = null;
						slave.PdosData.InputPdos[i].Mandatory = null;
					}
					var assignedIndices = new List<UInt32>();
					slave.PdosData.Write(slave.PdosData.InputPdos[i], assignedIndices, slave.PdosData.InputPdos[i].PdoEntries.ToList(), false);
				}
				for (int i = 0; i < slave.PdosData.OutputPdos.Count; i++)
				{
					if (i == slave.PdosData.OutputPdos.Count - 1)
					{
						slave.PdosData.OutputPdos[i].Sm = 2;
						slave.PdosData.OutputPdos[i].Mandatory = null;
					}
					else
					{
						slave.PdosData.OutputPdos[i].Sm = null;
						slave.PdosData.OutputPdos[i].Mandatory = null;
					}
					var assignedIndices = new List<UInt32>();
					slave.PdosData.Write(slave.PdosData.OutputPdos[i], assignedIndices, slave.PdosData.OutputPdos[i].PdoEntries.ToList(), false);
				}
			}
        }

		private void Cancel()
		{
			OnRequestClose();
		}

		private void Ok()
		{
			// The result is set before closing so the caller reads EOk.
			DialogResult = DialogService.DialogResult.EOk;
			OnRequestClose();
		}

		/// <summary>
		/// Ports are filled first because the vendor choice depends on the selected port. Fields
		/// are assigned directly so that only the final ReloadDevices runs. Returns false without a
		/// slave, without vendors or without a usable output port.
		/// </summary>
		public Boolean Init()
		{
			if (Slave == null)
			{
				return false;
			}

			FillOutputPorts();

			// In MDP modes the vendors are limited to the slave's vendor, the MDP port is
			// preselected and the tree starts expanded.
			if ((Mode == EMode.EMdpOrSlaveSelectAppend) || (Mode == EMode.EMdpSelectAppend) || (Mode == EMode.EMdpSelectInsert))
			{
				n_allVendors = ReloadVendors(Slave.VendorId);
				n_selectedOutputPort = OutputPorts.FirstOrDefault(port => port.Port.Name == EcSlave.SlavePort.PortName.MDP);
				n_expandAll = true;
			}
			else
			{
				n_allVendors = ReloadVendors();
				n_selectedOutputPort = OutputPorts.FirstOrDefault();
			}

			if ((Vendors == null) || (Vendors.Count == 0) || (n_selectedOutputPort == null))
			{
				return false;
			}

			// If the selected port is not MDP and the slave has an EBUS port of the same name, the
			// first vendor is used. Otherwise the slave's own vendor is chosen, falling back to
			// the first vendor when it is not listed.
			EcSlave.SlavePort port = null;
			if (n_selectedOutputPort.Port.Name != EcSlave.SlavePort.PortName.MDP)
			{
				port = Slave.Ports.FirstOrDefault(p => ((p.Name == n_selectedOutputPort.Port.Name) && (p.Type == EcSlave.SlavePort.PortType.EBUS)));
			}

			if (port == null)
			{
				n_selectedVendor = Vendors.FirstOrDefault(vendor => vendor.VendorId == Slave.VendorId);
			}
			else
			{
				n_selectedVendor = Vendors[0];
			}

			if (n_selectedVendor == null)
			{
				n_selectedVendor = Vendors[0];
			}

			ReloadDevices(SelectedVendor);

			return true;
		}

		/// <summary>
		/// The first entry is always a synthetic vendor with Id uint.MaxValue standing for all
		/// vendors. vendorId narrows the real vendors that follow, and no devices are passed, so
		/// every Groups stays null.
		/// </summary>
		private IList<SlaveSelectDialogVendor> ReloadVendors(uint? vendorId = null)
		{
			var temp = new List<EcEsiManager.Vendor> { new EcEsiManager.Vendor { Id = uint.MaxValue, Name = "[ALL VENDORS]", ImageData = ViewModelSettings.ALL_VENDORS_ICON } };
			temp.AddRange(_ESI_MANAGER.GetAllVendors(vendorId));
			return temp.Select(vendor => new SlaveSelectDialogVendor(_ESI_MANAGER, vendor)).ToList();
		}

		/// <summary>
		/// Returns null, meaning no filter, when there is no port or slave or the port is MDP. For
		/// input it returns the selected port's physics. For output it returns the same physics
		/// only when that port already has a connected slave; otherwise it returns null.
		/// </summary>
		public EcSlave.SlavePort.PortType[] GetPhysicsFilter(bool forInput)
		{
			if (SelectedOutputPort == null || Slave == null)
			{
				return null;
			}

			if (SelectedOutputPort.Port.Name != EcSlave.SlavePort.PortName.MDP)
			{
				if (forInput)
				{
					return new[] { Slave.GetPortPhysics(SelectedOutputPort.Port.Name) };
				}
				var port = Slave.Ports.FirstOrDefault(p => ((p.Name == SelectedOutputPort.Port.Name) && p.ConnectedSlave != null));

				if (port != null)
				{
					return new[] { Slave.GetPortPhysics(SelectedOutputPort.Port.Name) };
				}
			}
			return null;
		}

	    /// <summary>
	    /// Leaves the combined MDP mode, because catalog devices are about to be shown. The query
	    /// uses the selected vendor id, the hidden flag, both physics filters and the search text.
	    /// The result is joined to the vendors, ordered by vendor name and grouped into one node
	    /// per vendor.
	    /// </summary>
	    private void ReloadDevicesFromDataSet(SlaveSelectDialogVendor selectedVendor)
	    {
	        if (Mode == EMode.EMdpOrSlaveSelectAppend)
	        {
	            Mode = EMode.ESlaveSelectAppend;
	        }

            var vendors = _ESI_MANAGER.GetAllVendors();

	        if (vendors == null)
	        {
	            return;
	        }

            var devices = _ESI_MANAGER.GetDevicesBySearchCriterion(selectedVendor.VendorId, ShowHiddenSlaves, GetPhysicsFilter(true), GetPhysicsFilter(false), SearchItem);

            if (devices == null)
            {
                return;
            }

            Devices = devices.Cast<EcEsiManager.Device>()
                .Join(vendors.Cast<EcEsiManager.Vendor>(), device => device.VendorId, vendor => vendor.Id, (device, vendor) => new { device, vendor })
                .OrderBy(e => e.vendor.Name)
                .GroupBy(e => e.vendor, e => e.device)
                .Select(vendorGrp => new SlaveSelectDialogVendor(_ESI_MANAGER, vendorGrp.Key, devices)).ToList();

	        // When the whole result is a single device in a single group, it is selected
	        // automatically so Ok is enabled at once.
	        if ((Devices != null)
	            && (Devices.Count == 1)
	            && (Devices[0].Groups != null)
	            && (Devices[0].Groups.Count == 1)
	            && (Devices[0].Groups[0].Devices != null)
	            && (Devices[0].Groups[0].Devices.Count == 1))
	        {
	            SelectedDevices = new List<object> {Devices[0].Groups[0].Devices[0]};
	        }
	    }

		/// <summary>
		/// Without a slot nothing is accepted; otherwise the slave's MDP data decides whether the
		/// module fits SlotVm.
		/// </summary>
		private bool AcceptModule(EcSlaveMdp.ModuleEntry moduleEntry)
		{
			if (SlotVm == null)
			{
				return false;
			}

			return Slave.MdpData.IsModuleAllowed(SlotVm, moduleEntry);
		}

	    /// <summary>
	    /// Enters the combined mode, and replaces the all-vendors entry with the first real vendor
	    /// so the modules hang under a real vendor node. Modules must pass AcceptModule and match
	    /// the search text in name or description, ignoring case. Empty groups are dropped, and the
	    /// vendor's existing Groups list is overwritten.
	    /// </summary>
	    private void ReloadDevicesFromMdp()
	    {
	        if (Mode == EMode.ESlaveSelectAppend)
	        {
	            Mode = EMode.EMdpOrSlaveSelectAppend;
	        }

	        var modules = SlotVm.Parent.Modules;
	        var selectedVendor = SelectedVendor;

	        if ((selectedVendor != null) && (selectedVendor.VendorId == uint.MaxValue))
	        {
	            selectedVendor = Vendors.FirstOrDefault(v => (v.VendorId != uint.MaxValue));
	        }

	        if (selectedVendor == null)
	        {
	            return;
	        }

	        // These entries carry ModuleEntry and no DeviceRow, so they yield modules through
	        // GetSelectedModules and no slaves through GetSelectedSlaves.
	        var deviceGroups = modules.Cast<EcSlaveMdp.Module>().Select(moduleGroup => new SlaveSelectDialogGroup
	        {
	            Name = moduleGroup.Name,
	            Icon = EcUtility.ArrayToImage(moduleGroup.ImageData),

	            Devices = moduleGroup.ModuleEntries
	                .Where(module => AcceptModule(module) && (_ESI_MANAGER.Contains(module.Name, SearchItem, StringComparison.OrdinalIgnoreCase) || _ESI_MANAGER.Contains(module.Description, SearchItem, StringComparison.OrdinalIgnoreCase)))
	                .Select(module => (new SlaveSelectDialogDevice
	                {
	                    ModuleEntry = module,
	                    RevisionNo = null,
	                    Name = module.Name,
	                    Description = module.Description,
	                    Icon = EcUtility.ArrayToImage(module.ImageData),
	                    PortPhysics = string.Empty
	                }))
	                .ToList()
	        });

	        selectedVendor.Groups = deviceGroups.Where(moduleGroup => moduleGroup.Devices.Count > 0).ToList();
	        Devices = new List<SlaveSelectDialogVendor> {selectedVendor};
	    }

	    /// <summary>
	    /// A null vendor does nothing. SelectedOutputPort must already be set, since its port is
	    /// read without a check. The MDP path keeps the current selection. The catalog path clears
	    /// it before rebuilding, which disables Ok during the reload.
	    /// </summary>
	    public void ReloadDevices(SlaveSelectDialogVendor selectedVendor, bool reselect = false)
	    {
	        if (selectedVendor == null)
	        {
	            return;
	        }

            if (SelectedOutputPort.Port.Name == EcSlave.SlavePort.PortName.MDP)
            {
		        ReloadDevicesFromMdp();
		        return;
		    }
			
	        var selDevice = SelectedDevice;
	        SelectedDevice = null;

	        ReloadDevicesFromDataSet(selectedVendor);

	        // With reselect, the first device with the same vendor ID, product code and revision
	        // becomes selected again, replacing any automatic selection made by the rebuild.
	        if (selDevice != null && reselect)
	        {
	            foreach (var device in Devices)
	            {
	                if (device.Groups == null)
	                {
	                    continue;
	                }
	                foreach (var group in device.Groups)
	                {
	                    foreach (var dev in group.Devices)
	                    {
	                        if ((dev.DeviceRow.VendorId != selDevice.DeviceRow.VendorId) ||
	                            (dev.DeviceRow.ProductCode != selDevice.DeviceRow.ProductCode) ||
	                            (dev.DeviceRow.RevisionNo != selDevice.DeviceRow.RevisionNo))
	                        {
	                            continue;
	                        }
	                        SelectedDevice = dev;
	                        return;
	                    }
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// Builds NumberOfAddedSlaves copies of the selected catalog device through the parent
	    /// device. Each copy is named and addressed against the existing slaves and also against
	    /// copies named before it, so two new slaves cannot take the same name. Then each copy gets
	    /// its PDO defaults.
	    /// </summary>
	    public List<EcSlave> GetSelectedSlaves()
		{
			var ret = new List<EcSlave>();

			/*If the selected device and output port are valid, start adding in copies
			 *of the device to the ret list
			 */
			if (SelectedDevice != null && SelectedOutputPort != null && SelectedDevice.DeviceRow != null)
			{
				List<EcSlave> addedSlaves = Slave.Device.BuildSlaveList((uint)NumberOfAddedSlaves, SelectedDevice.DeviceRow);
				ret.AddRange(addedSlaves.Cast<EcSlave>());
			}

			List<String> nameList = new List<String>();
			List<UInt32> addressList = new List<UInt32>();
			for (int i = 0; i < Slave.Device.Slaves.Count; i++)
			{
				nameList.Add(Slave.Device.Slaves[i].Name);
				addressList.Add(Slave.Device.Slaves[i].Address);
			}

			for (int i = 0; i < ret.Count; i++)
			{
				var slave = ret[i];
				MainDialogViewModel.OutNewSlaveName(nameList, addressList, ref slave);
				nameList.Add(slave.Name);
				addressList.Add(slave.Address);
                SetPdosDefaultValue(ref slave);
                }
			return ret;
		}

		/// <summary>
		/// Returns at most one entry: the selected module, when a module rather than a catalog
		/// device is chosen.
		/// </summary>
		public List<EcModuleEntry> GetSelectedModules()
		{
			var ret = new List<EcModuleEntry>();

			/*If the selected module and output port are valid, add the module
			 *to the ret list
			 */
			if (SelectedDevice != null && SelectedOutputPort != null && SelectedDevice.ModuleEntry != null)
			{
				ret.Add(SelectedDevice.ModuleEntry.EcModuleEntry);
			}

			return ret;
		}
		#endregion
	}
}
