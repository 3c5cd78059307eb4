// Stand-in for the engine (EcResources): not the real engine.
// Icons by name ("name@ext", e.g. "welcome_cfg0@png"): the stand-in has no pictures, so every name gets
// the blank placeholder of EcResourcesHelper, one image per name.
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace EcResources
{
    /// <summary>
    /// Icons by name.
    /// </summary>
    public class EcIconManager
    {
        #region M_Variables
        private static readonly EcIconManager _INSTANCE = new EcIconManager();

        private readonly object _LOCK = new object();
        private readonly Dictionary<string, BitmapImage> _ICONS = new Dictionary<string, BitmapImage>();
        #endregion

        #region Constructor
        private EcIconManager()
        {
        }
        #endregion

        #region Public Properties
        public static EcIconManager Instance
        {
            get { return _INSTANCE; }
        }

        /// <summary>
        /// The icon of a name (the same frozen image for the same name).
        /// </summary>
        public BitmapImage this[string iconName]
        {
            get
            {
                lock (_LOCK)
                {
                    BitmapImage icon;
                    if (!_ICONS.TryGetValue(iconName, out icon))
                    {
                        icon = EcResourcesHelper.GetBitmapImage(iconName);
                        _ICONS.Add(iconName, icon);
                    }
                    return icon;
                }
            }
        }
        #endregion
    }
}
