// Stand-in for the engine (EcCore): not the real engine.
// The data type name (as the ESI format and the data type lists write it) of a CoE object dictionary type.
using System.Globalization;

namespace EcCore
{
    public static class EcCoeOdDataTypeHelper
    {
        /// <summary>
        /// The type's name: BOOL, USINT, UINT, ..., REAL, LREAL, BIT1..BIT7; STRING(length), OCTET_STRING(length)
        /// and UNICODE_STRING(length) for the text types (without "(length)" when length is 0); empty for
        /// the types that have no name of their own (Unknown, Undefined, records).
        /// </summary>
        public static string GetName(EcCoeOdDataType type, int length)
        {
            var suffix = length > 0 ? string.Format(CultureInfo.InvariantCulture, "({0})", length) : string.Empty;
            switch (type)
            {
                case EcCoeOdDataType.STRING:
                case EcCoeOdDataType.Vstring:
                    return "STRING" + suffix;
                case EcCoeOdDataType.Ostring:
                    return "OCTET_STRING" + suffix;
                case EcCoeOdDataType.Ustring:
                    return "UNICODE_STRING" + suffix;
                case EcCoeOdDataType.eBIT1:
                    return "BIT1";
                case EcCoeOdDataType.eBIT2:
                    return "BIT2";
                case EcCoeOdDataType.eBIT3:
                    return "BIT3";
                case EcCoeOdDataType.UnsignedNumericHex:
                    return "UDINT";
                case EcCoeOdDataType.Numeric:
                    return "DINT";
            }
            var baseType = EcCoeDataType.Get(type);
            return baseType == null ? string.Empty : baseType.Name;
        }
    }
}
