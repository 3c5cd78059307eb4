/*
 * Tab of a slave with Ethernet over EtherCAT in configuration mode. The EoE settings of a slave
 * are its EoE init commands (EcSlave.EoeData.InitCmds, e.g. the IP parameters sent at the
 * transition to Pre-Op), and the item view model that holds them is the slave's init command list
 * (InitCmdsViewModel, "InitCmds"), which FindViewByTabViewModel maps this tab to. The tab shows the
 * EoE entries of that list; the init commands tab of expert mode shows all protocols.
 */
using System.Collections.Generic;
using System.Linq;

using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    /// <summary>
    /// EoE tab of a slave.
    /// </summary>
    public class SlaveCfgEoETabViewModel : TreeTabViewModelBase
    {
        /// <summary>
        /// Language id of the caption: block of the EoE texts 952/953 (EoE endpoint).
        /// </summary>
        private const int _CAPTION_ID = 950;

        /// <summary>
        /// Creates the tab.
        /// </summary>
        /// <param name="mvm">The main view model.</param>
        public SlaveCfgEoETabViewModel(MainDialogViewModel mvm)
            : base(mvm, _CAPTION_ID)
        {
        }

        /// <summary>
        /// The init commands of the selected slave.
        /// </summary>
        public InitCmdsViewModel InitCmds
        {
            get
            {
                return ItemViewModel as InitCmdsViewModel;
            }
        }

        /// <summary>
        /// The EoE init commands of the selected slave, in the order of the init command list.
        /// </summary>
        public IEnumerable<InitCmdsViewModelEoeItem> EoeInitCmds
        {
            get
            {
                InitCmdsViewModel initCmds = InitCmds;
                if (initCmds == null || initCmds.Items == null)
                {
                    return Enumerable.Empty<InitCmdsViewModelEoeItem>();
                }
                return initCmds.Items.OfType<InitCmdsViewModelEoeItem>().ToList();
            }
        }
    }
}
