/*
 * Init-commands tab view in which double-clicking a grid cell acts like the Edit button. It runs
 * btnEdit's command only when CanExecute allows it with a null parameter.
 */
using Infragistics.Controls.Grids;

namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Interaction logic for SlaveCfgCoEInitCmdsTabView.xaml
    /// </summary>
    public partial class SlaveCfgCoEInitCmdsTabView 
    {
        public SlaveCfgCoEInitCmdsTabView()
        {
            InitializeComponent();
        }

        private void XamGridExCellDoubleClicked(object sender, CellClickedEventArgs e)
        {
            if (btnEdit.Command.CanExecute(null))
                btnEdit.Command.Execute(null);
        }
    }
}
