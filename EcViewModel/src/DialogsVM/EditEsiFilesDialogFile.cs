/*
 * Wraps one ESI file's id, path and file name for the dialog tree. Its Devices collection starts
 * empty and is filled afterwards by EditEsiFilesDialogVendor.
 */
using EcCore;
using EcEniEngine;
using EcResources;
using EcResources.Logger;
using System.Collections.ObjectModel;

namespace EcViewModel.DialogsVM
{
    public class EditEsiFilesDialogFile
    {
        #region Constructor.

         public EditEsiFilesDialogFile(EcEsiManager.EsiFile esiFile)
        {
            // Returning here skips every assignment below, including the one that creates Devices,
            // which then stays null.
            if(InternalError.AssertArgument(esiFile != null , "EditEsiFilesDialogFile: esiFile is null!")) return;

            FileId = esiFile.Id;
            Path = esiFile.Path;
            FileName = esiFile.FileName;
            Devices = new ObservableCollection<EditEsiFilesDialogDevice>();
        }

        #endregion
       
        #region Properties.

        public int FileId { get; set; }

        public string Path { get; set; }

        public string FileName { get; set; }

        public ObservableCollection<EditEsiFilesDialogDevice> Devices { get; set; }

        #endregion

    }
}
