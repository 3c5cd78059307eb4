/*
 * PDO tab view code-behind that keeps the "vmAccess" ObjectDataProvider on the current
 * DataContext. It also expands each grid row as it is initialized and keeps the Inputs and Outputs
 * grids from holding selections at the same time.
 */
using System.Windows.Data;
using System.Windows;
using Infragistics.Controls.Grids;

namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Interaction logic for SlaveCfgPdoTabView.xaml
    /// </summary>
    public partial class SlaveCfgPdoTabView
    {
        public SlaveCfgPdoTabView()
        {
            InitializeComponent();
        }

        private void PdoExpertDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Resources["vmAccess"] is ObjectDataProvider objProvider)
            {
                objProvider.ObjectInstance = DataContext;
            }
        }

        private void XamGridInitializeRow(object sender, InitializeRowEventArgs e)
        {
            if (e.Row != null)
            {
                e.Row.IsExpanded = true;
            }
        }

        private void XamGrid_InputsGotFocus(object sender, RoutedEventArgs e)
        {
            // Both rows and cells of the other grid are cleared, so once focus enters Inputs, only
            // Inputs keeps a selection; the Outputs handler below does the reverse.
            Outputs.SelectionSettings.SelectedRows.Clear();
            Outputs.SelectionSettings.SelectedCells.Clear();
        }

        private void XamGrid_OutputsGotFocus(object sender, RoutedEventArgs e)
        {
            Inputs.SelectionSettings.SelectedRows.Clear();
            Inputs.SelectionSettings.SelectedCells.Clear();
        }
    }
}
