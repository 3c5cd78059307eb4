// Stand-in for the engine (EcCore): not the real engine.
// An assigned MDP slot of a slave, as listed by EcSlave.MdpSlotList and sent with the MDP notifications.
namespace EcCore
{
    public class EcMdpSlotEntry
    {
        internal EcMdpSlotEntry(EcSlave slave, EcSlaveMdp.Slot slot)
        {
            Slave = slave;
            SlotNr = slot.Nr;
            SlotName = slot.Parent.GetCustomModuleNameOfSlot(slot);
        }

        public EcSlave Slave { get; private set; }

        public uint SlotNr { get; private set; }

        /// <summary>Name of the module in the slot (its custom name when set).</summary>
        public string SlotName { get; private set; }
    }
}
