// Stand-in for the engine (EcResources.Logger): not the real engine.
// Keeps the entries LogManager passes on in memory (the newest 10000) for the message window, which asks
// WasChanged before it reads them again.
using System.Collections.Generic;

namespace EcResources.Logger
{
    /// <summary>
    /// Log receiver that keeps entries in memory.
    /// </summary>
    public class MemoryLogger : ILogger
    {
        #region Constants
        /// <summary>Entries kept; the oldest go first.</summary>
        private const int _MAX_ENTRIES = 10000;
        #endregion

        #region M_Variables
        private readonly object _LOCK = new object();
        private readonly Queue<LogEntry> _ENTRIES = new Queue<LogEntry>();
        private bool n_changed;
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds an entry (called by LogManager, from any thread).
        /// </summary>
        public void Write(LogEntry entry)
        {
            if (entry == null)
            {
                return;
            }
            lock (_LOCK)
            {
                _ENTRIES.Enqueue(entry);
                while (_ENTRIES.Count > _MAX_ENTRIES)
                {
                    _ENTRIES.Dequeue();
                }
                n_changed = true;
            }
        }

        /// <summary>
        /// Returns the kept entries, oldest first, as a copy.
        /// </summary>
        public LogEntry[] GetEntries()
        {
            lock (_LOCK)
            {
                return _ENTRIES.ToArray();
            }
        }

        /// <summary>
        /// Tells whether entries were added or cleared since the last call, and resets that mark.
        /// </summary>
        public bool WasChanged()
        {
            lock (_LOCK)
            {
                bool changed = n_changed;
                n_changed = false;
                return changed;
            }
        }

        /// <summary>
        /// Drops all entries; the next WasChanged answers true.
        /// </summary>
        public void Clear()
        {
            lock (_LOCK)
            {
                _ENTRIES.Clear();
                n_changed = true;
            }
        }
        #endregion
    }
}
