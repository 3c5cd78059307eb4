/*
 * Tree item view model for a slave with module data, showing each slot of that data as a child
 * item. Create constructs the item and then initializes it. UpdateChildren rebuilds the children
 * from the slave's current module data, reusing existing slot view models matched by slot object
 * through GetViewModelMapping. OnDispose disposes the slot children and releases the module data.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using EcCore;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Zeigt einen MDP Slave im TreeView an
    /// </summary>
    public class MdpSlaveViewModel : SlaveViewModel
    {
        public static MdpSlaveViewModel Create(SlaveTreeNode node, TreeViewItemViewModel parent)
        {
            MdpSlaveViewModel instance = new MdpSlaveViewModel(node, parent);
            // Init runs only after the constructor has finished.
            instance.Init();

            return instance;
        }

        protected MdpSlaveViewModel(SlaveTreeNode node, TreeViewItemViewModel parent)
            : base(node, parent)
        {
        }

        protected override void OnDispose()
        {
            // The cast assumes every child is an MdpSlotViewModel; any other child type throws
            // InvalidCastException.
            foreach (TreeViewSubItemViewModel vm in Children)
            {
                ((MdpSlotViewModel)vm).Dispose();
            }

            Children.Clear();

            MdpData = null;

            base.OnDispose();
        }

        public EcSlaveMdp MdpData
        {
            get;
            protected set;
        }

        public override void UpdateChildren(Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            // The mapping must be taken before Children is cleared, otherwise no existing slot
            // view model could be reused.
            var mapSlots = GetViewModelMapping();
            Children.Clear();
            MdpData = Slave.MdpData;

            if (MdpData == null)
            {
                return;
            }

            // Slots 0 through the last used index are shown, including unused slots in between;
            // for example, last = 2 yields three children, and -1 leaves Children empty.
            int last = MdpData.GetLastUsedSlotIdx();
            if (last == -1)
            {
                return;
            }
            

            for (int i = 0; i <= last; i++)
            {
                EcSlaveMdp.Slot slotData = MdpData.Slots[i];
                MdpSlotViewModel vm = !mapSlots.ContainsKey(slotData)
                                    ? MdpSlotViewModel.Create(this, slotData)
                                    : mapSlots[slotData];                

                // Slots whose view model comes back null are skipped.
                if (vm != null)
                {
                    vm.Update();
                    Children.Add(vm);
                }
            }
        }

        public Dictionary<EcSlaveMdp.Slot, MdpSlotViewModel> GetViewModelMapping()
        {
            var mapping = new Dictionary<EcSlaveMdp.Slot, MdpSlotViewModel>();
            foreach (TreeViewSubItemViewModel vm in Children)
            {
                var vmSlot = vm as MdpSlotViewModel;
                // If two children share a slot, the first one found is kept.
                if (vmSlot != null && !mapping.ContainsKey(vmSlot.SlotVm))
                {
                    mapping.Add(vmSlot.SlotVm, vmSlot);
                }
            }

            return mapping;
        }

        public MdpSlotViewModel FindViewModel(EcSlaveMdp.Slot slot)
        {
            // The mapping is rebuilt on every call; null means no child shows this slot.
            var mapping = GetViewModelMapping();
            if (mapping.ContainsKey(slot))
            {
                return mapping[slot];
            }
            
            return null;
        }
    }
}
