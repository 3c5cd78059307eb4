/*
 * Provides a base WPF control for a plugin tab page, tied to its owning EcViewPluginBase through
 * Main. The ShowIn flags are false until a subclass sets them and name the modes the page applies
 * to. The tab title defaults to "<Untitled>".
 */
using System.Windows;
using System.Windows.Controls;

namespace EcViewPlugin
{
    public class EcViewPluginUserControl : UserControl
    {
        public EcViewPluginBase Main { get; set; }

        public virtual string GetTabPageName()
        {
            return ("<Untitled>");
        }

        public bool ShowInMasterMode { get; protected set; }
        public bool ShowInSlaveMode { get; protected set; }
        public bool ShowInMdpMode { get; protected set; }
        public bool ShowInConfigMode { get; protected set; }
        public bool ShowInDiagMode { get; protected set; }
        public bool ShowInUserMode { get; protected set; }
        public bool ShowInExpertMode { get; protected set; }

        public virtual void OnLoaded()
        {
        }

        /// <summary>
        /// Holds an arbitrary object; nothing in this class reads it or ties it to DataContext.
        /// </summary>
        public object PluginDataContext { get; set; }
    }
}
