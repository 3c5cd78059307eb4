// Stand-in for the engine (EcResources.Logger): not the real engine.
// What LogManager passes entries to: MemoryLogger and FileLogger both register through it.
namespace EcResources.Logger
{
    /// <summary>
    /// A receiver of log entries.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Takes one entry; called by LogManager for every entry at or above its level.
        /// </summary>
        void Write(LogEntry entry);
    }
}
