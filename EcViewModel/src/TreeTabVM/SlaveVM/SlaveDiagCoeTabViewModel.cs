/*
 * CoE access to a slave in diagnosis mode: SDO upload and download by index and subindex
 * (DiagSlaveCoeViewModel, the slave's "Coe"). It stands alone, or as the right page of the CoE
 * multi-tab (3600), where its caption is the short one.
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// CoE online tab of a slave.
    /// </summary>
    public class SlaveDiagCoeTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language ids of the caption, after the object dictionary's 3600/3601 in the CoE block:
        /// the tab on its own, and as a page of the multi-tab.
        /// </summary>
        private const int _CAPTION_ID = 3602;
        private const int _CAPTION_ID_SUB_PAGE = 3603;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        /// <param name="isSubPage">True for the page inside the CoE multi-tab.</param>
        public SlaveDiagCoeTabViewModel(MainDialogViewModel mvm, bool isSubPage)
            : base(mvm, isSubPage ? _CAPTION_ID_SUB_PAGE : _CAPTION_ID)
        {
            IsSubPage = isSubPage;
        }

        /// <summary>
        /// True for the page inside the CoE multi-tab.
        /// </summary>
        public bool IsSubPage { get; private set; }

        /// <summary>
        /// The slave's "Coe" view model (FindViewByTabViewModel maps this tab to nothing).
        /// </summary>
        public override ViewModelBase ItemViewModel
        {
            get
            {
                return GetNodeViewModel("Coe");
            }
        }

        /// <summary>
        /// The CoE access of the selected slave.
        /// </summary>
        public DiagSlaveCoeViewModel Coe
        {
            get
            {
                return ItemViewModel as DiagSlaveCoeViewModel;
            }
        }
    }
}
