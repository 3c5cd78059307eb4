/*
 * Tab of a master or a slave in diagnosis mode: state, state change and counters (DiagGeneralViewModel,
 * "General").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// General diagnosis tab of a master or a slave.
    /// </summary>
    public class SlaveDiagGeneralTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of DiagGeneralViewModel's texts 3350-3356.
        /// </summary>
        private const int _CAPTION_ID = 3300;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveDiagGeneralTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The diagnosis data of the selected node.
        /// </summary>
        public DiagGeneralViewModel General
        {
            get
            {
                return ItemViewModel as DiagGeneralViewModel;
            }
        }
    }
}
