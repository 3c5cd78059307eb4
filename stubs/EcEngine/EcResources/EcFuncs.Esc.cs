// Stand-in for the engine (EcResources): not the real engine.
// The ESC register map (the registers of an EtherCAT slave controller the diagnosis shows, with their bit
// fields and named values, after the public ESC register description) and the ESC files exchanged with the
// host: binary ESC bytes from a start address (see EcFuncs.cs). A register's value is read little-endian;
// bit fields count their bits from the register's first byte (the DC block at 0x0900 has the system time
// difference in bits 352-382 and its sign in bit 383). Values are boxed by width: up to 8 bits a byte, then
// ushort, uint and ulong. Named values of fields narrower than 8 bits are written in binary ("100" for 4),
// the others in decimal, as the diagnosis page compares them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EcResources
{
    public static partial class EcFuncs
    {
        #region Types
        /// <summary>A named value of a register bit field.</summary>
        public struct TEscEnumValue
        {
            public string name;
            /// <summary>The value: binary digits for fields narrower than 8 bits, else decimal.</summary>
            public string value;
        }

        /// <summary>A bit field of a register, with its value.</summary>
        public struct TEscTableData
        {
            public string description;
            /// <summary>First bit, counted from the register's first byte.</summary>
            public ushort startBit;
            public ushort endBit;
            public ushort bitLength;
            /// <summary>"3" for one bit, "7:4" for several (end:start).</summary>
            public string bitsString;
            /// <summary>BOOL, BIT2..BIT7, USINT, UINT, UDINT or ULINT.</summary>
            public string typeString;
            public object value;
            /// <summary>The value's bytes, little-endian.</summary>
            public byte[] valueBytes;
            public string valueString;
            /// <summary>Named values; null when the field has none.</summary>
            public List<TEscEnumValue> enumValues;
        }

        /// <summary>A register with its value and bit fields.</summary>
        public struct TEscRegisterData
        {
            /// <summary>The register's offset (address of its first byte).</summary>
            public ushort index;
            public object value;
            public string valueString;
            public List<TEscTableData> subTables;
        }
        #endregion

        #region M_Variables
        private static readonly Lazy<List<EscRegister>> _ESC_REGISTERS = new Lazy<List<EscRegister>>(CreateEscRegisters);
        #endregion

        #region Public Methods
        /// <summary>
        /// The register map by offset: name, length in bytes, type (USINT, UINT, UDINT, ULINT or an array
        /// of bytes) and bit fields (with zero values). A new map each call.
        /// </summary>
        public static Dictionary<ushort, Tuple<string, ushort, string, List<TEscTableData>>> GetescRegisterMap()
        {
            Dictionary<ushort, Tuple<string, ushort, string, List<TEscTableData>>> map = new Dictionary<ushort, Tuple<string, ushort, string, List<TEscTableData>>>();
            foreach (EscRegister register in _ESC_REGISTERS.Value)
            {
                map.Add(register.Offset, Tuple.Create(register.Name, register.Length, register.Type, register.Fields.ToList()));
            }
            return map;
        }

        /// <summary>
        /// The register at an offset with zero values.
        /// </summary>
        /// <returns>false when the map has no register there.</returns>
        public static bool createEscRegisterData(ushort index, out TEscRegisterData data)
        {
            EscRegister register = FindEscRegister(index);
            if (register == null)
            {
                data = new TEscRegisterData { index = index, subTables = new List<TEscTableData>() };
                return false;
            }
            data = DecodeEscRegister(register, new byte[register.Length], 0);
            return true;
        }

        /// <summary>
        /// The address range to read for registers from startIndex to endIndex: the end is moved to the last
        /// byte of the register it falls in.
        /// </summary>
        public static void convEscIndexToAddress(ushort startIndex, ushort endIndex, out ushort startAddress, out ushort endAddress)
        {
            startAddress = startIndex;
            endAddress = endIndex;
            foreach (EscRegister register in _ESC_REGISTERS.Value)
            {
                if (register.Offset <= endIndex && endIndex < register.Offset + register.Length)
                {
                    endAddress = (ushort)(register.Offset + register.Length - 1);
                }
            }
        }

        /// <summary>
        /// The registers of the map that lie wholly in an ESC upload file (the bytes from startAddress).
        /// </summary>
        /// <returns>false, with no registers, when the file cannot be read.</returns>
        public static bool convertToolCommEscData(string fileName, ushort startAddress, ushort endAddress, out List<TEscRegisterData> registers)
        {
            registers = new List<TEscRegisterData>();
            byte[] data = ReadUpload(fileName);
            if (data == null)
            {
                return false;
            }
            foreach (EscRegister register in _ESC_REGISTERS.Value)
            {
                int position = register.Offset - startAddress;
                int last = register.Offset + register.Length - 1;
                if (register.Offset >= startAddress && last <= endAddress && position + register.Length <= data.Length)
                {
                    registers.Add(DecodeEscRegister(register, data, position));
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the download file for a whole register: the new value when it is a number (decimal, 0x
        /// hex), else the register put together from the values of its bit fields.
        /// </summary>
        public static bool makeToolCommEscDataDownloadFileByRegisterWithValue(string fileName, TEscRegisterData register, string newValue)
        {
            EscRegister definition = FindEscRegister(register.index);
            int length = definition != null ? definition.Length : Math.Max(1, ByteSize(register.value));
            byte[] data = new byte[length];
            decimal number;
            if (TryParseNumber(newValue, out number))
            {
                SetBits(data, 0, Math.Min(64, 8 * length) - 1, number < 0 ? unchecked((ulong)(long)number) : (ulong)number);
            }
            else
            {
                SetBits(data, 0, Math.Min(64, 8 * length) - 1, ToUInt64Bits(register.value));
                foreach (TEscTableData field in register.subTables ?? new List<TEscTableData>())
                {
                    SetBits(data, field.startBit, field.endBit, ToUInt64Bits(field.value));
                }
            }
            return WriteDownload(fileName, data);
        }

        /// <summary>
        /// Writes the download file for one bit field: the register value with the field's bits replaced by
        /// the new value (a named value, or a number).
        /// </summary>
        /// <returns>false when the register or field is unknown, or the value is no number.</returns>
        public static bool makeToolCommEscDataDownloadFileBySubTable(string fileName, ushort index, string bits, string newValue, object registerValue)
        {
            EscRegister register = FindEscRegister(index);
            if (register == null)
            {
                return false;
            }
            TEscTableData field = register.Fields.FirstOrDefault(f => f.bitsString == bits);
            if (field.bitsString == null)
            {
                return false;
            }
            ulong fieldValue;
            if (!TryParseFieldValue(field, newValue, out fieldValue))
            {
                return false;
            }
            byte[] data = new byte[register.Length];
            SetBits(data, 0, Math.Min(64, 8 * register.Length) - 1, ToUInt64Bits(registerValue));
            SetBits(data, field.startBit, field.endBit, fieldValue);
            return WriteDownload(fileName, data);
        }
        #endregion

        #region Private Methods
        private static EscRegister FindEscRegister(ushort offset)
        {
            return _ESC_REGISTERS.Value.FirstOrDefault(r => r.Offset == offset);
        }

        /// <summary>A register and its fields decoded from the bytes at a position.</summary>
        private static TEscRegisterData DecodeEscRegister(EscRegister register, byte[] data, int position)
        {
            byte[] bytes = new byte[register.Length];
            Array.Copy(data, position, bytes, 0, register.Length);
            ulong raw = GetBits(bytes, 0, Math.Min(64, 8 * register.Length) - 1);
            object value = BoxByWidth(raw, register.Length <= 8 ? 8 * register.Length : 64);
            List<TEscTableData> fields = new List<TEscTableData>();
            foreach (TEscTableData definition in register.Fields)
            {
                TEscTableData field = definition;
                field.value = BoxByWidth(GetBits(bytes, field.startBit, field.endBit), field.bitLength);
                field.valueBytes = NumGetByte(field.value, Endian.Little);
                field.valueString = FormatEscValue(field.typeString, field.value);
                fields.Add(field);
            }
            return new TEscRegisterData
            {
                index = register.Offset,
                value = value,
                valueString = FormatEscValue(register.Type, value),
                subTables = fields,
            };
        }

        /// <summary>As the diagnosis page formats register values: USINT 2, UINT 4, others 8 hex digits.</summary>
        private static string FormatEscValue(string type, object value)
        {
            string format = type == "USINT" ? "{0} (0x{0:X2})" : type == "UINT" ? "{0} (0x{0:X4})" : "{0} (0x{0:X8})";
            return String.Format(CultureInfo.InvariantCulture, format, value);
        }

        private static bool TryParseFieldValue(TEscTableData field, string text, out ulong value)
        {
            value = 0;
            text = (text ?? String.Empty).Trim();
            if (field.enumValues != null && field.enumValues.Any(e => e.value == text))
            {
                return field.bitLength < TBITSIZE.BYTE ? TryParseBinary(text, out value) : UInt64.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
            }
            decimal number;
            if (!TryParseNumber(text, out number))
            {
                return false;
            }
            value = number < 0 ? unchecked((ulong)(long)number) : (ulong)number;
            return true;
        }

        private static object BoxByWidth(ulong value, int bits)
        {
            if (bits <= 8)
            {
                return (byte)value;
            }
            if (bits <= 16)
            {
                return (ushort)value;
            }
            if (bits <= 32)
            {
                return (uint)value;
            }
            return value;
        }

        /// <summary>Bits start..end (at most 64) of little-endian bytes.</summary>
        private static ulong GetBits(byte[] bytes, int start, int end)
        {
            ulong value = 0;
            for (int bit = Math.Min(end, start + 63); bit >= start; bit--)
            {
                int index = bit / 8;
                ulong set = index < bytes.Length ? (ulong)((bytes[index] >> (bit % 8)) & 1) : 0UL;
                value = (value << 1) | set;
            }
            return value;
        }

        private static void SetBits(byte[] bytes, int start, int end, ulong value)
        {
            for (int bit = start; bit <= end && bit - start < 64; bit++)
            {
                int index = bit / 8;
                if (index >= bytes.Length)
                {
                    break;
                }
                byte mask = (byte)(1 << (bit % 8));
                bytes[index] = ((value >> (bit - start)) & 1) != 0 ? (byte)(bytes[index] | mask) : (byte)(bytes[index] & ~mask);
            }
        }

        /// <summary>A bit field with zero value; named values as "value=name", the value decimal or 0x hex.</summary>
        private static TEscTableData EscField(int startBit, int endBit, string description, params string[] namedValues)
        {
            ushort bits = (ushort)(endBit - startBit + 1);
            TEscTableData field = new TEscTableData
            {
                description = description,
                startBit = (ushort)startBit,
                endBit = (ushort)endBit,
                bitLength = bits,
                bitsString = startBit == endBit ? startBit.ToString(CultureInfo.InvariantCulture)
                    : String.Format(CultureInfo.InvariantCulture, "{0}:{1}", endBit, startBit),
                typeString = bits == 1 ? "BOOL" : bits < 8 ? "BIT" + bits.ToString(CultureInfo.InvariantCulture)
                    : bits == 8 ? "USINT" : bits <= 16 ? "UINT" : bits <= 32 ? "UDINT" : "ULINT",
            };
            if (namedValues.Length > 0)
            {
                field.enumValues = namedValues.Select(text =>
                {
                    int separator = text.IndexOf('=');
                    ulong number = (ulong)ParseNumber(text.Substring(0, separator));
                    return new TEscEnumValue
                    {
                        name = text.Substring(separator + 1),
                        value = bits < TBITSIZE.BYTE ? Convert.ToString((byte)number, 2) : number.ToString(CultureInfo.InvariantCulture),
                    };
                }).ToList();
            }
            return field;
        }

        private static List<EscRegister> CreateEscRegisters()
        {
            string[] portTypes = { "0=Not implemented", "1=Not configured (SII EEPROM)", "2=EBUS", "3=MII/RMII/RGMII" };
            string[] loopModes = { "0=Auto", "1=Auto Close", "2=Open", "3=Closed" };
            string[] states = { "1=Init", "2=Pre-Operational", "3=Bootstrap", "4=Safe-Operational", "8=Operational" };
            string[] offOn = { "0=No", "1=Yes" };
            List<EscRegister> registers = new List<EscRegister>
            {
                new EscRegister(0x0000, "Type", 1),
                new EscRegister(0x0001, "Revision", 1),
                new EscRegister(0x0002, "Build", 2),
                new EscRegister(0x0004, "FMMUs Supported", 1),
                new EscRegister(0x0005, "SyncManagers Supported", 1),
                new EscRegister(0x0006, "RAM Size", 1),
                new EscRegister(0x0007, "Port Descriptor", 1,
                    EscField(0, 1, "Port 0", portTypes), EscField(2, 3, "Port 1", portTypes),
                    EscField(4, 5, "Port 2", portTypes), EscField(6, 7, "Port 3", portTypes)),
                new EscRegister(0x0008, "ESC Features Supported", 2,
                    EscField(0, 0, "FMMU Operation", "0=Bit oriented", "1=Byte oriented"),
                    EscField(2, 2, "Distributed Clocks", "0=Not available", "1=Available"),
                    EscField(3, 3, "Distributed Clocks (width)", "0=32 bit", "1=64 bit"),
                    EscField(4, 4, "Low Jitter EBUS", offOn),
                    EscField(5, 5, "Enhanced Link Detection EBUS", offOn),
                    EscField(6, 6, "Enhanced Link Detection MII", offOn),
                    EscField(7, 7, "Separate Handling of FCS Errors", offOn),
                    EscField(8, 8, "Enhanced DC SYNC Activation", offOn),
                    EscField(9, 9, "EtherCAT LRW Command Support", "0=Supported", "1=Not supported"),
                    EscField(10, 10, "EtherCAT Read/Write Command Support", "0=Supported", "1=Not supported"),
                    EscField(11, 11, "Fixed FMMU/SyncManager Configuration", "0=Variable", "1=Fixed")),
                new EscRegister(0x0010, "Configured Station Address", 2),
                new EscRegister(0x0012, "Configured Station Alias", 2),
                new EscRegister(0x0100, "ESC DL Control", 4,
                    EscField(0, 0, "Forwarding Rule", "0=Forward non-EtherCAT frames", "1=Destroy non-EtherCAT frames"),
                    EscField(1, 1, "Temporary Use of Loop Control", "0=Permanent use", "1=Use for about 1 second"),
                    EscField(8, 9, "Loop Port 0", loopModes), EscField(10, 11, "Loop Port 1", loopModes),
                    EscField(12, 13, "Loop Port 2", loopModes), EscField(14, 15, "Loop Port 3", loopModes),
                    EscField(16, 18, "RX FIFO Size"),
                    EscField(19, 19, "EBUS Low Jitter", offOn),
                    EscField(24, 24, "Station Alias", "0=Ignore Station Alias", "1=Alias can be used")),
                new EscRegister(0x0110, "ESC DL Status", 2,
                    EscField(0, 0, "PDI Operational", offOn),
                    EscField(1, 1, "PDI Watchdog Status", "0=Expired", "1=Reloaded"),
                    EscField(2, 2, "Enhanced Link Detection", "0=Deactivated", "1=Activated"),
                    EscField(4, 4, "Physical Link on Port 0", offOn), EscField(5, 5, "Physical Link on Port 1", offOn),
                    EscField(6, 6, "Physical Link on Port 2", offOn), EscField(7, 7, "Physical Link on Port 3", offOn),
                    EscField(8, 8, "Loop Port 0", "0=Open", "1=Closed"),
                    EscField(9, 9, "Communication on Port 0", "0=No stable communication", "1=Communication established"),
                    EscField(10, 10, "Loop Port 1", "0=Open", "1=Closed"),
                    EscField(11, 11, "Communication on Port 1", "0=No stable communication", "1=Communication established"),
                    EscField(12, 12, "Loop Port 2", "0=Open", "1=Closed"),
                    EscField(13, 13, "Communication on Port 2", "0=No stable communication", "1=Communication established"),
                    EscField(14, 14, "Loop Port 3", "0=Open", "1=Closed"),
                    EscField(15, 15, "Communication on Port 3", "0=No stable communication", "1=Communication established")),
                new EscRegister(0x0120, "AL Control", 2,
                    EscField(0, 3, "Initiate State Transition", states),
                    EscField(4, 4, "Error Ind Ack", "0=No Ack of Error Ind", "1=Ack of Error Ind"),
                    EscField(5, 5, "Device Identification", "0=No request", "1=Device Identification request")),
                new EscRegister(0x0130, "AL Status", 2,
                    EscField(0, 3, "Actual State", states),
                    EscField(4, 4, "Error Ind", "0=Device is in the requested state", "1=Device has not entered the requested state"),
                    EscField(5, 5, "Device Identification", "0=Not valid", "1=Loaded")),
                new EscRegister(0x0134, "AL Status Code", 2),
                new EscRegister(0x0138, "RUN LED Override", 1),
                new EscRegister(0x0139, "ERR LED Override", 1),
                new EscRegister(0x0140, "PDI Control", 1,
                    EscField(0, 7, "Process Data Interface", "0=Interface deactivated", "4=Digital I/O", "5=SPI Slave",
                        "8=16 Bit asynchronous microcontroller", "9=8 Bit asynchronous microcontroller",
                        "10=16 Bit synchronous microcontroller", "11=8 Bit synchronous microcontroller")),
                new EscRegister(0x0141, "ESC Configuration", 1,
                    EscField(0, 0, "Device Emulation", offOn),
                    EscField(1, 1, "Enhanced Link Detection All Ports", offOn),
                    EscField(2, 2, "Distributed Clocks SYNC Out Unit", offOn),
                    EscField(3, 3, "Distributed Clocks Latch In Unit", offOn)),
                new EscRegister(0x0150, "PDI Configuration", 1),
                new EscRegister(0x0200, "ECAT Event Mask", 2),
                new EscRegister(0x0204, "PDI0 AL Event Mask", 4),
                new EscRegister(0x0210, "ECAT Event Request", 2,
                    EscField(0, 0, "DC Latch Event", offOn),
                    EscField(2, 2, "DL Status Event", offOn),
                    EscField(3, 3, "AL Status Event", offOn),
                    EscField(4, 11, "SyncManager Status Mirror")),
                new EscRegister(0x0220, "AL Event Request", 4,
                    EscField(0, 0, "AL Control Event", offOn),
                    EscField(1, 1, "DC Latch Event", offOn),
                    EscField(2, 2, "SYNC0 Status", offOn),
                    EscField(3, 3, "SYNC1 Status", offOn),
                    EscField(4, 4, "SyncManager Activation Register Changed", offOn),
                    EscField(6, 6, "Watchdog Process Data", offOn),
                    EscField(8, 23, "SyncManager Interrupts")),
            };
            for (int port = 0; port < 4; port++)
            {
                string name = " Port " + port.ToString(CultureInfo.InvariantCulture);
                registers.Add(new EscRegister((ushort)(0x0300 + 2 * port), "RX Error Counter" + name, 2,
                    EscField(0, 7, "Invalid Frame Counter" + name), EscField(8, 15, "RX Error Counter" + name)));
            }
            for (int port = 0; port < 4; port++)
            {
                registers.Add(new EscRegister((ushort)(0x0308 + port), "Forwarded RX Error Counter Port " + port.ToString(CultureInfo.InvariantCulture), 1));
            }
            registers.Add(new EscRegister(0x030C, "ECAT Processing Unit Error Counter", 1));
            registers.Add(new EscRegister(0x030D, "PDI Error Counter", 1));
            registers.Add(new EscRegister(0x030E, "PDI Error Code", 1));
            for (int port = 0; port < 4; port++)
            {
                registers.Add(new EscRegister((ushort)(0x0310 + port), "Lost Link Counter Port " + port.ToString(CultureInfo.InvariantCulture), 1));
            }
            registers.AddRange(new[]
            {
                new EscRegister(0x0400, "Watchdog Divider", 2),
                new EscRegister(0x0410, "Watchdog Time PDI", 2),
                new EscRegister(0x0420, "Watchdog Time Process Data", 2),
                new EscRegister(0x0440, "Watchdog Status Process Data", 2,
                    EscField(0, 0, "Watchdog Status of Process Data", "0=Watchdog Process Data expired", "1=Watchdog Process Data active or disabled")),
                new EscRegister(0x0442, "Watchdog Counter Process Data", 1),
                new EscRegister(0x0443, "Watchdog Counter PDI", 1),
                new EscRegister(0x0500, "EEPROM Configuration", 1,
                    EscField(0, 0, "EEPROM Control is Offered to PDI", offOn),
                    EscField(1, 1, "Force ECAT Access", "0=Do not change bit 0x0501.0", "1=Reset bit 0x0501.0 to 0")),
                new EscRegister(0x0501, "EEPROM PDI Access State", 1),
                new EscRegister(0x0502, "EEPROM Control/Status", 2,
                    EscField(0, 0, "ECAT Write Enable", offOn),
                    EscField(5, 5, "EEPROM Emulation", offOn),
                    EscField(6, 6, "Supported Number of EEPROM Read Bytes", "0=4 Bytes", "1=8 Bytes"),
                    EscField(7, 7, "Selected EEPROM Algorithm", "0=1 address byte", "1=2 address bytes"),
                    EscField(8, 10, "Command Register", "0=Idle", "1=Read", "2=Write", "4=Reload"),
                    EscField(11, 11, "Checksum Error in ESC Configuration Area", offOn),
                    EscField(12, 12, "EEPROM Loading Status", "0=EEPROM loaded, device information ok", "1=EEPROM not loaded"),
                    EscField(13, 13, "Error Acknowledge/Command", offOn),
                    EscField(14, 14, "Error Write Enable", offOn),
                    EscField(15, 15, "Busy", "0=EEPROM interface is idle", "1=EEPROM interface is busy")),
                new EscRegister(0x0504, "EEPROM Address", 4),
                new EscRegister(0x0508, "EEPROM Data", 8),
                new EscRegister(0x0510, "MII Management Control/Status", 2),
                new EscRegister(0x0900, "DC Receive Times and System Time", 0x36,
                    EscField(0, 31, "Receive Time Port 0"),
                    EscField(32, 63, "Receive Time Port 1"),
                    EscField(64, 95, "Receive Time Port 2"),
                    EscField(96, 127, "Receive Time Port 3"),
                    EscField(128, 191, "System Time"),
                    EscField(192, 255, "Receive Time ECAT Processing Unit"),
                    EscField(256, 319, "System Time Offset"),
                    EscField(320, 351, "System Time Delay"),
                    EscField(352, 382, "System Time Difference"),
                    EscField(383, 383, "System Time Difference Sign", "0=Local copy of System Time not smaller than received System Time", "1=Local copy of System Time smaller than received System Time"),
                    EscField(384, 398, "Speed Counter Start"),
                    EscField(400, 415, "Speed Counter Diff"),
                    EscField(416, 419, "System Time Difference Filter Depth"),
                    EscField(424, 427, "Speed Counter Filter Depth")),
                new EscRegister(0x0980, "Cyclic Unit Control", 1,
                    EscField(0, 0, "SYNC Out Unit Control", "0=ECAT controlled", "1=PDI controlled"),
                    EscField(4, 4, "Latch In Unit 0", "0=ECAT controlled", "1=PDI controlled"),
                    EscField(5, 5, "Latch In Unit 1", "0=ECAT controlled", "1=PDI controlled")),
                new EscRegister(0x0981, "Activation", 1,
                    EscField(0, 0, "Sync Out Unit Activation", "0=Deactivated", "1=Activated"),
                    EscField(1, 1, "SYNC0 Generation", "0=Deactivated", "1=Activated"),
                    EscField(2, 2, "SYNC1 Generation", "0=Deactivated", "1=Activated"),
                    EscField(3, 3, "Auto-Activation by Writing Start Time", offOn)),
                new EscRegister(0x0982, "Pulse Length of SyncSignals", 2),
                new EscRegister(0x0984, "Activation Status", 1),
                new EscRegister(0x098E, "SYNC0 Status", 1),
                new EscRegister(0x098F, "SYNC1 Status", 1),
                new EscRegister(0x0990, "Start Time Cyclic Operation", 8),
                new EscRegister(0x0998, "Next SYNC1 Pulse", 8),
                new EscRegister(0x09A0, "SYNC0 Cycle Time", 4),
                new EscRegister(0x09A4, "SYNC1 Cycle Time", 4),
            });
            return registers.OrderBy(r => r.Offset).ToList();
        }
        #endregion

        #region Nested Types
        /// <summary>A register of the map.</summary>
        private sealed class EscRegister
        {
            internal EscRegister(ushort offset, string name, int length, params TEscTableData[] fields)
            {
                Offset = offset;
                Name = name;
                Length = (ushort)length;
                Fields = fields.ToList();
            }

            internal ushort Offset { get; private set; }

            internal string Name { get; private set; }

            /// <summary>Bytes.</summary>
            internal ushort Length { get; private set; }

            internal List<TEscTableData> Fields { get; private set; }

            /// <summary>USINT, UINT, UDINT, ULINT, or an array of bytes for longer blocks.</summary>
            internal string Type
            {
                get
                {
                    switch (Length)
                    {
                        case 1:
                            return "USINT";
                        case 2:
                            return "UINT";
                        case 4:
                            return "UDINT";
                        case 8:
                            return "ULINT";
                        default:
                            return String.Format(CultureInfo.InvariantCulture, "ARRAY [0..{0}] OF BYTE", Length - 1);
                    }
                }
            }
        }
        #endregion
    }
}
