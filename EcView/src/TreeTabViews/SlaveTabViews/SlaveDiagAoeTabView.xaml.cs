namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// AoE access to a slave: read and write by index group and offset.
    /// DataContext: DiagSlaveAoeViewModel (SlaveDiagAoeTabViewModel.Aoe).
    /// </summary>
    public partial class SlaveDiagAoeTabView
    {
        public SlaveDiagAoeTabView()
        {
            InitializeComponent();
        }
    }
}
