// Stand-in for the engine (EcCore, package P3 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public class EcSlave
    {
        public class SlavePort
        {
            public enum PortName
            {
                A,
                B,
                C,
                D,
                ECATVP,
                EEthernetRx,
                EPort0,
                EPort1,
                MDP,
            }

            public enum PortType
            {
                EBUS,
                Ebus,
                EtherCAT,
                Ethernet,
                MDP,
                MII,
                MailboxCoE,
                Mdp,
                None,
            }
        }
    }
}
