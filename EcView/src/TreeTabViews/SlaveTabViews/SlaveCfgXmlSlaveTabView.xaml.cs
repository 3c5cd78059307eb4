namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Interaction logic for SlaveCfgXmlSlaveTabView.xaml
    /// </summary>
    public partial class SlaveCfgXmlSlaveTabView
    {
        public SlaveCfgXmlSlaveTabView()
        {
            InitializeComponent();
        }
    }
}
