using System.Windows.Controls;

namespace EcView.TreeTabViews.SlaveTabViews
{
	/// <summary>
	/// Represents the Header and Process tabs values of a slave.
	/// </summary>
	public partial class SlaveHCTabView : UserControl
	{
		public SlaveHCTabView()
		{
			InitializeComponent();
		}
	}
}
