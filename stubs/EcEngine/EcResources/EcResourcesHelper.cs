// Stand-in for the engine (EcResources): not the real engine.
// Resources of the engine by name: the theme files embedded in the stand-in (Themes/*.xaml, empty
// ResourceDictionaries), and images, for which the stand-in has no pictures: every name gets a blank
// (transparent) 16x16 PNG placeholder.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using EcCore;

namespace EcResources
{
    /// <summary>
    /// Embedded resources and images by name.
    /// </summary>
    public class EcResourcesHelper
    {
        #region Constants
        private const int _PLACEHOLDER_SIZE = 16;
        #endregion

        #region M_Variables
        private static readonly Lazy<byte[]> _PLACEHOLDER_PNG = new Lazy<byte[]>(CreatePlaceholderPng);
        #endregion

        #region Public Methods
        /// <summary>
        /// Opens the embedded resource folder/fileName (e.g. "Themes", "Main.xaml").
        /// </summary>
        /// <returns>The stream, or null when there is no such resource.</returns>
        public static Stream GetEmbeddedResourceStream(string folder, string fileName)
        {
            return typeof(EcResourcesHelper).Assembly.GetManifestResourceStream(folder + "/" + fileName);
        }

        /// <summary>
        /// Returns the image of a name (e.g. "ecat.png"): a new blank placeholder each call, whose
        /// StreamSource holds its PNG bytes from the start (the caller may read and dispose it).
        /// </summary>
        public static BitmapImage GetBitmapImage(string imageName)
        {
            if (String.IsNullOrEmpty(imageName))
            {
                throw new ArgumentNullException("imageName");
            }
            return EcUtility.ArrayToImage(_PLACEHOLDER_PNG.Value);
        }
        #endregion

        #region Private Methods
        private static byte[] CreatePlaceholderPng()
        {
            int stride = _PLACEHOLDER_SIZE * 4;
            BitmapSource blank = BitmapSource.Create(_PLACEHOLDER_SIZE, _PLACEHOLDER_SIZE, 96, 96, PixelFormats.Bgra32, null,
                new byte[stride * _PLACEHOLDER_SIZE], stride);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(blank));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }
        #endregion
    }
}
