using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EcCore;
using EcResources;
using EcViewModel.DialogsVM;

namespace EcViewModel.ItemVM
{
	/// <summary>
	/// This view model is used as diagnosis objects to be used for read-writes of AoE objects.
	/// </summary>
	public class DiagSlaveAoeViewModel : ViewModelBase
	{
		#region Data Fields

		private readonly MainDialogViewModel                _MAIN_VM;
		private readonly EcViewModel.TreeVM.DeviceViewModel _DEVICE_VM;
		private readonly EcSlave                            _SLAVE;
		private          EcSlaveAoe.Diag                    n_diag;

		private readonly Object                             _JOB = EcGuiDevice.JobMonitor.Create("DiagSlaveAoeViewModel");
		private String                                      n_targetNetId;
		private UInt16                                      n_targetPort;
		private UInt32                                      n_indexGroup;
		private UInt32                                      n_indexOffset;
		private UInt32                                      n_dataSize;
		private UInt32                                      n_timeout;
		private String                                      n_valueToWrite;
		private String                                      n_valueToRead;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the target NetId corresponding to the OD Entry 1010-06 of the slave.
		/// </summary>
		public String TargetNetId
		{
			get { return this.n_targetNetId; }
			set
			{
				if (value != this.n_targetNetId)
				{
					this.n_targetNetId = value;

					this.OnPropertyChanged("TargetNetId");
				}
			}
		}

		/// <summary>
		/// Gets the target port corresponding to the OD Entry 1010-07 of the slave.
		/// Default is 0x0064.
		/// </summary>
		public UInt16 TargetPort
		{
			get { return this.n_targetPort; }
			set
			{
				if (value != this.n_targetPort)
				{
					this.n_targetPort = value;
					this.OnPropertyChanged("TargetPort");
				}
			}
		}

		/// <summary>
		/// Gets or sets the diagnosis object's index group.
		/// Default is 0xF302.
		/// </summary>
		public UInt32 IndexGroup
		{
			get { return this.n_indexGroup; }
			set
			{
				if (this.n_indexGroup != value)
				{
					this.n_indexGroup = value;
					this.OnPropertyChanged("IndexGroup");
				}
			}
		}

		/// <summary>
		/// Gets or sets the diagnosis object's index offset.
		/// </summary>
		public UInt32 IndexOffset
		{
			get { return n_indexOffset; }
			set
			{
				if (value != this.n_indexOffset)
				{
					this.n_indexOffset = value;
					this.OnPropertyChanged("IndexOffset");
				}
			}
		}

		/// <summary>
		/// Gets or sets the diagnosis object's size.
		/// Default is 0x0000 0002.
		/// </summary>
		public UInt32 DataSize
		{
			get { return this.n_dataSize; }
			set
			{
				if (this.n_dataSize != value)
				{
					this.n_dataSize = value;
					this.OnPropertyChanged("DataSize");
				}
			}
		}
		/// <summary>
		/// Gets or sets the timeout value.
		/// </summary>
		public UInt32 Timeout
		{
			get { return this.n_timeout; }
			set
			{
				if (this.n_timeout != value)
				{
					this.n_timeout = value;
					this.OnPropertyChanged("Timeout");
				}
			}
		}
		/// <summary>
		/// Gets or sets the value to write to the diagnosis object.
		/// </summary>
		public String ValueToWrite
		{
			get { return this.n_valueToWrite; }
			set
			{
				if (this.n_valueToWrite != value)
				{
					this.n_valueToWrite = value;
					this.OnPropertyChanged("ValueToWrite");
				}
			}
		}

		/// <summary>
		/// Gets or sets the value which was last read from the diagnosis object.
		/// It can be written back to the ValueToWrite field. 
		/// </summary>
		public String ValueToRead
		{
			get { return this.n_valueToRead; }
			set
			{
				if (this.n_valueToRead != value)
				{
					this.n_valueToRead = value;
					this.OnPropertyChanged("ValueToRead");
				}
			}
		}

		private Boolean CanRead
		{
			get { return this.n_diag != null && !String.IsNullOrEmpty(this.n_diag.NetId); }
		}

		private Boolean CanWrite
		{
			get { return this.n_diag != null && !String.IsNullOrEmpty(this.n_diag.NetId); }
		}

		#endregion

		#region Constructor

		public DiagSlaveAoeViewModel(MainDialogViewModel mainVm, EcViewModel.TreeVM.DeviceViewModel deviceVm, EcSlave slave)
		{
			this._MAIN_VM = mainVm;
			this._DEVICE_VM = deviceVm;
			this._SLAVE = slave;

			//Set diagnosis object defaults
			this.n_targetPort = 0x0064;
			this.n_indexGroup = 0xF302;
			this.n_indexOffset = 0x0000;
			this.n_dataSize = 0x00000002;
			this.n_timeout = 3000;
		}

		#endregion

		#region Commands

		private RelayCommand n_readCommand = null;
		public ICommand ReadCommand
		{
			get
			{
				if (this.n_readCommand == null)
					this.n_readCommand = new RelayCommand(param => this.Read(),
					                                      param => this.CanRead);
				return this.n_readCommand;
			}
		}

		private RelayCommand n_writeCommand = null;
		public ICommand WriteCommand
		{
			get
			{
				if (this.n_writeCommand == null)
					this.n_writeCommand = new RelayCommand(param => this.Write(),
					                                       param => this.CanWrite);
				return this.n_writeCommand;
			}
		}

		#endregion

		#region Virtual Methods Implementations

		public override void OnActivation()
		{
			base.OnActivation();

			// Only call through for first activation of view.
			if (this.n_targetNetId == null)
				Dispatcher.CurrentDispatcher.BeginInvoke((Action) Update);
		}

		public override void OnRefresh()
		{
			this.Update();
		}

		#endregion

		#region Public Methods

		public void Update()
		{
			ProgressDialogViewModelHelper.Show(this._MAIN_VM, LangMan[3113].Text, () => ReadItemsInBackground(new object[] { false }), false);
		}

		public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
		{
			if (code == NotificationCode.NOTIFICATION_CODE_ONLINE_SCAN_FINISHED)
				this._MAIN_VM.IsActiveView(this);
		}

		#endregion

		#region Private Methods

		private void ReadItemsInBackground(object[] paramList)
		{
			Boolean backgroundJobFinished = (Boolean) paramList[0];

			EcSlaveAoe.Diag newDiag = EcSlaveAoe.CreateDiag(this._SLAVE);

			if (newDiag != null)
				this._DEVICE_VM.Device.ScheduleAction(true, UpdateItemsIfChanged, backgroundJobFinished, newDiag);
			else if (backgroundJobFinished)
				this._DEVICE_VM.Device.JobMon.Stop(this._JOB);
		}

		private void UpdateItemsIfChanged(object[] paramList)
		{
			EcSlaveAoe.Diag diag = (EcSlaveAoe.Diag)paramList[1];

			this.n_diag = diag;
			this.TargetNetId = (!String.IsNullOrEmpty(diag.NetId)) ? diag.NetId : LangMan[5832].Text;
		}


		/// <summary>
		/// Reads the current diagnosis object to the ValueToRead field.
		/// </summary>
		private void Read()
		{
			Byte[] resultBuffer;
			UInt32 abortCode;
			UInt32 errorCode;
			Boolean eoeResult = EcSlaveAoe.AoeRead(this.n_diag, this.TargetPort,
			                                       this.IndexGroup, this.IndexOffset, 
			                                       this.DataSize, out resultBuffer,
			                                       out abortCode, out errorCode);

			if (eoeResult)
				this.ValueToRead = EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(resultBuffer);
			else
				this._DEVICE_VM.ShowMasterError(0x16C7);
		}

		/// <summary>
		/// Writes the diagnosis object to the slave.
		/// </summary>
		private void Write()
		{
			Byte[] values = EcSlaveCoe.OdTypeHelper.ConvertStringToByteArray(this.ValueToWrite);
			if (values == null) // ConvertStringToByteArray failed
				return;
			UInt32 abortCode;
			UInt32 errorCode;
			Boolean eoeResult = EcSlaveAoe.AoeWrite(this.n_diag, this.TargetPort, this.IndexGroup,
			                                      this.IndexOffset, values, out abortCode, out errorCode);

			if (eoeResult)
				this.ValueToWrite = String.Empty;
			else
				this._DEVICE_VM.ShowMasterError(0x16C6);

		}
		#endregion
	}
}
