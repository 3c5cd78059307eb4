// Stand-in for the engine (EcCore): not the real engine.
// Writes a C header from the ESI descriptions of a device's configured slaves: per slave its identity and
// address, one packed struct per PDO of its ESI device (entries with C types by bit length), and a table of its
// CoE objects (index, sub-index, bit size, name).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    public static class EcEsiToCGenerator
    {
        public static void Generate(EcDevice device, string fileName)
        {
            if (device == null || string.IsNullOrEmpty(fileName))
            {
                return;
            }
            var esiManager = EcEsiManager.Create(device.AppInstance == null ? null : device.AppInstance.EniEngine);
            var text = new StringBuilder();
            var guard = Identifier(Path.GetFileName(fileName)).ToUpperInvariant();
            text.AppendLine("/* C header from the ESI descriptions of the configured slaves (EcEngine stand-in). */");
            text.AppendFormat("#ifndef {0}\n#define {0}\n\n#include <stdint.h>\n\n", guard);
            foreach (var slave in device.Slaves.Where(s => !s.IsRootSlave))
            {
                var prefix = "SLAVE_" + slave.Address.ToString(CultureInfo.InvariantCulture);
                var esi = esiManager.FindDevice(slave.VendorId, slave.ProductCode, slave.RevisionNo);
                text.AppendFormat("/* {0}: {1} */\n", slave.Name, esi == null ? "no ESI description in the catalogue" : esi.Description);
                text.AppendFormat("#define {0}_ADDRESS       0x{1:X4}\n", prefix, slave.Address);
                text.AppendFormat("#define {0}_VENDOR_ID     0x{1:X8}\n", prefix, slave.VendorId);
                text.AppendFormat("#define {0}_PRODUCT_CODE  0x{1:X8}\n", prefix, slave.ProductCode);
                text.AppendFormat("#define {0}_REVISION_NO   0x{1:X8}\n\n", prefix, slave.RevisionNo);
                var xml = esi == null ? null : esi.Xml;
                foreach (var pdo in xml.Children("RxPdo").Concat(xml.Children("TxPdo")))
                {
                    WritePdo(text, prefix, pdo);
                }
                var objects = xml.Child("Profile").Child("Dictionary").Child("Objects").Children("Object").ToList();
                if (objects.Count > 0)
                {
                    text.AppendFormat("/* CoE objects of {0}: index, sub-index 0, bit size, name */\n", slave.Name);
                    text.AppendFormat("static const struct {{ uint16_t index; uint16_t bitSize; const char *name; }} {0}_OBJECTS[] = {{\n", prefix);
                    foreach (var obj in objects)
                    {
                        text.AppendFormat("    {{ 0x{0:X4}, {1}, \"{2}\" }},\n", EcEsiXml.ParseUInt(obj.ChildText("Index")),
                            EcEsiXml.ParseUInt(obj.ChildText("BitSize")), Escape(obj.LocalizedName("Name", "1033")));
                    }
                    text.AppendLine("};\n");
                }
            }
            text.AppendFormat("#endif /* {0} */\n", guard);
            File.WriteAllText(fileName, text.ToString().Replace("\n", Environment.NewLine), Encoding.ASCII);
        }

        private static void WritePdo(StringBuilder text, string prefix, XElement pdo)
        {
            var index = EcEsiXml.ParseUInt(pdo.ChildText("Index"));
            text.AppendFormat("/* {0} 0x{1:X4} \"{2}\"{3} */\n", pdo.Name.LocalName, index, Escape(pdo.LocalizedName("Name", "1033")),
                pdo.Attr("Sm") == null ? string.Empty : ", SM " + pdo.Attr("Sm"));
            text.AppendLine("#pragma pack(push, 1)");
            text.AppendLine("typedef struct");
            text.AppendLine("{");
            int gap = 0;
            foreach (var entry in pdo.Children("Entry"))
            {
                var bits = (int)EcEsiXml.ParseUInt(entry.ChildText("BitLen"));
                var entryIndex = EcEsiXml.ParseUInt(entry.ChildText("Index"));
                var name = entryIndex == 0 ? "gap" + (gap++).ToString(CultureInfo.InvariantCulture) : Identifier(entry.LocalizedName("Name", "1033"));
                var comment = string.Format(CultureInfo.InvariantCulture, "/* 0x{0:X4}:{1:X2} {2} */", entryIndex,
                    EcEsiXml.ParseUInt(entry.ChildText("SubIndex")), entry.ChildText("DataType") ?? string.Empty);
                switch (bits)
                {
                    case 8:
                    case 16:
                    case 32:
                    case 64:
                        text.AppendFormat("    {0}int{1}_t {2}; {3}\n", Signed(entry.ChildText("DataType")) ? string.Empty : "u", bits, name, comment);
                        break;
                    default:
                        text.AppendFormat("    uint8_t {0} : {1}; {2}\n", name, bits, comment);
                        break;
                }
            }
            text.AppendFormat("}} {0}_PDO_{1:X4};\n", prefix, index);
            text.AppendLine("#pragma pack(pop)");
            text.AppendLine();
        }

        private static bool Signed(string dataType)
        {
            switch ((dataType ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "SINT":
                case "INT":
                case "DINT":
                case "LINT":
                    return true;
                default:
                    return false;
            }
        }

        private static string Identifier(string name)
        {
            var result = new StringBuilder();
            foreach (var c in name ?? string.Empty)
            {
                result.Append(char.IsLetterOrDigit(c) && c < 128 ? c : '_');
            }
            if (result.Length == 0 || char.IsDigit(result[0]))
            {
                result.Insert(0, '_');
            }
            return result.ToString();
        }

        private static string Escape(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
