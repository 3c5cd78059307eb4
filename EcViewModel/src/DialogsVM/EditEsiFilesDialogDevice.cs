/*
 * Copies one device record from the ESI manager into bindable properties for the ESI file dialog's
 * tree: name, description, revision number and an optional image.
 */
using EcCore;
using EcEniEngine;
using EcResources;
using System.Windows.Media.Imaging;
using EcResources.Logger;

namespace EcViewModel.DialogsVM
{
   public class EditEsiFilesDialogDevice
   {
       #region Constructor.

       public EditEsiFilesDialogDevice(EcEsiManager.Device device)
       {
           // When AssertArgument returns true, the constructor stops here and every property keeps
           // its default value.
           if (InternalError.AssertArgument(device != null, "EditEsiFilesDialogDevice: device is null!")) return;

           // Icon stays null when the device has no image bytes, so ArrayToImage is never called
           // with empty data.
           if (device.ImageData != null && device.ImageData.Length > 0)
           {
               Icon = EcUtility.ArrayToImage(device.ImageData);
           }

           Name = device.Name;
           Description = device.Description;
           Revision = device.RevisionNo;
       }

       #endregion
       
       #region Properties.

       public BitmapImage Icon { get; set; }

       public string Name { get; set; }

       public string Description { get; set; }

       public uint Revision { get; set; }

       #endregion
   }
}
