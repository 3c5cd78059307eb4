// Stand-in for the engine (EcEniEngine, package P5 of shared/gaps/engine.md): not the real engine.
namespace EcEniEngine
{
    public abstract class EcEsiManagerEsiReferenceHandler
    {
    }
}
