/*
 * Tab of the project node: the properties of the project (its masters and the project file).
 */
using EcResources.Language;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.RootVM
{
    /// <summary>
    /// Properties tab of the project node.
    /// </summary>
    public class RootPropertiesTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: the text of the project node.
        /// </summary>
        private const int _CAPTION_ID = (int)LanguageId.L_MAIN_WND_PROJECT;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public RootPropertiesTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The project node (FindViewByTabViewModel maps this tab to nothing).
        /// </summary>
        public override ViewModelBase ItemViewModel
        {
            get
            {
                return (MainViewModel != null) ? MainViewModel.IoDevicesVm : null;
            }
        }

        /// <summary>
        /// The project node.
        /// </summary>
        public IoDevicesViewModel Project
        {
            get
            {
                return ItemViewModel as IoDevicesViewModel;
            }
        }
    }
}
