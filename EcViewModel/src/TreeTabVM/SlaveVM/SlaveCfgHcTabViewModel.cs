/*
 * Tab of a slave that belongs to a hot-connect group: the group and its members (CfgHcViewModel,
 * "Group").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// Hot-connect group tab of a slave.
    /// </summary>
    public class SlaveCfgHcTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of CfgHcViewModel's text 2314.
        /// </summary>
        private const int _CAPTION_ID = 2300;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveCfgHcTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The hot-connect group of the selected slave.
        /// </summary>
        public CfgHcViewModel Group
        {
            get
            {
                return ItemViewModel as CfgHcViewModel;
            }
        }
    }
}
