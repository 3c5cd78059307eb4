// Stand-in for the engine (EcResources.Logger): not the real engine.
// Appends the entries LogManager passes on to a text file, one line each. When the file would pass the
// size it is given, it is renamed to <name>.old<ext> (replacing an older one) and a new file is started.
using System;
using System.IO;
using System.Text;

namespace EcResources.Logger
{
    /// <summary>
    /// Log receiver that writes to a file.
    /// </summary>
    public class FileLogger : ILogger
    {
        #region M_Variables
        private readonly object _LOCK = new object();
        private readonly string _FILE_NAME;
        private readonly long _MAX_SIZE;
        private StreamWriter n_writer;
        private bool n_closed;
        #endregion

        #region Constructor
        /// <summary>
        /// Opens the log file.
        /// </summary>
        /// <param name="fileName">Log file; its folder is created when missing. When the file cannot be
        /// opened, the logger tries again with each entry.</param>
        /// <param name="append">true: keep what the file holds and write after it; false: start it empty.</param>
        /// <param name="maxSize">Size in bytes at which the file is rolled over (0 or less: never).</param>
        public FileLogger(string fileName, bool append, int maxSize)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            _FILE_NAME = Path.GetFullPath(fileName);
            _MAX_SIZE = maxSize;
            try
            {
                Open(append ? FileMode.Append : FileMode.Create);
            }
            catch (IOException)
            {
                // The log file cannot be opened now (locked, folder not writable): the program starts
                // anyway and the next entry tries again.
                n_writer = null;
            }
            catch (UnauthorizedAccessException)
            {
                n_writer = null;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Appends one line for the entry and flushes it, rolling the file over first when the line
        /// would take it past the size limit. Entries after Close are dropped.
        /// </summary>
        public void Write(LogEntry entry)
        {
            if (entry == null)
            {
                return;
            }
            string line = entry.ToString() + Environment.NewLine;
            lock (_LOCK)
            {
                if (n_closed)
                {
                    return;
                }
                try
                {
                    if (n_writer == null)
                    {
                        Open(FileMode.Append);
                    }
                    long size = n_writer.BaseStream.Length;
                    if (_MAX_SIZE > 0 && size > 0 && size + n_writer.Encoding.GetByteCount(line) > _MAX_SIZE)
                    {
                        RollOver();
                    }
                    n_writer.Write(line);
                    n_writer.Flush();
                }
                catch (IOException)
                {
                    // A log line that cannot be written (disk full, file locked) must not stop the
                    // program; the writer is reopened on the next entry.
                    CloseWriter();
                }
                catch (UnauthorizedAccessException)
                {
                    CloseWriter();
                }
            }
        }

        /// <summary>
        /// Closes the file; later entries are dropped.
        /// </summary>
        public void Close()
        {
            lock (_LOCK)
            {
                n_closed = true;
                CloseWriter();
            }
        }
        #endregion

        #region Private Methods
        private void Open(FileMode mode)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_FILE_NAME));
            // Others may read the file while it is written (the "log file" button opens it).
            FileStream stream = new FileStream(_FILE_NAME, mode, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            n_writer = new StreamWriter(stream, new UTF8Encoding(false));
        }

        /// <summary>
        /// Renames the file to &lt;name&gt;.old&lt;ext&gt; and starts a new one; when the file cannot be
        /// renamed (opened elsewhere without sharing), writing goes on in it.
        /// </summary>
        private void RollOver()
        {
            CloseWriter();
            string oldName = Path.Combine(Path.GetDirectoryName(_FILE_NAME),
                Path.GetFileNameWithoutExtension(_FILE_NAME) + ".old" + Path.GetExtension(_FILE_NAME));
            try
            {
                if (File.Exists(oldName))
                {
                    File.Delete(oldName);
                }
                File.Move(_FILE_NAME, oldName);
            }
            catch (IOException)
            {
                Open(FileMode.Append);
                return;
            }
            catch (UnauthorizedAccessException)
            {
                Open(FileMode.Append);
                return;
            }
            Open(FileMode.Create);
        }

        private void CloseWriter()
        {
            if (n_writer != null)
            {
                try
                {
                    n_writer.Dispose();
                }
                catch (IOException)
                {
                    // The buffered rest is lost; nothing else to do.
                }
                n_writer = null;
            }
        }
        #endregion
    }
}
