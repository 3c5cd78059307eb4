// Stand-in for the engine (EcCore, package P5 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public class EcEsiToCGenerator
    {
    }
}
