namespace EcView.TreeTabViews.DeviceTabViews
{
    /// <summary>
    /// Distributed clocks of the master.
    /// DataContext: CfgMasterDcViewModel (MasterCfgDcTabViewModel.MasterDc).
    /// </summary>
    public partial class MasterCfgDcTabView
    {
        public MasterCfgDcTabView()
        {
            InitializeComponent();
        }
    }
}
