/*
 * Tab of a modular (MDP) slave in configuration mode: its slots and the modules that fit them
 * (CfgMdpViewModel, "Mdp").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// Modules tab of an MDP slave.
    /// </summary>
    public class SlaveCfgMdpTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of CfgMdpViewModel's text 2804.
        /// </summary>
        private const int _CAPTION_ID = 2800;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveCfgMdpTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The slots and modules of the selected slave.
        /// </summary>
        public CfgMdpViewModel Mdp
        {
            get
            {
                return ItemViewModel as CfgMdpViewModel;
            }
        }
    }
}
