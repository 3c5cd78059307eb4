/*
 * Tab of a master in expert configuration mode: the distributed-clocks settings of the master
 * (CfgMasterDcViewModel, the master's "Dc" view model).
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
    /// <summary>
    /// Distributed-clocks tab of a master.
    /// </summary>
    public class MasterCfgDcTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of the distributed-clocks texts of CfgDcViewModel, 2515/2526.
        /// </summary>
        private const int _CAPTION_ID = 2500;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public MasterCfgDcTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The master's "Dc" view model (FindViewByTabViewModel maps this tab to nothing).
        /// </summary>
        public override ViewModelBase ItemViewModel
        {
            get
            {
                return GetNodeViewModel("Dc");
            }
        }

        /// <summary>
        /// The distributed-clocks settings of the selected master.
        /// </summary>
        public CfgMasterDcViewModel MasterDc
        {
            get
            {
                return ItemViewModel as CfgMasterDcViewModel;
            }
        }
    }
}
