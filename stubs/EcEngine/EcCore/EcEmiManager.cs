// Stand-in for the engine (EcCore): not the real engine.
// The list of known master units: the read-only EMI files installed with the program (<install>/EMI/*.emi)
// and the user's EMI store (<data>/Emi/*.emi), which the EMI dialog rewrites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EcCore
{
    public class EcEmiManager
    {
        #region Types

        /// <summary>File operations on the user's EMI store.</summary>
        public class EmiIoManager
        {
            internal EmiIoManager()
            {
            }

            /// <summary>Deletes a master-unit file of the user's store; files elsewhere are left alone.</summary>
            public bool DeleteEmi(string fileName)
            {
                if (string.IsNullOrEmpty(fileName) || !IsInStore(fileName) || !File.Exists(fileName))
                {
                    return false;
                }
                File.Delete(fileName);
                return true;
            }
        }

        #endregion

        #region Fields

        private static readonly object _LOCK = new object();
        private static EcEmiManager s_instance;

        #endregion

        #region Constructors

        private EcEmiManager()
        {
            Emis = new List<EcEmi>();
            IoManager = new EmiIoManager();
        }

        #endregion

        #region Properties

        /// <summary>The manager, loaded on first use.</summary>
        public static EcEmiManager Instance
        {
            get
            {
                lock (_LOCK)
                {
                    if (s_instance == null)
                    {
                        s_instance = new EcEmiManager();
                        s_instance.Load();
                    }
                    return s_instance;
                }
            }
        }

        public List<EcEmi> Emis { get; private set; }

        public EmiIoManager IoManager { get; private set; }

        internal static string InstalledDirectory
        {
            get { return Path.Combine(EcDefaultFileIo.GetInstallDir(), "EMI"); }
        }

        internal static string StoreDirectory
        {
            get { return Path.Combine(EcDefaultFileIo.GetDataDir(), "Emi"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the installed and the stored master-unit files again. Files that cannot be read are skipped.
        /// Without any file the list holds one master unit with the stand-in's defaults.
        /// </summary>
        public void Load()
        {
            var emis = new List<EcEmi>();
            foreach (var directory in new[] { InstalledDirectory, StoreDirectory })
            {
                if (!Directory.Exists(directory))
                {
                    continue;
                }
                foreach (var file in Directory.GetFiles(directory, "*.emi").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    try
                    {
                        var emi = new EcEmi();
                        emi.Load(file);
                        emis.Add(emi);
                    }
                    catch (Exception)
                    {
                        // not a readable EMI file: not listed
                    }
                }
            }
            if (emis.Count == 0)
            {
                emis.Add(new EcEmi { ReadOnly = true });
            }
            Emis = emis;
        }

        internal static bool IsInStore(string fileName)
        {
            try
            {
                var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
                return string.Equals(directory, Path.GetFullPath(StoreDirectory).TrimEnd(Path.DirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static string NewStoreFileName(string name)
        {
            var baseName = new string((string.IsNullOrEmpty(name) ? "Master" : name)
                .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            Directory.CreateDirectory(StoreDirectory);
            var fileName = Path.Combine(StoreDirectory, baseName + ".emi");
            for (int i = 2; File.Exists(fileName); i++)
            {
                fileName = Path.Combine(StoreDirectory, string.Format("{0}_{1}.emi", baseName, i));
            }
            return fileName;
        }

        #endregion
    }
}
