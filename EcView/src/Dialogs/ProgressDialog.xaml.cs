using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace EcView.Dialogs
{
    /// <summary>
    /// Shows the progress of a background job. DataContext: ProgressDialogViewModel (set by DialogService).
    /// The view model never asks to close; the window closes itself once its CloseSignal is true.
    /// </summary>
    public partial class ProgressDialog : Window
    {
        private static readonly DependencyProperty _CLOSE_SIGNAL_PROPERTY = DependencyProperty.Register(
            "CloseSignal", typeof(bool), typeof(ProgressDialog), new PropertyMetadata(false, OnCloseSignalChanged));

        private bool n_closeRequested;

        public ProgressDialog()
        {
            InitializeComponent();

            // The binding also sees a job that ended before the DataContext was set.
            SetBinding(_CLOSE_SIGNAL_PROPERTY, new Binding("CloseSignal"));
            Loaded += (sender, e) => CloseWhenDone();
        }

        private bool CloseSignal
        {
            get { return (bool)GetValue(_CLOSE_SIGNAL_PROPERTY); }
        }

        private static void OnCloseSignalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProgressDialog)d).CloseWhenDone();
        }

        /// <summary>
        /// Closes the shown window once the job has ended (before it is shown, Loaded does it).
        /// </summary>
        private void CloseWhenDone()
        {
            if (CloseSignal && IsLoaded && !n_closeRequested)
            {
                n_closeRequested = true;
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }

        /// <summary>
        /// Until the job has ended the window stays open; closing it asks the job to cancel instead.
        /// </summary>
        private void ProgressDialogClosing(object sender, CancelEventArgs e)
        {
            if (CloseSignal)
            {
                return;
            }

            e.Cancel = true;
            if (cancelButton.Command != null && cancelButton.Command.CanExecute(null))
            {
                cancelButton.Command.Execute(null);
            }
        }
    }
}
