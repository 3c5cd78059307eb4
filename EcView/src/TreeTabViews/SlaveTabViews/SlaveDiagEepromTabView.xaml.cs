/*
 * Code-behind for a WPF user control whose constructor only builds the elements declared in its
 * XAML, adding no logic of its own.
 */
#region Using

using System.Windows.Controls;

#endregion // Using

namespace EcView.TreeTabViews.SlaveTabViews
{
	/// <summary>
	/// Interaction logic for SlaveDiagEepromTabView.xaml
	/// </summary>
	public partial class SlaveDiagEepromTabView : UserControl
	{
		public SlaveDiagEepromTabView()
		{
			InitializeComponent();
		}
	}
}
