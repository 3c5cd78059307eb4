/*
 * Declares what DialogService offers to view models: tracking the views that can own dialogs, and
 * showing windows, message boxes and pickers over the window of a given view model. The attribute
 * pair ties the interface to an abstract contract class. That class only implements every member
 * with a default return value.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

using EcBase.Contract;

namespace EcViewModel.DialogService
{
    [ContractClass(typeof(IDialogServiceContract))]
    public interface IDialogService
    {
        /// <summary>
        /// Views whose DataContext is used to find an owner window.
        /// </summary>
        ReadOnlyCollection<FrameworkElement> Views { get; }

        void Register(FrameworkElement view);

        void Unregister(FrameworkElement view);

        /// <summary>
        /// Picks the window type from the view model's type; DialogService returns false when it
        /// has no mappings.
        /// </summary>
        bool? ShowDialog(object ownerViewModel, object viewModel);

        bool? ShowDialog<T>(object ownerViewModel, object viewModel)
            where T : Window;

        MessageBoxResult ShowMessageBox(object ownerViewModel, String messageBoxText,
            String caption, MessageBoxButton button, MessageBoxImage icon);

        /// <summary>
        /// DialogService returns true only when the user confirms, and writes the chosen names into
        /// the passed view model.
        /// </summary>
        bool ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog);

        bool ShowSaveFileDialog(object ownerViewModel, ISaveFileDialog saveFileDialog);

        bool ShowFolderBrowserDialog(object ownerViewModel, IFolderBrowserDialog folderBrowserDialog);
    }

    /// <summary>
    /// Abstract, so it is never instantiated; its bodies return null, false or the default enum
    /// value only to satisfy the interface.
    /// </summary>
    [ContractClassFor(typeof(IDialogService))]
    public abstract class IDialogServiceContract : IDialogService
    {
        public ReadOnlyCollection<FrameworkElement> Views
        {
            get { return null; }
        }

        public void Register(FrameworkElement view)
        {

        }

        public void Unregister(FrameworkElement view)
        {

        }

        public bool? ShowDialog(object ownerViewModel, object viewModel)
        {
            return default(bool?);
        }

        public bool? ShowDialog<T>(object ownerViewModel, object viewModel) where T : Window
        {
            return default(bool?);
        }

        public MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return default(MessageBoxResult);
        }

        public bool ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog)
        {
            return default(bool);
        }

        public bool ShowSaveFileDialog(object ownerViewModel, ISaveFileDialog saveFileDialog)
        {
            return default(bool);
        }

        public bool ShowFolderBrowserDialog(object ownerViewModel, IFolderBrowserDialog folderBrowserDialog)
        {
            return default(bool);
        }
    }
}
