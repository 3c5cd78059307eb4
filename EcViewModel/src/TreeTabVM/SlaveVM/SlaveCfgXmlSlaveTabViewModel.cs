/*
 * Tab of a slave whose ESI describes an XML slave (EcSlave.XmlSlaveData): the data of the XML slave
 * (CfgXmlSlaveViewModel, "XmlSlave"). The ESI names the tab: the main view model sets XmlSlaveName
 * from XmlSlaveData.TabName each time it shows the tab.
 */
using System;

using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// XML slave tab of a slave.
    /// </summary>
    public class SlaveCfgXmlSlaveTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption when the ESI names no tab: the free block after the MDP
        /// modules (2800) and before the PDO mapping (2900).
        /// </summary>
        private const int _CAPTION_ID = 2850;

        private string n_xmlSlaveName;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveCfgXmlSlaveTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The tab name the ESI gives; it is the caption when not empty.
        /// </summary>
        public string XmlSlaveName
        {
            get
            {
                return n_xmlSlaveName;
            }
            set
            {
                if (n_xmlSlaveName != value)
                {
                    n_xmlSlaveName = value;
                    OnPropertyChanged("XmlSlaveName");
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// The ESI's tab name, or the default caption.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return String.IsNullOrEmpty(n_xmlSlaveName) ? base.DisplayName : n_xmlSlaveName;
            }
        }

        /// <summary>
        /// The XML slave data of the selected slave.
        /// </summary>
        public CfgXmlSlaveViewModel XmlSlave
        {
            get
            {
                return ItemViewModel as CfgXmlSlaveViewModel;
            }
        }
    }
}
