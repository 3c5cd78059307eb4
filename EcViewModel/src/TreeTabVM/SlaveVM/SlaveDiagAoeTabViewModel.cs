/*
 * Tab of a slave with ADS over EtherCAT (EcLyser mode): AoE read and write (DiagSlaveAoeViewModel,
 * "Aoe").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// AoE tab of a slave.
    /// </summary>
    public class SlaveDiagAoeTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of DiagSlaveAoeViewModel's text 5832.
        /// </summary>
        private const int _CAPTION_ID = 5800;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveDiagAoeTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The AoE access of the selected slave.
        /// </summary>
        public DiagSlaveAoeViewModel Aoe
        {
            get
            {
                return ItemViewModel as DiagSlaveAoeViewModel;
            }
        }
    }
}
