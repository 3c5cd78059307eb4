/*
 * Tab of a slave in expert configuration mode: its mailbox init commands (CoE, SoE, EoE, AoE;
 * InitCmdsViewModel, "InitCmds").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// Init commands tab of a slave.
    /// </summary>
    public class SlaveCfgCoEInitCmdsTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of the init command texts 2415-2431.
        /// </summary>
        private const int _CAPTION_ID = 2400;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveCfgCoEInitCmdsTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The init commands of the selected slave.
        /// </summary>
        public InitCmdsViewModel InitCmds
        {
            get
            {
                return ItemViewModel as InitCmdsViewModel;
            }
        }
    }
}
