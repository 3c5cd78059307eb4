using System.Windows.Controls;

namespace EcView.TreeTabViews.SlaveTabViews
{
	/// <summary>
	/// Interaction logic for SlaveDiagEscRegTabView.xaml
	/// </summary>
	public partial class SlaveDiagEscRegTabView : UserControl
	{
		public SlaveDiagEscRegTabView()
		{
			InitializeComponent();
		}
	}
}
