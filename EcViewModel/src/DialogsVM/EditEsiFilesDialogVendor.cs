/*
 * Builds the subtree for one vendor id. It asks the ESI manager for that vendor's files, wraps
 * each one, adds a wrapper for every device the manager reports for that file id, and exposes the
 * result as Files. Icon and Name are not set here; RebuildList assigns them through an object
 * initializer.
 */
using EcBase;
using EcCore;
using EcEniEngine;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;

namespace EcViewModel.DialogsVM
{
    public class EditEsiFilesDialogVendor
    {
        #region Constructor.

        public EditEsiFilesDialogVendor (EcEsiManager esiManager, uint vendorId)
        {
            // ToList creates the file wrappers once, so the devices added in the loop below land
            // on the same objects that end up in Files.
            var vendorFiles = esiManager.GetEsiFilesByVendorId(vendorId)
                .Select(esiFile => new EditEsiFilesDialogFile(esiFile)).ToList();

            var allEditEsiFilesDialogFiles = new ObservableCollection<EditEsiFilesDialogFile>();

            foreach (var esiFile in vendorFiles)
            {
                var devices = esiManager
                                .GetDevicesByEsiFile(esiFile.FileId);

                foreach (EcEsiManager.Device device in devices)
                {
                    esiFile.Devices.Add(new EditEsiFilesDialogDevice(device));
                }

                allEditEsiFilesDialogFiles.Add(esiFile);
            }

            Files = allEditEsiFilesDialogFiles;
        }

        #endregion

        #region Properties.

        public BitmapImage Icon { get; set; }
        
        public string Name { get; set; }

        public ObservableCollection<EditEsiFilesDialogFile> Files { get; set; }

        #endregion
    }
}
