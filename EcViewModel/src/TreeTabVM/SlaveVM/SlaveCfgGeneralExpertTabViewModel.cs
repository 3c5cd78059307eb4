/*
 * Tab of a master or a slave in expert configuration mode: the advanced settings (watchdogs, mailbox,
 * checks; CfgGeneralExpertViewModel, the node's "Advanced" view model).
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// Advanced settings tab of a master or a slave.
    /// </summary>
    public class SlaveCfgGeneralExpertTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: the free block between the slave information (2000) and the variables (2200); CfgGeneralExpertViewModel has no numbered texts.
        /// </summary>
        private const int _CAPTION_ID = 2100;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveCfgGeneralExpertTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The node's "Advanced" view model (FindViewByTabViewModel maps this tab to nothing).
        /// </summary>
        public override ViewModelBase ItemViewModel
        {
            get
            {
                return GetNodeViewModel("Advanced");
            }
        }

        /// <summary>
        /// The advanced settings of the selected node.
        /// </summary>
        public CfgGeneralExpertViewModel GeneralExpert
        {
            get
            {
                return ItemViewModel as CfgGeneralExpertViewModel;
            }
        }
    }
}
