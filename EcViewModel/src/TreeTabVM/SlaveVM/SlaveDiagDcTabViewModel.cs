/*
 * Tab of a slave with distributed clocks in expert diagnosis mode: its DC state and deviations
 * (DiagSlaveDcViewModel, "DcDiag").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// Distributed-clocks diagnosis tab of a slave.
    /// </summary>
    public class SlaveDiagDcTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: the distributed-clocks block of CfgDcViewModel (2515/2526); DiagSlaveDcViewModel has no numbered texts of its own.
        /// </summary>
        private const int _CAPTION_ID = 2500;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveDiagDcTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The distributed-clocks diagnosis of the selected slave.
        /// </summary>
        public DiagSlaveDcViewModel DcDiag
        {
            get
            {
                return ItemViewModel as DiagSlaveDcViewModel;
            }
        }
    }
}
