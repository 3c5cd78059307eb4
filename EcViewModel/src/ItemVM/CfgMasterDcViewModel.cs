using System.Windows;
using EcViewModel.TreeVM;
using EcCore;

namespace EcViewModel.ItemVM
{
    public class CfgMasterDcViewModel : ViewModelBase
    {
        #region -------------------------  Members  ------------------------------

        private DeviceViewModel n_deviceVm;

        #endregion


        /// <summary>
        /// Constructor. Creates a new instance of <see cref="CfgMasterDcViewModel"/>.
        /// </summary>
        public CfgMasterDcViewModel(DeviceViewModel deviceVm)
        {
            if (Logger.InternalError.AssertArgument(deviceVm != null, "CfgMasterDcViewModel: deviceVm is null"))
                return;

            this.n_deviceVm = deviceVm;
        }


        #region -------------------------  Properties  ------------------------------

        public EcDevice Device
        {
            get { return n_deviceVm.Device.Device; }
        }

        /// <summary>
        /// Specifies whether to measure the runtime continuously during the operation or not (only valid for DC-Mode 3, 4 and 5).
        /// </summary>
        public bool ContinuousRunTimeMeasuring
        {
            get { return Device.SettingsData.ContinuousRunTimeMeasuring; }

            set
            {
                if (value == Device.SettingsData.ContinuousRunTimeMeasuring)
                    return;

                // update property
                Device.SettingsData.ContinuousRunTimeMeasuring = value;
                Device.SettingsUpdate(Device.SettingsData, false);
                OnPropertyChanged("ContinuousRunTimeMeasuring");
            }
        }

        /// <summary>
        /// Specifies whether the window monitoring is active or not.
        /// </summary>
        public bool SyncWindowMonitoringActive
        {
            get { return Device.SettingsData.SyncWindowMonitoring; }

            set
            {
                if (value == Device.SettingsData.SyncWindowMonitoring)
                    return;

                // update property
                Device.SettingsData.SyncWindowMonitoring = value;
                Device.SettingsUpdate(Device.SettingsData, false);
                OnPropertyChanged("SyncWindowMonitoringActive");
            }
        }

        /// <summary>
        /// gets whether the Hardware support 64 bit systemtime or not
        /// </summary>
        public bool SystemTime64BitActive
        {
            get { return Device.SettingsData.SystemTime64Bit; }

            set
            {
                if (value == Device.SettingsData.SystemTime64Bit)
                    return;

                // update property
                Device.SettingsData.SystemTime64Bit = value;
                Device.SettingsUpdate(Device.SettingsData, false);
                OnPropertyChanged("SystemTime64BitActive");
            }
        }

        /// <summary>
        /// The reference clock of the device can be the master or first distributed-clocks-capable slave in the topology.
        /// </summary>
        public string ReferenceClock
        {
            get
            {
                EcSlave slave = Device.SettingsData.ReferenceClock;
                if (slave == null)
                    return string.Empty;
                // return slave name if master is selected
                string name = slave.DisplayName;
                for (int i = 0; i < n_deviceVm.Children.Count; i++)
                {
                    SlaveViewModel slaveVm = (SlaveViewModel)n_deviceVm.Children[i];
                    if (slave.Name == slaveVm.SlaveName)
                    {
                        name = slaveVm.DispSlaveName;
                    }
                }
                return name;
            }
        }

        /// <summary>
        /// Only DC_MODE_SYNC_0 is supported.
        /// </summary>
        public EcDevice.SettingsDcMode DcMode
        {
            get { return Device.SettingsData.DcMode; }

            set
            {
                Device.SettingsData.DcMode = EcDevice.SettingsDcMode.DC_MODE_SYNC_0;
                Device.SettingsUpdate(Device.SettingsData, false);
                OnPropertyChanged("DcMode");
            }
        }

        /// <summary>
        /// Gets the flag whether to show some ECA debug spinboxes or not
        /// </summary>
        public Visibility IsEnablePIDSX_ENG_Visibility
        {
            get
            {
                if (n_deviceVm.MainDialogVm.IsEnablePIDSX_ENG == false)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }
        #endregion
    }
}
