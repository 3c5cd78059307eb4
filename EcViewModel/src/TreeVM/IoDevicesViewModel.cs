/*
 * Presents a collection of EtherCAT I/O devices as the project's tree node, with one
 * DeviceViewModel child per non-null device. It also keeps in-memory serialized snapshots of the
 * configuration. One snapshot is the baseline from the last load or save, which
 * ConfigurationChanged compares byte for byte against a fresh serialization. The other is a backup
 * taken before a mode switch, so the configuration can later be restored or loaded into a separate
 * app instance. CurrentFilename only changes while IsLockCurrentFilename is false. Instances are
 * built through Create, so Init runs after MainDialogVm is set.
 */
using EcResources;
using EcResources.Language;
using System.Collections.Generic;
using System.IO;

namespace EcViewModel.TreeVM
{
    public class IoDevicesViewModel : TreeViewSubItemViewModel
    {
        /// <summary>
        /// The core device collection this node mirrors; every load, save and snapshot goes through
        /// its Load and Save.
        /// </summary>
        private EcCore.EcIoDevices IoDevices { get; set; }

        /// <summary>
        /// Baseline snapshot of the configuration as last loaded or saved; null means there is no
        /// baseline.
        /// </summary>
        private MemoryStream n_currentConfig = null;
        /// <summary>
        /// Backup written by BackupConfigFromConfigMode and read by RestoreConfigFromConfigMode and
        /// LoadIoDevicesFromConfigTree; null means nothing is backed up.
        /// </summary>
        private MemoryStream n_currentConfigInConfigMode = null;

        string currentFilename;
        /// <summary>
        /// Starts locked, so the CurrentFilename setter drops every assignment, including those
        /// from Load, Save and Reset, until the lock is cleared.
        /// </summary>
        bool isLockCurrentFilename = true;

        public string CurrentFilename
        {
            get { return currentFilename; }
            private set
            {
                // While locked, or when the value is unchanged, the assignment is dropped and no
                // PropertyChanged is raised.
                if (isLockCurrentFilename || currentFilename == value)
                    return;

                currentFilename = value;

                OnPropertyChanged("CurrentFilename");
            }
        }

        public bool IsLockCurrentFilename
        {
            get { return isLockCurrentFilename; }
            set
            {
                isLockCurrentFilename = value;
            }
        }

        public bool ConfigurationChanged
        {
            get
            {
                // With no baseline, any device present counts as a change; with no baseline and no
                // devices the getter falls through to false.
                if (n_currentConfig == null && IoDevices.Devices.Count > 0)
                    return true;

                // no changes if new system
                if (n_currentConfig != null)
                {
                    // Re-serializes the live state so it can be compared against the baseline,
                    // first by length and then byte by byte.
                    MemoryStream tmp = SaveConfigurationToMemoryStream();
                    // size different
                    if (n_currentConfig.Length != tmp.Length)
                        return true;

                    n_currentConfig.Position = tmp.Position = 0;
                    byte[] config1 = n_currentConfig.ToArray();
                    byte[] config2 = tmp.ToArray();

                    // if size same compare data
                    if (!System.Linq.Enumerable.SequenceEqual(config1, config2))
                        return true;
                }

                return false;
            }
            // Setting true drops the baseline, so the getter reports a change whenever devices
            // exist; setting false takes the current state as the new baseline.
            set
            {
                // remove now changes for saving or loading job
                if (value == true)
                    n_currentConfig = null;
                else
                    n_currentConfig = SaveConfigurationToMemoryStream();
            }
        }

        public static IoDevicesViewModel Create(MainDialogViewModel mainDialogVm, EcCore.EcIoDevices ioDevices)
        {
            // MainDialogVm is assigned before Init runs, so Init can rely on it.
            IoDevicesViewModel vm = new IoDevicesViewModel(ioDevices) { MainDialogVm = mainDialogVm };
            vm.Init();
            return vm;
        }

        protected IoDevicesViewModel(EcCore.EcIoDevices ioDevices)
            : base(null)
        {
            IoDevices = ioDevices;

            // Init Texts
            Text = EcLanguageManager.Instance[LanguageId.L_MAIN_WND_PROJECT].Text;
            Icon = EcResourcesHelper.GetBitmapImage("ecat.png");

            // Children are built here in the constructor, before Create calls Init.
            Update();
        }


        public void Update()
        {
            // Each old child is told it is being removed before the list is cleared. Every child
            // is cast to DeviceViewModel, so a child of any other type would throw
            // InvalidCastException.
            foreach (TreeViewSubItemViewModel item in Children)
            {
                DeviceViewModel devVm = (DeviceViewModel)item;
                devVm.OnRemoveFromDevice();
            }

            Children.Clear();
            // Null entries in the device list are skipped, so the child count can be lower than
            // Devices.Count.
            foreach (EcCore.EcDevice device in IoDevices.Devices)
            {
                if (device != null)
                {
                    DeviceViewModel vm = DeviceViewModel.Create(device, this);
                    Children.Add(vm);
                }
            }
        }

        public void InitializeCurrentFileName()
        {
            // Briefly lifts the lock so the empty name can be stored, then puts back whatever lock
            // state was there before.
            bool old = IsLockCurrentFilename;
            IsLockCurrentFilename = false;
            CurrentFilename = string.Empty;
            IsLockCurrentFilename = old;
        }

        public bool LoadConfiguration(Stream inStream, string configName, bool updateCurrentConfig = true)
        {
            if (IoDevices.Load(inStream, configName))
            {
                CurrentFilename = configName;

                // Passing false keeps the old baseline, so ConfigurationChanged still compares
                // against the state from before this load.
                if (updateCurrentConfig)
                    n_currentConfig = SaveConfigurationToMemoryStream();

                return true;
            }
            return false;
        }

        public bool SaveConfiguration(Stream outStream, string configName)
        {
            // Writes with the flag false, unlike the in-memory snapshot, which passes true. A
            // failed save leaves the filename and baseline untouched.
            if (IoDevices.Save(outStream, false))
            {
                CurrentFilename = configName;
                // save a new current configuration after wirting a file
                n_currentConfig = SaveConfigurationToMemoryStream();
                return true;
            }

            return false;
        }

        public MemoryStream SaveConfigurationToMemoryStream()
        {
            MemoryStream outStream = new MemoryStream();
            // On a failed Save a fresh empty stream is returned instead of the partly written one,
            // so callers always get a stream.
            if (!IoDevices.Save(outStream, true))
                return new MemoryStream();
            return outStream;
        }

        public void Reset()
        {
            IoDevices.Reset();

            // Drops the baseline after clearing the devices; the filename becomes null only if it
            // is unlocked.
            n_currentConfig = null;
            CurrentFilename = null;
        }

        public void RestoreConfigFromConfigMode()
        {
            if (n_currentConfigInConfigMode != null)
            {
                // Copies the device list before the load replaces it. Notification handlers are
                // then copied pairwise by position up to the shorter list; with 3 old and 2 new
                // devices, indices 0 and 1 are handled.
                List<EcCore.EcDevice> bkList = new List<EcCore.EcDevice>(IoDevices.Devices);

                // Loads from a separate stream over a copy of the backup bytes and leaves the
                // baseline unchanged.
                LoadConfiguration(new MemoryStream(n_currentConfigInConfigMode.ToArray()), CurrentFilename, false);

                for (int i = 0; i < IoDevices.Devices.Count && i < bkList.Count; i++)
                    IoDevices.Devices[i].CopyGenericNotificationHandler(bkList[i]);

                // Consumes the backup, so a second call does nothing until the next
                // BackupConfigFromConfigMode.
                n_currentConfigInConfigMode = null;
            }
        }

        public void BackupConfigFromConfigMode()
        {
            n_currentConfigInConfigMode = SaveConfigurationToMemoryStream();
        }

        public EcCore.EcIoDevices LoadIoDevicesFromConfigTree()
        {
            if (n_currentConfigInConfigMode == null)
                return null;

            // The backup is loaded into a separate EcAppInstance, leaving the live devices
            // untouched; returns null if there is no backup or the load fails.
            EcCore.EcAppInstance appInstance = new EcCore.EcAppInstance();
            if (!appInstance.IoDevices.Load(new MemoryStream(n_currentConfigInConfigMode.ToArray()), CurrentFilename))
                return null;

            return appInstance.IoDevices;
        }
    }
}
