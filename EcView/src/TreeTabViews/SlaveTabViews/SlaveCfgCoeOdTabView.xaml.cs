namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Interaction logic for SlaveCfgCoeOdTabView.xaml
    /// </summary>
    public partial class SlaveCfgCoeOdTabView 
    {
        public SlaveCfgCoeOdTabView()
        {
            InitializeComponent();
        }
    }
}
