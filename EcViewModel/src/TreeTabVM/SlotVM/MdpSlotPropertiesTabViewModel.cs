/*
 * Tab of an MDP slot in configuration mode: the slot node itself (slot number, module, vendor).
 */
using EcResources.Language;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.SlotVM
{
    /// <summary>
    /// Properties tab of an MDP slot.
    /// </summary>
    public class MdpSlotPropertiesTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: the module text of the slot's short info.
        /// </summary>
        private const int _CAPTION_ID = (int)LanguageId.L_TREENODE_MODULE;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public MdpSlotPropertiesTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The selected slot node (FindViewByTabViewModel maps this tab to nothing).
        /// </summary>
        public override ViewModelBase ItemViewModel
        {
            get
            {
                return (MainViewModel != null) ? MainViewModel.SelectedMdpSlotTreeNode : null;
            }
        }

        /// <summary>
        /// The selected slot node.
        /// </summary>
        public MdpSlotViewModel Slot
        {
            get
            {
                return ItemViewModel as MdpSlotViewModel;
            }
        }
    }
}
