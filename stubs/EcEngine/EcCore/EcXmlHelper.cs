// Stand-in for the engine (EcCore): not the real engine.
// Small helpers the stand-in uses to read and write its XML files (project file, ENI, bus file, ESI
// elements): numbers in the EtherCAT XML notation ("#x1A00" or decimal) and optional child values.
using System;
using System.Globalization;
using System.Xml.Linq;

namespace EcCore
{
    internal static class EcXmlHelper
    {
        #region Numbers

        /// <summary>Parses "#x1A00", "0x1A00" or a decimal number; returns the fallback when empty or invalid.</summary>
        internal static long ParseNumber(string text, long fallback)
        {
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            text = text.Trim();
            long value;
            if (text.StartsWith("#x", StringComparison.OrdinalIgnoreCase) || text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return long.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value) ? value : fallback;
            }
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        internal static uint ParseUInt(string text, uint fallback = 0)
        {
            return unchecked((uint)ParseNumber(text, fallback));
        }

        internal static uint? ParseUIntOrNull(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            return ParseUInt(text);
        }

        internal static bool ParseBool(string text, bool fallback = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Writes a number in the EtherCAT XML hex notation, e.g. "#x1a00".</summary>
        internal static string Hex(uint value, int digits = 4)
        {
            return "#x" + value.ToString("x" + digits, CultureInfo.InvariantCulture);
        }

        internal static string Dec(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Bytes of a hex string ("0A1B..."), null when empty or not hex.</summary>
        internal static byte[] ParseHex(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            text = text.Trim();
            if (text.Length % 2 != 0)
            {
                return null;
            }
            var bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(text.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return null;
                }
            }
            return bytes;
        }

        #endregion

        #region Elements

        /// <summary>Value of a child element (namespaces ignored), or null.</summary>
        internal static string Child(XElement parent, string name)
        {
            XElement element = First(parent, name);
            return element != null ? element.Value : null;
        }

        /// <summary>First child element with the local name, namespaces ignored.</summary>
        internal static XElement First(XElement parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            foreach (XElement element in parent.Elements())
            {
                if (element.Name.LocalName == name)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>Child elements with the local name, namespaces ignored.</summary>
        internal static System.Collections.Generic.IEnumerable<XElement> All(XElement parent, string name)
        {
            if (parent == null)
            {
                yield break;
            }
            foreach (XElement element in parent.Elements())
            {
                if (element.Name.LocalName == name)
                {
                    yield return element;
                }
            }
        }

        internal static string Attr(XElement element, string name)
        {
            if (element == null)
            {
                return null;
            }
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? attribute.Value : null;
        }

        /// <summary>The child element, created at the end when missing.</summary>
        internal static XElement GetOrAdd(XElement parent, string name)
        {
            XElement element = parent.Element(name);
            if (element == null)
            {
                element = new XElement(name);
                parent.Add(element);
            }
            return element;
        }

        #endregion
    }
}
