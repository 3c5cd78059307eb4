using System.ComponentModel;
using System.Windows;
using EcViewModel;

namespace EcView
{
    /// <summary>
    /// Interaction logic for MainDialog.xaml
    /// </summary>
    public partial class MainDialog 
    {
        private WindowState m_windowStatus;

        public MainDialogCtrl MainDialogCtrl { get; private set; }

        public MainDialog()
        {
            InitializeComponent();

            MainDialogCtrl = new MainDialogCtrl();
            _mainDialogCtrl.Content = MainDialogCtrl;
        }

        protected override void OnActivated(System.EventArgs e)
        {
            base.OnActivated(e);

            WindowState = m_windowStatus;
        }

        private void mainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState != WindowState.Minimized)
                m_windowStatus = WindowState;
        }

        /// <summary>
        /// Asks the view model whether the program may end (save question, leaving diagnosis mode);
        /// OnExit returns true to keep the window open.
        /// </summary>
        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            if (DataContext is MainDialogViewModel mainVM)
            {
                e.Cancel = mainVM.OnExit();
            }
        }
    }
}
