namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Expert settings of a slave (startup checks, state timeouts, watchdogs, mailbox, process data access),
    /// or of a master (its master properties).
    /// DataContext: CfgGeneralExpertViewModel (SlaveCfgGeneralExpertTabViewModel.GeneralExpert).
    /// </summary>
    public partial class SlaveCfgGeneralExpertTabView
    {
        public SlaveCfgGeneralExpertTabView()
        {
            InitializeComponent();
        }
    }
}
