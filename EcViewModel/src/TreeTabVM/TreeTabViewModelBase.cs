/*
 * Common part of the tab pages that show a node of the project tree. The main view model creates
 * one instance of each tab at start and shows the ones that fit the selected node and the
 * operation mode; the tab itself holds no data. Its caption is a language text, so it follows a
 * language switch (Refresh re-reads DisplayName). The view model the page shows is found through
 * MainDialogViewModel.FindViewByTabViewModel, which maps each tab to an item view model of the
 * selected master, slave or MDP slot; a tab that FindViewByTabViewModel does not map names its
 * view model itself.
 *
 * Caption ids: each tab takes the hundred-block of the language texts that its item view model
 * (or, without texts of its own, its nearest neighbour) already uses, e.g. the PDO mapping tab
 * 2900 for CfgPdoViewModel's 2910, the CoE object dictionary 3600 for CoeOdViewModel's 3676-3692
 * and for the multi-tab the main view model builds with 3600.
 */
using System.Collections.Generic;

namespace EcViewModel.TreeTabVM
{
    /// <summary>
    /// Base class of the tab pages of a tree node: caption from a language id and access to the
    /// item view model the page shows.
    /// </summary>
    public abstract class TreeTabViewModelBase : WorkspaceViewModel
    {
        #region M_Variables
        private readonly int _LANG_ID;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        /// <param name="langId">Language id of the caption.</param>
        protected TreeTabViewModelBase(MainDialogViewModel mvm, int langId)
            : base(mvm)
        {
            _LANG_ID = langId;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The caption of the tab in the current language.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return LangMan[_LANG_ID].Text;
            }
        }

        /// <summary>
        /// The view model the page shows for the selected tree node; null when nothing fitting is
        /// selected.
        /// </summary>
        public virtual ViewModelBase ItemViewModel
        {
            get
            {
                return (MainViewModel != null) ? MainViewModel.FindViewByTabViewModel(this) : null;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The item view model stored under a key by the selected slave, or else by the selected
        /// master (the keys of SlaveViewModel.ViewModels and DeviceViewModel.ViewModels).
        /// </summary>
        /// <param name="key">The key, e.g. "Advanced".</param>
        /// <returns>The view model, or null.</returns>
        protected ViewModelBase GetNodeViewModel(string key)
        {
            if (MainViewModel == null)
            {
                return null;
            }

            Dictionary<string, ViewModelBase> viewModels = null;
            if (MainViewModel.SelectedSlaveTreeNode != null)
            {
                viewModels = MainViewModel.SelectedSlaveTreeNode.ViewModels;
            }
            else if (MainViewModel.SelectedDeviceTreeNode != null)
            {
                viewModels = MainViewModel.SelectedDeviceTreeNode.ViewModels;
            }

            ViewModelBase viewModel;
            if (viewModels == null || !viewModels.TryGetValue(key, out viewModel))
            {
                return null;
            }
            return viewModel;
        }
        #endregion
    }
}
