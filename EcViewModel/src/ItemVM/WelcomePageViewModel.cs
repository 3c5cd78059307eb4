/*
 * Builds the three lists of the welcome page: one entry per EMI from EcEmiManager, one per recent
 * file of the main dialog, and four fixed get-started entries. Each entry carries an ICommand. The
 * view triggers it by setting one of the Selected properties, whose setter runs the command when
 * it can execute. The commands act on the MainDialogViewModel, adding a default device and
 * selecting it in the tree, or loading a saved configuration. Update rebuilds all the lists and is
 * first called by the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using EcCore;
using EcViewModel.DialogsVM;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    public class WelcomePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Display data for one clickable entry; Update sets SubName only for the get-started
        /// entries.
        /// </summary>
        public class MasterUnitItem
        {
            public ICommand Command { get; set; }
            public BitmapImage Icon { get; set; }
            public string Name { get; set; }
            public string SubName { get; set; }
        }

        public List<MasterUnitItem> MasterUnits { get; set; }
        public List<MasterUnitItem> RecentFiles { get; set; }
        public List<MasterUnitItem> GetStartedFiles { get; set; }

        public WelcomePageViewModel(MainDialogViewModel mainDialogViewModel)
        {
            _MAIN_DIALOG_VIEW_MODEL = mainDialogViewModel;
            Update();
        }

        /// <summary>
        /// The getter always returns null, so the view reads back no selection and each set acts as
        /// a click that runs the entry's command.
        /// </summary>
        public MasterUnitItem SelectedMasterUnit
        {
            get { return null; }

            set
            {
                if (value.Command.CanExecute(null)) 
                    value.Command.Execute(null);
            }
        }

        public MasterUnitItem SelectedRecentFile
        {
            get { return null; }

            set
            {
                if (value.Command.CanExecute(null)) 
                    value.Command.Execute(null);
            }
        }

        public MasterUnitItem SelectedGetStartedFiles
        {
            get { return null; }

            set
            {
                if (value.Command.CanExecute(null)) 
                    value.Command.Execute(null);
            }
        }

        public class AddMasterUnitCommand : ICommand
        {
            private readonly EcEmi _EMI;
            private readonly MainDialogViewModel _VM;

            public AddMasterUnitCommand(MainDialogViewModel vm, EcEmi emi)
            {
                _VM = vm;
                _EMI = emi;
            }

            /// <summary>
            /// Adding a device is allowed only in configuration mode and while IoDevicesVm holds
            /// fewer than 10 children.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return _VM.IoDevicesVm.Children.Count < 10 && _VM.CurrOpMode == OperationMode.EConfig;
            }

            /// <summary>
            /// Tied to CommandManager.RequerySuggested so WPF re-queries CanExecute on its own
            /// after input or focus changes; the command raises no event itself.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            /// <summary>
            /// Adds a default device for this EMI. The tree is rebuilt before selecting the node,
            /// since the node for the new device must exist first.
            /// </summary>
            public void Execute(object parameter)
            {
                var app = _VM.AppInstance;
                var dev = EcGuiDevice.CreateDefaultDevice(app, _EMI);
                app.IoDevices.AddDevice(dev);
                _VM.UpdateTreeView();
                _VM.SelectNodeByDevice(dev);
            }
        }

        public class LoadRecentFileCommand : ICommand
        {
            /// <summary>
            /// The full path, kept even when the displayed name is shortened.
            /// </summary>
            private readonly string _FILE;
            private readonly MainDialogViewModel _VM;

            public LoadRecentFileCommand(MainDialogViewModel vm, string file)
            {
                _VM = vm;
                _FILE = file;
            }

            public bool CanExecute(object parameter)
            {
                return _VM.CanLoad;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public void Execute(object parameter)
            {
                // Stops when ShowSaveDialog returns false, leaving the mode and the configuration
                // unchanged.
                if (!_VM.ShowSaveDialog()) return;

                _VM.SetMode(OperationMode.EConfig);
                // The file-name lock is lifted only around LoadConfiguration and set again
                // whatever its result.
                _VM.IoDevicesVm.IsLockCurrentFilename = false;
                const bool KEY_LOADING_NAD = true;

                var ok = _VM.LoadConfiguration(_FILE, true, KEY_LOADING_NAD);
                _VM.IoDevicesVm.IsLockCurrentFilename = true;

                // The NAD file and the revision checks follow only a successful load.
                if (ok)
                {
                    _VM.LoadEcNadFile(_FILE);
                    _VM.InitAllRevCheck();
                }
            }
        }

        public class OpenGetStartedCommand : ICommand
        {
            private readonly MainDialogViewModel _VM;
            private readonly DeviceViewModel.EWelcomePageMode _MODE;
            /// <summary>
            /// Blocks CanExecute while a get-started flow is running or after it has finished, so
            /// one instance adds at most one device until Update creates new commands.
            /// </summary>
            private bool _handledCommand;

            public OpenGetStartedCommand(MainDialogViewModel vm, DeviceViewModel.EWelcomePageMode mode)
            {
                _VM = vm;
                _MODE = mode;
            }

            public bool CanExecute(object parameter)
            {
                return !_handledCommand && _VM.CanLoad;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public void Execute(object parameter)
            {
                _handledCommand = true;
                var dlg = new SelectMasterUnitDialogViewModel();

                ServiceLocator
                    .Resolve<IDialogService>()
                    .ShowDialog(_VM, dlg);

                // Cancelling the dialog clears the flag so the entry can be used again.
                if (!dlg.OkPressed)
                {
                    _handledCommand = false;
                    return;
                }

                var app = _VM.AppInstance;
                var dev = EcGuiDevice.CreateDefaultDevice(app, dlg.GetSelectedEmi());
                app.IoDevices.AddDevice(dev);
                _VM.UpdateTreeView();
                _VM.SelectNodeByDevice(dev);
                // Passes this entry's mode to the node of the newly selected device.
                _VM.SelectedDeviceTreeNode.CheckWelcomePageMode(_MODE);
            }
        }

        private readonly MainDialogViewModel _MAIN_DIALOG_VIEW_MODEL;

        private Visibility n_visibilityOfRecentFiles;

        public Visibility VisibilityOfRecentFiles
        {
            get { return n_visibilityOfRecentFiles; }

            // Raises the change only when the value actually differs.
            set
            {
                if (n_visibilityOfRecentFiles == value)
                {
                    return;
                }

                n_visibilityOfRecentFiles = value;
                OnPropertyChanged("VisibilityOfRecentFiles");
            }
        }

        /// <summary>
        /// Replaces the list objects rather than clearing them, then raises change notifications so
        /// bindings pick up the new instances.
        /// </summary>
        public void Update()
        {
            MasterUnits = new List<MasterUnitItem>();
            if (EcEmiManager.Instance.Emis.Count != 0)
            {
                // add master units
                foreach (var emi in EcEmiManager.Instance.Emis)
                {
                    AddMasterUnitCommand cmd = new AddMasterUnitCommand(_MAIN_DIALOG_VIEW_MODEL, emi);
                    MasterUnits.Add(
                        new MasterUnitItem {Command = cmd, Name = emi.Description, Icon = IconManager["valvovia@ico"]});
                }
            }

            OnPropertyChanged("MasterUnits");

            // Stays hidden unless at least one recent file is added below.
            VisibilityOfRecentFiles = Visibility.Collapsed;

            RecentFiles = new List<MasterUnitItem>();

            if (_MAIN_DIALOG_VIEW_MODEL.RecentFiles != null && _MAIN_DIALOG_VIEW_MODEL.RecentFiles.Count > 0)
            {
                // add recent files
                foreach (var tmp in _MAIN_DIALOG_VIEW_MODEL.RecentFiles)
                {
                    var name = tmp;
                    var file = tmp;
                    // Paths over 30 characters are shortened for display. For example,
                    // "C:\Projects\Plant\Line1\configuration_main_station.xml" becomes
                    // "C:\Projects\..\configuration_m...n.xml", because a file name over 25
                    // characters keeps its first 15 and last 5 characters.
                    if (name.Length > 30)
                    {
                        // Only filePtah[1], the first folder below the root, is kept; with three
                        // or fewer segments the folders collapse to "..\".
                        var filePtah = tmp.Split('\\');
                        var fileName = Path.GetFileName(tmp);
                        if (fileName != null && fileName.Length > 25)
                        {
                            fileName = fileName.Substring(0, 15) + "..." + fileName.Substring(fileName.Length - 5, 5);
                        }
                        name = Path.GetPathRoot(tmp) + 
                            (filePtah.Length > 3 ? filePtah[1] + "\\..\\" : "..\\") + 
                            fileName;
                    }
                    RecentFiles.Add(
                        new MasterUnitItem
                        {
                            Name = name,
                            Icon = IconManager["valvovia@ico"], 
                            Command = new LoadRecentFileCommand(_MAIN_DIALOG_VIEW_MODEL, file)
                        });
                }
                OnPropertyChanged("RecentFiles");

                VisibilityOfRecentFiles = Visibility.Visible;
            }

            // Each entry opens the master-unit dialog and then applies its own welcome-page mode
            // to the device it creates.
            GetStartedFiles = new List<MasterUnitItem>
            {
                new MasterUnitItem
                {
                    Name = LangMan[371].Text, SubName = LangMan[371].Tooltip, Icon = IconManager["welcome_cfg0@png"],
                    Command = new OpenGetStartedCommand(_MAIN_DIALOG_VIEW_MODEL, DeviceViewModel.EWelcomePageMode.EOfflineConfiguration)
                },
                new MasterUnitItem
                {
                    Name = LangMan[372].Text, SubName = LangMan[372].Tooltip, Icon = IconManager["welcome_cfg1@png"],
                    Command = new OpenGetStartedCommand(_MAIN_DIALOG_VIEW_MODEL, DeviceViewModel.EWelcomePageMode.EOnlineConfiguration)
                },
                new MasterUnitItem
                {
                    Name = LangMan[373].Text, SubName = LangMan[373].Tooltip, Icon = IconManager["welcome_cfg2@png"],
                    Command = new OpenGetStartedCommand(_MAIN_DIALOG_VIEW_MODEL, DeviceViewModel.EWelcomePageMode.ERemoteConfiguration)
                },
                new MasterUnitItem
                {
                    Name = LangMan[374].Text, SubName = LangMan[374].Tooltip, Icon = IconManager["welcome_diag@png"],
                    Command = new OpenGetStartedCommand(_MAIN_DIALOG_VIEW_MODEL, DeviceViewModel.EWelcomePageMode.ERemoteDiagnosis)
                }
            };
        }
    }
}
