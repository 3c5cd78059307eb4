/*
 * The CoE object dictionary of a master or a slave (CoeOdViewModel, the node's "CoeOd"): offline
 * from the ESI in configuration mode, online in diagnosis mode. It stands alone, or as the left
 * page of the CoE multi-tab (3600) of diagnosis mode, where its caption is the short one.
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// CoE object dictionary tab of a master or a slave.
    /// </summary>
    public class SlaveCfgCoeOdTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language ids of the caption, in the block of CoeOdViewModel's texts 3676-3692: the tab
        /// on its own (3600, the caption of the CoE multi-tab too), and as a page of the multi-tab.
        /// </summary>
        private const int _CAPTION_ID = 3600;
        private const int _CAPTION_ID_SUB_PAGE = 3601;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        /// <param name="isSubPage">True for the page inside the CoE multi-tab.</param>
        public SlaveCfgCoeOdTabViewModel(MainDialogViewModel mvm, bool isSubPage)
            : base(mvm, isSubPage ? _CAPTION_ID_SUB_PAGE : _CAPTION_ID)
        {
            IsSubPage = isSubPage;
        }

        /// <summary>
        /// True for the page inside the CoE multi-tab.
        /// </summary>
        public bool IsSubPage { get; private set; }

        /// <summary>
        /// The object dictionary of the selected node.
        /// </summary>
        public CoeOdViewModel CoeOd
        {
            get
            {
                return ItemViewModel as CoeOdViewModel;
            }
        }
    }
}
