/*
 * A tab page that a plug-in supplies as a user control (EcViewPluginUserControl). Everything it does
 * is WorkspaceViewModel's plug-in form: the caption is the control's GetTabPageName, and
 * PluginManager decides per node kind and mode where it shows.
 */
using EcViewPlugin;

namespace EcViewModel.TreeTabVM.RootVM
{
    /// <summary>
    /// Tab page of a plug-in.
    /// </summary>
    public class PluginTabViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        /// <param name="userControl">The plug-in's page.</param>
        public PluginTabViewModel(MainDialogViewModel mvm, EcViewPluginUserControl userControl)
            : base(mvm, userControl)
        {
        }
    }
}
