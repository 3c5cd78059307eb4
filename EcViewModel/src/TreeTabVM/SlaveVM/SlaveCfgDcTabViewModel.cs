/*
 * Tab of a slave with distributed clocks in expert configuration mode: its DC mode and sync
 * signals (CfgDcViewModel, "Dc").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// Distributed-clocks tab of a slave.
    /// </summary>
    public class SlaveCfgDcTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of CfgDcViewModel's texts 2515/2526.
        /// </summary>
        private const int _CAPTION_ID = 2500;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveCfgDcTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The distributed-clocks settings of the selected slave.
        /// </summary>
        public CfgDcViewModel Dc
        {
            get
            {
                return ItemViewModel as CfgDcViewModel;
            }
        }
    }
}
