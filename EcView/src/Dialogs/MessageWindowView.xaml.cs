/*
 * Message window code-behind whose only logic points a resource-held ObjectDataProvider at the
 * window's DataContext each time that changes.
 */
using System.Windows;
using System.Windows.Data;

namespace EcView.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageWindowView.xaml
    /// </summary>
    public partial class MessageWindowView
    {
        public MessageWindowView()
        {
            InitializeComponent();
        }

        private void MsgWindowDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If the "vmAccess" entry is not an ObjectDataProvider, nothing is updated.
            if (Resources["vmAccess"] is ObjectDataProvider objProvider)
            {
                objProvider.ObjectInstance = DataContext;
            }
        }
    }
}
