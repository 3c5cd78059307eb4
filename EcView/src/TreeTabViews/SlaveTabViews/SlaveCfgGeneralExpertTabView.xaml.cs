namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Expert settings of a slave (startup checks, state timeouts, watchdogs, mailbox, process data access),
    /// or of a master (the same settings with a flag per group to apply them to all slaves, the init command
    /// retries and its master properties).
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
