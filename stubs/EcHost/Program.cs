// Stand-in for the host program (stubs/EcHost): not the real host. The program's start, as the host that
// embeds it does it: engine start-up, the dialog service, the main view model with the host-given properties
// and the device access of the simulated PLC (SimulatedPlc), the trial check on the recorded install date,
// the command line in its two passes, the main window, and the exit code.
// Command line: EcHost.exe [file.ecc | /CFG=file.ecc] [/DIAG] [/ECLYSER] [/ENIBUILDER] [/ESI2C] [/ADMIN] [/?]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using EcCore;
using EcResources;
using EcResources.Logger;
using EcView;
using EcView.Dialogs;
using EcViewModel;
using EcViewModel.DialogService;

namespace EcHost
{
    /// <summary>
    /// The start of the program.
    /// </summary>
    public static class Program
    {
        #region Constants
        /// <summary>Exit code when the trial check refuses (or the installer's record of the install date is not valid).</summary>
        private const int _EXIT_TRIAL_REFUSED = 1;

        /// <summary>Cycle time of the simulated PLC's master in microseconds.</summary>
        private const uint _MASTER_CYCLE_TIME_US = 1000;

        /// <summary>The axis of the simulated PLC's motion program that is an encoder.</summary>
        private const int _ENCODER_AXIS = 3;
        #endregion

        #region Public Methods
        [STAThread]
        public static int Main(string[] args)
        {
            // The theme manager of the view models needs Application.Current.
            Application application = new Application();

            // Engine start-up: the folders of the files exchanged with the PLC; everything else starts on first use.
            EcFuncs.CreateWorkFolderForTempFiles();

            // Switches a host sets before the view model exists.
            ViewModelSettings.UseWelcomePage = true;
            ViewModelSettings.UseTopologyView = File.Exists(Path.Combine(EcDefaultFileIo.GetInstallDir(), "EcTopology.dll"));
            ViewModelSettings.UseEcLyserMode = MainDialogViewModel.IsCmdLineParamSet(args, "ECLYSER");

            ServiceLocator.Register<IDialogService>(new DialogService(new WindowViewModelMappings()));

            MainDialogViewModel viewModel = new MainDialogViewModel();
            new SimulatedPlc().Attach(viewModel);
            SetHostProperties(viewModel);
            viewModel.Logger.LogMsg(LogLevel.Info, EcSimulatedMaster.BusInfo);

            // The window (registered with the dialog service by its XAML) is the view of the main view model:
            // the owner of its message boxes, the trial check's among them.
            MainDialog window = new MainDialog { DataContext = viewModel };

            DateTime installDate;
            if (!HostFiles.TryGetInstallDate(out installDate))
            {
                MessageBox.Show("The installer's record of the install date is missing, unreadable or later than today: " + HostFiles.InstallDateFile,
                    EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Stop);
                return _EXIT_TRIAL_REFUSED;
            }
            if (!viewModel.CheckRestrictionsGracefully(installDate))
            {
                return _EXIT_TRIAL_REFUSED;
            }

            viewModel.CheckCmdLineArgs(args, false);

            viewModel.RequestShow += (sender, e) => window.Activate();
            viewModel.RequestClose += (sender, e) => window.Close();
            EventHandler rendered = null;
            rendered = (sender, e) =>
            {
                window.ContentRendered -= rendered;
                viewModel.CheckScreenResolution();
                viewModel.CheckCmdLineArgs(args, true);
            };
            window.ContentRendered += rendered;

            application.Run(window);

            HostFiles.SaveRecentFiles(viewModel.RecentFiles);
            EcFuncs.DeleteWorkFolderForTempFiles();
            return viewModel.ApplicationExitCode;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The properties only a host sets: what the PLC tells about itself. The simulated PLC's motion program
        /// uses axes 1 to 3 (axis 3 an encoder), it names its master, takes node addresses from the bus and has
        /// no revision check of its own.
        /// </summary>
        private static void SetHostProperties(MainDialogViewModel viewModel)
        {
            viewModel.UsedAxisList = new List<int> { 1, 2, 3 };
            viewModel.AxisIsEncorderList = viewModel.UsedAxisList
                .Select(a => new MainDialogViewModel.TAxisKindData { axisNo = (ushort)a, isEncorder = a == _ENCODER_AXIS })
                .ToList();
            viewModel.IsEnablePIDSX_ENG = true;
            viewModel.IsSlaveForNodeAddressDiscriminationIsFollowSetting = false;
            viewModel.MasterName = "PLC (simulated master)";
            viewModel.MasterDescription = "EtherCAT master of the simulated PLC (EcHost)";
            viewModel.MasterCycleTimeInCMI = _MASTER_CYCLE_TIME_US;
            viewModel.CmiRevisionCheck = MainDialogViewModel.RevisionCheck.Disabled;
            viewModel.RecentFiles = HostFiles.LoadRecentFiles();
            viewModel.BuildRecentFileMenu();
        }
        #endregion
    }
}
