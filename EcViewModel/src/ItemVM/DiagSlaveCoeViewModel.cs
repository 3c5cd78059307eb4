using System;
using System.Windows.Input;
using EcCore;
using EcResources;

namespace EcViewModel.ItemVM
{
	/// <summary>
	/// This view model is used as diagnosis objects to be used for read-writes of CoE objects.
	/// </summary>
	public class DiagSlaveCoeViewModel : ViewModelBase
	{
		#region Data Fields

		private readonly EcViewModel.TreeVM.DeviceViewModel  _DEVICE_VM;
		private readonly EcSlave                             _SLAVE;

		private UInt32 n_index;
		private UInt32 n_subIndex;
		private UInt32 n_size;
		private Boolean n_completeAccess;
		private String n_valueToWrite;
		private String n_valueToRead;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the diagnosis object's index.
		/// </summary>
		public UInt32 Index
		{
			get { return n_index;  }
			set
			{
				if(value != this.n_index)
				{
					this.n_index = value;
					this.OnPropertyChanged("Index");
				}
			}
		}

		/// <summary>
		/// Gets or sets the diagnosis object's subindex.
		/// </summary>
		public UInt32 SubIndex
		{
			get { return n_subIndex; }
			set
			{
				if (value != this.n_subIndex)
				{
					this.n_subIndex = value;
					this.OnPropertyChanged("SubIndex");
				}
			}
		}

		/// <summary>
		/// Gets or sets the diagnosis object's size.
		/// </summary>
		public UInt32 Size
		{
			get { return this.n_size; }
			set
			{
				if (this.n_size != value)
				{
					this.n_size = value;
					this.OnPropertyChanged("Size");
				}
			}
		}

		/// <summary>
		/// Gets or sets the diagnosis object's complete access flag.
		/// </summary>
		public Boolean CompleteAccess
		{
			get { return this.n_completeAccess; }
			set
			{
				if (this.n_completeAccess != value)
				{
					this.n_completeAccess = value;
					this.OnPropertyChanged("CompleteAccess");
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
			get { return true; }
		}

		private Boolean CanWrite
		{
			get { return true; }
		}
		#endregion

		#region Constructor

		public DiagSlaveCoeViewModel(EcViewModel.TreeVM.DeviceViewModel deviceVm, EcSlave slave)
		{
			this._DEVICE_VM = deviceVm;
			this._SLAVE = slave;

			//Set diagnosis object defaults
			this.n_index = 0x1018;
			this.n_subIndex = 0;
			this.n_size = 1;
			this.n_completeAccess = false;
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

		#region Private Methods

		/// <summary>
		/// Reads the current diagnosis object to the ValueToRead field.
		/// </summary>
		private void Read()
		{
			Byte[] resultBuffer;
			if (EcSlaveCoe.CoeRead(this._SLAVE, this.n_index, this.n_subIndex, this.n_size, this.n_completeAccess,
			                       out resultBuffer))
				this.ValueToRead = EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(resultBuffer);
			else
				this._DEVICE_VM.ShowMasterError(0xE57);
		}

		/// <summary>
		/// Writes the diagnosis object to the slave.
		/// </summary>
		private void Write()
		{
			Byte[] values = EcSlaveCoe.OdTypeHelper.ConvertStringToByteArray(this.ValueToWrite);

			if(values == null) // ConvertStringToByteArray failed
				return;

			if (EcSlaveCoe.CoeWrite(this._SLAVE, this.n_index, this.n_subIndex, this.n_size, this.n_completeAccess, values))
				this.ValueToWrite = String.Empty;
			else
				this._DEVICE_VM.ShowMasterError(0xE56);
		}

		#endregion
	}
}
