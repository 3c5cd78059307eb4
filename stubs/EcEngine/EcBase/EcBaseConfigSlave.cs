// Stand-in for the engine (EcBase, package P3 of shared/gaps/engine.md): not the real engine.
namespace EcBase
{
    public class EcBaseConfigSlave
    {
    }
}
