/*
 * Modules tab view in which double-clicks act as button shortcuts. A double-click on the slot tree
 * runs btnClearSlot's command, and one on the module tree runs btnApplySlot's command, each only
 * when CanExecute(null) allows it.
 */
using System.Windows.Input;

namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// Interaction logic for SlaveCfgMdpTabView.xaml
    /// </summary>
    public partial class SlaveCfgMdpTabView
    {
        public SlaveCfgMdpTabView()
        {
            InitializeComponent();
        }

        private void XamDataTreeExMouseDoubleClickedOnSlots(object sender, MouseButtonEventArgs e)
        {
            if (btnClearSlot.Command.CanExecute(null))
                btnClearSlot.Command.Execute(null);
        }

        private void XamDataTreeExMouseDoubleClickedOnModules(object sender, MouseButtonEventArgs e)
        {
            if (btnApplySlot.Command.CanExecute(null))
                btnApplySlot.Command.Execute(null);
        }
    }
}
