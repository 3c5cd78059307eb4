namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// EoE init commands of a slave.
    /// DataContext: SlaveCfgEoETabViewModel itself (EoeInitCmds: the EoE items of its InitCmdsViewModel).
    /// </summary>
    public partial class SlaveCfgEoETabView
    {
        public SlaveCfgEoETabView()
        {
            InitializeComponent();
        }
    }
}
