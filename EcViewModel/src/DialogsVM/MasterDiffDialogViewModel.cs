/*
 * Shows a list comparing configured slaves with the slaves found on the bus. Create computes the
 * comparison under a progress dialog and builds the view model from the result. Each entry becomes
 * a MasterDiffDialogItem drawn red when it differs and black otherwise, and the cancel command
 * only closes the dialog.
 */
using EcCore;
using EcResources;
using EcViewModel.DialogService;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace EcViewModel.DialogsVM
{
    public class MasterDiffDialogViewModel : ViewModelBase
    {
        ICommand n_cancelCommand;
        IEnumerable<MasterDiffDialogItem> n_files;

        public IEnumerable<MasterDiffDialogItem> Files
        {
            get { return n_files; }
            set
            {
                if (!ReferenceEquals(n_files, value))
                {
                    n_files = value;
                    OnPropertyChanged(@"Files");
                }
            }
        }

        /// <summary>
        /// Returns null when either argument check trips or when ProgressDialogViewModelHelper.Show
        /// returns false. The work passed to Show loads the configured IO devices and stores the
        /// diff list in files, which the private constructor then maps.
        /// </summary>
        public static MasterDiffDialogViewModel Create(MainDialogViewModel mainDialogVm, EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(mainDialogVm != null, @"MasterDiffDialogViewModel: mainDialogVm is null!"))
                return null;
            if (Logger.InternalError.AssertArgument(null != device, @"MasterDiffDialogViewModel: device is null!"))
                return null;

            EcDevice.MasterDiffItem[] files = null;
            if (!ProgressDialogViewModelHelper.Show(
                    mainDialogVm,
                    mainDialogVm.LangMan[903].Text,
                    () =>
                    {
                        var config = mainDialogVm.LoadIoDevicesFromConfigTree();
                        files = device.CreateMasterDiffList(config);
                    },
                    true))
            {
                return null;
            }

            return new MasterDiffDialogViewModel(files);
        }

        /// <summary>
        /// Create the ViewModel for MasterDiff
        /// </summary>
        MasterDiffDialogViewModel(IEnumerable<EcDevice.MasterDiffItem> files)
        {
            // ToList builds the items once, so repeated enumeration does not create new items and
            // brushes. The vendor, product and per-field colour properties stay null, because only
            // the name, slave, revision and Color values are set.
            Files = files.Select(@file => new MasterDiffDialogItem()
            {
                Name = @file.Name,
                CfgSlave = @file.CfgSlave,
                CfgSlaveRev = @file.CfgSlaveRev,
                BusSlave = @file.BusSlave,
                BusSlaveRev = @file.BusSlaveRev,
                Color = new SolidColorBrush(@file.Different ? Colors.Red : Colors.Black)
            }).ToList();
        }

        public ICommand CancelCommand
        {
            get
            {
                return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(param => Cancel(),
                        param => CanClose));
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            n_cancelCommand = null;
        }

        /// <summary>
        /// No result is recorded; it only requests the close.
        /// </summary>
        void Cancel()
        {
            OnRequestClose();
        }
    }

    /// <summary>
    /// Plain row data for the diff list; the view model fills only some of these properties.
    /// </summary>
    public class MasterDiffDialogItem
    {
        public string Name { get; set; }
        public string CfgSlave { get; set; }
        public string CfgSlaveVendor { get; set; }
        public string CfgSlaveProduct { get; set; }
        public string CfgSlaveRev { get; set; }
        public string BusSlave { get; set; }
        public string BusSlaveVendor { get; set; }
        public string BusSlaveProduct { get; set; }
        public string BusSlaveRev { get; set; }
        public Brush Color { get; set; }
        public Brush VendorColor { get; set; }
        public Brush ProductColor { get; set; }
        public Brush RevisionColor { get; set; }

    }
}
