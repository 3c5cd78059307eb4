/*
 * Variables tab view whose only logic points the "vmAccess" ObjectDataProvider resource at the new
 * DataContext on each change, so that bindings routed through that provider see the current view
 * model.
 */
using System.Windows;
using System.Windows.Data;

namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Interaction logic for SlaveCfgVariablesTabView.xaml
    /// </summary>
    public partial class SlaveCfgVariablesTabView 
    {
        public SlaveCfgVariablesTabView()
        {
            InitializeComponent();
        }

        private void SlaveCfgVariablesDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(Resources["vmAccess"] is ObjectDataProvider objProvider)
            {
                objProvider.ObjectInstance = DataContext;
            }
        }
    }
}
