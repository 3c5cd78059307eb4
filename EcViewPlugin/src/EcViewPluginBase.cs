/*
 * Defines the command identifiers a plugin can send to the host, and a base class that plugins
 * derive from. The class keeps one host callback object, set through SetPluginNotify, and forwards
 * string lookups, commands and notifications to it. Until that object is set, each forwarder
 * returns a fallback instead of failing. The virtual methods are empty or return defaults, so a
 * subclass overrides only the hooks it needs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EcViewPlugin
{
    public enum EcCmd
    {
        ELoadConfiguration,
        EExportEni,
        EExportProcessVariables,
        EScanBus,
        EEnableDiagMode,
        EExit,
        EHideToolBar,
        ESetEmiFeature,
        ESetGlobalEmiFeature,
        EGetEditCustomProperties,
        EUpdateDependencies,
        ELogMsg,
        EGetViewTreeVisualizer,
        ESetViewModelSettings,
        EGetDirPath
    };

    public class EcViewPluginBase
    {
        public enum EMenuType
        {
            EMain,
            EConfigDevice,
            EDiagDevice,
            EConfigSlave,
            EDiagSlave,
        };

        /// <summary>
        /// Host callback shared by the three forwarding methods below; it is null until
        /// SetPluginNotify runs, and a later call replaces it.
        /// </summary>
        IEcViewPluginChanged n_notifyObject = null;

        public void SetPluginNotify(IEcViewPluginChanged notifyObject)
        {
            n_notifyObject = notifyObject;
        }

        public string LoadString(int langId)
        {
            // Without a host, langId 42 yields the placeholder "Text(42)", so callers still
            // receive a non-null string.
            if (n_notifyObject == null)
            {
                return ("Text(" + langId + ")");
            }
            return (n_notifyObject.LoadString(langId));
        }

        public object ExecuteCmd(EcCmd cmd, object[] data)
        {
            // Returns a boxed false when no host is set; since the result is object, callers
            // cannot tell this apart from a host that also returned false.
            if (n_notifyObject == null)
            {
                return (false);
            }
            return (n_notifyObject.ExecuteCmd(cmd, data));
        }

        public void SendPluginNotification(object data, string msg)
        {
            // The notification is dropped silently when no host is set.
            if (n_notifyObject == null)
            {
                return;
            }
            n_notifyObject.SendPluginNotification(data, msg);
        }

        #region "Virtual methods derrived from EcView"

        public virtual string[] GetTabPlugins()
        {
            return null;
        }

        public virtual void SortWorkspaces(List<object> workspaces)
        {
        }

        /// <summary>
        /// The default hands back the argument unchanged.
        /// </summary>
        public virtual object FindViewByTabViewModel(object view)
        {
            return view;
        }

        public virtual void UpdateMenu(IEcViewMenuModifier modifier, EMenuType type, object menu)
        {
        }

        public virtual string GetCmdLineUsageText()
        {
            return null;
        }

        public virtual void CheckCmdLineArgs(string[] args, bool guiIsVisible)
        {
        }

        public virtual void OnStartup()
        {
        }

        public virtual void OnSaveConfiguration()
        {
        }

        public virtual void OnGuiLoaded()
        {
        }

        public virtual void EditCustomProperties(List<IEcViewEditCustomProperties> customPropertiesList)
        {
        }

        /// <summary>
        /// The default reports no error state for any list, including an empty one.
        /// </summary>
        public virtual bool CheckErrorStates(List<IEcViewEditCustomProperties> customPropertiesList)
        {
            return (false);
        }

        public virtual void UpdateEmiFiles()
        {
        }
        #endregion
    }
}
