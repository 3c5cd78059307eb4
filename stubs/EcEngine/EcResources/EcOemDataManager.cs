// Stand-in for the engine (EcResources): not the real engine.
// The OEM data of the product by key (names, window title, plugin file mask, the master's device name
// and vendor id). The stand-in's values are below; the optional file <data folder>/oem.ini, one
// "key=value" per line ('#' starts a comment line), replaces or adds values. A key without value
// answers "-", the mark the program uses for "not set".
using System;
using System.Collections.Generic;
using System.IO;

using EcCore;

namespace EcResources
{
    /// <summary>
    /// OEM data by key.
    /// </summary>
    public class EcOemDataManager
    {
        #region Constants
        private const string _FILE_NAME = "oem.ini";
        private const string _NOT_SET = "-";
        #endregion

        #region M_Variables
        private static readonly Lazy<EcOemDataManager> _INSTANCE = new Lazy<EcOemDataManager>(() => new EcOemDataManager());

        private readonly Dictionary<string, string> _VALUES = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ProductName", "EcView" },
            // {0}: the open project file, "--" when there is none.
            { "WindowTitle", "{0} - EcView" },
            // Plugin assemblies in the install folder (EcViewPlugin.dll itself is skipped by the program).
            { "PluginSearchMask", "EcViewPlugin*.dll" },
            // "-": the master keeps the name it reports itself.
            { "DeviceName", _NOT_SET },
            // 0: the master keeps the vendor id it reports itself.
            { "VendorId", "0" },
        };
        #endregion

        #region Constructor
        private EcOemDataManager()
        {
            string file = Path.Combine(EcDefaultFileIo.GetDataDir(), _FILE_NAME);
            if (!File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                int separator = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#", StringComparison.Ordinal) || separator <= 0)
                {
                    continue;
                }
                _VALUES[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The one OEM data manager (reads oem.ini on first use).
        /// </summary>
        public static EcOemDataManager Instance
        {
            get { return _INSTANCE.Value; }
        }

        /// <summary>
        /// The value of a key, "-" when it has none.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value;
                return (key != null && _VALUES.TryGetValue(key, out value)) ? value : _NOT_SET;
            }
        }
        #endregion
    }
}
