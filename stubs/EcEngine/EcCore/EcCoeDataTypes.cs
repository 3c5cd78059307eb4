// Stand-in for the engine (EcCore): not the real engine.
// The CoE data types the stand-in knows (the ESI base type names: BOOL, USINT, UINT, ..., STRING(n)):
// their bit size and kind, and the conversion of values between CLR values, CoE bytes (little endian)
// and display text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EcCore
{
    internal sealed class EcCoeDataType
    {
        #region Types

        internal enum EKind
        {
            Bool,
            Unsigned,
            Signed,
            Real,
            String,
            OctetString,
            UnicodeString,
            Unknown,
        }

        #endregion

        #region Table

        private static readonly Dictionary<string, EcCoeDataType> _BASE_TYPES = new Dictionary<string, EcCoeDataType>(StringComparer.OrdinalIgnoreCase);

        static EcCoeDataType()
        {
            Add("BOOL", 1, EKind.Bool, EcCoeOdDataType.Bool);
            Add("BYTE", 8, EKind.Unsigned, EcCoeOdDataType.Byte);
            Add("WORD", 16, EKind.Unsigned, EcCoeOdDataType.Word);
            Add("DWORD", 32, EKind.Unsigned, EcCoeOdDataType.Dword);
            Add("SINT", 8, EKind.Signed, EcCoeOdDataType.Numerical);
            Add("INT", 16, EKind.Signed, EcCoeOdDataType.Numerical2);
            Add("INT24", 24, EKind.Signed, EcCoeOdDataType.Numerical3);
            Add("DINT", 32, EKind.Signed, EcCoeOdDataType.Numerical4);
            Add("INT40", 40, EKind.Signed, EcCoeOdDataType.Numerical5);
            Add("INT48", 48, EKind.Signed, EcCoeOdDataType.Numerical6);
            Add("INT56", 56, EKind.Signed, EcCoeOdDataType.Numerical7);
            Add("LINT", 64, EKind.Signed, EcCoeOdDataType.Numerical8);
            Add("USINT", 8, EKind.Unsigned, EcCoeOdDataType.UnsignedNumerical);
            Add("UINT", 16, EKind.Unsigned, EcCoeOdDataType.UnsignedNumerical2);
            Add("UINT24", 24, EKind.Unsigned, EcCoeOdDataType.UnsignedNumerical3);
            Add("UDINT", 32, EKind.Unsigned, EcCoeOdDataType.UnsignedNumerical4);
            Add("UINT40", 40, EKind.Unsigned, EcCoeOdDataType.UnsignedNumerical5);
            Add("UINT48", 48, EKind.Unsigned, EcCoeOdDataType.UnsignedNumerical6);
            Add("UINT56", 56, EKind.Unsigned, EcCoeOdDataType.UnsignedNumerical7);
            Add("ULINT", 64, EKind.Unsigned, EcCoeOdDataType.UnsignedNumerical8);
            Add("REAL", 32, EKind.Real, EcCoeOdDataType.Real);
            Add("LREAL", 64, EKind.Real, EcCoeOdDataType.Real2);
            Add("BIT1", 1, EKind.Unsigned, EcCoeOdDataType.Bit1);
            Add("BIT2", 2, EKind.Unsigned, EcCoeOdDataType.Bit2);
            Add("BIT3", 3, EKind.Unsigned, EcCoeOdDataType.Bit3);
            Add("BIT4", 4, EKind.Unsigned, EcCoeOdDataType.Bit4);
            Add("BIT5", 5, EKind.Unsigned, EcCoeOdDataType.Bit5);
            Add("BIT6", 6, EKind.Unsigned, EcCoeOdDataType.Bit6);
            Add("BIT7", 7, EKind.Unsigned, EcCoeOdDataType.Bit7);
            Add("BIT8", 8, EKind.Unsigned, EcCoeOdDataType.Byte);
        }

        private static void Add(string name, int bitSize, EKind kind, EcCoeOdDataType odType)
        {
            _BASE_TYPES[name] = new EcCoeDataType(name, bitSize, kind, odType);
        }

        /// <summary>The base types in the order the data type lists show them.</summary>
        internal static IEnumerable<EcCoeDataType> BaseTypes
        {
            get { return _BASE_TYPES.Values; }
        }

        #endregion

        #region Constructors

        internal EcCoeDataType(string name, int bitSize, EKind kind, EcCoeOdDataType odType)
        {
            Name = name;
            BitSize = bitSize;
            Kind = kind;
            OdType = odType;
        }

        #endregion

        #region Properties

        internal string Name { get; private set; }

        internal int BitSize { get; private set; }

        internal EKind Kind { get; private set; }

        internal EcCoeOdDataType OdType { get; private set; }

        internal int ByteSize
        {
            get { return Math.Max(1, (BitSize + 7) / 8); }
        }

        /// <summary>True for the text and byte-string types, whose value the program keeps as text only.</summary>
        internal bool IsText
        {
            get { return Kind == EKind.String || Kind == EKind.OctetString || Kind == EKind.UnicodeString; }
        }

        #endregion

        #region Look-up

        /// <summary>
        /// The type of that ESI name: a base type, STRING(n), OCTET_STRING(n), UNICODE_STRING(n);
        /// for any other name (a record or an ESI-defined type) the given bit size and kind Unknown.
        /// </summary>
        internal static EcCoeDataType Get(string name, int bitSize)
        {
            name = (name ?? string.Empty).Trim();
            EcCoeDataType type;
            if (_BASE_TYPES.TryGetValue(name, out type))
            {
                return type;
            }
            var upper = name.ToUpperInvariant();
            if (upper.StartsWith("STRING") || upper.StartsWith("VISIBLE_STRING"))
            {
                return new EcCoeDataType(name, bitSize > 0 ? bitSize : 8 * Length(name), EKind.String, EcCoeOdDataType.STRING);
            }
            if (upper.StartsWith("OCTET_STRING"))
            {
                return new EcCoeDataType(name, bitSize > 0 ? bitSize : 8 * Length(name), EKind.OctetString, EcCoeOdDataType.Ostring);
            }
            if (upper.StartsWith("UNICODE_STRING"))
            {
                return new EcCoeDataType(name, bitSize > 0 ? bitSize : 16 * Length(name), EKind.UnicodeString, EcCoeOdDataType.Ustring);
            }
            return new EcCoeDataType(name, bitSize, EKind.Unknown, EcCoeOdDataType.Unknown);
        }

        /// <summary>The base type an EcCoeOdDataType stands for (null for the non-numeric ones).</summary>
        internal static EcCoeDataType Get(EcCoeOdDataType odType)
        {
            return _BASE_TYPES.Values.FirstOrDefault(t => t.OdType == odType);
        }

        private static int Length(string name)
        {
            int open = name.IndexOf('('), close = name.IndexOf(')');
            int length;
            if (open >= 0 && close > open && int.TryParse(name.Substring(open + 1, close - open - 1), out length))
            {
                return length;
            }
            return 0;
        }

        #endregion

        #region Conversions

        /// <summary>CoE bytes (little endian) to the CLR value of the type; text types give their text.</summary>
        internal object Decode(byte[] data)
        {
            data = data ?? new byte[0];
            switch (Kind)
            {
                case EKind.Bool:
                    return data.Length > 0 && (data[0] & 1) != 0;
                case EKind.Real:
                    var real = Fit(data, BitSize > 32 ? 8 : 4);
                    return BitSize > 32 ? (object)BitConverter.ToDouble(real, 0) : BitConverter.ToSingle(real, 0);
                case EKind.String:
                    return Encoding.ASCII.GetString(data).TrimEnd('\0');
                case EKind.UnicodeString:
                    return Encoding.Unicode.GetString(data).TrimEnd('\0');
                case EKind.OctetString:
                case EKind.Unknown:
                    return EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(data);
            }
            ulong raw = 0;
            for (int i = 0; i < Math.Min(8, Math.Min(data.Length, ByteSize)); i++)
            {
                raw |= (ulong)data[i] << (8 * i);
            }
            if (BitSize < 64)
            {
                raw &= (1UL << BitSize) - 1;
            }
            if (Kind == EKind.Signed)
            {
                long signed = BitSize < 64 && (raw & (1UL << (BitSize - 1))) != 0 ? (long)(raw | ~((1UL << BitSize) - 1)) : (long)raw;
                switch (BitSize)
                {
                    case 8: return (sbyte)signed;
                    case 16: return (short)signed;
                    case 24:
                    case 32: return (int)signed;
                    default: return signed;
                }
            }
            if (BitSize <= 8)
            {
                return (byte)raw;
            }
            if (BitSize <= 16)
            {
                return (ushort)raw;
            }
            if (BitSize <= 32)
            {
                return (uint)raw;
            }
            return raw;
        }

        /// <summary>
        /// A value (CLR number, bool, text, enum item with a Value) to CoE bytes (little endian, ByteSize bytes);
        /// null when it does not convert.
        /// </summary>
        internal byte[] Encode(object value)
        {
            switch (Kind)
            {
                case EKind.String:
                    return Fit(Encoding.ASCII.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty), BitSize > 0 ? ByteSize : -1);
                case EKind.UnicodeString:
                    return Fit(Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty), BitSize > 0 ? ByteSize : -1);
                case EKind.OctetString:
                case EKind.Unknown:
                    return value as byte[] ?? EcSlaveCoe.OdTypeHelper.ConvertStringToByteArray(Convert.ToString(value, CultureInfo.InvariantCulture));
                case EKind.Real:
                    double number;
                    if (!TryGetDouble(value, out number))
                    {
                        return null;
                    }
                    return BitSize > 32 ? BitConverter.GetBytes(number) : BitConverter.GetBytes((float)number);
            }
            long integer;
            if (!TryGetInteger(value, out integer))
            {
                return null;
            }
            var data = new byte[ByteSize];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)((ulong)integer >> (8 * i));
            }
            return data;
        }

        /// <summary>Display text of a value: bool names, decimal (and hex for unsigned types), reals, text.</summary>
        internal string Format(object value, bool withHex)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (IsText || Kind == EKind.Unknown)
            {
                var bytes = value as byte[];
                return bytes != null ? EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            var typed = Decode(Encode(value));
            if (typed == null)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            switch (Kind)
            {
                case EKind.Bool:
                    return EcSlaveCoe.OdTypeHelper.BoolConstants[(bool)typed ? 1 : 0].Name;
                case EKind.Real:
                    return Convert.ToString(typed, CultureInfo.InvariantCulture);
                case EKind.Signed:
                    return Convert.ToString(typed, CultureInfo.InvariantCulture);
            }
            var text = Convert.ToString(typed, CultureInfo.InvariantCulture);
            if (!withHex)
            {
                return text;
            }
            return string.Format(CultureInfo.InvariantCulture, "{0} (0x{1})", text,
                Convert.ToUInt64(typed).ToString("X" + (ByteSize * 2), CultureInfo.InvariantCulture));
        }

        /// <summary>The typed CLR value of any accepted input (null when it does not convert).</summary>
        internal object ToValue(object value)
        {
            if (IsText)
            {
                return value == null ? null : Decode(Encode(value));
            }
            var data = Encode(value);
            return data == null ? null : Decode(data);
        }

        #endregion

        #region Helpers

        private static byte[] Fit(byte[] data, int length)
        {
            if (length < 0 || data.Length == length)
            {
                return data;
            }
            var result = new byte[length];
            Array.Copy(data, result, Math.Min(length, data.Length));
            return result;
        }

        private static object Unwrap(object value)
        {
            var enumItem = value as EcSlaveCoe.EnumItem;
            if (enumItem != null)
            {
                return enumItem.Value;
            }
            var boolItem = value as EcSlaveCoe.CoeTypeHelper.BoolConstant;
            if (boolItem != null)
            {
                return boolItem.Value;
            }
            return value;
        }

        private static bool TryGetInteger(object value, out long result)
        {
            value = Unwrap(value);
            result = 0;
            if (value == null)
            {
                return false;
            }
            if (value is bool)
            {
                result = (bool)value ? 1 : 0;
                return true;
            }
            if (value is ulong)
            {
                result = unchecked((long)(ulong)value);
                return true;
            }
            if (value is float || value is double || value is decimal)
            {
                result = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                return true;
            }
            if (value is IConvertible && !(value is string))
            {
                try
                {
                    result = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            var text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            int bracket = text.IndexOf(" (", StringComparison.Ordinal);
            if (bracket > 0)
            {
                text = text.Substring(0, bracket);
            }
            for (int i = 0; i < EcSlaveCoe.OdTypeHelper.BoolConstants.Count; i++)
            {
                if (string.Equals(text, EcSlaveCoe.OdTypeHelper.BoolConstants[i].Name, StringComparison.OrdinalIgnoreCase))
                {
                    result = i;
                    return true;
                }
            }
            bool flag;
            if (bool.TryParse(text, out flag))
            {
                result = flag ? 1 : 0;
                return true;
            }
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || text.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
            {
                ulong hex;
                if (ulong.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex))
                {
                    result = unchecked((long)hex);
                    return true;
                }
                return false;
            }
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return true;
            }
            ulong big;
            if (ulong.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out big))
            {
                result = unchecked((long)big);
                return true;
            }
            return false;
        }

        private static bool TryGetDouble(object value, out double result)
        {
            value = Unwrap(value);
            result = 0;
            if (value == null)
            {
                return false;
            }
            if (value is IConvertible && !(value is string))
            {
                try
                {
                    result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        #endregion
    }
}
