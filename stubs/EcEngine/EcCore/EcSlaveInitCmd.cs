// Stand-in for the engine (EcCore, package P3 of shared/gaps/engine.md): not the real engine.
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
