// Stand-in for the engine (EcResources.Logger, package P1 of shared/gaps/engine.md): not the real engine.
namespace EcResources.Logger
{
    public class LogEntry
    {
    }
}
