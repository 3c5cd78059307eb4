// Stand-in for the engine (EcEniEngine): not the real engine.
// Reading helpers for the public EtherCAT XML formats (ESI, ENI): element look-up by local name,
// numbers written as decimal or "#x" hex, localised names, hex data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace EcEniEngine
{
    internal static class EcEsiXml
    {
        /// <summary>First child element of that local name (namespaces ignored), or null.</summary>
        internal static XElement Child(this XElement element, string name)
        {
            return element == null ? null : element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        /// <summary>All child elements of that local name (namespaces ignored).</summary>
        internal static IEnumerable<XElement> Children(this XElement element, string name)
        {
            return element == null ? Enumerable.Empty<XElement>() : element.Elements().Where(e => e.Name.LocalName == name);
        }

        /// <summary>Text of the first child of that name, or null.</summary>
        internal static string ChildText(this XElement element, string name)
        {
            var child = Child(element, name);
            return child == null ? null : child.Value.Trim();
        }

        /// <summary>Attribute value by local name, or null.</summary>
        internal static string Attr(this XElement element, string name)
        {
            if (element == null)
            {
                return null;
            }
            var attribute = element.Attributes().FirstOrDefault(a => a.Name.LocalName == name);
            return attribute == null ? null : attribute.Value.Trim();
        }

        /// <summary>The text of the name element in the given language (LcId), else the one without LcId, else the first.</summary>
        internal static string LocalizedName(this XElement element, string childName, string languageKey)
        {
            var names = Children(element, childName).ToList();
            if (names.Count == 0)
            {
                return null;
            }
            var match = names.FirstOrDefault(n => Attr(n, "LcId") == languageKey)
                ?? names.FirstOrDefault(n => Attr(n, "LcId") == null)
                ?? names[0];
            return match.Value.Trim();
        }

        /// <summary>Parses "#x1A00", "0x1A00" or "6656"; false for anything else.</summary>
        internal static bool TryParseNumber(string text, out long value)
        {
            value = 0;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            text = text.Trim();
            if (text.StartsWith("#x", StringComparison.OrdinalIgnoreCase) || text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                ulong hex;
                if (ulong.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex))
                {
                    value = unchecked((long)hex);
                    return true;
                }
                return false;
            }
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        internal static uint ParseUInt(string text, uint defaultValue = 0)
        {
            long value;
            return TryParseNumber(text, out value) ? unchecked((uint)value) : defaultValue;
        }

        internal static bool ParseBool(string text, bool defaultValue = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }
            text = text.Trim();
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Hex digits (separators ignored) to bytes; null when the text is not hex.</summary>
        internal static byte[] ParseHex(string text)
        {
            if (text == null)
            {
                return null;
            }
            var digits = new StringBuilder();
            foreach (var c in text)
            {
                if (Uri.IsHexDigit(c))
                {
                    digits.Append(c);
                }
                else if (!char.IsWhiteSpace(c) && c != '-' && c != ',')
                {
                    return null;
                }
            }
            if (digits.Length % 2 != 0)
            {
                return null;
            }
            var data = new byte[digits.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = byte.Parse(digits.ToString(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return data;
        }

        /// <summary>Bytes as hex digits without separators (the ESI and ENI form).</summary>
        internal static string ToHex(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            var text = new StringBuilder(data.Length * 2);
            foreach (var b in data)
            {
                text.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        /// <summary>A number in the "#x" hex form of the ESI format.</summary>
        internal static string FormatHex(long value, int digits)
        {
            return "#x" + value.ToString("X" + digits, CultureInfo.InvariantCulture);
        }
    }
}
