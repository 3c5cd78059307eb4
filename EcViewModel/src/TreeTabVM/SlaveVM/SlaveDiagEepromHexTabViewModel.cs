/*
 * Right page of the EEPROM multi-tab (3802) in expert diagnosis mode: the EEPROM as a hex dump with
 * read, write and file commands (DiagSlaveEepromHexViewModel, "EepromHex").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// EEPROM hex tab of a slave.
    /// </summary>
    public class SlaveDiagEepromHexTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of DiagSlaveEepromHexViewModel's texts 3824-3841, which holds the multi-tab's 3802.
        /// </summary>
        private const int _CAPTION_ID = 3800;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveDiagEepromHexTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The slave's "EepromHex" view model (FindViewByTabViewModel maps this tab to nothing).
        /// </summary>
        public override ViewModelBase ItemViewModel
        {
            get
            {
                return GetNodeViewModel("EepromHex");
            }
        }

        /// <summary>
        /// The EEPROM hex dump of the selected slave.
        /// </summary>
        public DiagSlaveEepromHexViewModel EepromHex
        {
            get
            {
                return ItemViewModel as DiagSlaveEepromHexViewModel;
            }
        }
    }
}
