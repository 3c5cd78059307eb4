/*
 * Tab shown instead of the project properties while the project is empty and the welcome page is on
 * (ViewModelSettings.UseWelcomePage): the start choices of WelcomePageViewModel.
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.RootVM
{
    /// <summary>
    /// Welcome page tab.
    /// </summary>
    public class WelcomePageTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of the welcome page texts 371-374.
        /// </summary>
        private const int _CAPTION_ID = 370;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public WelcomePageTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The welcome page of the main view model (FindViewByTabViewModel maps this tab to nothing).
        /// </summary>
        public override ViewModelBase ItemViewModel
        {
            get
            {
                return (MainViewModel != null) ? MainViewModel.WelcomePage : null;
            }
        }

        /// <summary>
        /// The welcome page.
        /// </summary>
        public WelcomePageViewModel WelcomePage
        {
            get
            {
                return ItemViewModel as WelcomePageViewModel;
            }
        }
    }
}
