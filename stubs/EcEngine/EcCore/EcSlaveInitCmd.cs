// Stand-in for the engine (EcCore): not the real engine.
// Transitions of the EtherCAT state machine that init commands run in.
namespace EcCore
{
    public class EcSlaveInitCmd
    {
        public enum ETransition
        {
            EIToP,
            ENotApplicable,
            EOToS,
            EPToS,
            ESToO,
            ESToP,
        }
    }
}
