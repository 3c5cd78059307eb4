using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using EcCore;
using static EcViewModel.EcGuiDevice;
using EcResources;

namespace EcViewModel.ItemVM
{
	/// <summary>
	/// This class is used as Diagnosis window without IClearable
	/// </summary>
	public class DiagSlaveDcViewModel : ViewModelBase
	{
		#region Data Fields

		private readonly MainDialogViewModel                    _MAIN_DIALOG_VM;
		private readonly EcViewModel.TreeVM.DeviceViewModel     _DEVICE_VM;
		private readonly EcSlave                                _SLAVE;
		private readonly SlaveDcDiagnosis                       _SLAVE_DC_DIAG;

		private readonly Object                                 _JOB = JobMonitor.Create("DiagSlaveDCViewModel");
		private Int32                                           n_systemtimedifference;
		private Boolean                                         n_messagevisible;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the 'SyncPulseActive' of the slaveDiagnosis structure.
		/// </summary>
		public String SyncPulseActive
		{
			get
			{
				if (this._SLAVE_DC_DIAG != null)
				{
					if (!this._SLAVE_DC_DIAG.n_SyncPulseActive)
						return LangMan[20018].Text;
					return LangMan[20017].Text;
				}
				return LangMan[20018].Text;
			}
		}

		/// <summary>
		/// Gets the 'DcSync0Period' of the slaveDiagnosis structure.
		/// </summary>
		public String DcSync0Period
		{
			get { return this._SLAVE_DC_DIAG == null ? "0" : this._SLAVE_DC_DIAG.n_DcSync0Period.ToString(); }
		}

		/// <summary>
		/// Gets the 'DcSync1Period' of the slaveDiagnosis structure.
		/// </summary>
		public String DcSync1Period
		{
			get { return this._SLAVE_DC_DIAG == null ? "0" : this._SLAVE_DC_DIAG.n_DcSync1Period.ToString(); }
		}

		/// <summary>
		/// Gets the 'SystemTimeDifference' of the slaveDiagnosis structure.
		/// </summary>
		public String SystemTimeDifference
		{
			get { return (this.n_systemtimedifference / 1000.0).ToString("F3");}
		}

		/// <summary>
		/// Gets the visibility of the message bar.
		/// </summary>
		public Visibility MessageVisible
		{
			get
			{
				if (this.n_messagevisible && this._MAIN_DIALOG_VM.IsEnablePIDSX_ENG)
					return Visibility.Visible;
				else
					return Visibility.Hidden;
			}
		}
		#endregion

		#region Constructor

		public DiagSlaveDcViewModel(MainDialogViewModel mainDialogVm, EcViewModel.TreeVM.DeviceViewModel deviceVm, EcSlave slave)
		{
            if (mainDialogVm == null)
                throw new ArgumentNullException("mainDialogVm");
            if (deviceVm == null)
                throw new ArgumentNullException("deviceVm");
            if (slave == null)
                throw new ArgumentNullException("slave");

            _MAIN_DIALOG_VM = mainDialogVm;
			this._DEVICE_VM = deviceVm;
			this._SLAVE = slave;
			this._SLAVE_DC_DIAG = new SlaveDcDiagnosis();
			n_messagevisible = false;

			Update();
		}

		#endregion

		#region Notification handlers

		public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
		{
			if (code == NotificationCode.NOTIFICATION_CODE_OPERATIONAL_STATE_ACHIEVED && this._MAIN_DIALOG_VM.IsActiveView(this))
			{
				// Only update values when operational.
				if (this._DEVICE_VM.Device.State != EcMasterUnitState.OPERATIONAL)
					return;

				this.Update();

				// Check for new update job having finished.
				if (!this._DEVICE_VM.Device.JobMon.IsStopped(this._JOB, 5))
					return;
				// Update job has finished, start new.
				this._DEVICE_VM.Device.JobMon.Start(this._JOB);
				this._DEVICE_VM.Device.ScheduleAction(false, ReadItemsInBackground, true);
			}
		}
		/// <summary>
		/// Updates the visibility of the message bar.
		/// </summary>
		public void Update()
		{
			//Message bar is shown when sync window monitoring is disabled
			if (!ViewModelSettings.UseEcLyserMode)
			{
				this.n_messagevisible = !this._DEVICE_VM.Device.Device.SettingsData.SyncWindowMonitoring;
			}

			OnPropertyChanged("MessageVisible");
		}
		/// <summary>
		/// Reads the slave's bus info in the background.
		/// </summary>
		private void ReadItemsInBackground(object[] paramList)
		{
			EcMasterUnit.SlaveBusInfo busInfo;
			Boolean readBusInfoSuccess = this._SLAVE.ReadBusSlaveInfo(this._SLAVE.Address, out busInfo);

			if (!readBusInfoSuccess)
				return;

			this._DEVICE_VM.Device.ScheduleAction(true, UpdateFromBackground, paramList[0], busInfo);
		}

		/// <summary>
		/// Gets the complete slave's time difference
		/// </summary>
		private void UpdateFromBackground (object[] paramList)
		{
			Boolean isBackgroundJobFinished = (Boolean) paramList[0];
			EcMasterUnit.SlaveBusInfo busInfo = (EcMasterUnit.SlaveBusInfo)paramList[1];

			//reading object 0x3000
			EcMasterUnit.Cache.Od0X3000 objects0X3000 = this._SLAVE.Read0X3000Object();

			if (objects0X3000 == null)
			{
				if (isBackgroundJobFinished)
					this._DEVICE_VM.Device.JobMon.Stop(this._JOB);

				return;
			}

			//updating the values
			this._SLAVE_DC_DIAG.n_SyncPulseActive = objects0X3000.SyncPulseActive;
			this._SLAVE_DC_DIAG.n_DcSync0Period = objects0X3000.DcSync0Period / 1000;
			this._SLAVE_DC_DIAG.n_DcSync1Period = objects0X3000.DcSync1Period / 1000;

			OnPropertyChanged("SyncPulseActive");
			OnPropertyChanged("DcSync0Period");
			OnPropertyChanged("DcSync1Period");

			//convert to signed value and scale it down by 1000
			int temptimediff = (int)busInfo.SystemTimeDifference;
			this.n_systemtimedifference = temptimediff & 0x7FFFFFFF;

			// complement when MSB is 1
			if ( (temptimediff & int.MinValue) != 0 )
			{
				this.n_systemtimedifference = -this.n_systemtimedifference;
			}
			this.n_systemtimedifference = this.n_systemtimedifference / 1000;

			OnPropertyChanged("SystemTimeDifference");

			if (isBackgroundJobFinished)
				this._DEVICE_VM.Device.JobMon.Stop(this._JOB);
		}

        /// <summary>
        /// DiagSlaveDCViewModel object to update DC synchronization informations.
        /// </summary>
        /// <returns> bool </returns>
        public Boolean UpdateDcDiagnosis()
        {
            EcMasterUnit.SlaveBusInfo busInfo = new EcMasterUnit.SlaveBusInfo();
            bool syncPulseActive;
            uint dcSync0Period;
            uint dcSync1Period;

            String getEscErrorString = string.Empty;
            String resultEsc = string.Empty;
            ushort tmpWriteStartAddress = 0;
            ushort tmpWriteEndAddress = 0;
            List<EcFuncs.TEscRegisterData> donwLoadData = new List<EcFuncs.TEscRegisterData>();
            // specify the character string to write to ESC
            EcFuncs.convEscIndexToAddress((ushort)0x0900,
                            (ushort)0x0900, out tmpWriteStartAddress,
                            out tmpWriteEndAddress);

            // Read the string of ESC
            this._MAIN_DIALOG_VM.DelegateGetEcESC((ushort)this._SLAVE.Address,
                tmpWriteStartAddress, tmpWriteEndAddress, out resultEsc, out getEscErrorString, false);

            // Convert the string of ESC
            EcFuncs.convertToolCommEscData(resultEsc,
                            tmpWriteStartAddress,
                            tmpWriteEndAddress, out donwLoadData);

            /***********************************************
             * for EC-LYSER function
             * Getting DC synchronization information from ENI
             ***********************************************/

            string SlaveIP = this._SLAVE.Address.ToString();

            //
            // Read the synchronization information from the ENI.
            //
            if (EcFuncs.GetEni_DC(Path.Combine(EcFuncs.TEMP_DIRECTORY_UPLOAD_PATH,
                                 MainDialogViewModel.DiagEniFilePath),
                                 SlaveIP, out syncPulseActive,
                                 out dcSync0Period, out dcSync1Period))
            {
                _SLAVE_DC_DIAG.n_SyncPulseActive = syncPulseActive;
                _SLAVE_DC_DIAG.n_DcSync0Period = dcSync0Period / 1000;
                _SLAVE_DC_DIAG.n_DcSync1Period = dcSync1Period / 1000;
            }
            else
            {
                _SLAVE_DC_DIAG.n_SyncPulseActive = false;
                _SLAVE_DC_DIAG.n_DcSync0Period = 0;
                _SLAVE_DC_DIAG.n_DcSync1Period = 0;
            }
            OnPropertyChanged("SyncPulseActive");
            OnPropertyChanged("DcSync0Period");
            OnPropertyChanged("DcSync1Period");

            /***********************************************
             * for EC-LYSER function
             * Getting DC synchronization information from ESC Read
             ***********************************************/
            if (donwLoadData.Count <= 0)
                return true;

            byte[] testArray = new byte[4];
            try
            {
                if (donwLoadData.Exists(x => x.index == 0x0900))
                {
                    EcFuncs.TEscRegisterData tdata =
                        donwLoadData.Find(x => x.index == 0x0900);
                    if (tdata.subTables.Exists(x => x.startBit == 352))
                        tdata.subTables.Find(x => x.startBit == 352).valueBytes.CopyTo(testArray, 0);

                    if (tdata.subTables.Exists(x => x.startBit == 383))
                    {
                        if ((Byte)tdata.subTables.Find(x => x.startBit == 383).value == 1)
                            if (testArray.Length >= 4)
                                testArray[3] = (Byte)(testArray[3] | (Byte)Math.Pow(2, 7));
                    }

                    busInfo.SystemTimeDifference = BitConverter.ToUInt32(testArray, 0);
                    //convert to signed value and scale it down by 1000
                    int temptimediff = (int)busInfo.SystemTimeDifference;
                    this.n_systemtimedifference = temptimediff & 0x7FFFFFFF;

                    // complement when MSB is 1
                    if ((temptimediff & int.MinValue) != 0)
                    {
                        this.n_systemtimedifference = -this.n_systemtimedifference;
                    }
                    this.n_systemtimedifference = this.n_systemtimedifference / 1000;
                    OnPropertyChanged("SystemTimeDifference");
                }
            }
            catch (Exception exp)
            {
                String message = exp.Message;
            }

            return true;
        }

		#endregion

		#region Class SlaveDcDiagnosis

		public class SlaveDcDiagnosis
		{
			public Boolean n_SyncPulseActive;
			public UInt32  n_DcSync0Period;
			public UInt32  n_DcSync1Period;

			public SlaveDcDiagnosis()
			{ }
		}

		#endregion
	}
}
