/*
 * Tab of a slave in expert diagnosis mode: the registers of its EtherCAT slave controller
 * (DiagSlaveEscRegViewModel, "EscReg").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// ESC register tab of a slave.
    /// </summary>
    public class SlaveDiagEscRegTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of DiagSlaveEscRegViewModel's texts 3113/3114.
        /// </summary>
        private const int _CAPTION_ID = 3100;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveDiagEscRegTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The ESC registers of the selected slave.
        /// </summary>
        public DiagSlaveEscRegViewModel EscReg
        {
            get
            {
                return ItemViewModel as DiagSlaveEscRegViewModel;
            }
        }
    }
}
