// Stand-in for the engine (EcResources): not the real engine.
// The EEPROM (SII) map of the diagnosis page (the words of the SII header after ETG.1000.6 and the first
// category header, by word address) and the EEPROM files exchanged with the host: binary words from a start
// word, little-endian (see EcFuncs.cs). UINT entries have a ushort value, UDINT entries a uint.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EcResources
{
    public static partial class EcFuncs
    {
        #region Types
        /// <summary>An EEPROM entry with its value.</summary>
        public struct TEEPROMData
        {
            /// <summary>Word address.</summary>
            public ushort index;
            public object value;
            public string valueString;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The EEPROM map by word address: name, length in bytes, type (UINT or UDINT), access ("r" or "rw").
        /// </summary>
        public static Dictionary<int, Tuple<string, uint, string, string>> GetEepromData()
        {
            Dictionary<int, Tuple<string, uint, string, string>> map = new Dictionary<int, Tuple<string, uint, string, string>>();
            Action<int, string, string, string> add = (word, name, type, access) => map.Add(word, Tuple.Create(name, type == "UDINT" ? 4u : 2u, type, access));
            add(0x0000, "PDI Control", "UINT", "rw");
            add(0x0001, "PDI Configuration", "UINT", "rw");
            add(0x0002, "Sync Impulse Length", "UINT", "rw");
            add(0x0003, "Extended PDI Configuration", "UINT", "rw");
            add(0x0004, "Configured Station Alias", "UINT", "rw");
            add(0x0007, "Checksum", "UINT", "r");
            add(0x0008, "Vendor ID", "UDINT", "r");
            add(0x000A, "Product Code", "UDINT", "r");
            add(0x000C, "Revision Number", "UDINT", "r");
            add(0x000E, "Serial Number", "UDINT", "r");
            add(0x0014, "Bootstrap Receive Mailbox Offset", "UINT", "r");
            add(0x0015, "Bootstrap Receive Mailbox Size", "UINT", "r");
            add(0x0016, "Bootstrap Send Mailbox Offset", "UINT", "r");
            add(0x0017, "Bootstrap Send Mailbox Size", "UINT", "r");
            add(0x0018, "Standard Receive Mailbox Offset", "UINT", "r");
            add(0x0019, "Standard Receive Mailbox Size", "UINT", "r");
            add(0x001A, "Standard Send Mailbox Offset", "UINT", "r");
            add(0x001B, "Standard Send Mailbox Size", "UINT", "r");
            add(0x001C, "Mailbox Protocol", "UINT", "r");
            add(0x003E, "EEPROM Size", "UINT", "r");
            add(0x003F, "Version", "UINT", "r");
            add(0x0040, "First Category Type", "UINT", "r");
            add(0x0041, "First Category Word Size", "UINT", "r");
            return map;
        }

        /// <summary>
        /// The entries of the map that lie wholly in an EEPROM upload file (the words from startIndex).
        /// </summary>
        /// <returns>false, with no entries, when the file cannot be read.</returns>
        public static bool convertToolCommEepromData(string fileName, int startIndex, int endIndex, out List<TEEPROMData> entries)
        {
            entries = new List<TEEPROMData>();
            byte[] data = ReadUpload(fileName);
            if (data == null)
            {
                return false;
            }
            foreach (KeyValuePair<int, Tuple<string, uint, string, string>> entry in GetEepromData().OrderBy(e => e.Key))
            {
                int words = (int)entry.Value.Item2 / 2;
                int position = 2 * (entry.Key - startIndex);
                if (entry.Key < startIndex || entry.Key + words - 1 > endIndex || position + 2 * words > data.Length)
                {
                    continue;
                }
                object value = entry.Value.Item3 == "UDINT" ? (object)BitConverter.ToUInt32(LittleEndian(data, position, 4), 0)
                    : BitConverter.ToUInt16(LittleEndian(data, position, 2), 0);
                entries.Add(new TEEPROMData
                {
                    index = (ushort)entry.Key,
                    value = value,
                    valueString = String.Format(CultureInfo.InvariantCulture, entry.Value.Item3 == "UINT" ? "{0} (0x{0:X4})" : "{0} (0x{0:X8})", value),
                });
            }
            return true;
        }

        /// <summary>
        /// Writes the download file for one entry: the value (a number, or a number as text) in the
        /// entry's length, little-endian (one word for an address the map does not know).
        /// </summary>
        /// <returns>false when the value is no number.</returns>
        public static bool makeToolCommEepromDataDownloadFile(string fileName, ushort index, object value)
        {
            Tuple<string, uint, string, string> entry;
            int length = GetEepromData().TryGetValue(index, out entry) ? (int)entry.Item2 : 2;
            decimal number;
            if (value == null || (value is string && !TryParseNumber((string)value, out number)))
            {
                return false;
            }
            ulong bits = ToUInt64Bits(value);
            byte[] data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                data[i] = (byte)(bits >> (8 * i));
            }
            return WriteDownload(fileName, data);
        }
        #endregion

        #region Private Methods
        /// <summary>Bytes of a little-endian number in the order BitConverter reads them.</summary>
        private static byte[] LittleEndian(byte[] data, int position, int length)
        {
            byte[] bytes = new byte[length];
            Array.Copy(data, position, bytes, 0, length);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
        #endregion
    }
}
