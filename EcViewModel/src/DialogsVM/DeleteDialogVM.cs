/*
 * Presents a confirmation dialog that lists the slaves about to be removed and records which
 * button closed it. The owner builds DeleteDialogViewModel with a device view model, then assigns
 * SourceSlaveNodes. Each slave that the device view model can map to a SlaveViewModel is wrapped
 * in a DeleteItemViewModel for display. The Yes, No and Cancel commands each set DialogResult and
 * then raise the close request, so the caller reads DialogResult after the dialog closes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EcCore;
using System.Windows.Input;
using EcViewModel.TreeVM;
using System.Windows.Media.Imaging;

namespace EcViewModel.DialogsVM
{
	/// <summary>
	/// Tree row for the delete list: with a slave view model it starts expanded and shows that
	/// slave's icon and text, otherwise it shows no icon and an empty name.
	/// </summary>
	public class DeleteItemViewModel : GenericTreeViewItemViewModel<DeleteItemViewModel>
	{
		private SlaveViewModel SlaveVm { get; set; }		// null if this is NetworkRootVm..

		public DeleteItemViewModel(TreeViewItemViewModel parent, SlaveViewModel slaveVm)
			: base(parent)
		{
			SlaveVm = slaveVm;

			if (SlaveVm == null)
				return;

			IsExpanded = true;
		}

		/// <summary>
		/// Children are disposed before the list is cleared, and the slave reference is dropped so
		/// the row no longer reaches the slave view model.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();

			// Clear children
			foreach (var child in this.Children)
			{
				child.Dispose();
			}
			Children.Clear();

			SlaveVm = null;
		}


		#region Properies

		// Slave icon
		public BitmapImage SlaveIcon
		{
			get
			{
				if (SlaveVm == null)
					return null;

				return SlaveVm.Icon;
			}
		}

		public string BeautifiedName
		{
			get
			{
				if (SlaveVm == null)
					return string.Empty;

				return SlaveVm.Text;
			}
		}

		#endregion
	}


	public class DeleteDialogViewModel : ViewModelBase
	{
		#region Fields
		private readonly DeviceViewModel _DEVICE_VM;

		private IEnumerable<EcSlave> n_removeSlaves;

		private ICommand n_cancelCommand;
		private ICommand n_yesCommand;
		private ICommand n_noCommand;
		#endregion

		#region Properties

		// Model collection
		public ObservableCollection<DeleteItemViewModel> RemoveSlavesModelCollection { get; private set; }

		// Result
		public global::EcViewModel.DialogService.DialogResult DialogResult { get; private set; }

		public string DialogTitle { get { return EcDefaultSettings.ProductName; } }

		// The device node
		public IEnumerable<EcSlave> SourceSlaveNodes
		{
			get { return n_removeSlaves; }
			set
			{
				n_removeSlaves = value;

				if (value == null)
					return;

				// Null entries are skipped, as are slaves that have no view model in the device
				// tree, so the displayed list can be shorter than the input.
				foreach (EcSlave slave in value)
				{
					if (slave == null)
						continue;
					SlaveViewModel foundSlaveVm = _DEVICE_VM.FindViewModel(slave);		// Find view model for device node
					if (foundSlaveVm != null)
					{
						RemoveSlavesModelCollection.Add(new DeleteItemViewModel(foundSlaveVm.Parent, foundSlaveVm));	// Create copy
					}
				}

				OnPropertyChanged("RemoveSlavesModelCollection");
			}
		}

		#endregion

		#region Button commands

		#region Predicates

		protected bool CanYes { get { return true; } }
		protected bool CanNo { get { return true; } }

		#endregion

		#endregion

		#region Constructor

		public DeleteDialogViewModel(DeviceViewModel deviceVm)
		{
			_DEVICE_VM = deviceVm;

			RemoveSlavesModelCollection = new ObservableCollection<DeleteItemViewModel>();

			// Cancel is the starting value, so a dialog closed without running any command reports
			// ECancel.
			DialogResult = DialogService.DialogResult.ECancel;
		}

		#endregion

		#region Button commands

		#region Commands

		public ICommand CancelCommand
		{
			get
			{
				// Each command is created on first access and then cached; OnDispose drops the
				// cached instances.
				return this.n_cancelCommand
					?? (this.n_cancelCommand = new RelayCommand(
						param => this.Cancel(),
						param => this.CanClose)
					);
			}
		}

		public ICommand YesCommand
		{
			get
			{
				return this.n_yesCommand
					?? (this.n_yesCommand = new RelayCommand(
						param => this.Yes(),
						param => this.CanYes)
					);
			}
		}

		public ICommand NoCommand
		{
			get
			{
				return this.n_noCommand
					?? (this.n_noCommand = new RelayCommand(
						param => this.No(),
						param => this.CanNo)
					);
			}
		}
		#endregion

		protected override void OnDispose()
		{
			base.OnDispose();

			n_cancelCommand = null;
			n_yesCommand = null;
			n_noCommand = null;
		}

		private void Cancel()
		{
			DialogResult = DialogService.DialogResult.ECancel;
			OnRequestClose();
		}

		private void Yes()
		{
			DialogResult = DialogService.DialogResult.EYes;
			OnRequestClose();
		}

		private void No()
		{
			DialogResult = DialogService.DialogResult.ENo;
			OnRequestClose();
		}
		#endregion
	}
}
