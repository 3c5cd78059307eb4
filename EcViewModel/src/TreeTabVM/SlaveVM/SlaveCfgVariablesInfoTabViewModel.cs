/*
 * The process variables of a master, a slave or an MDP slot in both modes: the variable list with
 * its PDO editing in configuration mode and the cyclic values in diagnosis mode
 * (VariablesPdoListViewModel, the node's "Variables"). The main view model makes one instance for
 * the master's process image and others for slaves and slots; the master's is captioned as the
 * process image.
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// Variables tab of a master (process image), a slave or an MDP slot.
    /// </summary>
    public class SlaveCfgVariablesInfoTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language ids of the caption, in the block of the process-variable texts 2242-2261:
        /// the variables of a slave or slot, and the process image of a master.
        /// </summary>
        private const int _CAPTION_ID = 2200;
        private const int _CAPTION_ID_PROCESS_IMAGE = 2201;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        /// <param name="isMasterProcessImage">True for the master's process image.</param>
        public SlaveCfgVariablesInfoTabViewModel(MainDialogViewModel mvm, bool isMasterProcessImage)
            : base(mvm, isMasterProcessImage ? _CAPTION_ID_PROCESS_IMAGE : _CAPTION_ID)
        {
            IsMasterProcessImage = isMasterProcessImage;
        }

        /// <summary>
        /// True for the tab of the master's process image (all variables of all slaves).
        /// </summary>
        public bool IsMasterProcessImage { get; private set; }

        /// <summary>
        /// The variables of the selected node.
        /// </summary>
        public VariablesPdoListViewModel Variables
        {
            get
            {
                return ItemViewModel as VariablesPdoListViewModel;
            }
        }
    }
}
