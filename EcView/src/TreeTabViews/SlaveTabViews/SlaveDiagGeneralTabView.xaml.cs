namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Diagnosis of a master or a slave: state and state change, cable quality, FoE, master counters.
    /// DataContext: DiagGeneralViewModel (SlaveDiagGeneralTabViewModel.General).
    /// </summary>
    public partial class SlaveDiagGeneralTabView
    {
        public SlaveDiagGeneralTabView()
        {
            InitializeComponent();
        }
    }
}
