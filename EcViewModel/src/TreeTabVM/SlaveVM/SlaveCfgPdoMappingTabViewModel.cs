/*
 * Tab of a slave in configuration mode: its PDO assignment and mapping (CfgPdoViewModel, "Pdos").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// PDO mapping tab of a slave.
    /// </summary>
    public class SlaveCfgPdoMappingTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of CfgPdoViewModel's text 2910.
        /// </summary>
        private const int _CAPTION_ID = 2900;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveCfgPdoMappingTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The PDO assignment and mapping of the selected slave.
        /// </summary>
        public CfgPdoViewModel Pdos
        {
            get
            {
                return ItemViewModel as CfgPdoViewModel;
            }
        }
    }
}
