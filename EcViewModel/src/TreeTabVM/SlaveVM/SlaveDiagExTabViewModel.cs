/*
 * Tab of a slave in expert diagnosis mode: port states and error counters (DiagSlaveExtendedViewModel,
 * "Extended").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// Extended diagnosis tab of a slave.
    /// </summary>
    public class SlaveDiagExTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: the free block between the ESC registers (3100) and the general diagnosis (3300); DiagSlaveExtendedViewModel has no numbered texts.
        /// </summary>
        private const int _CAPTION_ID = 3200;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveDiagExTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The port states and error counters of the selected slave.
        /// </summary>
        public DiagSlaveExtendedViewModel Extended
        {
            get
            {
                return ItemViewModel as DiagSlaveExtendedViewModel;
            }
        }
    }
}
