/*
 * Tab of a master in configuration mode: the master node itself (name, master unit, connection mode,
 * network adapter, connect and disconnect commands of DeviceViewModel).
 */
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
    /// <summary>
    /// Properties tab of a master.
    /// </summary>
    public class DevicePropertiesTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of the master's connection texts 1040-1063.
        /// </summary>
        private const int _CAPTION_ID = 1000;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public DevicePropertiesTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The selected master node (FindViewByTabViewModel maps this tab to nothing).
        /// </summary>
        public override ViewModelBase ItemViewModel
        {
            get
            {
                return (MainViewModel != null) ? MainViewModel.SelectedDeviceTreeNode : null;
            }
        }

        /// <summary>
        /// The selected master node.
        /// </summary>
        public DeviceViewModel Device
        {
            get
            {
                return ItemViewModel as DeviceViewModel;
            }
        }
    }
}
