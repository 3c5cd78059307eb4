// Stand-in for the engine (EcCore, package P3 of shared/gaps/engine.md): not the real engine.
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
