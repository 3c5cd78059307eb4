using System;
using System.Globalization;
using System.Text;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// How the variables list reaches the process image in the unit memory (UM) of the PLC that
    /// acts as master: where each direction starts, how a variable's UM address is written, and
    /// how the bits of a variable turn into a value and back. Kept apart from the view model so
    /// that it runs without WPF.
    /// </summary>
    public static class VariablesPdoListViewModelUm
    {
        /// <summary>
        /// First UM word of the input process image (TxPDO data, slave to master).
        /// </summary>
        public const uint UM_INPUT_AREA_ADDRESS = 0x1000;

        /// <summary>
        /// First UM word of the output process image (RxPDO data, master to slave).
        /// </summary>
        public const uint UM_OUTPUT_AREA_ADDRESS = 0x7000;

        /// <summary>
        /// Bits in one UM word.
        /// </summary>
        public const uint UM_WORD_BITS = 16;

        /// <summary>
        /// The UM address of a variable: "UM" and the word number, plus ".bit" (hex) for a
        /// variable that does not start on a word.
        /// </summary>
        /// <param name="input">True for an input variable</param>
        /// <param name="bitOffset">Bit offset in the process image of its direction</param>
        /// <param name="bitSize">Size in bits</param>
        public static string FormatUmAddress(bool input, uint bitOffset, uint bitSize)
        {
            uint word = (input ? UM_INPUT_AREA_ADDRESS : UM_OUTPUT_AREA_ADDRESS) + bitOffset / UM_WORD_BITS;
            uint bit = bitOffset % UM_WORD_BITS;
            if (bit != 0 || bitSize < 8)
            {
                return String.Format("UM{0:D5}.{1:X}", word, bit);
            }
            return String.Format("UM{0:D5}", word);
        }

        /// <summary>
        /// Turns the bits of a variable (little endian, as EtherCAT and the UM words hold them)
        /// into a value of the type its data type names.
        /// </summary>
        /// <param name="data">Bytes read</param>
        /// <param name="bitOffset">First bit of the variable in <paramref name="data"/></param>
        /// <param name="bitSize">Size in bits</param>
        /// <param name="datatype">Data type name (e.g. "BOOL", "INT", "STRING(8)")</param>
        /// <returns>bool, an integer or floating point type, a string, or null if out of range</returns>
        public static object DecodeValue(byte[] data, uint bitOffset, uint bitSize, string datatype)
        {
            if (data == null || bitSize == 0 || (bitOffset + bitSize + 7) / 8 > data.Length)
            {
                return null;
            }

            string type = (datatype ?? String.Empty).Trim().ToUpperInvariant();

            if (bitSize > 64)
            {
                byte[] bytes = GetBytes(data, bitOffset, bitSize);
                if (type.StartsWith("STRING"))
                {
                    return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
                }
                return BitConverter.ToString(bytes).Replace("-", " ");
            }

            ulong raw = 0;
            for (int n = 0; n < bitSize; ++n)
            {
                uint bit = bitOffset + (uint)n;
                if ((data[bit / 8] & (1 << (int)(bit % 8))) != 0)
                {
                    raw |= 1UL << n;
                }
            }

            switch (type)
            {
                case "BOOL":
                case "BIT":
                case "BIT1":
                    return raw != 0;
                case "SINT":
                    return (sbyte)raw;
                case "INT":
                    return (short)raw;
                case "DINT":
                    return (int)raw;
                case "LINT":
                    return (long)raw;
                case "USINT":
                case "BYTE":
                    return (byte)raw;
                case "UINT":
                case "WORD":
                    return (ushort)raw;
                case "UDINT":
                case "DWORD":
                    return (uint)raw;
                case "REAL":
                    return BitConverter.ToSingle(BitConverter.GetBytes((uint)raw), 0);
                case "LREAL":
                    return BitConverter.Int64BitsToDouble((long)raw);
            }

            if (type.StartsWith("STRING"))
            {
                return Encoding.ASCII.GetString(GetBytes(data, bitOffset, bitSize)).TrimEnd('\0');
            }
            if (bitSize == 1)
            {
                return raw != 0;
            }
            if (bitSize <= 8)
            {
                return (byte)raw;
            }
            if (bitSize <= 16)
            {
                return (ushort)raw;
            }
            if (bitSize <= 32)
            {
                return (uint)raw;
            }
            return raw;
        }

        private static byte[] GetBytes(byte[] data, uint bitOffset, uint bitSize)
        {
            byte[] bytes = new byte[(bitSize + 7) / 8];
            for (uint n = 0; n < bitSize; ++n)
            {
                uint bit = bitOffset + n;
                if ((data[bit / 8] & (1 << (int)(bit % 8))) != 0)
                {
                    bytes[n / 8] |= (byte)(1 << (int)(n % 8));
                }
            }
            return bytes;
        }

        /// <summary>
        /// Converts an entered value to the type DecodeValue gives for the data type; integers
        /// may be given in hex ("0x..").
        /// </summary>
        /// <returns>The typed value, or null if it does not fit the data type</returns>
        public static object ParseValue(object value, string datatype, uint bitSize)
        {
            if (value == null)
            {
                return null;
            }

            Type type = GetValueType(datatype, bitSize);
            if (type == null)
            {
                // strings and byte arrays are passed on as entered
                return value.ToString();
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            try
            {
                if (type == typeof(bool))
                {
                    if (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (text == "0" || text.Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    return null;
                }
                if (type == typeof(float) || type == typeof(double))
                {
                    return Convert.ChangeType(Double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture),
                                              type, CultureInfo.InvariantCulture);
                }
                if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    ulong raw = UInt64.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    if (bitSize < 64 && (raw >> (int)bitSize) != 0)
                    {
                        return null;
                    }
                    // the bit pattern as entered, also for signed types
                    return DecodeValue(BitConverter.GetBytes(raw), 0, bitSize, datatype);
                }
                return Convert.ChangeType(Decimal.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture),
                                          type, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// The .NET type of a value of a data type (null for strings and byte arrays).
        /// </summary>
        private static Type GetValueType(string datatype, uint bitSize)
        {
            if (bitSize > 64)
            {
                return null;
            }
            object sample = DecodeValue(new byte[8], 0, bitSize, datatype);
            return (sample == null || sample is string) ? null : sample.GetType();
        }
    }
}
