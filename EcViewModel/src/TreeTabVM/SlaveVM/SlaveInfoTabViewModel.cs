/*
 * Tab of a slave in configuration mode: the slave node itself (names, addresses, identity, axis number
 * and node-address discrimination of SlaveViewModel).
 */
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// Information tab of a slave.
    /// </summary>
    public class SlaveInfoTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of the slave information texts 2011-2034.
        /// </summary>
        private const int _CAPTION_ID = 2000;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveInfoTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The selected slave node (FindViewByTabViewModel maps this tab to nothing).
        /// </summary>
        public override ViewModelBase ItemViewModel
        {
            get
            {
                return (MainViewModel != null) ? MainViewModel.SelectedSlaveTreeNode : null;
            }
        }

        /// <summary>
        /// The selected slave node.
        /// </summary>
        public SlaveViewModel Slave
        {
            get
            {
                return ItemViewModel as SlaveViewModel;
            }
        }
    }
}
