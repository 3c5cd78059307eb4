using System.Windows.Controls;

namespace EcView.TreeTabViews.SlaveTabViews
{
	/// <summary>
	/// Interaction logic for SlaveDiagHistoryTabView.xaml
	/// </summary>
	public partial class SlaveDiagHistoryTabView : UserControl
	{
		public SlaveDiagHistoryTabView()
		{
			InitializeComponent();
		}
	}
}
