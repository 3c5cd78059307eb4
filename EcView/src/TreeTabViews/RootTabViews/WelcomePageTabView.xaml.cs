namespace EcView.TreeTabViews.RootTabViews
{
    /// <summary>
    /// The start page: ways to begin, master units to add and recently used projects; each entry runs its command.
    /// DataContext: WelcomePageViewModel (WelcomePageTabViewModel.WelcomePage = MainDialogViewModel.WelcomePage).
    /// </summary>
    public partial class WelcomePageTabView
    {
        public WelcomePageTabView()
        {
            InitializeComponent();
        }
    }
}
