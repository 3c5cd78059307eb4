namespace EcView.TreeTabViews.DeviceTabViews
{
    /// <summary>
    /// The master: name, connection mode, network adapter, cycle time and the master commands.
    /// DataContext: DeviceViewModel (DevicePropertiesTabViewModel.Device).
    /// </summary>
    public partial class DevicePropertiesTabView
    {
        public DevicePropertiesTabView()
        {
            InitializeComponent();
        }
    }
}
