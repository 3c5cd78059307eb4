/*
 * Tab of a master or a slave with diagnosis history: the diagnosis messages (DiagSlaveHistoryViewModel,
 * "History").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// Diagnosis history tab of a master or a slave.
    /// </summary>
    public class SlaveDiagHistoryTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of DiagSlaveHistoryViewModel's texts 5910-5935.
        /// </summary>
        private const int _CAPTION_ID = 5900;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveDiagHistoryTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The diagnosis history of the selected node.
        /// </summary>
        public DiagSlaveHistoryViewModel History
        {
            get
            {
                return ItemViewModel as DiagSlaveHistoryViewModel;
            }
        }
    }
}
