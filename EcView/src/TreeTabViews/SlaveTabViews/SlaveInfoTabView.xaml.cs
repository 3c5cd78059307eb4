using System.Windows.Controls;

namespace EcView.TreeTabViews.SlaveTabViews
{
	/// <summary>
	/// Represents the information tab for select slave information in a tree.
	/// </summary>
	public partial class SlaveInfoTabView : UserControl
	{
		public SlaveInfoTabView()
		{
			InitializeComponent();
		}
	}
}
