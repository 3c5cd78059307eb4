/*
 * Registers this class as the process-wide GDI helper and turns image bytes into PNG bytes in
 * which pure magenta and one further fixed RGB colour become fully transparent.
 */
using System.IO;
using System.Linq;
using EcCore;
using EcBase;

namespace EcViewModel
{
    /// <summary>
    /// part of MVVM architecture
    /// <para>one EcGdi instance per App instance</para>
    /// </summary>
    public class EcGdi : EcBaseGdi
    {
        public static void Init()
        {
            // The first call wins, and later calls keep the existing instance.
            if (EcBaseGdi.Current != null) return;

            EcBaseGdi.Current = new EcGdi();
        }

        public override byte[] EncodeImage(byte[] imageData)
        {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(new MemoryStream(imageData));

            var ms2 = new MemoryStream();

            bitmap.MakeTransparent(System.Drawing.Color.Magenta);
            bitmap.MakeTransparent(System.Drawing.Color.FromArgb(4, 2, 4));

            // The image is re-encoded as PNG because that format keeps the alpha channel that
            // MakeTransparent has just set.
            bitmap.Save(ms2, System.Drawing.Imaging.ImageFormat.Png);

            var bytes = ms2.ToArray();

            return bytes;
        }


    }
}
