namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Distributed clocks of a slave: operation mode, SYNC0 and SYNC1 cycle and shift times.
    /// DataContext: CfgDcViewModel (SlaveCfgDcTabViewModel.Dc).
    /// </summary>
    public partial class SlaveCfgDcTabView
    {
        public SlaveCfgDcTabView()
        {
            InitializeComponent();
        }
    }
}
