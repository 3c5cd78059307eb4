// Stand-in for the engine (EcResources): not the real engine.
// A CoE object dictionary as a list of sub-index records (TObjects), sorted by index and sub-index, with the
// data types of ETG.1000.6 (ENUM_EC_TYPE values are the data type codes; the CANopen-style names are
// aliases of the same codes). Values are typed by their data type (UNSIGNED8 a byte, INTEGER16 a short,
// ...; text and octet types have no settingValue, only their stringValue). xmlExport/xmlImport write and
// read the CoE data file of the stand-in, also used for the CoE files exchanged with the host (EcFuncs):
//   <CoeData>
//     <Object Index="#x1018" SubIndex="1" Name="Vendor ID" Type="UDINT" BitLength="32" Access="#x0007" Value="3790"/>
//   </CoeData>
// Index and SubIndex (decimal, #x or 0x hex), Type (an ESI type name such as UINT or STRING(10), an
// ENUM_EC_TYPE name, or the data type code), BitLength (optional for fixed-size types), Access (the SDO
// information access word, or RO/RW/WO with " P" for PDO mappable; see EcFuncs.Coe_Object_Flags) and Value
// (decimal number, TRUE/FALSE, the text, or the octets as hex bytes "01 A0 ...").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using EcCore;

namespace EcResources
{
    /// <summary>
    /// CoE object dictionary records, keyed by index and sub-index.
    /// </summary>
    public class ObjectDictionaryList
    {
        #region Types
        /// <summary>
        /// Data types: the ETG.1000.6 data type codes (ET_*), with the CANopen names as aliases.
        /// </summary>
        public enum ENUM_EC_TYPE
        {
            ET_NONE = 0x0000,
            ET_BOOL = 0x0001,
            ET_INT8 = 0x0002,
            ET_INT16 = 0x0003,
            ET_INT32 = 0x0004,
            ET_UINT8 = 0x0005,
            ET_UINT16 = 0x0006,
            ET_UINT32 = 0x0007,
            ET_REAL32 = 0x0008,
            ET_VSTRING = 0x0009,
            ET_OSTRING = 0x000A,
            ET_USTRING = 0x000B,
            ET_TIMEOFDAY = 0x000C,
            ET_TIMEDIFF = 0x000D,
            ET_DOMAIN = 0x000F,
            ET_INT24 = 0x0010,
            ET_REAL64 = 0x0011,
            ET_INT40 = 0x0012,
            ET_INT48 = 0x0013,
            ET_INT56 = 0x0014,
            ET_INT64 = 0x0015,
            ET_UINT24 = 0x0016,
            ET_UINT40 = 0x0018,
            ET_UINT48 = 0x0019,
            ET_UINT56 = 0x001A,
            ET_UINT64 = 0x001B,
            ET_GUID = 0x001D,
            ET_BYTE = 0x001E,
            ET_WORD = 0x001F,
            ET_DWORD = 0x0020,
            ET_PDOMAPPING = 0x0021,
            ET_IDENTITY = 0x0023,
            ET_COMMANDPAR = 0x0025,
            ET_PDOPARAMETER = 0x0027,
            ET_ENUM = 0x0028,
            ET_SMSYNC = 0x0029,
            ET_RECORD = 0x002A,
            ET_BACKUP = 0x002B,
            ET_MDP = 0x002C,
            ET_BIT1 = 0x0030,
            ET_BIT2 = 0x0031,
            ET_BIT3 = 0x0032,
            ET_BIT4 = 0x0033,
            ET_BIT5 = 0x0034,
            ET_BIT6 = 0x0035,
            ET_BIT7 = 0x0036,
            // Sub-indices of the PDO mapping, command and identity objects, typed (stand-in codes).
            ET_UINT8PDOMAP = 0x0105,
            ET_UINT16COMMANDPAR = 0x0106,
            ET_UINT32IDENTITY = 0x0107,

            NOVALUE = ET_NONE,
            BOOLEAN = ET_BOOL,
            INTEGER8 = ET_INT8,
            INTEGER16 = ET_INT16,
            INTEGER24 = ET_INT24,
            INTEGER32 = ET_INT32,
            INTEGER40 = ET_INT40,
            INTEGER48 = ET_INT48,
            INTEGER56 = ET_INT56,
            INTEGER64 = ET_INT64,
            UNSIGNED8 = ET_UINT8,
            UNSIGNED16 = ET_UINT16,
            UNSIGNED24 = ET_UINT24,
            UNSIGNED32 = ET_UINT32,
            UNSIGNED40 = ET_UINT40,
            UNSIGNED48 = ET_UINT48,
            UNSIGNED56 = ET_UINT56,
            UNSIGNED64 = ET_UINT64,
            STRING = ET_VSTRING,
            OCTETSTRING = ET_OSTRING,
            BYTE = ET_BYTE,
            ECT_C2 = ET_UINT8,
            ECT_U2 = ET_UINT16,
        }

        /// <summary>
        /// One sub-index of the object dictionary.
        /// </summary>
        public struct TObjects
        {
            public ushort index;
            public ushort subIndex;
            public string name;
            public int nameSize;
            /// <summary>Bytes of the value.</summary>
            public int dataTotalSize;
            /// <summary>SDO information access word (see EcFuncs.Coe_Object_Flags).</summary>
            public ushort atribute;
            public ENUM_EC_TYPE ecType;
            /// <summary>CLR type of settingValue (null for text and octet types).</summary>
            public Type logicType;
            public ushort bitLength;
            /// <summary>The value as its CLR type; null for text and octet types.</summary>
            public object settingValue;
            /// <summary>The value as shown.</summary>
            public string stringValue;
            /// <summary>The value in the PLC's word order, as the program builds it for downloads.</summary>
            public Array rawValue;
            /// <summary>Access flags spelled out from atribute.</summary>
            public List<EcSlaveCoe.ECoeOdFlags> flags;
            /// <summary>RO, RW or WO, with " P" when PDO mappable.</summary>
            public string flagsAsString;
        }
        #endregion

        #region Constants
        private const string _ROOT = "CoeData";
        private const string _OBJECT = "Object";
        #endregion

        #region M_Variables
        private static readonly Lazy<Dictionary<ENUM_EC_TYPE, string>> _TYPE_NAMES = new Lazy<Dictionary<ENUM_EC_TYPE, string>>(CreateTypeNames);

        private readonly SortedDictionary<uint, TObjects> _OBJECTS = new SortedDictionary<uint, TObjects>();
        #endregion

        #region Constructor
        public ObjectDictionaryList()
        {
        }

        /// <summary>
        /// A list of the given records (a later record of the same index and sub-index replaces an earlier one).
        /// </summary>
        public ObjectDictionaryList(List<TObjects> objects)
        {
            if (objects == null)
            {
                return;
            }
            foreach (TObjects obj in objects)
            {
                _OBJECTS[Key(obj.index, obj.subIndex)] = obj;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// ESI type names of the data types; STRING takes its length in bytes as {0}, OCTETSTRING its
        /// last array index.
        /// </summary>
        public static Dictionary<ENUM_EC_TYPE, string> ECTYPE_NAME_DICTIONARY
        {
            get { return _TYPE_NAMES.Value; }
        }

        /// <summary>
        /// Sub-index 0 of an index (the record of a single-value object); default when missing.
        /// </summary>
        public TObjects this[uint index]
        {
            get { return this[(ushort)index, 0]; }
        }

        /// <summary>
        /// The record of an index and sub-index; default (name null, settingValue null) when missing.
        /// </summary>
        public TObjects this[ushort index, ushort subIndex]
        {
            get
            {
                TObjects obj;
                _OBJECTS.TryGetValue(Key(index, subIndex), out obj);
                return obj;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The records themselves, keyed by (index &lt;&lt; 16 | sub-index) in that order; changes go into the list.
        /// </summary>
        public SortedDictionary<uint, TObjects> getList()
        {
            return _OBJECTS;
        }

        /// <summary>
        /// A copy of the records, in index and sub-index order.
        /// </summary>
        public List<TObjects> getTObjectsList()
        {
            return _OBJECTS.Values.ToList();
        }

        /// <summary>
        /// Writes the records to a CoE data file.
        /// </summary>
        /// <returns>false when the list is null or the file cannot be written.</returns>
        public static bool xmlExport(ObjectDictionaryList list, string fileName)
        {
            if (list == null)
            {
                return false;
            }
            return WriteFile(fileName, list._OBJECTS.Values, null);
        }

        /// <summary>
        /// Reads a CoE data file.
        /// </summary>
        /// <returns>false, with an empty list, when the file is missing or not a CoE data file.</returns>
        public static bool xmlImport(string fileName, out ObjectDictionaryList list)
        {
            list = new ObjectDictionaryList();
            try
            {
                XElement root = XDocument.Load(fileName).Root;
                if (root == null || root.Name.LocalName != _ROOT)
                {
                    return false;
                }
                foreach (XElement element in root.Elements(_OBJECT))
                {
                    TObjects obj = FromXml(element);
                    list._OBJECTS[Key(obj.index, obj.subIndex)] = obj;
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException
                || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                list = new ObjectDictionaryList();
                return false;
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Writes records to a CoE data file (root attributes optional); false when it cannot be written.
        /// </summary>
        internal static bool WriteFile(string fileName, IEnumerable<TObjects> objects, IEnumerable<XAttribute> rootAttributes)
        {
            XElement root = new XElement(_ROOT, rootAttributes);
            foreach (TObjects obj in objects)
            {
                root.Add(ToXml(obj));
            }
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
                Directory.CreateDirectory(dir);
                new XDocument(root).Save(fileName);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// A record with its value set from a value (number, bool, text or octets) and the derived fields
        /// (logicType, stringValue, rawValue, sizes, flags) filled in.
        /// </summary>
        internal static TObjects Create(ushort index, ushort subIndex, string name, ENUM_EC_TYPE type, ushort bitLength, ushort access, object value)
        {
            DataTypeInfo dataType = DataTypeInfo.Of(type);
            TObjects obj = new TObjects
            {
                index = index,
                subIndex = subIndex,
                name = name ?? String.Empty,
                nameSize = (name ?? String.Empty).Length,
                ecType = type,
                bitLength = bitLength != 0 ? bitLength : dataType.BitLength,
                atribute = access,
                logicType = dataType.ClrType,
            };
            obj.dataTotalSize = (obj.bitLength + 7) / 8;
            obj.flags = EcFuncs.AccessToFlags(access);
            obj.flagsAsString = EcFuncs.FlagsToString(obj.flags);
            SetValue(ref obj, dataType, value);
            return obj;
        }

        /// <summary>
        /// The value of a record as written to a file: the number, or the text or octets of stringValue.
        /// </summary>
        internal static string ValueText(TObjects obj)
        {
            DataTypeInfo dataType = DataTypeInfo.Of(obj.ecType);
            if (obj.settingValue != null && dataType.ClrType != null)
            {
                object value = dataType.Convert(obj.settingValue);
                if (value is bool)
                {
                    return (bool)value ? "TRUE" : "FALSE";
                }
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return obj.stringValue ?? String.Empty;
        }
        #endregion

        #region Private Methods
        private static uint Key(ushort index, ushort subIndex)
        {
            return ((uint)index << 16) | subIndex;
        }

        private static XElement ToXml(TObjects obj)
        {
            string typeName;
            if (!ECTYPE_NAME_DICTIONARY.TryGetValue(obj.ecType, out typeName))
            {
                typeName = ((int)obj.ecType).ToString(CultureInfo.InvariantCulture);
            }
            else if (obj.ecType == ENUM_EC_TYPE.ET_VSTRING)
            {
                typeName = String.Format(CultureInfo.InvariantCulture, typeName, obj.bitLength / 8);
            }
            else if (obj.ecType == ENUM_EC_TYPE.ET_OSTRING)
            {
                typeName = String.Format(CultureInfo.InvariantCulture, typeName, Math.Max(0, (obj.bitLength + 7) / 8 - 1));
            }
            return new XElement(_OBJECT,
                new XAttribute("Index", "#x" + obj.index.ToString("X4", CultureInfo.InvariantCulture)),
                new XAttribute("SubIndex", obj.subIndex.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Name", obj.name ?? String.Empty),
                new XAttribute("Type", typeName),
                new XAttribute("BitLength", obj.bitLength.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Access", "#x" + obj.atribute.ToString("X4", CultureInfo.InvariantCulture)),
                new XAttribute("Value", ValueText(obj)));
        }

        private static TObjects FromXml(XElement element)
        {
            int bitLength;
            ENUM_EC_TYPE type = ParseType((string)element.Attribute("Type"), out bitLength);
            string bits = (string)element.Attribute("BitLength");
            if (!String.IsNullOrEmpty(bits))
            {
                bitLength = (int)EcFuncs.ParseNumber(bits);
            }
            return Create((ushort)EcFuncs.ParseNumber((string)element.Attribute("Index")),
                (ushort)EcFuncs.ParseNumber((string)element.Attribute("SubIndex") ?? "0"),
                (string)element.Attribute("Name"),
                type,
                (ushort)bitLength,
                ParseAccess((string)element.Attribute("Access")),
                (string)element.Attribute("Value"));
        }

        /// <summary>
        /// A data type from an ESI type name (STRING(n) and ARRAY [0..n] OF BYTE give the bit length), an
        /// ENUM_EC_TYPE name or a data type code.
        /// </summary>
        private static ENUM_EC_TYPE ParseType(string text, out int bitLength)
        {
            bitLength = 0;
            text = (text ?? String.Empty).Trim();
            if (text.Length == 0)
            {
                return ENUM_EC_TYPE.ET_NONE;
            }
            string upper = text.ToUpperInvariant();
            if (upper.StartsWith("STRING(", StringComparison.Ordinal) && upper.EndsWith(")", StringComparison.Ordinal))
            {
                bitLength = 8 * (int)EcFuncs.ParseNumber(upper.Substring(7, upper.Length - 8));
                return ENUM_EC_TYPE.ET_VSTRING;
            }
            if (upper.StartsWith("ARRAY [0..", StringComparison.Ordinal) && upper.EndsWith("] OF BYTE", StringComparison.Ordinal))
            {
                bitLength = 8 * ((int)EcFuncs.ParseNumber(upper.Substring(10, upper.Length - 19)) + 1);
                return ENUM_EC_TYPE.ET_OSTRING;
            }
            foreach (KeyValuePair<ENUM_EC_TYPE, string> pair in ECTYPE_NAME_DICTIONARY)
            {
                if (String.Equals(pair.Value, upper, StringComparison.Ordinal))
                {
                    return pair.Key;
                }
            }
            ENUM_EC_TYPE named;
            if (Enum.TryParse(upper, out named) && Enum.IsDefined(typeof(ENUM_EC_TYPE), named))
            {
                return named;
            }
            return (ENUM_EC_TYPE)(int)EcFuncs.ParseNumber(text);
        }

        /// <summary>
        /// The access word from a number, or from RO/RW/WO (all states) with " P" (PDO mappable both ways).
        /// </summary>
        private static ushort ParseAccess(string text)
        {
            text = (text ?? String.Empty).Trim().ToUpperInvariant();
            if (text.Length == 0)
            {
                return 0;
            }
            if (Char.IsDigit(text[0]) || text.StartsWith("#X", StringComparison.Ordinal))
            {
                return (ushort)EcFuncs.ParseNumber(text);
            }
            ushort access = 0;
            if (text.StartsWith("RO", StringComparison.Ordinal) || text.StartsWith("RW", StringComparison.Ordinal))
            {
                access |= EcFuncs.Coe_Object_Flags.ACCESS_READ;
            }
            if (text.StartsWith("RW", StringComparison.Ordinal) || text.StartsWith("WO", StringComparison.Ordinal))
            {
                access |= EcFuncs.Coe_Object_Flags.ACCESS_WRITE;
            }
            if (text.EndsWith(" P", StringComparison.Ordinal))
            {
                access |= EcFuncs.Coe_Object_Flags.PDO_MAPPABLE;
            }
            return access;
        }

        /// <summary>
        /// Sets settingValue, stringValue and rawValue from a value: numbers are converted to the CLR type of
        /// the data type, texts and octets are kept as text.
        /// </summary>
        private static void SetValue(ref TObjects obj, DataTypeInfo dataType, object value)
        {
            if (dataType.Kind == DataTypeInfo.EKind.None)
            {
                obj.stringValue = String.Empty;
                return;
            }
            if (dataType.ClrType != null)
            {
                object typed = value == null || (value is string && ((string)value).Trim().Length == 0) ? null : dataType.Convert(value);
                obj.settingValue = typed;
                obj.stringValue = typed == null ? String.Empty : dataType.Format(typed);
                obj.rawValue = typed == null ? null : EcFuncs.convByteOrderToWordOrder(EcFuncs.NumGetByte(typed, EcFuncs.Endian.BIG));
                return;
            }
            byte[] data;
            if (dataType.Kind == DataTypeInfo.EKind.Text)
            {
                string text = (value as byte[]) != null ? System.Text.Encoding.ASCII.GetString((byte[])value) : System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? String.Empty;
                obj.stringValue = text;
                uint size = (uint)((obj.bitLength + 15) / 16 * 2);
                data = EcFuncs.StringGetByteAscii(text, Math.Max(size, (uint)((text.Length + 1) / 2 * 2)), 0);
            }
            else
            {
                byte[] octets = value as byte[] ?? EcFuncs.HexStringGetByte(System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? String.Empty, " ", String.Empty, String.Empty);
                obj.stringValue = String.Join(" ", octets.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
                data = octets;
            }
            byte[] words = EcFuncs.convByteOrderToWordOrder(data);
            Array.Reverse(words);
            obj.rawValue = words;
        }

        private static Dictionary<ENUM_EC_TYPE, string> CreateTypeNames()
        {
            Dictionary<ENUM_EC_TYPE, string> names = new Dictionary<ENUM_EC_TYPE, string>();
            foreach (ENUM_EC_TYPE type in Enum.GetValues(typeof(ENUM_EC_TYPE)).Cast<ENUM_EC_TYPE>().Distinct())
            {
                if (type != ENUM_EC_TYPE.ET_NONE)
                {
                    names[type] = type == ENUM_EC_TYPE.ET_VSTRING ? "STRING({0})"
                        : type == ENUM_EC_TYPE.ET_OSTRING ? "ARRAY [0..{0}] OF BYTE"
                        : DataTypeInfo.Of(type).Name;
                }
            }
            return names;
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// What the stand-in knows of a data type: its ESI name, size, CLR type, and how values convert.
        /// </summary>
        private sealed class DataTypeInfo
        {
            internal enum EKind
            {
                None,
                Bool,
                Unsigned,
                Signed,
                Real,
                Text,
                Octets,
            }

            private static readonly Dictionary<ENUM_EC_TYPE, DataTypeInfo> _TYPES = CreateTypes();

            private DataTypeInfo(string name, EKind kind, ushort bitLength, Type clrType)
            {
                Name = name;
                Kind = kind;
                BitLength = bitLength;
                ClrType = clrType;
            }

            internal string Name { get; private set; }

            internal EKind Kind { get; private set; }

            /// <summary>Bits of a value (0 for text and octets, whose size is the object's).</summary>
            internal ushort BitLength { get; private set; }

            /// <summary>CLR type of a value; null for none, text and octets.</summary>
            internal Type ClrType { get; private set; }

            /// <summary>The type of a code; an unknown code counts as octets.</summary>
            internal static DataTypeInfo Of(ENUM_EC_TYPE type)
            {
                DataTypeInfo info;
                return _TYPES.TryGetValue(type, out info) ? info : new DataTypeInfo(((int)type).ToString(CultureInfo.InvariantCulture), EKind.Octets, 0, null);
            }

            /// <summary>
            /// A value (number, bool or text such as "12", "0x0C", "12 (0x0C)", "TRUE") as the CLR type; null
            /// when it does not convert or the type has no CLR type.
            /// </summary>
            internal object Convert(object value)
            {
                if (ClrType == null || value == null)
                {
                    return null;
                }
                decimal number;
                if (value is bool)
                {
                    number = (bool)value ? 1 : 0;
                }
                else if (value is string)
                {
                    string text = ((string)value).Trim();
                    if (text.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                    {
                        number = 1;
                    }
                    else if (text.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                    {
                        number = 0;
                    }
                    else if (Kind == EKind.Real)
                    {
                        double real;
                        if (!Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                        {
                            return null;
                        }
                        return ClrType == typeof(float) ? (object)(float)real : real;
                    }
                    else if (!EcFuncs.TryParseNumber(text, out number))
                    {
                        return null;
                    }
                }
                else if (value is IConvertible)
                {
                    if (Kind == EKind.Real)
                    {
                        double real = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        return ClrType == typeof(float) ? (object)(float)real : real;
                    }
                    try
                    {
                        number = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
                try
                {
                    if (Kind == EKind.Bool)
                    {
                        return number != 0;
                    }
                    number = Decimal.Truncate(number);
                    decimal range = (decimal)Math.Pow(2, BitLength);
                    if (Kind == EKind.Signed && number >= range / 2 && number < range)
                    {
                        // Two's complement given as an unsigned number (e.g. 0xFFFF for INT -1).
                        number -= range;
                    }
                    return System.Convert.ChangeType(number, ClrType, CultureInfo.InvariantCulture);
                }
                catch (OverflowException)
                {
                    return null;
                }
            }

            /// <summary>
            /// A typed value as shown: unsigned as "12 (0x0C)", signed and real in decimal, bool TRUE/FALSE.
            /// </summary>
            internal string Format(object typed)
            {
                switch (Kind)
                {
                    case EKind.Bool:
                        return (bool)typed ? "TRUE" : "FALSE";
                    case EKind.Unsigned:
                        return String.Format(CultureInfo.InvariantCulture, "{0} ({1})", typed,
                            EcFuncs.ConvHexStr(typed, Math.Max(2, (BitLength + 7) / 8 * 2), "0x"));
                    case EKind.Real:
                        return ((IFormattable)typed).ToString("R", CultureInfo.InvariantCulture);
                    default:
                        return System.Convert.ToString(typed, CultureInfo.InvariantCulture);
                }
            }

            private static Dictionary<ENUM_EC_TYPE, DataTypeInfo> CreateTypes()
            {
                Dictionary<ENUM_EC_TYPE, DataTypeInfo> types = new Dictionary<ENUM_EC_TYPE, DataTypeInfo>();
                Action<ENUM_EC_TYPE, string, EKind, int, Type> add = (type, name, kind, bits, clrType) => types[type] = new DataTypeInfo(name, kind, (ushort)bits, clrType);
                add(ENUM_EC_TYPE.ET_NONE, "NONE", EKind.None, 0, null);
                add(ENUM_EC_TYPE.ET_BOOL, "BOOL", EKind.Bool, 1, typeof(bool));
                add(ENUM_EC_TYPE.ET_INT8, "SINT", EKind.Signed, 8, typeof(sbyte));
                add(ENUM_EC_TYPE.ET_INT16, "INT", EKind.Signed, 16, typeof(short));
                add(ENUM_EC_TYPE.ET_INT24, "INT24", EKind.Signed, 24, typeof(int));
                add(ENUM_EC_TYPE.ET_INT32, "DINT", EKind.Signed, 32, typeof(int));
                add(ENUM_EC_TYPE.ET_INT40, "INT40", EKind.Signed, 40, typeof(long));
                add(ENUM_EC_TYPE.ET_INT48, "INT48", EKind.Signed, 48, typeof(long));
                add(ENUM_EC_TYPE.ET_INT56, "INT56", EKind.Signed, 56, typeof(long));
                add(ENUM_EC_TYPE.ET_INT64, "LINT", EKind.Signed, 64, typeof(long));
                add(ENUM_EC_TYPE.ET_UINT8, "USINT", EKind.Unsigned, 8, typeof(byte));
                add(ENUM_EC_TYPE.ET_UINT16, "UINT", EKind.Unsigned, 16, typeof(ushort));
                add(ENUM_EC_TYPE.ET_UINT24, "UINT24", EKind.Unsigned, 24, typeof(uint));
                add(ENUM_EC_TYPE.ET_UINT32, "UDINT", EKind.Unsigned, 32, typeof(uint));
                add(ENUM_EC_TYPE.ET_UINT40, "UINT40", EKind.Unsigned, 40, typeof(ulong));
                add(ENUM_EC_TYPE.ET_UINT48, "UINT48", EKind.Unsigned, 48, typeof(ulong));
                add(ENUM_EC_TYPE.ET_UINT56, "UINT56", EKind.Unsigned, 56, typeof(ulong));
                add(ENUM_EC_TYPE.ET_UINT64, "ULINT", EKind.Unsigned, 64, typeof(ulong));
                add(ENUM_EC_TYPE.ET_BYTE, "BYTE", EKind.Unsigned, 8, typeof(byte));
                add(ENUM_EC_TYPE.ET_WORD, "WORD", EKind.Unsigned, 16, typeof(ushort));
                add(ENUM_EC_TYPE.ET_DWORD, "DWORD", EKind.Unsigned, 32, typeof(uint));
                add(ENUM_EC_TYPE.ET_UINT8PDOMAP, "USINT", EKind.Unsigned, 8, typeof(byte));
                add(ENUM_EC_TYPE.ET_UINT16COMMANDPAR, "UINT", EKind.Unsigned, 16, typeof(ushort));
                add(ENUM_EC_TYPE.ET_UINT32IDENTITY, "UDINT", EKind.Unsigned, 32, typeof(uint));
                add(ENUM_EC_TYPE.ET_REAL32, "REAL", EKind.Real, 32, typeof(float));
                add(ENUM_EC_TYPE.ET_REAL64, "LREAL", EKind.Real, 64, typeof(double));
                add(ENUM_EC_TYPE.ET_VSTRING, "STRING", EKind.Text, 0, null);
                add(ENUM_EC_TYPE.ET_USTRING, "UNICODE_STRING", EKind.Text, 0, null);
                add(ENUM_EC_TYPE.ET_OSTRING, "OCTET_STRING", EKind.Octets, 0, null);
                add(ENUM_EC_TYPE.ET_TIMEOFDAY, "TIME_OF_DAY", EKind.Octets, 48, null);
                add(ENUM_EC_TYPE.ET_TIMEDIFF, "TIME_DIFFERENCE", EKind.Octets, 48, null);
                add(ENUM_EC_TYPE.ET_DOMAIN, "DOMAIN", EKind.Octets, 0, null);
                add(ENUM_EC_TYPE.ET_GUID, "GUID", EKind.Octets, 128, null);
                add(ENUM_EC_TYPE.ET_PDOMAPPING, "PDO_MAPPING", EKind.Octets, 0, null);
                add(ENUM_EC_TYPE.ET_IDENTITY, "IDENTITY", EKind.Octets, 0, null);
                add(ENUM_EC_TYPE.ET_COMMANDPAR, "COMMAND_PAR", EKind.Octets, 0, null);
                add(ENUM_EC_TYPE.ET_PDOPARAMETER, "PDO_PARAMETER", EKind.Octets, 0, null);
                add(ENUM_EC_TYPE.ET_ENUM, "ENUM", EKind.Octets, 0, null);
                add(ENUM_EC_TYPE.ET_SMSYNC, "SM_SYNCHRONISATION", EKind.Octets, 0, null);
                add(ENUM_EC_TYPE.ET_RECORD, "RECORD", EKind.Octets, 0, null);
                add(ENUM_EC_TYPE.ET_BACKUP, "BACKUP_PARAMETER", EKind.Octets, 0, null);
                add(ENUM_EC_TYPE.ET_MDP, "MODULAR_DEVICE_PROFILE", EKind.Octets, 0, null);
                for (int bits = 1; bits <= 7; bits++)
                {
                    add(ENUM_EC_TYPE.ET_BIT1 + bits - 1, "BIT" + bits.ToString(CultureInfo.InvariantCulture), EKind.Unsigned, bits, typeof(byte));
                }
                return types;
            }
        }
        #endregion
    }
}
