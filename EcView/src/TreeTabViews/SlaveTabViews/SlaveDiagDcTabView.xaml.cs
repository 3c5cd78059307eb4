namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Distributed-clocks diagnosis of a slave.
    /// DataContext: DiagSlaveDcViewModel (SlaveDiagDcTabViewModel.DcDiag).
    /// </summary>
    public partial class SlaveDiagDcTabView
    {
        public SlaveDiagDcTabView()
        {
            InitializeComponent();
        }
    }
}
