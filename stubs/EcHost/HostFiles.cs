// Stand-in for the host program (stubs/EcHost): not the real host. The host's own files, in
// <LocalApplicationData>/EcView (ECVIEW_DATA_DIR does not move them): the install date, written once at the first
// start and never rewritten (the trial check of the program counts from it), and the list of recent files.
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
        /// <summary>The file that holds the install date (yyyy-MM-dd).</summary>
        public static string InstallDateFile
        {
            get { return Path.Combine(Folder, "EcHost.InstallDate.txt"); }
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
        /// The install date: today at the first start (then recorded), else the recorded date.
        /// </summary>
        /// <returns>false when the date can be neither read nor recorded.</returns>
        public static bool TryGetInstallDate(out DateTime installDate)
        {
            installDate = DateTime.Today;
            try
            {
                if (!File.Exists(InstallDateFile))
                {
                    Directory.CreateDirectory(Folder);
                    using (StreamWriter writer = new StreamWriter(new FileStream(InstallDateFile, FileMode.CreateNew, FileAccess.Write)))
                    {
                        writer.Write(installDate.ToString(_DATE_FORMAT, CultureInfo.InvariantCulture));
                    }
                    return true;
                }
                return DateTime.TryParseExact(File.ReadAllText(InstallDateFile).Trim(), _DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate);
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
