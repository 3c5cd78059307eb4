using System.Windows.Controls;
using System.Windows.Input;

namespace EcView.TreeTabViews.DeviceTabViews
{
	/// <summary>
	/// This view is mapped to models which allow to copy an existing slave to a new one.
	/// </summary>
	public partial class MasterCfgSlaveToSlaveCopyTabView : UserControl
	{
		#region Construction

		public MasterCfgSlaveToSlaveCopyTabView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Implements double-click on slave item behavior (double-click over a slave item same
		/// action as clicking the Apply command allows)
		/// </summary>
		private void XamDataTreeExMouseDoubleClickedOnSlaves(object sender, MouseButtonEventArgs e)
		{
		    if (sender == null)
		        return;
            var tree = (EcViewControls.XamDataTreeEx)sender;
            if (tree.ActiveNode == null)
		        return;
            if (tree.ActiveNode.HasChildren)
                tree.ActiveNode.IsExpanded = !tree.ActiveNode.IsExpanded;
            else
                if (btnApplySlot.Command.CanExecute(null))
                    btnApplySlot.Command.Execute(null);
		}

		#endregion // Construction

	}
}
