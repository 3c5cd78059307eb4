// Stand-in for the engine (EcCore, package P4 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public class EcSlaveSoe
    {
        public class InitCmd
        {
        }
    }
}
