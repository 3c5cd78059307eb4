namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// CoE access to a slave: upload and download of an object by index and subindex.
    /// DataContext: DiagSlaveCoeViewModel (SlaveDiagCoeTabViewModel.Coe).
    /// </summary>
    public partial class SlaveDiagCoeTabView
    {
        public SlaveDiagCoeTabView()
        {
            InitializeComponent();
        }
    }
}
