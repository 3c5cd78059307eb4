// Stand-in for the engine (EcCore): not the real engine.
// Builds a slave's EEPROM (SII) image from its ESI device description, in the public SII layout: the
// configuration area (ESI <Eeprom><ConfigData>, CRC-8 checksum), identity, mailbox settings, EEPROM size, and
// the categories STRINGS, GENERAL, FMMU, SYNCM, TXPDO and RXPDO, ended by 0xFFFF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    public static class EcEsiToEeprom
    {
        #region Constants

        private const int _DEFAULT_BYTE_SIZE = 2048;

        private const ushort _CAT_STRINGS = 10;
        private const ushort _CAT_GENERAL = 30;
        private const ushort _CAT_FMMU = 40;
        private const ushort _CAT_SYNCM = 41;
        private const ushort _CAT_TXPDO = 50;
        private const ushort _CAT_RXPDO = 51;
        private const ushort _CAT_END = 0xFFFF;

        #endregion

        #region Public

        /// <summary>The EEPROM image of the slave's ESI device (looked up by identity in the ESI catalogue); null when the catalogue has no such device.</summary>
        public static byte[] CreateFromSlave(EcSlave slave)
        {
            if (slave == null)
            {
                return null;
            }
            var device = EcEsiManager.Create(null).FindDevice(slave.VendorId, slave.ProductCode, slave.RevisionNo);
            if (device == null || device.Xml == null)
            {
                return null;
            }
            return Build(slave.VendorId, slave.ProductCode, slave.RevisionNo, device.Xml);
        }

        #endregion

        #region Image

        /// <summary>The image for that identity from an ESI &lt;Device&gt; (null: identity and size only).</summary>
        internal static byte[] Build(uint vendorId, uint productCode, uint revisionNo, XElement esiDevice)
        {
            var byteSize = (int)EcEsiXml.ParseUInt(esiDevice.Child("Eeprom").ChildText("ByteSize"), _DEFAULT_BYTE_SIZE);
            byteSize = Math.Max(128, byteSize);
            var image = new List<byte>();

            // configuration area (words 0..7) with checksum
            var config = new byte[16];
            var configData = EcEsiXml.ParseHex(esiDevice.Child("Eeprom").ChildText("ConfigData")) ?? new byte[0];
            Array.Copy(configData, config, Math.Min(14, configData.Length));
            config[14] = Crc8(config, 14);
            image.AddRange(config);

            // identity (words 8..15)
            AddDWord(image, vendorId);
            AddDWord(image, productCode);
            AddDWord(image, revisionNo);
            AddDWord(image, 0);

            // words 0x10..0x13 reserved
            image.AddRange(new byte[8]);

            // bootstrap and standard mailbox (words 0x14..0x1B), mailbox protocols (0x1C)
            var sms = esiDevice.Children("Sm").ToList();
            var mailbox = esiDevice.Child("Mailbox");
            ushort outStart = 0, outSize = 0, inStart = 0, inSize = 0;
            if (mailbox != null && sms.Count >= 2)
            {
                outStart = (ushort)EcEsiXml.ParseUInt(sms[0].Attr("StartAddress"));
                outSize = (ushort)EcEsiXml.ParseUInt(sms[0].Attr("DefaultSize"));
                inStart = (ushort)EcEsiXml.ParseUInt(sms[1].Attr("StartAddress"));
                inSize = (ushort)EcEsiXml.ParseUInt(sms[1].Attr("DefaultSize"));
            }
            for (int i = 0; i < 2; i++)
            {
                AddWord(image, outStart);
                AddWord(image, outSize);
                AddWord(image, inStart);
                AddWord(image, inSize);
            }
            AddWord(image, MailboxProtocols(mailbox));

            // words 0x1D..0x3D reserved, 0x3E size in KBit - 1, 0x3F version
            while (image.Count < 0x3E * 2)
            {
                image.Add(0);
            }
            AddWord(image, (ushort)Math.Max(0, byteSize * 8 / 1024 - 1));
            AddWord(image, 1);

            // categories from word 0x40
            var strings = new List<string>();
            Func<string, byte> stringIndex = text =>
            {
                if (string.IsNullOrEmpty(text))
                {
                    return 0;
                }
                var index = strings.IndexOf(text);
                if (index < 0)
                {
                    if (strings.Count >= 255)
                    {
                        return 0;
                    }
                    strings.Add(text);
                    index = strings.Count - 1;
                }
                return (byte)(index + 1);
            };

            var typeName = esiDevice.ChildText("Type") ?? string.Empty;
            var general = General(esiDevice, stringIndex(typeName), stringIndex(esiDevice.ChildText("GroupType")),
                stringIndex(esiDevice.LocalizedName("Name", "1033")));
            var fmmu = esiDevice.Children("Fmmu").Select(f => FmmuCode(f.Value.Trim())).ToList();
            var syncm = new List<byte>();
            foreach (var sm in sms)
            {
                AddWord(syncm, (ushort)EcEsiXml.ParseUInt(sm.Attr("StartAddress")));
                AddWord(syncm, (ushort)EcEsiXml.ParseUInt(sm.Attr("DefaultSize")));
                syncm.Add((byte)EcEsiXml.ParseUInt(sm.Attr("ControlByte")));
                syncm.Add(0);
                syncm.Add((byte)(EcEsiXml.ParseBool(sm.Attr("Enable"), true) ? 1 : 0));
                syncm.Add(SmType(sm.Value.Trim()));
            }
            var txPdo = Pdos(esiDevice.Children("TxPdo"), stringIndex);
            var rxPdo = Pdos(esiDevice.Children("RxPdo"), stringIndex);

            AddCategory(image, _CAT_STRINGS, StringsData(strings));
            AddCategory(image, _CAT_GENERAL, general);
            if (fmmu.Count > 0)
            {
                AddCategory(image, _CAT_FMMU, fmmu);
            }
            if (syncm.Count > 0)
            {
                AddCategory(image, _CAT_SYNCM, syncm);
            }
            if (txPdo.Count > 0)
            {
                AddCategory(image, _CAT_TXPDO, txPdo);
            }
            if (rxPdo.Count > 0)
            {
                AddCategory(image, _CAT_RXPDO, rxPdo);
            }
            AddWord(image, _CAT_END);

            var result = Enumerable.Repeat((byte)0xFF, Math.Max(byteSize, image.Count)).ToArray();
            image.CopyTo(result);
            return result;
        }

        /// <summary>The image of a slave whose ESI is not known: configuration area, identity, size and end marker.</summary>
        internal static byte[] BuildIdentityOnly(uint vendorId, uint productCode, uint revisionNo)
        {
            return Build(vendorId, productCode, revisionNo, null);
        }

        #endregion

        #region Parts

        private static ushort MailboxProtocols(XElement mailbox)
        {
            ushort protocols = 0;
            if (mailbox == null)
            {
                return protocols;
            }
            if (mailbox.Child("AoE") != null)
            {
                protocols |= 0x01;
            }
            if (mailbox.Child("EoE") != null)
            {
                protocols |= 0x02;
            }
            if (mailbox.Child("CoE") != null)
            {
                protocols |= 0x04;
            }
            if (mailbox.Child("FoE") != null)
            {
                protocols |= 0x08;
            }
            if (mailbox.Child("SoE") != null)
            {
                protocols |= 0x10;
            }
            if (mailbox.Child("VoE") != null)
            {
                protocols |= 0x20;
            }
            return protocols;
        }

        private static List<byte> General(XElement esiDevice, byte typeIndex, byte groupIndex, byte nameIndex)
        {
            var data = new List<byte>(new byte[32]);
            data[0] = groupIndex;
            data[1] = 0;
            data[2] = typeIndex;
            data[3] = nameIndex;
            var mailbox = esiDevice.Child("Mailbox");
            var coe = mailbox.Child("CoE");
            if (coe != null)
            {
                byte details = 0x01;
                if (EcEsiXml.ParseBool(coe.Attr("SdoInfo")))
                {
                    details |= 0x02;
                }
                if (EcEsiXml.ParseBool(coe.Attr("PdoAssign")))
                {
                    details |= 0x04;
                }
                if (EcEsiXml.ParseBool(coe.Attr("PdoConfig")))
                {
                    details |= 0x08;
                }
                if (EcEsiXml.ParseBool(coe.Attr("CompleteAccess")))
                {
                    details |= 0x20;
                }
                data[5] = details;
            }
            data[6] = (byte)(mailbox.Child("FoE") != null ? 1 : 0);
            data[7] = (byte)(mailbox.Child("EoE") != null ? 1 : 0);
            // physical ports: 4 bits each, 1 = MII (Y), 3 = E-Bus (K)
            ushort ports = 0;
            var physics = esiDevice.Attr("Physics") ?? string.Empty;
            for (int i = 0; i < Math.Min(4, physics.Length); i++)
            {
                var code = char.ToUpperInvariant(physics[i]) == 'K' ? 3 : char.ToUpperInvariant(physics[i]) == 'Y' ? 1 : 0;
                ports |= (ushort)(code << (4 * i));
            }
            data[16] = (byte)ports;
            data[17] = (byte)(ports >> 8);
            return data;
        }

        private static byte FmmuCode(string use)
        {
            switch (use)
            {
                case "Outputs":
                    return 1;
                case "Inputs":
                    return 2;
                case "MBoxState":
                    return 3;
                default:
                    return 0;
            }
        }

        private static byte SmType(string use)
        {
            switch (use)
            {
                case "MBoxOut":
                    return 1;
                case "MBoxIn":
                    return 2;
                case "Outputs":
                    return 3;
                case "Inputs":
                    return 4;
                default:
                    return 0;
            }
        }

        private static List<byte> Pdos(IEnumerable<XElement> pdos, Func<string, byte> stringIndex)
        {
            var data = new List<byte>();
            foreach (var pdo in pdos)
            {
                var entries = pdo.Children("Entry").ToList();
                AddWord(data, (ushort)EcEsiXml.ParseUInt(pdo.ChildText("Index")));
                data.Add((byte)entries.Count);
                data.Add((byte)EcEsiXml.ParseUInt(pdo.Attr("Sm"), 0xFF));
                data.Add(0);
                data.Add(stringIndex(pdo.LocalizedName("Name", "1033")));
                AddWord(data, (ushort)(EcEsiXml.ParseBool(pdo.Attr("Fixed")) ? 0x0010 : 0));
                foreach (var entry in entries)
                {
                    AddWord(data, (ushort)EcEsiXml.ParseUInt(entry.ChildText("Index")));
                    data.Add((byte)EcEsiXml.ParseUInt(entry.ChildText("SubIndex")));
                    data.Add(stringIndex(entry.LocalizedName("Name", "1033")));
                    data.Add(DataTypeCode(entry.ChildText("DataType")));
                    data.Add((byte)EcEsiXml.ParseUInt(entry.ChildText("BitLen")));
                    AddWord(data, 0);
                }
            }
            return data;
        }

        /// <summary>CoE data type index of a base type name (0 when it has none).</summary>
        private static byte DataTypeCode(string name)
        {
            switch ((name ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "BOOL": return 0x01;
                case "SINT": return 0x02;
                case "INT": return 0x03;
                case "DINT": return 0x04;
                case "USINT": return 0x05;
                case "UINT": return 0x06;
                case "UDINT": return 0x07;
                case "REAL": return 0x08;
                case "LREAL": return 0x11;
                case "LINT": return 0x15;
                case "ULINT": return 0x1B;
                case "BYTE": return 0x1E;
                case "WORD": return 0x1F;
                case "DWORD": return 0x20;
                case "BIT1": return 0x30;
                case "BIT2": return 0x31;
                case "BIT3": return 0x32;
                case "BIT4": return 0x33;
                case "BIT5": return 0x34;
                case "BIT6": return 0x35;
                case "BIT7": return 0x36;
                case "BIT8": return 0x37;
                default: return 0;
            }
        }

        private static List<byte> StringsData(List<string> strings)
        {
            var data = new List<byte> { (byte)strings.Count };
            foreach (var text in strings)
            {
                var bytes = Encoding.ASCII.GetBytes(text.Length > 255 ? text.Substring(0, 255) : text);
                data.Add((byte)bytes.Length);
                data.AddRange(bytes);
            }
            return data;
        }

        private static void AddCategory(List<byte> image, ushort type, List<byte> data)
        {
            if (data.Count % 2 != 0)
            {
                data.Add(0);
            }
            AddWord(image, type);
            AddWord(image, (ushort)(data.Count / 2));
            image.AddRange(data);
        }

        private static void AddWord(List<byte> data, ushort value)
        {
            data.Add((byte)value);
            data.Add((byte)(value >> 8));
        }

        private static void AddDWord(List<byte> data, uint value)
        {
            AddWord(data, (ushort)value);
            AddWord(data, (ushort)(value >> 16));
        }

        /// <summary>CRC-8 of the SII configuration area: polynomial x^8 + x^2 + x + 1, initial value 0xFF.</summary>
        internal static byte Crc8(byte[] data, int length)
        {
            byte crc = 0xFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
                }
            }
            return crc;
        }

        #endregion
    }
}
