#region Using

using System.Windows;
using System.Windows.Controls;
using Infragistics.Controls.Menus;
using EcViewModel;

#endregion // Using

namespace EcView.Resources
{
	/// <summary>
	/// Represents the resources associated with the 'main dialog'.
	/// It contains a variety of objects including value converters, templates and controls.
	/// </summary>
	public partial class MainDialogResources : ResourceDictionary
	{
		public MainDialogResources()
		{
			InitializeComponent();
		}

		private void XamContextMenuLoaded(object sender, RoutedEventArgs e)
		{
			var xamContextMenu = (XamContextMenu)sender;
			xamContextMenu.ItemsSource = xamContextMenu.ItemsSource; 
			if (xamContextMenu.ItemsSource != null)
				foreach (var item in xamContextMenu.ItemsSource)
				{
					var vm = item as MenuItemViewModel;
					if (vm != null && vm.OpenCommand != null)
						vm.OpenCommand.Execute(e);
				}

		}

		private void XamContextMenuClicked(object sender, ItemClickedEventArgs e)
		{
			var d = ((FrameworkElement)e.Item).DataContext as MenuItemViewModel;
			if (d != null && d.Command != null)
				d.Command.Execute(e);
		}
	}
}
