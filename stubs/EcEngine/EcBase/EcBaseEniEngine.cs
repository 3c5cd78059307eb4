// Stand-in for the engine (EcBase, package P5 of shared/gaps/engine.md): not the real engine.
namespace EcBase
{
    public class EcBaseEniEngine
    {
    }
}
