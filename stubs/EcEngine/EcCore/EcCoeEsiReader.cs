// Stand-in for the engine (EcCore): not the real engine.
// Builds a slave's configured CoE object dictionary from the ESI <Profile><Dictionary> (data types with
// sub-items, arrays and enums; objects with defaults and access flags), and writes and reads that dictionary
// as the stand-in's <Objects> element (project file, ENI, bus file). Its data types are also the slave's
// XML slave description.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    internal static class EcCoeEsiReader
    {
        #region ESI

        private sealed class SubItemDef
        {
            internal uint SubIndex;
            internal string Name;
            internal string TypeName;
            internal int BitSize;
            internal XElement Flags;
        }

        /// <summary>The objects of the device's dictionary (empty when the device has none).</summary>
        internal static List<EcSlaveCoe.CoeOdEntry> ReadDictionary(XElement esiDevice)
        {
            var result = new List<EcSlaveCoe.CoeOdEntry>();
            var dictionary = esiDevice.Child("Profile").Child("Dictionary");
            if (dictionary == null)
            {
                return result;
            }
            var dataTypes = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
            foreach (var dataType in dictionary.Child("DataTypes").Children("DataType"))
            {
                var name = dataType.ChildText("Name");
                if (!string.IsNullOrEmpty(name) && !dataTypes.ContainsKey(name))
                {
                    dataTypes.Add(name, dataType);
                }
            }
            foreach (var objectXml in dictionary.Child("Objects").Children("Object"))
            {
                var entry = new EcSlaveCoe.CoeOdEntry
                {
                    Index = (ushort)EcEsiXml.ParseUInt(objectXml.ChildText("Index")),
                    Name = objectXml.LocalizedName("Name", "1033") ?? string.Empty,
                    TypeName = objectXml.ChildText("Type") ?? string.Empty,
                };
                var objectBits = (int)EcEsiXml.ParseUInt(objectXml.ChildText("BitSize"));
                var info = objectXml.Child("Info");
                var objectFlags = objectXml.Child("Flags");
                XElement typeXml;
                dataTypes.TryGetValue(entry.TypeName, out typeXml);

                var defs = new List<SubItemDef>();
                if (typeXml != null && typeXml.Children("SubItem").Any())
                {
                    foreach (var subItem in typeXml.Children("SubItem"))
                    {
                        Expand(defs, dataTypes, EcEsiXml.ParseUInt(subItem.ChildText("SubIdx")), subItem.ChildText("Name"),
                            subItem.ChildText("Type"), (int)EcEsiXml.ParseUInt(subItem.ChildText("BitSize")), subItem.Child("Flags") ?? objectFlags);
                    }
                }
                else if (typeXml != null && typeXml.Child("ArrayInfo") != null)
                {
                    defs.Add(new SubItemDef { SubIndex = 0, Name = "SubIndex 000", TypeName = "USINT", BitSize = 8, Flags = null });
                    Expand(defs, dataTypes, 1, entry.Name, entry.TypeName, objectBits, objectFlags);
                }
                else
                {
                    defs.Add(new SubItemDef { SubIndex = 0, Name = entry.Name, TypeName = entry.TypeName, BitSize = objectBits, Flags = objectFlags });
                }

                var infoSubItems = info.Children("SubItem").ToList();
                for (int i = 0; i < defs.Count; i++)
                {
                    var def = defs[i];
                    XElement defaults;
                    if (defs.Count == 1 && infoSubItems.Count == 0)
                    {
                        defaults = info;
                    }
                    else
                    {
                        var named = infoSubItems.FirstOrDefault(s => s.ChildText("Name") == def.Name)
                            ?? (i < infoSubItems.Count && infoSubItems[i].ChildText("Name") == null ? infoSubItems[i] : null);
                        defaults = named == null ? null : named.Child("Info");
                    }
                    entry.SubEntries.Add(CreateSubEntry(entry, def, defaults, dataTypes, defs.Count - 1));
                }
                result.Add(entry);
            }
            return result;
        }

        /// <summary>The data types of the device's dictionary, name and bit size (empty when it has none).</summary>
        internal static List<EcSlaveCoe.OdDataType> ReadDataTypes(XElement esiDevice)
        {
            return esiDevice.Child("Profile").Child("Dictionary").Child("DataTypes").Children("DataType")
                .Where(t => !string.IsNullOrEmpty(t.ChildText("Name")))
                .Select(t => new EcSlaveCoe.OdDataType(t.ChildText("Name"), EcEsiXml.ParseUInt(t.ChildText("BitSize"))))
                .ToList();
        }

        /// <summary>Adds one sub-item, or the elements of an array type (sub-indices start..start+n-1).</summary>
        private static void Expand(List<SubItemDef> defs, Dictionary<string, XElement> dataTypes, uint subIndex, string name,
            string typeName, int bitSize, XElement flags)
        {
            XElement typeXml;
            if (typeName != null && dataTypes.TryGetValue(typeName, out typeXml) && typeXml.Child("ArrayInfo") != null)
            {
                var arrayInfo = typeXml.Child("ArrayInfo");
                var elements = (int)EcEsiXml.ParseUInt(arrayInfo.ChildText("Elements"));
                var lowerBound = EcEsiXml.ParseUInt(arrayInfo.ChildText("LBound"), 1);
                var baseType = typeXml.ChildText("BaseType") ?? "USINT";
                var elementBits = elements > 0 ? bitSize / elements : bitSize;
                for (int i = 0; i < elements; i++)
                {
                    var index = (subIndex == 0 ? lowerBound : subIndex) + (uint)i;
                    defs.Add(new SubItemDef
                    {
                        SubIndex = index,
                        Name = string.Format(CultureInfo.InvariantCulture, "SubIndex {0:D3}", index),
                        TypeName = baseType,
                        BitSize = elementBits,
                        Flags = flags,
                    });
                }
                return;
            }
            defs.Add(new SubItemDef { SubIndex = subIndex, Name = name ?? string.Empty, TypeName = typeName ?? string.Empty, BitSize = bitSize, Flags = flags });
        }

        private static EcSlaveCoe.CoeOdSubEntry CreateSubEntry(EcSlaveCoe.CoeOdEntry parent, SubItemDef def, XElement defaults,
            Dictionary<string, XElement> dataTypes, int highestSubIndexCount)
        {
            var baseName = def.TypeName;
            List<EcSlaveCoe.EnumItem> enumItems = null;
            XElement typeXml;
            if (dataTypes.TryGetValue(def.TypeName, out typeXml) && typeXml.ChildText("BaseType") != null && typeXml.Child("ArrayInfo") == null)
            {
                baseName = typeXml.ChildText("BaseType");
                if (typeXml.Children("EnumInfo").Any())
                {
                    enumItems = typeXml.Children("EnumInfo")
                        .Select(e => new EcSlaveCoe.EnumItem(e.ChildText("Text") ?? string.Empty, (long)EcEsiXml.ParseUInt(e.ChildText("Enum"))))
                        .ToList();
                }
            }
            var dataType = EcCoeDataType.Get(baseName, def.BitSize);
            var subEntry = new EcSlaveCoe.CoeOdSubEntry
            {
                Parent = parent,
                SubIndex = def.SubIndex,
                Name = def.Name,
                Type = dataType.OdType,
                TypeAsString = def.TypeName,
                BitSize = def.BitSize > 0 ? def.BitSize : dataType.BitSize,
                CoeOdObject = baseName,
            };
            if (enumItems != null)
            {
                subEntry.EnumValues = enumItems;
            }
            else if (dataType.Kind == EcCoeDataType.EKind.Bool)
            {
                subEntry.EnumValues = EcSlaveCoe.OdTypeHelper.BoolConstants;
            }
            SetFlags(subEntry, def.Flags);
            subEntry.SetData(DefaultData(defaults, subEntry, highestSubIndexCount));
            return subEntry;
        }

        private static byte[] DefaultData(XElement info, EcSlaveCoe.CoeOdSubEntry subEntry, int highestSubIndexCount)
        {
            var type = subEntry.DataType;
            if (info != null)
            {
                var data = EcEsiXml.ParseHex(info.ChildText("DefaultData"));
                if (data != null)
                {
                    return data;
                }
                var text = info.ChildText("DefaultString");
                if (text != null)
                {
                    return type.Encode(text) ?? new byte[0];
                }
                long number;
                if (EcEsiXml.TryParseNumber(info.ChildText("DefaultValue"), out number))
                {
                    return type.Encode(number) ?? new byte[type.ByteSize];
                }
            }
            if (subEntry.SubIndex == 0 && highestSubIndexCount > 0 && type.Kind == EcCoeDataType.EKind.Unsigned)
            {
                // sub-index 0 of a record holds the number of its sub-indices
                return type.Encode(highestSubIndexCount);
            }
            return type.IsText ? new byte[0] : new byte[type.ByteSize];
        }

        /// <summary>Access flags from an ESI &lt;Flags&gt; element (Access ro/rw/wo with optional Read/WriteRestrictions, PdoMapping).</summary>
        private static void SetFlags(EcSlaveCoe.CoeOdSubEntry subEntry, XElement flags)
        {
            var accessXml = flags.Child("Access");
            var access = (accessXml == null ? "ro" : accessXml.Value.Trim()).ToLowerInvariant();
            var mapping = (flags.ChildText("PdoMapping") ?? string.Empty).ToUpperInvariant();
            var list = new List<EcSlaveCoe.ECoeOdFlags>();
            if (access.Contains("r"))
            {
                bool pre, safe, op;
                States(accessXml.Attr("ReadRestrictions"), out pre, out safe, out op);
                if (pre)
                {
                    list.Add(EcSlaveCoe.ECoeOdFlags.ReadPreop);
                    list.Add(EcSlaveCoe.ECoeOdFlags.Read_Pre);
                }
                if (safe)
                {
                    list.Add(EcSlaveCoe.ECoeOdFlags.ReadSafeop);
                }
                if (op)
                {
                    list.Add(EcSlaveCoe.ECoeOdFlags.ReadOp);
                }
            }
            if (access.Contains("w"))
            {
                bool pre, safe, op;
                States(accessXml.Attr("WriteRestrictions"), out pre, out safe, out op);
                if (pre)
                {
                    list.Add(EcSlaveCoe.ECoeOdFlags.WritePreop);
                    list.Add(EcSlaveCoe.ECoeOdFlags.AccessWritePreOp);
                    list.Add(EcSlaveCoe.ECoeOdFlags.Write_Pre);
                }
                if (safe)
                {
                    list.Add(EcSlaveCoe.ECoeOdFlags.WriteSafeop);
                    list.Add(EcSlaveCoe.ECoeOdFlags.AccessWriteSafeOp);
                }
                if (op)
                {
                    list.Add(EcSlaveCoe.ECoeOdFlags.WriteOp);
                    list.Add(EcSlaveCoe.ECoeOdFlags.AccessWriteOp);
                }
            }
            if (mapping.Contains("T"))
            {
                list.Add(EcSlaveCoe.ECoeOdFlags.TxPdoMapping);
            }
            if (mapping.Contains("R"))
            {
                list.Add(EcSlaveCoe.ECoeOdFlags.RxPdoMapping);
            }
            subEntry.Flags = list;
            subEntry.FlagsAsString = FlagsText(list);
        }

        /// <summary>"RO", "RW" or "WO", with " P" when the sub-index can be mapped into a PDO.</summary>
        internal static string FlagsText(List<EcSlaveCoe.ECoeOdFlags> flags)
        {
            var readable = flags.Contains(EcSlaveCoe.ECoeOdFlags.ReadPreop) || flags.Contains(EcSlaveCoe.ECoeOdFlags.ReadSafeop) || flags.Contains(EcSlaveCoe.ECoeOdFlags.ReadOp);
            var writable = flags.Contains(EcSlaveCoe.ECoeOdFlags.WritePreop) || flags.Contains(EcSlaveCoe.ECoeOdFlags.WriteSafeop) || flags.Contains(EcSlaveCoe.ECoeOdFlags.WriteOp);
            var text = readable && writable ? "RW" : writable ? "WO" : "RO";
            if (flags.Contains(EcSlaveCoe.ECoeOdFlags.TxPdoMapping) || flags.Contains(EcSlaveCoe.ECoeOdFlags.RxPdoMapping))
            {
                text += " P";
            }
            return text;
        }

        private static void States(string restrictions, out bool pre, out bool safe, out bool op)
        {
            if (string.IsNullOrEmpty(restrictions))
            {
                pre = safe = op = true;
                return;
            }
            var tokens = restrictions.Split('_').Select(t => t.Trim().ToUpperInvariant()).ToList();
            pre = tokens.Contains("PREOP");
            safe = tokens.Contains("SAFEOP");
            op = tokens.Contains("OP");
        }

        #endregion

        #region Stand-in form (<Objects>)

        internal static XElement SaveObjects(IEnumerable<EcSlaveCoe.CoeOdEntry> entries)
        {
            var objects = new XElement("Objects");
            foreach (var entry in entries)
            {
                var objectXml = new XElement("Object",
                    new XAttribute("Index", EcEsiXml.FormatHex(entry.Index, 4)),
                    new XAttribute("Name", entry.Name ?? string.Empty),
                    new XAttribute("Type", entry.TypeName ?? string.Empty));
                foreach (var subEntry in entry.SubEntries)
                {
                    var subXml = new XElement("SubItem",
                        new XAttribute("SubIndex", subEntry.SubIndex),
                        new XAttribute("Name", subEntry.Name ?? string.Empty),
                        new XAttribute("Type", subEntry.TypeAsString ?? string.Empty),
                        new XAttribute("BaseType", subEntry.CoeOdObject as string ?? subEntry.TypeAsString ?? string.Empty),
                        new XAttribute("BitSize", subEntry.BitSize),
                        new XAttribute("Flags", string.Join(" ", subEntry.Flags.Select(f => f.ToString()).ToArray())),
                        new XAttribute("Data", EcEsiXml.ToHex(subEntry.GetData())));
                    var enumItems = subEntry.EnumValues as IEnumerable<EcSlaveCoe.EnumItem>;
                    if (enumItems != null)
                    {
                        foreach (var item in enumItems)
                        {
                            subXml.Add(new XElement("Enum", new XAttribute("Value", item.Value), item.Name));
                        }
                    }
                    objectXml.Add(subXml);
                }
                objects.Add(objectXml);
            }
            return objects;
        }

        internal static List<EcSlaveCoe.CoeOdEntry> LoadObjects(XElement objects)
        {
            var result = new List<EcSlaveCoe.CoeOdEntry>();
            foreach (var objectXml in objects.Elements("Object"))
            {
                var entry = new EcSlaveCoe.CoeOdEntry
                {
                    Index = (ushort)EcEsiXml.ParseUInt((string)objectXml.Attribute("Index")),
                    Name = (string)objectXml.Attribute("Name") ?? string.Empty,
                    TypeName = (string)objectXml.Attribute("Type") ?? string.Empty,
                };
                foreach (var subXml in objectXml.Elements("SubItem"))
                {
                    var baseName = (string)subXml.Attribute("BaseType") ?? (string)subXml.Attribute("Type");
                    var bitSize = (int)EcEsiXml.ParseUInt((string)subXml.Attribute("BitSize"));
                    var dataType = EcCoeDataType.Get(baseName, bitSize);
                    var subEntry = new EcSlaveCoe.CoeOdSubEntry
                    {
                        Parent = entry,
                        SubIndex = EcEsiXml.ParseUInt((string)subXml.Attribute("SubIndex")),
                        Name = (string)subXml.Attribute("Name") ?? string.Empty,
                        TypeAsString = (string)subXml.Attribute("Type") ?? string.Empty,
                        Type = dataType.OdType,
                        BitSize = bitSize,
                        CoeOdObject = baseName,
                    };
                    EcSlaveCoe.ECoeOdFlags flag;
                    subEntry.Flags = ((string)subXml.Attribute("Flags") ?? string.Empty)
                        .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Where(f => Enum.TryParse(f, out flag))
                        .Select(f => (EcSlaveCoe.ECoeOdFlags)Enum.Parse(typeof(EcSlaveCoe.ECoeOdFlags), f))
                        .ToList();
                    subEntry.FlagsAsString = FlagsText(subEntry.Flags);
                    var enumItems = subXml.Elements("Enum")
                        .Select(e => new EcSlaveCoe.EnumItem(e.Value, (long)EcEsiXml.ParseUInt((string)e.Attribute("Value"))))
                        .ToList();
                    if (enumItems.Count > 0)
                    {
                        subEntry.EnumValues = enumItems;
                    }
                    else if (dataType.Kind == EcCoeDataType.EKind.Bool)
                    {
                        subEntry.EnumValues = EcSlaveCoe.OdTypeHelper.BoolConstants;
                    }
                    subEntry.SetData(EcEsiXml.ParseHex((string)subXml.Attribute("Data")) ?? new byte[0]);
                    entry.SubEntries.Add(subEntry);
                }
                result.Add(entry);
            }
            return result;
        }

        #endregion
    }
}
