// Stand-in for the engine (EcResources.Logger): not the real engine.
// One log entry: time, level and message, as kept by MemoryLogger and written by FileLogger.
using System;
using System.Globalization;

namespace EcResources.Logger
{
    /// <summary>
    /// One entry of the log.
    /// </summary>
    public class LogEntry
    {
        #region Constructor
        public LogEntry(LogLevel logLevel, string msg)
            : this(DateTime.Now, logLevel, msg)
        {
        }

        public LogEntry(DateTime time, LogLevel logLevel, string msg)
        {
            Time = time;
            LogLevel = logLevel;
            Msg = msg ?? String.Empty;
        }
        #endregion

        #region Public Properties
        /// <summary>Local time the entry was made.</summary>
        public DateTime Time { get; private set; }

        public LogLevel LogLevel { get; private set; }

        /// <summary>Display name of the level (the upper-case aliases share the name of their value).</summary>
        public string LogLevelName
        {
            get { return GetLevelName(LogLevel); }
        }

        public string Msg { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the display name of a level.
        /// </summary>
        private static string GetLevelName(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.DEBUG:
                    return "Debug";
                case LogLevel.Info:
                    return "Info";
                case LogLevel.Warn:
                    return "Warning";
                case LogLevel.Error:
                    return "Error";
                case LogLevel.Alarm:
                    return "Alarm";
                case LogLevel.EFatal:
                    return "Fatal";
                case LogLevel.IMPORTANT:
                    return "Important";
                default:
                    return ((int)logLevel).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// One line: date and time, level, message (the message window copies entries this way, and
        /// FileLogger writes them so).
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1,-9} {2}", Time, LogLevelName, Msg);
        }
        #endregion
    }
}
