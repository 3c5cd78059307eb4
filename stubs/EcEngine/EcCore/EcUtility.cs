// Stand-in for the engine (EcCore): not the real engine.
// Converts between encoded image bytes (PNG, BMP, ... as in ESI and EMI files) and WPF images.
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace EcCore
{
    /// <summary>
    /// Image conversions.
    /// </summary>
    public class EcUtility
    {
        #region Public Methods
        /// <summary>
        /// Decodes image bytes. The image keeps its StreamSource, positioned at the start, so callers can
        /// read the bytes back from it.
        /// </summary>
        /// <returns>The frozen image, or null for null, empty or undecodable bytes.</returns>
        public static BitmapImage ArrayToImage(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0)
            {
                return null;
            }
            MemoryStream stream = new MemoryStream(imageData, false);
            BitmapImage image = new BitmapImage();
            try
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            catch (NotSupportedException)
            {
                // No decoder for these bytes: the caller shows no picture.
                return null;
            }
            catch (FileFormatException)
            {
                return null;
            }
            stream.Position = 0;
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Encodes an image as PNG bytes.
        /// </summary>
        /// <returns>The bytes, or null for null or for an image that was never given a source.</returns>
        public static byte[] ArrayFromImage(BitmapImage image)
        {
            if (image == null || (image.StreamSource == null && image.UriSource == null))
            {
                return null;
            }
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }
        #endregion
    }
}
