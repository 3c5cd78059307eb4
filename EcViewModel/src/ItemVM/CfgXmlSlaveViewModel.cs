using System;
using System.Collections.Generic;
using EcCore;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Config::XML slave; the tab of a slave whose process data is described by an XML slave
    /// description (EcSlave.XmlSlaveData) rather than by PDOs of its ESI: the tab caption comes
    /// from the description, the grid lists the data types it defines for the slave's variables.
    /// </summary>
    public class CfgXmlSlaveViewModel : ViewModelBase
    {
        private readonly EcSlave _SLAVE;
        private List<EcSlaveCoe.OdDataType> n_dataTypes = new List<EcSlaveCoe.OdDataType>();
        private bool n_isRefreshPending = true;

        /// <summary>
        /// XML slave data of a slave (the form the slave's tree node uses, like the other Cfg
        /// item view models).
        /// </summary>
        /// <param name="mainDialogVm">Main dialog view model (not needed here)</param>
        /// <param name="deviceVm">Master of the slave (not needed here)</param>
        /// <param name="slave">Slave</param>
        public CfgXmlSlaveViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave)
            : this(slave)
        {
        }

        /// <summary>
        /// XML slave data of a slave.
        /// </summary>
        /// <param name="slave">Slave</param>
        public CfgXmlSlaveViewModel(EcSlave slave)
        {
            _SLAVE = slave;
            DisplayName = TabName;
        }

        /// <summary>
        /// The slave.
        /// </summary>
        public EcSlave Slave
        {
            get { return _SLAVE; }
        }

        /// <summary>
        /// True if the slave has an XML slave description.
        /// </summary>
        public bool IsSupported
        {
            get { return _SLAVE != null && _SLAVE.XmlSlaveData != null && _SLAVE.XmlSlaveData.IsSupported; }
        }

        /// <summary>
        /// Caption of the tab as the XML slave description names it.
        /// </summary>
        public string TabName
        {
            get { return IsSupported ? (_SLAVE.XmlSlaveData.TabName ?? String.Empty) : String.Empty; }
        }

        /// <summary>
        /// The data types of the XML slave description (name and bit size), the rows of the grid.
        /// </summary>
        public List<EcSlaveCoe.OdDataType> DataTypes
        {
            get { return n_dataTypes; }
            private set
            {
                if (n_dataTypes != value)
                {
                    n_dataTypes = value;
                    OnPropertyChanged("DataTypes");
                }
            }
        }

        public override void OnActivation()
        {
            base.OnActivation();

            if (n_isRefreshPending)
            {
                Update();
            }
        }

        public override void OnRefresh()
        {
            Update();
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.UpdateSlave || code == NotificationCode.UpdatedEniStructure)
            {
                n_isRefreshPending = true;
            }
        }

        /// <summary>
        /// Reads the data types and the caption from the slave again.
        /// </summary>
        public void Update()
        {
            n_isRefreshPending = false;
            DisplayName = TabName;
            DataTypes = IsSupported
                ? (_SLAVE.XmlSlaveData.GetDataTypes() ?? new List<EcSlaveCoe.OdDataType>())
                : new List<EcSlaveCoe.OdDataType>();
            OnPropertyChanged("TabName");
            OnPropertyChanged("IsSupported");
        }
    }
}
