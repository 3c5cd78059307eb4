/*
 * Turns a CoE object dictionary sub entry, together with the init command that may hold a pending
 * value for it, into what the grid shows: the value, its display string, whether it counts as
 * modified, and the font weight. A pending init command always overrides the entry's own value.
 * The modified test compares formatted strings, and the font weight is derived from that test. The
 * remaining two methods translate between the file type enumeration ENUM_EC_TYPE and
 * EcCoeOdDataType. That translation is not a perfect inverse: several types collapse to Unknown or
 * ET_NONE.
 */
using System.Windows;
using EcCore;
using static EcCore.EcSlaveCoe;
using EcResources;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Helper class for acquiring the correct data from the COE OD
    /// </summary>
    public class CoeOdViewModelCoeOdTypeHelper
    {
        /// <summary>
        /// Converts the COE Entry to display type 
        /// </summary>
        /// <param name="coeEntry"> coe od entry </param>
        /// <param name="initCmd"> init command list of the master for this device </param>
        /// <returns> returns the value of the coe entry in the value type </returns>
        public static object ConvertCoeOdEntry(CoeOdSubEntry coeEntry, InitCmdsViewModelCoeItem initCmd)
        {
            // An init command that already carries a write takes precedence, so an offline edit
            // shows its pending value instead of the value read from the dictionary. In this case
            // coeEntry may even be null.
            if (initCmd != null && initCmd.InitCmdToWrite != null)
                return initCmd.InitCmdToWrite.InitCmdValue;
            // With neither a pending write nor an entry there is nothing to show, and the caller
            // receives null.
            if (coeEntry == null)
                return null;
            return coeEntry.Value;
        }

        /// <summary>
        /// Converts the COE Entry to display string
        /// </summary>
        /// <param name="coeEntry"> coe od entry </param>
        /// <param name="initCmd"> init command list of the master for this device </param>
        /// <returns> returns the value of the coe entry as a formatted string </returns>
        public static string ConvertCoeOdEntryToString(CoeOdSubEntry coeEntry, InitCmdsViewModelCoeItem initCmd)
        {
            // Unlike ConvertCoeOdEntry, this branch tests the init command's ValueToWrite and also
            // requires the entry, because the entry formats the pending value for its own data
            // type.
            if (coeEntry != null && initCmd != null && initCmd.ValueToWrite != null)
                return coeEntry.ValueToFormattedString(initCmd.ValueToWrite);
            // A dash stands in for an entry that is absent or has no value yet, so an unread
            // object still gets visible text instead of an empty cell.
            if (coeEntry == null || coeEntry.Value == null)
                return "-";
            return coeEntry.ValueAsString;
        }

        /// <summary>
        /// Checks if the value has been modified by user
        /// </summary>
        /// <param name="coeEntry"> coe od entry </param>
        /// <param name="initCmd"> init command list of the master for this device </param>
        /// <returns> returns true, when the user has modified the value </returns>
        public static bool ConvertCoeOdEntryToModified(CoeOdSubEntry coeEntry, InitCmdsViewModelCoeItem initCmd)
        {
            // Without an init command that carries a write, the value counts as unmodified. When
            // such a command exists, coeEntry is read, so callers must pass a non-null entry
            // whenever they pass a command.
            if (initCmd != null && initCmd.InitCmdToWrite != null)
            {
                // Modification is decided on text: the entry's current string is compared with the
                // pending value formatted by the same entry, so two values that format alike count
                // as equal. Example: current text 5 and pending value 5 give equal strings and
                // false, while pending value 7 gives true.
                string oldValue = coeEntry.ValueAsString;
                string newValue = coeEntry.ValueToFormattedString(initCmd.ValueToWrite);
                if (!oldValue.Equals(newValue))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts the COE Entry to its highlighted font weight
        /// </summary>
        /// <param name="coeEntry"> coe od entry </param>
        /// <param name="initCmd"> init command list of the master for this device </param>
        /// <returns> returns the font weight of the coe entry </returns>
        public static FontWeight ConvertCoeOdEntryToFontWeight(CoeOdSubEntry coeEntry, InitCmdsViewModelCoeItem initCmd)
        {
            // Bold marks exactly the entries that ConvertCoeOdEntryToModified reports as changed;
            // everything else, including calls with a null init command, gets Normal.
            if (!ConvertCoeOdEntryToModified(coeEntry, initCmd))
                return FontWeights.Normal;
            return FontWeights.Bold;
        }

        /// <summary>
        /// converts the ENUM_EC_TYPE to a coe od type 
        /// </summary>
        /// <param name="p_ecType"> type of value from the config file </param>
        /// <returns> returns the converted type for the file value </returns>
        public static EcCoeOdDataType ConvertEctypeToCoeOdDataType(ObjectDictionaryList.ENUM_EC_TYPE p_ecType)
        {
            // Unknown is the start value and also the result for every file type that has no plain
            // scalar or string counterpart.
            EcCoeOdDataType eCoeOdType = EcCoeOdDataType.Unknown;
            switch (p_ecType)
            {
                // Time, domain, GUID and the structured types fall to Unknown. These include the
                // three typed variants ET_UINT32IDENTITY, ET_UINT16COMMANDPAR and ET_UINT8PDOMAP,
                // which ConvertCoeOdDataTypeToEctype produces. A round trip starting at Identity
                // therefore ends at Unknown, not at Identity.
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_NONE:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_TIMEOFDAY:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_TIMEDIFF:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_DOMAIN:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_GUID:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_PDOMAPPING:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_IDENTITY:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_COMMANDPAR:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_PDOPARAMETER:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_ENUM:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_SMSYNC:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_RECORD:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_BACKUP:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_MDP:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT32IDENTITY:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT16COMMANDPAR:
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT8PDOMAP:
                    eCoeOdType = EcCoeOdDataType.Unknown;
                    break;
                // Bool, byte, word, dword and the one- to seven-bit types each map onto the member
                // of the same name.
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_BOOL:
                    eCoeOdType = EcCoeOdDataType.Bool;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_BYTE:
                    eCoeOdType = EcCoeOdDataType.Byte;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_WORD:
                    eCoeOdType = EcCoeOdDataType.Word;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_DWORD:
                    eCoeOdType = EcCoeOdDataType.Dword;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT1:
                    eCoeOdType = EcCoeOdDataType.Bit1;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT2:
                    eCoeOdType = EcCoeOdDataType.Bit2;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT3:
                    eCoeOdType = EcCoeOdDataType.Bit3;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT4:
                    eCoeOdType = EcCoeOdDataType.Bit4;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT5:
                    eCoeOdType = EcCoeOdDataType.Bit5;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT6:
                    eCoeOdType = EcCoeOdDataType.Bit6;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT7:
                    eCoeOdType = EcCoeOdDataType.Bit7;
                    break;
                // Signed integers map by byte width onto the Numerical series, with the suffix
                // equal to the width in bytes: ET_INT8 gives Numerical, ET_INT16 gives Numerical2,
                // and so on up to ET_INT64 giving Numerical8.
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_INT8:
                    eCoeOdType = EcCoeOdDataType.Numerical;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_INT16:
                    eCoeOdType = EcCoeOdDataType.Numerical2;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_INT24:
                    eCoeOdType = EcCoeOdDataType.Numerical3;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_INT32:
                    eCoeOdType = EcCoeOdDataType.Numerical4;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_INT40:
                    eCoeOdType = EcCoeOdDataType.Numerical5;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_INT48:
                    eCoeOdType = EcCoeOdDataType.Numerical6;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_INT56:
                    eCoeOdType = EcCoeOdDataType.Numerical7;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_INT64:
                    eCoeOdType = EcCoeOdDataType.Numerical8;
                    break;
                // Unsigned integers follow the same byte-width pattern onto UnsignedNumerical
                // through UnsignedNumerical8; for example, ET_UINT40 gives UnsignedNumerical5.
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT8:
                    eCoeOdType = EcCoeOdDataType.UnsignedNumerical;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT16:
                    eCoeOdType = EcCoeOdDataType.UnsignedNumerical2;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT24:
                    eCoeOdType = EcCoeOdDataType.UnsignedNumerical3;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT32:
                    eCoeOdType = EcCoeOdDataType.UnsignedNumerical4;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT40:
                    eCoeOdType = EcCoeOdDataType.UnsignedNumerical5;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT48:
                    eCoeOdType = EcCoeOdDataType.UnsignedNumerical6;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT56:
                    eCoeOdType = EcCoeOdDataType.UnsignedNumerical7;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT64:
                    eCoeOdType = EcCoeOdDataType.UnsignedNumerical8;
                    break;
                // The two floating-point widths map to Real for 32 bits and Real2 for 64 bits. The
                // visible, octet and unicode string kinds that follow map to their same-named
                // members.
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_REAL32:
                    eCoeOdType = EcCoeOdDataType.Real;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_REAL64:
                    eCoeOdType = EcCoeOdDataType.Real2;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_VSTRING:
                    eCoeOdType = EcCoeOdDataType.Vstring;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_OSTRING:
                    eCoeOdType = EcCoeOdDataType.Ostring;
                    break;
                case ObjectDictionaryList.ENUM_EC_TYPE.ET_USTRING:
                    eCoeOdType = EcCoeOdDataType.Ustring;
                    break;
                // Any value not named above, including an integer cast to ENUM_EC_TYPE outside its
                // defined members, yields Unknown rather than an exception.
                default:
                    eCoeOdType = EcCoeOdDataType.Unknown;
                    break;
            }

            return eCoeOdType;


        }

        /// <summary>
        /// converts a COE OD type to a ENUM_EC_TYPE
        /// </summary>
        /// <param name="p_EcCoeOdType"> COE OD type </param>
        /// <returns> returns converted type </returns>
        public static ObjectDictionaryList.ENUM_EC_TYPE ConvertCoeOdDataTypeToEctype(EcCoeOdDataType p_EcCoeOdType)
        {
            // ET_NONE is both the start value and the result for every data type with no file type
            // counterpart.
            ObjectDictionaryList.ENUM_EC_TYPE eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_NONE;
            switch (p_EcCoeOdType)
            {
                // Identity, CommandPar and PdoMapping go to the typed variants. The forward
                // conversion turns these into Unknown, so none of the three survives a round trip.
                case EcCoeOdDataType.Identity:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT32IDENTITY; 
                    break;
                case EcCoeOdDataType.CommandPar:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT16COMMANDPAR; 
                    break;
                case EcCoeOdDataType.PdoMapping:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT8PDOMAP;
                    break;
                // UnsignedNumericHex has no file type of its own and is stored as ET_UINT32.
                // Converting back yields UnsignedNumerical4, so the hex distinction is lost on a
                // round trip.
                case EcCoeOdDataType.UnsignedNumericHex:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT32;
                    break;
                // Numeric, and likewise OptionList, Undefined and Unknown further down, carry no
                // width or layout information and all become ET_NONE.
                case EcCoeOdDataType.Numeric:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_NONE;
                    break;
                case EcCoeOdDataType.Bit1:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT1;
                    break;
                case EcCoeOdDataType.Bit2:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT2;
                    break;
                case EcCoeOdDataType.Bit3:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT3;
                    break;
                case EcCoeOdDataType.Bit4:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT4;
                    break;
                case EcCoeOdDataType.Bit5:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT5;
                    break;
                case EcCoeOdDataType.Bit6:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT6;
                    break;
                case EcCoeOdDataType.Bit7:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_BIT7;
                    break;
                case EcCoeOdDataType.OptionList:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_NONE;
                    break;
                case EcCoeOdDataType.Bool:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_BOOL;
                    break;
                case EcCoeOdDataType.Byte:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_BYTE;
                    break;
                case EcCoeOdDataType.Dword:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_DWORD;
                    break;
                // Numerical through Numerical8 and UnsignedNumerical through UnsignedNumerical8
                // reverse the byte-width mapping; for example, Numerical3 goes back to ET_INT24.
                // These types survive a round trip unchanged.
                case EcCoeOdDataType.Numerical:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_INT8;
                    break;
                case EcCoeOdDataType.Numerical2:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_INT16;
                    break;
                case EcCoeOdDataType.Numerical3:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_INT24;
                    break;
                case EcCoeOdDataType.Numerical4:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_INT32;
                    break;
                case EcCoeOdDataType.Numerical5:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_INT40;
                    break;
                case EcCoeOdDataType.Numerical6:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_INT48;
                    break;
                case EcCoeOdDataType.Numerical7:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_INT56;
                    break;
                case EcCoeOdDataType.Numerical8:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_INT64;
                    break;
                case EcCoeOdDataType.Undefined:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_NONE;
                    break;
                // Strings and reals reverse their forward mapping one to one. They are listed here
                // in a different order, which does not matter because every case ends in break.
                case EcCoeOdDataType.Ostring:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_OSTRING;
                    break;
                case EcCoeOdDataType.Real:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_REAL32;
                    break;
                case EcCoeOdDataType.Real2:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_REAL64;
                    break;
                case EcCoeOdDataType.Ustring:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_USTRING;
                    break;
                case EcCoeOdDataType.Unknown:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_NONE;
                    break;
                case EcCoeOdDataType.UnsignedNumerical:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT8;
                    break;
                case EcCoeOdDataType.UnsignedNumerical2:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT16;
                    break;
                case EcCoeOdDataType.UnsignedNumerical3:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT24;
                    break;
                case EcCoeOdDataType.UnsignedNumerical4:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT32;
                    break;
                case EcCoeOdDataType.UnsignedNumerical5:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT40;
                    break;
                case EcCoeOdDataType.UnsignedNumerical6:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT48;
                    break;
                case EcCoeOdDataType.UnsignedNumerical7:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT56;
                    break;
                case EcCoeOdDataType.UnsignedNumerical8:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_UINT64;
                    break;
                case EcCoeOdDataType.Vstring:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_VSTRING;
                    break;
                case EcCoeOdDataType.Word:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_WORD;
                    break;
                // Any value not named above, including an integer cast to EcCoeOdDataType outside
                // its members, gives ET_NONE.
                default:
                    eType = ObjectDictionaryList.ENUM_EC_TYPE.ET_NONE;
                    break;
            }
            return eType;
        }
    }
}
