// Stand-in for the host program (stubs/EcHost): not the real host. The host's own files: the installer's record
// of the install date beside EcHost.exe (the build, the installer's stand-in, writes it once; the start only reads
// it, and the trial check of the program counts from it), and the list of recent files in
// <LocalApplicationData>/EcView (ECVIEW_DATA_DIR does not move it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EcHost
{
    /// <summary>
    /// The install date and the recent files of the host.
    /// </summary>
    internal static class HostFiles
    {
        #region Constants
        private const string _DATE_FORMAT = "yyyy-MM-dd";
        #endregion

        #region Public Properties
        /// <summary>The installer's record of the install date (yyyy-MM-dd), beside EcHost.exe.</summary>
        public static string InstallDateFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EcHost.InstallDate.txt"); }
        }

        private static string RecentFilesFile
        {
            get { return Path.Combine(Folder, "EcHost.RecentFiles.txt"); }
        }

        private static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EcView"); }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The install date as the installer recorded it.
        /// </summary>
        /// <returns>false when the record is missing, unreadable or later than today.</returns>
        public static bool TryGetInstallDate(out DateTime installDate)
        {
            installDate = DateTime.MaxValue;
            try
            {
                return DateTime.TryParseExact(File.ReadAllText(InstallDateFile).Trim(), _DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate)
                    && installDate <= DateTime.Today;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>The recent files, newest first (an empty list when there are none).</summary>
        public static List<string> LoadRecentFiles()
        {
            try
            {
                return File.Exists(RecentFilesFile) ? File.ReadAllLines(RecentFilesFile).Where(l => l.Trim().Length > 0).ToList() : new List<string>();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return new List<string>();
            }
        }

        /// <summary>Keeps the recent files for the next start (nothing is lost but the list when it fails).</summary>
        public static void SaveRecentFiles(IEnumerable<string> files)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllLines(RecentFilesFile, files ?? new string[0]);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // the list starts empty next time
            }
        }
        #endregion
    }
}
