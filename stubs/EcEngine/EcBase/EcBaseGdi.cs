// Stand-in for the engine (EcBase): not the real engine.
// The image encoder the engine uses for device pictures: the program installs its own (EcViewModel.EcGdi,
// which makes the ESI background colours transparent and writes PNG) as Current.
namespace EcBase
{
    /// <summary>
    /// Image encoding hook of the engine.
    /// </summary>
    public class EcBaseGdi
    {
        #region Public Properties
        /// <summary>The encoder in use; null until the program sets one.</summary>
        public static EcBaseGdi Current { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Encodes a device picture for display; the base class keeps the bytes as they are.
        /// </summary>
        public virtual byte[] EncodeImage(byte[] imageData)
        {
            return imageData;
        }
        #endregion
    }
}
