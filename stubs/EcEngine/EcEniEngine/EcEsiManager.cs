// Stand-in for the engine (EcEniEngine): not the real engine.
// The ESI catalogue: the EtherCAT slave information files the user added, kept in <data>/Esi/, with a cache
// (<data>/Esi/cache.xml) of their vendors, groups and devices, and the look-ups the program makes on it.
// The catalogue is one per process; the first use creates the folder with the sample ESI file shipped
// in <install>/Samples/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using EcBase;
using EcCore;

namespace EcEniEngine
{
    /// <summary>
    /// Keeps one ESI catalogue per process, shared under a single lock: Catalogue.Current is loaded
    /// on first use from cache.xml when the cache has the same language, every file it lists still
    /// exists with the same write time, and the folder holds the same number of files; otherwise
    /// every xml file in the folder is parsed again and the cache is rewritten. While building, the
    /// first vendor with a given id and the first group with a given vendor and type are kept, and
    /// each device records its position in its file so that its XML can be found again through a
    /// per-path document cache. AddEsiWithReferences checks each new file against the devices of
    /// other files from the same vendor, copies it into the folder and rebuilds the catalogue.
    /// DeleteEsi removes the file and its devices from memory but does not rewrite the cache. The
    /// look-ups read Catalogue.Current, and FindDevice falls back to the highest revision of the
    /// product when there is no exact revision.
    /// </summary>
    public class EcEsiManager
    {
        #region Types

        /// <summary>Outcome of adding ESI files: per file, the conflicts and errors found.</summary>
        public class AddEsiResult
        {
            public enum EType
            {
                /// <summary>The file or one of its devices cannot be read (file kept when only a device is bad).</summary>
                TEsiError,
                /// <summary>A device of the same vendor and name but another product code exists in another file.</summary>
                TDeviceNameConflict,
                /// <summary>A device of the same product code but another name exists in another file (warning).</summary>
                TDeviceNameDifferent,
                /// <summary>A device of the same vendor, product code and revision exists in another file.</summary>
                TProductCodeConflict,
            }

            public class Entry
            {
                internal Entry(EType type, params string[] args)
                {
                    Type = type;
                    ArgList = new List<string>(args);
                }

                public EType Type { get; private set; }

                public List<string> ArgList { get; private set; }
            }

            public class File
            {
                internal File(string name)
                {
                    Name = name;
                    Enties = new List<Entry>();
                }

                /// <summary>Path of the file as given to AddEsiWithReferences.</summary>
                public string Name { get; private set; }

                public List<Entry> Enties { get; private set; }
            }

            internal AddEsiResult()
            {
                Files = new List<File>();
            }

            public List<File> Files { get; private set; }
        }

        public class EsiFile
        {
            public int Id { get; internal set; }

            /// <summary>Full path of the file in the catalogue folder.</summary>
            public string Path { get; internal set; }

            public string FileName { get; internal set; }

            internal DateTime Modified { get; set; }
        }

        public class Vendor
        {
            public uint Id { get; set; }

            public string Name { get; set; }

            public byte[] ImageData { get; set; }
        }

        public class DeviceGroup
        {
            /// <summary>The group's type name in the ESI file (the key devices refer to).</summary>
            public string Id { get; internal set; }

            public string Name { get; internal set; }

            public byte[] ImageData { get; internal set; }

            internal uint VendorId { get; set; }
        }

        /// <summary>A module a modular device's slots accept: product code = module ident, no revision.</summary>
        public class SubDevice
        {
            internal uint? ProductCodeValue { get; set; }

            internal uint? RevisionNoValue { get; set; }

            public uint ProductCode
            {
                get { return ProductCodeValue ?? 0; }
            }

            public uint RevisionNo
            {
                get { return RevisionNoValue ?? 0; }
            }

            public bool IsProductCodeNull()
            {
                return !ProductCodeValue.HasValue;
            }

            public bool IsRevisionNoNull()
            {
                return !RevisionNoValue.HasValue;
            }
        }

        public class Device
        {
            /// <summary>Row number of the device in the catalogue.</summary>
            public uint Id { get; internal set; }

            public uint VendorId { get; set; }

            public uint ProductCode { get; set; }

            public uint RevisionNo { get; set; }

            /// <summary>The device type (ESI &lt;Type&gt;).</summary>
            public string Name { get; internal set; }

            /// <summary>The device's long name (ESI &lt;Name&gt;).</summary>
            public string Description { get; internal set; }

            public string GroupId { get; internal set; }

            public byte[] ImageData { get; internal set; }

            /// <summary>Physics of the device's ports, one letter each (ESI Physics attribute: Y = MII, K = E-Bus).</summary>
            public string Physics { get; internal set; }

            internal bool Hidden { get; set; }

            internal int FileId { get; set; }

            internal string FilePath { get; set; }

            /// <summary>File name of the ESI file the device was read from.</summary>
            internal string FileName
            {
                get { return FilePath == null ? null : Path.GetFileName(FilePath); }
            }

            internal string VendorName { get; set; }

            internal int Position { get; set; }

            /// <summary>The ESI &lt;Device&gt; element this device was read from.</summary>
            internal XElement Xml
            {
                get
                {
                    var document = Catalogue.Document(FilePath);
                    if (document == null)
                    {
                        return null;
                    }
                    return document.Root.Child("Descriptions").Child("Devices").Children("Device").ElementAtOrDefault(Position);
                }
            }

            /// <summary>The &lt;Module&gt; elements of the device's ESI file (modular devices).</summary>
            internal IEnumerable<XElement> ModulesXml
            {
                get
                {
                    var document = Catalogue.Document(FilePath);
                    if (document == null)
                    {
                        return Enumerable.Empty<XElement>();
                    }
                    return document.Root.Child("Descriptions").Child("Modules").Children("Module").ToList();
                }
            }

            /// <summary>The modules this device's slots accept (empty for a device without slots).</summary>
            public SubDevice[] GetSubDeviceRows()
            {
                var xml = Xml;
                if (xml == null)
                {
                    return new SubDevice[0];
                }
                return xml.Child("Slots").Children("Slot").SelectMany(slot => slot.Children("ModuleIdent"))
                    .Select(ident => ident.Value.Trim())
                    .Distinct()
                    .Select(ident => new SubDevice { ProductCodeValue = EcEsiXml.ParseUInt(ident) })
                    .ToArray();
            }
        }

        #endregion

        #region Catalogue (one per process)

        internal sealed class Catalogue
        {
            private static readonly object _LOCK = new object();
            private static Catalogue s_current;
            private static readonly Dictionary<string, XDocument> _DOCUMENTS = new Dictionary<string, XDocument>(StringComparer.OrdinalIgnoreCase);

            internal readonly List<EsiFile> Files = new List<EsiFile>();
            internal readonly List<Vendor> Vendors = new List<Vendor>();
            internal readonly List<DeviceGroup> Groups = new List<DeviceGroup>();
            internal readonly List<Device> Devices = new List<Device>();
            internal string Language = "1033";

            internal static object Lock
            {
                get { return _LOCK; }
            }

            internal static string Directory
            {
                get { return Path.Combine(EcDefaultFileIo.GetDataDir(), "Esi"); }
            }

            internal static string CacheFile
            {
                get { return Path.Combine(Directory, "cache.xml"); }
            }

            /// <summary>The catalogue, loaded from its cache (or built from the files) on first use.</summary>
            internal static Catalogue Current
            {
                get
                {
                    lock (_LOCK)
                    {
                        if (s_current == null)
                        {
                            s_current = Load("1033", false, null, null);
                        }
                        return s_current;
                    }
                }
                set
                {
                    lock (_LOCK)
                    {
                        s_current = value;
                    }
                }
            }

            /// <summary>Image bytes of an ESI ImageData16x14 text; null when there is none.</summary>
            internal static byte[] Image(string hex)
            {
                var data = EcEsiXml.ParseHex(hex);
                if (data == null || data.Length == 0)
                {
                    return null;
                }
                return EcBaseGdi.Current != null ? EcBaseGdi.Current.EncodeImage(data) : data;
            }

            /// <summary>
            /// The ESI language id (LcId, e.g. "1033") of a language key: an LcId as it is, or a culture name
            /// such as "en-US"; anything else is English (1033).
            /// </summary>
            internal static string LcId(string languageKey)
            {
                if (string.IsNullOrEmpty(languageKey))
                {
                    return "1033";
                }
                int lcid;
                if (int.TryParse(languageKey, NumberStyles.Integer, CultureInfo.InvariantCulture, out lcid))
                {
                    return lcid.ToString(CultureInfo.InvariantCulture);
                }
                try
                {
                    return CultureInfo.GetCultureInfo(languageKey).LCID.ToString(CultureInfo.InvariantCulture);
                }
                catch (ArgumentException)
                {
                    return "1033";
                }
            }

            internal static XDocument Document(string path)
            {
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                lock (_LOCK)
                {
                    XDocument document;
                    if (!_DOCUMENTS.TryGetValue(path, out document))
                    {
                        try
                        {
                            document = XDocument.Load(path);
                        }
                        catch (Exception)
                        {
                            document = null;
                        }
                        _DOCUMENTS[path] = document;
                    }
                    return document;
                }
            }

            internal static void ForgetDocuments()
            {
                lock (_LOCK)
                {
                    _DOCUMENTS.Clear();
                }
            }

            /// <summary>Creates the catalogue folder with the sample ESI files when it does not exist yet.</summary>
            internal static void EnsureDirectory()
            {
                if (System.IO.Directory.Exists(Directory))
                {
                    return;
                }
                System.IO.Directory.CreateDirectory(Directory);
                var samples = Path.Combine(EcDefaultFileIo.GetInstallDir(), "Samples");
                if (!System.IO.Directory.Exists(samples))
                {
                    return;
                }
                foreach (var file in System.IO.Directory.GetFiles(samples, "*.xml"))
                {
                    if (IsEsiFile(file))
                    {
                        System.IO.File.Copy(file, Path.Combine(Directory, Path.GetFileName(file)), true);
                    }
                }
            }

            /// <summary>Reads the cache; rebuilds it from the files when forced, missing, stale or of another language.</summary>
            internal static Catalogue Load(string language, bool rebuild, EcEsiManagerEsiReferenceHandler handler, EcBaseEniEngine engine)
            {
                language = LcId(language);
                EnsureDirectory();
                if (!rebuild)
                {
                    var cached = ReadCache(language);
                    if (cached != null)
                    {
                        return cached;
                    }
                }
                var built = Build(language, handler, engine);
                built.WriteCache();
                return built;
            }

            private static IEnumerable<string> CatalogueFiles()
            {
                return System.IO.Directory.GetFiles(Directory, "*.xml")
                    .Where(f => !string.Equals(Path.GetFileName(f), "cache.xml", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
            }

            internal static Catalogue Build(string language, EcEsiManagerEsiReferenceHandler handler, EcBaseEniEngine engine)
            {
                language = LcId(language);
                ForgetDocuments();
                var catalogue = new Catalogue { Language = language };
                int fileId = 0;
                foreach (var path in CatalogueFiles())
                {
                    XDocument document;
                    try
                    {
                        document = XDocument.Load(path, LoadOptions.SetLineInfo);
                    }
                    catch (XmlException e)
                    {
                        if (handler != null)
                        {
                            handler.OnInvalidEsiFound(Path.GetFileName(path), e.LineNumber, e.LinePosition, e.Message);
                        }
                        if (engine != null)
                        {
                            engine.ReportError(EcEniEngineError.FileRead, path);
                        }
                        continue;
                    }
                    if (document.Root == null || document.Root.Name.LocalName != "EtherCATInfo")
                    {
                        if (handler != null)
                        {
                            handler.OnInvalidEsiFound(Path.GetFileName(path), 1, 1, "not an EtherCATInfo document");
                        }
                        continue;
                    }
                    var file = new EsiFile
                    {
                        Id = ++fileId,
                        Path = path,
                        FileName = Path.GetFileName(path),
                        Modified = System.IO.File.GetLastWriteTimeUtc(path),
                    };
                    catalogue.Files.Add(file);
                    catalogue.AddDocument(file, document, language, handler);
                }
                return catalogue;
            }

            private void AddDocument(EsiFile file, XDocument document, string language, EcEsiManagerEsiReferenceHandler handler)
            {
                var root = document.Root;
                var vendorXml = root.Child("Vendor");
                uint vendorId = EcEsiXml.ParseUInt(vendorXml.ChildText("Id"));
                var vendorName = vendorXml.LocalizedName("Name", language) ?? string.Format("Vendor 0x{0:X8}", vendorId);
                if (!Vendors.Any(v => v.Id == vendorId))
                {
                    Vendors.Add(new Vendor { Id = vendorId, Name = vendorName, ImageData = Image(vendorXml.ChildText("ImageData16x14")) });
                }
                var descriptions = root.Child("Descriptions");
                foreach (var groupXml in descriptions.Child("Groups").Children("Group"))
                {
                    var type = groupXml.ChildText("Type");
                    if (type == null || Groups.Any(g => g.VendorId == vendorId && g.Id == type))
                    {
                        continue;
                    }
                    Groups.Add(new DeviceGroup
                    {
                        Id = type,
                        Name = groupXml.LocalizedName("Name", language) ?? type,
                        ImageData = Image(groupXml.ChildText("ImageData16x14")),
                        VendorId = vendorId,
                    });
                }
                int position = 0;
                foreach (var deviceXml in descriptions.Child("Devices").Children("Device"))
                {
                    var device = ReadDevice(deviceXml, language);
                    device.Position = position++;
                    device.VendorId = vendorId;
                    device.VendorName = vendorName;
                    device.FileId = file.Id;
                    device.FilePath = file.Path;
                    if (device.Name == null)
                    {
                        if (handler != null)
                        {
                            handler.OnInvalidDeviceFound(file.FileName, vendorId, device.ProductCode, device.RevisionNo);
                        }
                        continue;
                    }
                    var duplicate = Devices.FirstOrDefault(d => d.VendorId == vendorId && d.ProductCode == device.ProductCode
                        && d.RevisionNo == device.RevisionNo);
                    if (duplicate != null && handler != null)
                    {
                        handler.OnDuplicateDeviceFound(Path.GetFileName(duplicate.FilePath), file.FileName, vendorId, device.ProductCode, device.RevisionNo);
                    }
                    device.Id = (uint)Devices.Count + 1;
                    Devices.Add(device);
                }
            }

            /// <summary>The identity and display data of one ESI &lt;Device&gt;; Name is null when it has no &lt;Type&gt;.</summary>
            internal static Device ReadDevice(XElement deviceXml, string language)
            {
                var type = deviceXml.Child("Type");
                return new Device
                {
                    ProductCode = EcEsiXml.ParseUInt(type.Attr("ProductCode")),
                    RevisionNo = EcEsiXml.ParseUInt(type.Attr("RevisionNo")),
                    Name = type == null ? null : type.Value.Trim(),
                    Description = deviceXml.LocalizedName("Name", language) ?? (type == null ? null : type.Value.Trim()),
                    GroupId = deviceXml.ChildText("GroupType") ?? string.Empty,
                    ImageData = Image(deviceXml.ChildText("ImageData16x14")),
                    Physics = deviceXml.Attr("Physics") ?? string.Empty,
                    Hidden = EcEsiXml.ParseBool(deviceXml.Attr("Invisible")),
                };
            }

            private static Catalogue ReadCache(string language)
            {
                try
                {
                    if (!System.IO.File.Exists(CacheFile))
                    {
                        return null;
                    }
                    var root = XDocument.Load(CacheFile).Root;
                    if (root == null || (string)root.Attribute("Language") != language)
                    {
                        return null;
                    }
                    var catalogue = new Catalogue { Language = language };
                    var files = CatalogueFiles().ToList();
                    foreach (var fileXml in root.Elements("File"))
                    {
                        var file = new EsiFile
                        {
                            Id = (int)fileXml.Attribute("Id"),
                            Path = (string)fileXml.Attribute("Path"),
                            Modified = new DateTime((long)fileXml.Attribute("Modified"), DateTimeKind.Utc),
                        };
                        file.FileName = Path.GetFileName(file.Path);
                        if (!System.IO.File.Exists(file.Path) || System.IO.File.GetLastWriteTimeUtc(file.Path) != file.Modified)
                        {
                            return null;
                        }
                        catalogue.Files.Add(file);
                        foreach (var vendorXml in fileXml.Elements("Vendor"))
                        {
                            var id = (uint)vendorXml.Attribute("Id");
                            if (!catalogue.Vendors.Any(v => v.Id == id))
                            {
                                catalogue.Vendors.Add(new Vendor { Id = id, Name = (string)vendorXml.Attribute("Name"), ImageData = Image((string)vendorXml.Attribute("Image")) });
                            }
                        }
                        foreach (var groupXml in fileXml.Elements("Group"))
                        {
                            var group = new DeviceGroup
                            {
                                Id = (string)groupXml.Attribute("Type"),
                                Name = (string)groupXml.Attribute("Name"),
                                ImageData = Image((string)groupXml.Attribute("Image")),
                                VendorId = (uint)groupXml.Attribute("VendorId"),
                            };
                            if (!catalogue.Groups.Any(g => g.VendorId == group.VendorId && g.Id == group.Id))
                            {
                                catalogue.Groups.Add(group);
                            }
                        }
                        foreach (var deviceXml in fileXml.Elements("Device"))
                        {
                            var vendorId = (uint)deviceXml.Attribute("VendorId");
                            catalogue.Devices.Add(new Device
                            {
                                Id = (uint)deviceXml.Attribute("Id"),
                                VendorId = vendorId,
                                VendorName = catalogue.Vendors.Where(v => v.Id == vendorId).Select(v => v.Name).FirstOrDefault(),
                                ProductCode = (uint)deviceXml.Attribute("ProductCode"),
                                RevisionNo = (uint)deviceXml.Attribute("RevisionNo"),
                                Name = (string)deviceXml.Attribute("Name"),
                                Description = (string)deviceXml.Attribute("Description"),
                                GroupId = (string)deviceXml.Attribute("Group"),
                                Physics = (string)deviceXml.Attribute("Physics"),
                                Hidden = (bool)deviceXml.Attribute("Hidden"),
                                ImageData = Image((string)deviceXml.Attribute("Image")),
                                Position = (int)deviceXml.Attribute("Position"),
                                FileId = file.Id,
                                FilePath = file.Path,
                            });
                        }
                    }
                    if (files.Count != catalogue.Files.Count)
                    {
                        return null;
                    }
                    return catalogue;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            internal void WriteCache()
            {
                var root = new XElement("EsiCache", new XAttribute("Language", Language));
                foreach (var file in Files)
                {
                    var fileXml = new XElement("File",
                        new XAttribute("Id", file.Id),
                        new XAttribute("Path", file.Path),
                        new XAttribute("Modified", file.Modified.Ticks));
                    var devices = Devices.Where(d => d.FileId == file.Id).ToList();
                    foreach (var vendorId in devices.Select(d => d.VendorId).Distinct())
                    {
                        var vendor = Vendors.First(v => v.Id == vendorId);
                        fileXml.Add(new XElement("Vendor", new XAttribute("Id", vendor.Id), new XAttribute("Name", vendor.Name ?? string.Empty),
                            new XAttribute("Image", EcEsiXml.ToHex(vendor.ImageData))));
                        foreach (var group in Groups.Where(g => g.VendorId == vendorId))
                        {
                            fileXml.Add(new XElement("Group", new XAttribute("Type", group.Id), new XAttribute("Name", group.Name ?? string.Empty),
                                new XAttribute("VendorId", group.VendorId), new XAttribute("Image", EcEsiXml.ToHex(group.ImageData))));
                        }
                    }
                    foreach (var device in devices)
                    {
                        fileXml.Add(new XElement("Device",
                            new XAttribute("Id", device.Id),
                            new XAttribute("VendorId", device.VendorId),
                            new XAttribute("ProductCode", device.ProductCode),
                            new XAttribute("RevisionNo", device.RevisionNo),
                            new XAttribute("Name", device.Name ?? string.Empty),
                            new XAttribute("Description", device.Description ?? string.Empty),
                            new XAttribute("Group", device.GroupId ?? string.Empty),
                            new XAttribute("Physics", device.Physics ?? string.Empty),
                            new XAttribute("Hidden", device.Hidden),
                            new XAttribute("Image", EcEsiXml.ToHex(device.ImageData)),
                            new XAttribute("Position", device.Position)));
                    }
                    root.Add(fileXml);
                }
                try
                {
                    new XDocument(root).Save(CacheFile);
                }
                catch (IOException)
                {
                    // the cache is only a speed-up: the catalogue is rebuilt from the files next time
                }
            }
        }

        #endregion

        #region Fields

        private readonly EcBaseEniEngine _ENGINE;

        #endregion

        #region Constructors

        protected EcEsiManager(EcBaseEniEngine eniEngine)
        {
            _ENGINE = eniEngine;
        }

        public static EcEsiManager Create(EcBaseEniEngine eniEngine)
        {
            return new EcEsiManager(eniEngine);
        }

        #endregion

        #region Properties

        /// <summary>All devices of the catalogue.</summary>
        public Device[] Devices
        {
            get { return Catalogue.Current.Devices.ToArray(); }
        }

        #endregion

        #region Files

        /// <summary>True when the file is an XML document whose root is EtherCATInfo.</summary>
        public static bool IsEsiFile(string fileName)
        {
            try
            {
                using (var reader = XmlReader.Create(fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    return reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "EtherCATInfo";
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The catalogue file of the same file name as the given one, or null.</summary>
        public string FindEsi(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            Catalogue.EnsureDirectory();
            var path = Path.Combine(Catalogue.Directory, Path.GetFileName(fileName));
            return System.IO.File.Exists(path) ? path : null;
        }

        /// <summary>Copies a catalogue file to the given place.</summary>
        public void ExportEsi(string esiPath, string destination)
        {
            if (string.IsNullOrEmpty(esiPath) || !System.IO.File.Exists(esiPath))
            {
                if (_ENGINE != null)
                {
                    _ENGINE.ReportError(EcEniEngineError.FileRead, esiPath);
                }
                return;
            }
            var directory = Path.GetDirectoryName(Path.GetFullPath(destination));
            if (!string.IsNullOrEmpty(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            System.IO.File.Copy(esiPath, destination, true);
        }

        /// <summary>Removes a file from the catalogue folder (files elsewhere are not touched); the cache is rebuilt by BuildCache.</summary>
        public bool DeleteEsi(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            var inCatalogue = FindEsi(path);
            if (inCatalogue == null || !string.Equals(Path.GetFullPath(inCatalogue), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            System.IO.File.Delete(inCatalogue);
            lock (Catalogue.Lock)
            {
                var catalogue = Catalogue.Current;
                var file = catalogue.Files.FirstOrDefault(f => string.Equals(f.Path, inCatalogue, StringComparison.OrdinalIgnoreCase));
                if (file != null)
                {
                    catalogue.Files.Remove(file);
                    catalogue.Devices.RemoveAll(d => d.FileId == file.Id);
                }
            }
            return true;
        }

        /// <summary>
        /// Copies ESI files into the catalogue and checks their devices against the devices of the other
        /// catalogue files. A file that cannot be read is not copied. The in-memory catalogue is rebuilt.
        /// </summary>
        public AddEsiResult AddEsiWithReferences(string[] files, string languageKey)
        {
            var result = new AddEsiResult();
            lock (Catalogue.Lock)
            {
                Catalogue.EnsureDirectory();
                var existing = Catalogue.Current;
                foreach (var fileName in files ?? new string[0])
                {
                    var fileResult = new AddEsiResult.File(fileName);
                    result.Files.Add(fileResult);
                    XDocument document;
                    try
                    {
                        document = XDocument.Load(fileName);
                        if (document.Root == null || document.Root.Name.LocalName != "EtherCATInfo")
                        {
                            throw new XmlException("not an EtherCATInfo document");
                        }
                    }
                    catch (Exception e)
                    {
                        fileResult.Enties.Add(new AddEsiResult.Entry(AddEsiResult.EType.TEsiError, Path.GetFileName(fileName), e.Message));
                        if (_ENGINE != null)
                        {
                            _ENGINE.ReportError(EcEniEngineError.FileRead, fileName);
                        }
                        continue;
                    }
                    CheckDevices(existing, fileName, document, Catalogue.LcId(languageKey), fileResult);
                    var target = Path.Combine(Catalogue.Directory, Path.GetFileName(fileName));
                    if (!string.Equals(Path.GetFullPath(fileName), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                    {
                        System.IO.File.Copy(fileName, target, true);
                    }
                }
                Catalogue.Current = Catalogue.Build(languageKey ?? existing.Language, null, _ENGINE);
                Catalogue.Current.WriteCache();
            }
            return result;
        }

        private static void CheckDevices(Catalogue existing, string fileName, XDocument document, string languageKey, AddEsiResult.File fileResult)
        {
            var vendorId = EcEsiXml.ParseUInt(document.Root.Child("Vendor").ChildText("Id"));
            var others = existing.Devices.Where(d => d.VendorId == vendorId
                && !string.Equals(Path.GetFileName(d.FilePath), Path.GetFileName(fileName), StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var deviceXml in document.Root.Child("Descriptions").Child("Devices").Children("Device"))
            {
                var device = Catalogue.ReadDevice(deviceXml, languageKey);
                var product = string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", device.ProductCode);
                var revision = string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", device.RevisionNo);
                if (device.Name == null)
                {
                    fileResult.Enties.Add(new AddEsiResult.Entry(AddEsiResult.EType.TEsiError, Path.GetFileName(fileName), "device without <Type>"));
                    continue;
                }
                var sameIdentity = others.FirstOrDefault(d => d.ProductCode == device.ProductCode && d.RevisionNo == device.RevisionNo);
                if (sameIdentity != null)
                {
                    fileResult.Enties.Add(new AddEsiResult.Entry(AddEsiResult.EType.TProductCodeConflict, device.Name, product, revision, sameIdentity.FilePath));
                    continue;
                }
                if (others.Any(d => d.Name == device.Name && d.ProductCode != device.ProductCode))
                {
                    fileResult.Enties.Add(new AddEsiResult.Entry(AddEsiResult.EType.TDeviceNameConflict, device.Name, product, revision));
                    continue;
                }
                var sameProduct = others.FirstOrDefault(d => d.ProductCode == device.ProductCode && d.Name != device.Name);
                if (sameProduct != null)
                {
                    fileResult.Enties.Add(new AddEsiResult.Entry(AddEsiResult.EType.TDeviceNameDifferent, device.Name, sameProduct.Name, product));
                }
            }
        }

        #endregion

        #region Cache

        /// <summary>Builds the catalogue from its files again and writes the cache; the handler hears of bad files and devices.</summary>
        public void BuildCache(string languageKey, EcEsiManagerEsiReferenceHandler handler)
        {
            lock (Catalogue.Lock)
            {
                var catalogue = Catalogue.Load(languageKey ?? "1033", true, handler, _ENGINE);
                Catalogue.Current = catalogue;
            }
        }

        /// <summary>Reads the catalogue from its cache (built first when missing or stale, or when rebuild is true).</summary>
        public void LoadCache(string languageKey, bool rebuild)
        {
            lock (Catalogue.Lock)
            {
                Catalogue.Current = Catalogue.Load(languageKey ?? "1033", rebuild, null, _ENGINE);
            }
        }

        #endregion

        #region Look-ups

        public Device[] GetAllDevices()
        {
            return Catalogue.Current.Devices.ToArray();
        }

        public IEnumerable<Vendor> GetAllVendors()
        {
            return Catalogue.Current.Vendors.OrderBy(v => v.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        public IEnumerable<Device> GetDevicesByVendorId(uint vendorId)
        {
            return Catalogue.Current.Devices.Where(d => d.VendorId == vendorId).ToList();
        }

        public IEnumerable<EsiFile> GetEsiFilesByVendorId(uint vendorId)
        {
            var catalogue = Catalogue.Current;
            var fileIds = new HashSet<int>(catalogue.Devices.Where(d => d.VendorId == vendorId).Select(d => d.FileId));
            return catalogue.Files.Where(f => fileIds.Contains(f.Id)).ToList();
        }

        public IEnumerable<Device> GetDevicesByEsiFile(int fileId)
        {
            return Catalogue.Current.Devices.Where(d => d.FileId == fileId).ToList();
        }

        /// <summary>The device of that identity; without an exact revision, the highest revision of that product; else null.</summary>
        public Device FindFirstDevice(uint vendorId, uint productCode, uint revisionNo)
        {
            return FindDevice(vendorId, productCode, revisionNo);
        }

        internal Device FindDevice(uint vendorId, uint productCode, uint revisionNo)
        {
            var candidates = Catalogue.Current.Devices.Where(d => d.VendorId == vendorId && d.ProductCode == productCode).ToList();
            return candidates.FirstOrDefault(d => d.RevisionNo == revisionNo)
                ?? candidates.OrderByDescending(d => d.RevisionNo).FirstOrDefault();
        }

        internal IEnumerable<DeviceGroup> GetGroupsOfVendor(uint vendorId)
        {
            return Catalogue.Current.Groups.Where(g => g.VendorId == vendorId).ToList();
        }

        #endregion
    }
}
