/*
 * Holds the application-wide icons, image bytes and feature switches that view models read
 * statically. All images are loaded from the resource helper when the type is first touched. Each
 * goes through one of two loaders that log and swallow failures, so a missing resource yields an
 * empty image or a null byte array instead of stopping type initialization. The static constructor
 * then sets the switch defaults and the export-format list; field initializers run before it, in
 * textual order. A single instance is also available lazily through Instance, though every member
 * shown is static.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

using EcBase;
using EcCore;
using EcResources;


namespace EcViewModel
{
    public class ViewModelSettings
    {
		/// <summary>
		/// Created on first read of Instance and kept for the life of the process; nothing else
		/// assigns it.
		/// </summary>
		private static ViewModelSettings n_instance;




        /// <summary>
        /// Several icons below reuse the same resource file. For example, led_red.png backs both
        /// the Init-state icon and the warning status icon, so each field holds its own BitmapImage
        /// of that picture.
        /// </summary>
        public static readonly BitmapImage CONFIG_DEVICE_ICON         = CreateIconFromResources("ecat.png"   );
        public static readonly BitmapImage DIAG_DEVICE_INIT_ICON      = CreateIconFromResources("led_red.png"   );
        public static readonly BitmapImage DIAG_DEVICE_PRE_OP_ICON    = CreateIconFromResources("led_blue.png"  );
        public static readonly BitmapImage DIAG_DEVICE_SAFE_OP_ICON   = CreateIconFromResources("led_orange.png");
        public static readonly BitmapImage DIAG_DEVICE_OP_ICON        = CreateIconFromResources("led_green.png" );

        public static readonly BitmapImage STATUS_ICON_CONFIG         = CreateIconFromResources("led_gray.png"  );
        public static readonly BitmapImage STATUS_ICON_DIAG_OK        = CreateIconFromResources("led_green.png" );
        public static readonly BitmapImage STATUS_ICON_DIAG_WARN      = CreateIconFromResources("led_red.png"   );

        public static readonly BitmapImage BUG_ICON            = CreateIconFromResources("bug.png"        );
        public static readonly BitmapImage INFO_ICON           = CreateIconFromResources("info.png"       );
        public static readonly BitmapImage WARN_ICON           = CreateIconFromResources("warn.png"       );
        public static readonly BitmapImage ERROR_ICON          = CreateIconFromResources("error.png"      );

		public static readonly BitmapImage GROUP_HEAD          = CreateIconFromResources("hcfirst.png"     );
		public static readonly BitmapImage GROUP_BODY          = CreateIconFromResources("hcbody.png"      );
		public static readonly BitmapImage GROUP_SINGLE        = CreateIconFromResources("hcfirstlast.png" );

        /// <summary>
        /// Loaded through the icon loader first, so a missing resource becomes an empty BitmapImage
        /// before it is converted to bytes.
        /// </summary>
        public static readonly byte[] ALL_VENDORS_ICON = EcUtility.ArrayFromImage(CreateIconFromResources("globe.png" ));

        /// <summary>
        /// Raw encoded bytes of the same pictures as the icons above; each is null when its
        /// resource cannot be read.
        /// </summary>
        public static readonly byte[] CONFIG_DEVICE_INIT_IMAGE_DATA   = CreateImageDataFromResources("ecat.png"      );
        public static readonly byte[] DIAG_DEVICE_INIT_IMAGE_DATA     = CreateImageDataFromResources("led_red.png"   );
        public static readonly byte[] DIAG_DEVICE_PRE_OP_IMAGE_DATA   = CreateImageDataFromResources("led_blue.png"  );
        public static readonly byte[] DIAG_DEVICE_SAFE_OP_IMAGE_DATA  = CreateImageDataFromResources("led_orange.png");
        public static readonly byte[] DIAG_DEVICE_OP_IMAGE_DATA       = CreateImageDataFromResources("led_green.png" );




		public static bool UseWelcomePage            { get; set; }
		public static bool UseTopologyView           { get; set; }
		public static bool UseEcLyserMode            { get; set; }
		public static bool UseWutMode                { get; set; }
		public static bool MoveSubsequentModules     { get; set; }
		/// <summary>
		/// Left null unless set elsewhere. The file dialog wrappers use it in place of the dialog's
		/// own InitialDirectory only when it is non-null.
		/// </summary>
		public static string WorkingDirectory        { get; set; }
		/// <summary>
		/// Only the setter is private; callers can still add to the list itself.
		/// </summary>
		public static List<IVariableExportFormat> VariableExportFormats { get; private set; }

		public static ViewModelSettings Instance
		{
			get
			{
				return n_instance ?? (n_instance = new ViewModelSettings());
			}
		}





        /// <summary>
        /// UseWutMode and WorkingDirectory are not assigned here, so they keep their defaults,
        /// false and null.
        /// </summary>
        static ViewModelSettings()
        {
            UseWelcomePage = false;
            UseTopologyView = false;
            UseEcLyserMode = false;
            MoveSubsequentModules = true;

            VariableExportFormats = new List<IVariableExportFormat>()
            {
                new DialogsVM.ExportVariablesDialogViewModel.VariableExportFormatCsv(),
            };
        }

		/// <summary>
		/// Private, so Instance is the only way to obtain an object.
		/// </summary>
		private ViewModelSettings()
        {
        }
		
		
		
		
		
		
		
		
		/// <summary>
		/// Any exception from the resource lookup is logged at debug level and replaced by an empty
		/// BitmapImage, so callers never receive null.
		/// </summary>
		public static BitmapImage CreateIconFromResources(string imgName)
        {
            try
            {
                return EcResourcesHelper.GetBitmapImage(imgName);
            }
            catch (Exception)
            {
                Logger.LogManager.GlobalLogger.LogDebug(String.Format(@"Can't load icon from '{0}'", imgName));
            }

            return new BitmapImage();
        }

        /// <summary>
        /// Reads the whole StreamSource of the loaded image into a byte array. Any failure,
        /// including a null StreamSource, is logged and null is returned.
        /// </summary>
        public static byte[] CreateImageDataFromResources(string imgName)
        {
            byte[] imageData = null;

            try
            {
                BitmapImage image = EcResourcesHelper.GetBitmapImage(imgName);

                // Disposing the reader also closes the image's StreamSource.
                using (BinaryReader br = new BinaryReader(image.StreamSource))
                {
                    // The stream length is cast to int, and ReadBytes starts at the stream's
                    // current position.
                    imageData = br.ReadBytes((int)image.StreamSource.Length);
                }

                return imageData;
            }
            catch (Exception)
            {
                Logger.LogManager.GlobalLogger.LogDebug(String.Format(@"アイコンのバイナリデータ作成に失敗しました。 '{0}'", imgName));
            }

            return imageData;
        }
    }
}
