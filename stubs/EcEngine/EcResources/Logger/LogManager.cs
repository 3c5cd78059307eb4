// Stand-in for the engine (EcResources.Logger): not the real engine.
// Dispatches log entries by level to the receivers registered with it (MemoryLogger, FileLogger). Entries
// named by a LogMsg id take their text from EcLanguageManager. The most recently created LogManager is
// GlobalLogger, the one that code without a LogManager of its own (and InternalError) writes to.
using System;
using System.Collections.Generic;
using System.Linq;

using EcResources.Language;

using Level = EcResources.Logger.LogLevel;

namespace EcResources.Logger
{
    /// <summary>
    /// Passes log entries at or above the level set to the registered receivers.
    /// </summary>
    public class LogManager
    {
        #region M_Variables
        private static volatile LogManager n_globalLogger;

        private readonly object _LOCK = new object();
        private readonly List<ILogger> _LOGGERS = new List<ILogger>();
        private readonly LogLevels _LOG_LEVELS = new LogLevels();
        private volatile Level n_level = Level.Info;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a log manager at level Info with no receivers; it becomes GlobalLogger.
        /// </summary>
        public LogManager()
        {
            n_globalLogger = this;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The most recently created LogManager (one without receivers when none was created yet).
        /// </summary>
        public static LogManager GlobalLogger
        {
            get
            {
                return n_globalLogger ?? new LogManager();
            }
        }

        /// <summary>
        /// The level values by name, as callers write them through an instance (Logger.LogLevel.ERROR).
        /// </summary>
        public LogLevels LogLevel
        {
            get { return _LOG_LEVELS; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the level: entries below it are dropped (IMPORTANT ones never are).
        /// </summary>
        public void SetLogLevel(Level level)
        {
            n_level = level;
        }

        /// <summary>
        /// Adds a receiver; one already registered is not added twice.
        /// </summary>
        public void RegisterLogger(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            lock (_LOCK)
            {
                if (!_LOGGERS.Contains(logger))
                {
                    _LOGGERS.Add(logger);
                }
            }
        }

        public void UnregisterLogger(ILogger logger)
        {
            lock (_LOCK)
            {
                _LOGGERS.Remove(logger);
            }
        }

        /// <summary>
        /// Logs a text at a level.
        /// </summary>
        public void LogMsg(Level level, string msg)
        {
            Dispatch(level, msg);
        }

        /// <summary>
        /// Logs the language text of a message id, filled with the arguments, at the level of the id.
        /// </summary>
        public void LogMsg(LogMsg msg, params object[] args)
        {
            Dispatch(GetLevel(msg), ComposeText(msg, args));
        }

        public void LogDebug(string msg)
        {
            Dispatch(Level.DEBUG, msg);
        }

        public void LogError(string msg)
        {
            Dispatch(Level.Error, msg);
        }

        /// <summary>
        /// Logs an exception at level Error under a message id; the first line holds the text, the
        /// following ones the exception.
        /// </summary>
        public void LogException(Exception exception, LogMsg msg, string text)
        {
            Dispatch(Level.Error, ComposeText(msg, new object[] { text }) + FormatException(exception));
        }

        /// <summary>
        /// Logs an exception at a level; the first line holds the text, the following ones the exception.
        /// </summary>
        public void LogException(Level level, string text, Exception exception)
        {
            Dispatch(level, text + FormatException(exception));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The level an entry of a message id gets: MSG4003 and MSG4004 (loaded, saved) and the
        /// "ENI generated" notice are Info, the emergency message is Alarm, the other MSG ids and the
        /// failures are Error, everything else (menu and label ids) Info.
        /// </summary>
        private static Level GetLevel(LogMsg msg)
        {
            switch (msg)
            {
                case Logger.LogMsg.MSG4003_CONFIG_LOADED:
                case Logger.LogMsg.MSG4004_CONFIG_SAVED:
                case Logger.LogMsg.EEniGenerated:
                    return Level.Info;
                case Logger.LogMsg.EC_SLAVE_EEP_EMERGENCY:
                    return Level.Alarm;
                case Logger.LogMsg.Internal:
                case Logger.LogMsg.EEniFileAccessFailed:
                case Logger.LogMsg.EEniGenerationFailed:
                case Logger.LogMsg.EC_IO_READ_FAILED:
                case Logger.LogMsg.EC_IO_WRITE_FAILED:
                case Logger.LogMsg.EC_SEG_DC_MODE_NOT_FOUND_IN_ENI:
                case Logger.LogMsg.EC_UI_IMAGE_BUFFER_SIZE_MISMATCH:
                case Logger.LogMsg.EC_RESOURCEMANAGER_NO_FREESLOT_FOUND:
                    return Level.Error;
                default:
                    int id = (int)msg;
                    return (id >= 4000 && id < 5000) ? Level.Error : Level.Info;
            }
        }

        private void Dispatch(Level level, string msg)
        {
            if (level < n_level && level != Level.IMPORTANT)
            {
                return;
            }
            LogEntry entry = new LogEntry(level, msg);
            ILogger[] loggers;
            lock (_LOCK)
            {
                loggers = _LOGGERS.ToArray();
            }
            foreach (ILogger logger in loggers)
            {
                logger.Write(entry);
            }
        }

        /// <summary>
        /// The language text of the id, formatted with the arguments when it has placeholders, else
        /// followed by them (a text without placeholders would lose them).
        /// </summary>
        private static string ComposeText(LogMsg msg, object[] args)
        {
            string text = EcLanguageManager.Instance[(int)msg].Text;
            if (args == null || args.Length == 0)
            {
                return text;
            }
            if (text.Contains("{0"))
            {
                try
                {
                    return String.Format(text, args);
                }
                catch (FormatException)
                {
                    // More placeholders than arguments: fall back to listing them.
                }
            }
            return text + " " + String.Join(", ", args.Select(arg => arg == null ? String.Empty : arg.ToString()));
        }

        private static string FormatException(Exception exception)
        {
            if (exception == null)
            {
                return String.Empty;
            }
            return ": " + exception.Message + Environment.NewLine + exception;
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// The level values by name, reached through LogManager.LogLevel.
        /// </summary>
        public sealed class LogLevels
        {
            public Level ERROR
            {
                get { return Level.Error; }
            }
        }
        #endregion
    }
}
