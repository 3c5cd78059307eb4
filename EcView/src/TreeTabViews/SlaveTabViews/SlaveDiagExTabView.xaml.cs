namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Port states and error counters of a slave.
    /// DataContext: DiagSlaveExtendedViewModel (SlaveDiagExTabViewModel.Extended).
    /// </summary>
    public partial class SlaveDiagExTabView
    {
        public SlaveDiagExTabView()
        {
            InitializeComponent();
        }
    }
}
