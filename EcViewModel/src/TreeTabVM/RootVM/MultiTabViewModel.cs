/*
 * A tab page made of two pages the user switches between (the EEPROM and the CoE tabs in diagnosis
 * mode). Everything it does is WorkspaceViewModel's two-sub-workspace form: caption from the
 * language id, left page active first, toggle command, activation of the active page only.
 */
using System.Collections.Generic;

namespace EcViewModel.TreeTabVM.RootVM
{
    /// <summary>
    /// Tab page holding two sub-pages.
    /// </summary>
    public class MultiTabViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        /// <param name="langId">Language id of the caption.</param>
        /// <param name="subWorkspaces">The two pages, left one first.</param>
        public MultiTabViewModel(MainDialogViewModel mvm, int langId, List<WorkspaceViewModel> subWorkspaces)
            : base(mvm, langId, subWorkspaces)
        {
        }
    }
}
