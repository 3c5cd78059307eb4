/*
 * Left page of the EEPROM multi-tab (3802) in expert diagnosis mode: the EEPROM content as
 * categories and values (DiagSlaveEepromViewModel, "Eeprom").
 */
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// EEPROM tab of a slave.
    /// </summary>
    public class SlaveDiagEepromTabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of DiagSlaveEepromViewModel's texts 3412-3433.
        /// </summary>
        private const int _CAPTION_ID = 3400;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveDiagEepromTabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The EEPROM of the selected slave.
        /// </summary>
        public DiagSlaveEepromViewModel Eeprom
        {
            get
            {
                return ItemViewModel as DiagSlaveEepromViewModel;
            }
        }
    }
}
