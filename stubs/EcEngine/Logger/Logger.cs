// Stand-in for the engine (Logger): not the real engine.
// The program writes Logger.InternalError..., Logger.LogManager.GlobalLogger... and (Logger.LogLevel)n in
// classes that have no member named Logger, so the name must resolve from the global namespace. This
// namespace gives it: the first two derive from the EcResources.Logger classes (whose static members they
// share), and LogLevel converts an int to an EcResources.Logger.LogLevel.
namespace Logger
{
    /// <summary>
    /// EcResources.Logger.InternalError under the name the program uses.
    /// </summary>
    public class InternalError : global::EcResources.Logger.InternalError
    {
        private InternalError()
        {
        }
    }

    /// <summary>
    /// EcResources.Logger.LogManager under the name the program uses.
    /// </summary>
    public class LogManager : global::EcResources.Logger.LogManager
    {
        private LogManager()
        {
        }
    }

    /// <summary>
    /// A level made from a number (PluginManager casts the plugin's message type 0..3), usable wherever
    /// an EcResources.Logger.LogLevel is expected.
    /// </summary>
    public struct LogLevel
    {
        private readonly global::EcResources.Logger.LogLevel _VALUE;

        private LogLevel(global::EcResources.Logger.LogLevel value)
        {
            _VALUE = value;
        }

        public static explicit operator LogLevel(int value)
        {
            return new LogLevel((global::EcResources.Logger.LogLevel)value);
        }

        public static implicit operator global::EcResources.Logger.LogLevel(LogLevel level)
        {
            return level._VALUE;
        }
    }
}
