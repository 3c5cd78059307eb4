using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace EcView.Dialogs
{
    /// <summary>
    /// Selects the slaves of a hot connect group.
    /// DataContext: GroupSelectDialogViewModel (set by DialogService).
    /// </summary>
    public partial class GroupSelectDialog : Window
    {
        public GroupSelectDialog()
        {
            InitializeComponent();

            // GroupMemberCnt announces no change; its collection resets whenever a check box changes.
            ((INotifyCollectionChanged)groupTree.Items).CollectionChanged += (sender, e) =>
                memberCount.GetBindingExpression(TextBlock.TextProperty)?.UpdateTarget();
        }
    }
}
