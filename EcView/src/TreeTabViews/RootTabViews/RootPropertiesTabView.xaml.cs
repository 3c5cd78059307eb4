namespace EcView.TreeTabViews.RootTabViews
{
    /// <summary>
    /// The project: its file and its masters.
    /// DataContext: IoDevicesViewModel (RootPropertiesTabViewModel.Project).
    /// </summary>
    public partial class RootPropertiesTabView
    {
        public RootPropertiesTabView()
        {
            InitializeComponent();
        }
    }
}
