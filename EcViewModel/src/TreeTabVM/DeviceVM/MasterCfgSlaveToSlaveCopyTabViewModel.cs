/*
 * Tab of a master in expert configuration mode: the slave-to-slave copy links between process
 * variables (CfgSlaveToSlaveCopyViewModel, the master's "SlaveToSlave" view model).
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
    /// <summary>
    /// Slave-to-slave copy tab of a master.
    /// </summary>
    public class MasterCfgSlaveToSlaveCopyTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: in the block of the process-variable texts 2242-2261, whose
        /// variables it links, after them (2200/2201 name the variables tabs).
        /// </summary>
        private const int _CAPTION_ID = 2270;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public MasterCfgSlaveToSlaveCopyTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The slave-to-slave copy links of the selected master.
        /// </summary>
        public CfgSlaveToSlaveCopyViewModel SlaveToSlaveCopy
        {
            get
            {
                return ItemViewModel as CfgSlaveToSlaveCopyViewModel;
            }
        }
    }
}
