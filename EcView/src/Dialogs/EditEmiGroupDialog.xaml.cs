/*
 * Code-behind for a WPF dialog window; its constructor only loads the XAML-defined content.
 */
using System.Windows;

namespace EcView.Dialogs
{
	public partial class EditEmiGroupDialog : Window
	{
		public EditEmiGroupDialog()
		{
			InitializeComponent();
		}
	}
}
