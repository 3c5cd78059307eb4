// Stand-in for the engine (EcResources): not the real engine.
// Helper functions of the engine: number and text conversions, the folders and file names of the files
// exchanged with the host ("tool communication": the program writes download files that the host's
// Delegate* write to the device, and reads the upload files the host's Delegate* write), product family
// checks, and an error log. The other parts of this class (EcFuncs.*.cs) hold the register, EEPROM, CoE,
// PIM and master data and their file formats.
//
// Exchanged files live in TEMP_DIRECTORY_DOWNLOAD_PATH (written by the program) and
// TEMP_DIRECTORY_UPLOAD_PATH (written by the host; the host hands back names relative to it), both below
// <temp>/EcView/ToolComm<process id>/. Their formats:
//   ESC registers   binary: the ESC bytes from the start address to the end address (download: the bytes
//                   to write at the start address), little-endian as in the ESC.
//   Port status     binary: ESC bytes 0x0300-0x0313 (error counters and lost link counters).
//   EEPROM          binary: the EEPROM words from the start word to the end word, little-endian
//                   (download: the words to write at the start word).
//   CoE             the CoE data file of ObjectDictionaryList (<CoeData><Object .../></CoeData>).
//   ESM             <Esm Code="8" Name="Op"/>: the requested state (1 Init, 2 PreOp, 4 SafeOp, 8 Op) or
//                   operation (256 stop EtherCAT configuration, 512 parameter upload).
//   Master info     <MasterInformation NumberOfFoundSlaves="3" NumberOfDcSlaves="1" DcInSync="true"
//                   TopologyOk="true" LinkConnected="true" SlavesInMasterState="true"/>.
//   PIM             <Pim><Axis No="1" VendorId=".." ProductCode=".." RevisionNo=".."><Mapping .../></Axis></Pim>.
//   Slave info      binary, big-endian words: the number of entries, then 53 words per entry.
// The ESM notifications the host reports use the same state codes as ESM files.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;

using EcCore;
using EcResources.Logger;

namespace EcResources
{
    /// <summary>
    /// Helper functions and data tables of the engine.
    /// </summary>
    public static partial class EcFuncs
    {
        #region Types
        /// <summary>
        /// EtherCAT states (AL state codes, as the host reports them) and the operations an ESM file can ask for.
        /// </summary>
        public enum EsmOperation
        {
            O_NONE = 0,
            O_INIT = 1,
            O_PREOP = 2,
            O_BOOT = 3,
            O_SAFEOP = 4,
            O_OP = 8,
            cESM_INIT = O_INIT,
            cESM_PRE_OPERATION = O_PREOP,
            cESM_SAFE_OPERATION = O_SAFEOP,
            cESM_OPERATION = O_OP,
            /// <summary>Stop the EtherCAT configuration (entering diagnosis).</summary>
            ESMOP_ECCONFIG_STOP = 0x0100,
            /// <summary>Upload the parameters (entering diagnosis).</summary>
            ESMOP_PARAM_UPLOAD = 0x0200,
        }

        /// <summary>Byte order of NumGetByte.</summary>
        public enum Endian
        {
            Little,
            BIG,
        }

        /// <summary>Bit sizes.</summary>
        public static class TBITSIZE
        {
            public const ushort BYTE = 8;
            public const ushort WORD = 16;
        }

        /// <summary>
        /// Bits of the CoE access word (ObjectDictionaryList.TObjects.atribute): the SDO information access
        /// bits (read PreOp/SafeOp/Op 0x0001/0x0002/0x0004, write 0x0008/0x0010/0x0020, RxPDO 0x0040, TxPDO
        /// 0x0080) and, from the stand-in, complete access support.
        /// </summary>
        public static class Coe_Object_Flags
        {
            /// <summary>The object can be read and written as a whole (complete access).</summary>
            public const ushort FLAGS_COMP_ACCESS = 0x8000;

            internal const ushort READ_PREOP = 0x0001;
            internal const ushort READ_SAFEOP = 0x0002;
            internal const ushort READ_OP = 0x0004;
            internal const ushort WRITE_PREOP = 0x0008;
            internal const ushort WRITE_SAFEOP = 0x0010;
            internal const ushort WRITE_OP = 0x0020;
            internal const ushort RXPDO = 0x0040;
            internal const ushort TXPDO = 0x0080;
            internal const ushort ACCESS_READ = READ_PREOP | READ_SAFEOP | READ_OP;
            internal const ushort ACCESS_WRITE = WRITE_PREOP | WRITE_SAFEOP | WRITE_OP;
            internal const ushort PDO_MAPPABLE = RXPDO | TXPDO;
        }

        /// <summary>Kinds of exchanged files, as MewCommMakeFileName takes them.</summary>
        public static class CommEsmAccessMode
        {
            /// <summary>ESC register data to write (the CoE files are kind 9, ESM 21, EEPROM 23).</summary>
            public const int DataDownload = 22;
        }
        #endregion

        #region Constants
        private const int _ERROR_LOG_SIZE = 1024 * 1024;

        /// <summary>The vendor id and product families the checks below know (numbers made up for the stand-in).</summary>
        private const uint _CHECKED_VENDOR_ID = 0x00000ECF;
        private static readonly uint[] _SERVO_A5B_A6B_FAMILIES = { 0x51500000, 0x60380000 };
        private const uint _PRODUCT_FAMILY_MASK = 0xFFFF0000;
        private const uint _PIDSX_SC_GU3_03_PRODUCT_CODE = 0x47550303;
        #endregion

        #region M_Variables
        private static readonly Lazy<FileLogger> _ERROR_LOG = new Lazy<FileLogger>(
            () => new FileLogger(Path.Combine(EcDefaultFileIo.GetDataDir(), "ToolCommErrors.log"), true, _ERROR_LOG_SIZE));
        private static int n_fileCounter;
        #endregion

        #region Folders and file names
        /// <summary>Folder of the files the program writes for the host to download to the device.</summary>
        public static string TEMP_DIRECTORY_DOWNLOAD_PATH
        {
            get { return Path.Combine(WorkFolder, "Download"); }
        }

        /// <summary>Folder of the files the host writes with what it read from the device.</summary>
        public static string TEMP_DIRECTORY_UPLOAD_PATH
        {
            get { return Path.Combine(WorkFolder, "Upload"); }
        }

        private static string WorkFolder
        {
            get
            {
                return Path.Combine(Path.GetTempPath(), "EcView",
                    "ToolComm" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>Creates the download and upload folders.</summary>
        public static void CreateWorkFolderForTempFiles()
        {
            Directory.CreateDirectory(TEMP_DIRECTORY_DOWNLOAD_PATH);
            Directory.CreateDirectory(TEMP_DIRECTORY_UPLOAD_PATH);
        }

        /// <summary>Deletes the download and upload folders with the files in them.</summary>
        public static void DeleteWorkFolderForTempFiles()
        {
            try
            {
                if (Directory.Exists(WorkFolder))
                {
                    Directory.Delete(WorkFolder, true);
                }
            }
            catch (IOException ex)
            {
                // A file still open elsewhere: the folder is removed on a later call.
                writeErrorLog("DeleteWorkFolderForTempFiles: " + ex.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                writeErrorLog("DeleteWorkFolderForTempFiles: " + ex.Message);
            }
        }

        /// <summary>
        /// A new file name (no folder) for an exchanged file of a kind (9 CoE, 21 ESM, 22 ESC, 23 EEPROM).
        /// </summary>
        public static void MewCommMakeFileName(int kind, out string fileName)
        {
            int number = Interlocked.Increment(ref n_fileCounter);
            fileName = String.Format(CultureInfo.InvariantCulture, "ToolComm{0:D2}_{1:D6}.dat", kind, number);
        }
        #endregion

        #region Number and text conversions
        /// <summary>
        /// A number as "0x" and upper-case hex digits, as many as its type has (2 for a byte, 4 for a
        /// ushort, ...); an empty string for null, the text itself for what is no number.
        /// </summary>
        public static string ConvHexStr(object value)
        {
            int bytes = ByteSize(value);
            if (bytes == 0)
            {
                return value == null ? String.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return ConvHexStr(value, bytes * 2, "0x");
        }

        /// <summary>
        /// A number as the prefix and at least the given number of upper-case hex digits (negative numbers
        /// in two's complement of their type).
        /// </summary>
        public static string ConvHexStr(object value, int digits, string prefix)
        {
            return (prefix ?? String.Empty) + ToUInt64Bits(value).ToString("X" + Math.Max(1, digits).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The bytes of a number in its type's size (bool 1, byte 1, ushort 2, uint 4, ulong 8, float 4,
        /// double 8, ...); a number given as text is read as a ulong. Empty for null.
        /// </summary>
        public static byte[] NumGetByte(object value, Endian endian)
        {
            byte[] bytes;
            if (value == null)
            {
                return new byte[0];
            }
            if (value is float || value is double)
            {
                bytes = value is float ? BitConverter.GetBytes((float)value) : BitConverter.GetBytes((double)value);
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }
            }
            else
            {
                int size = ByteSize(value);
                ulong bits = ToUInt64Bits(value);
                bytes = new byte[size == 0 ? 8 : size];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)(bits >> (8 * i));
                }
            }
            if (endian == Endian.BIG)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        /// <summary>
        /// The ASCII bytes of a text in a field of the given size: cut to the size, the rest filled with the
        /// fill byte.
        /// </summary>
        public static byte[] StringGetByteAscii(string text, uint size, int fill)
        {
            byte[] bytes = new byte[size];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)fill;
            }
            byte[] ascii = Encoding.ASCII.GetBytes(text ?? String.Empty);
            Array.Copy(ascii, bytes, Math.Min(ascii.Length, bytes.Length));
            return bytes;
        }

        /// <summary>
        /// The bytes of hex text: items split at the separator (pairs of digits when it is empty), each with
        /// the prefix and suffix removed. Throws FormatException for an item that is no hex byte.
        /// </summary>
        public static byte[] HexStringGetByte(string text, string separator, string prefix, string suffix)
        {
            text = (text ?? String.Empty).Trim();
            IEnumerable<string> items;
            if (String.IsNullOrEmpty(separator))
            {
                string digits = text.Replace(" ", String.Empty);
                items = Enumerable.Range(0, (digits.Length + 1) / 2).Select(i => digits.Substring(2 * i, Math.Min(2, digits.Length - 2 * i)));
            }
            else
            {
                items = text.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            }
            List<byte> bytes = new List<byte>();
            foreach (string raw in items)
            {
                string item = raw.Trim();
                if (!String.IsNullOrEmpty(prefix) && item.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    item = item.Substring(prefix.Length);
                }
                if (!String.IsNullOrEmpty(suffix) && item.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    item = item.Substring(0, item.Length - suffix.Length);
                }
                if (item.Length == 0)
                {
                    continue;
                }
                bytes.Add(Byte.Parse(item, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// The bytes regrouped as words of the PLC: each pair of bytes swapped (an odd count is first padded
        /// with a zero byte).
        /// </summary>
        public static byte[] convByteOrderToWordOrder(byte[] bytes)
        {
            byte[] words = new byte[((bytes == null ? 0 : bytes.Length) + 1) / 2 * 2];
            if (bytes != null)
            {
                Array.Copy(bytes, words, bytes.Length);
            }
            for (int i = 0; i < words.Length; i += 2)
            {
                byte first = words[i];
                words[i] = words[i + 1];
                words[i + 1] = first;
            }
            return words;
        }

        /// <summary>Whether all bits of the flag are set in the value.</summary>
        public static bool checkBitFlag(ushort value, ushort flag)
        {
            return (value & flag) == flag;
        }
        #endregion

        #region Product checks
        /// <summary>Whether the device is of the A5B or A6B servo amplifier families under the checked vendor id.</summary>
        public static bool isPanasonicA5B_A6B(uint vendorId, uint productCode)
        {
            return vendorId == _CHECKED_VENDOR_ID && IsServoA5B_A6B(productCode);
        }

        /// <summary>Whether the device is of the A5B or A6B servo amplifier families, under any vendor id.</summary>
        public static bool isLorvolinA5B_A6B(uint vendorId, uint productCode)
        {
            return IsServoA5B_A6B(productCode);
        }

        /// <summary>Whether the device is the GU3-03 unit under the checked vendor id.</summary>
        public static bool isPIDSX_SC_GU3_03(uint vendorId, uint productCode)
        {
            return vendorId == _CHECKED_VENDOR_ID && productCode == _PIDSX_SC_GU3_03_PRODUCT_CODE;
        }
        #endregion

        #region Other helpers
        /// <summary>
        /// Lets the user interface handle what is waiting (input, rendering) before returning.
        /// </summary>
        public static void DisplayDoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(state => { ((DispatcherFrame)state).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Appends a line to the error log of the device communication (&lt;data folder&gt;/ToolCommErrors.log,
        /// rolled over at 1 MB).
        /// </summary>
        public static void writeErrorLog(string message)
        {
            _ERROR_LOG.Value.Write(new LogEntry(LogLevel.Error, message));
        }

        /// <summary>
        /// The number of entries of binary slave information (its first big-endian word); 0 when there is none.
        /// </summary>
        public static int GetSlaveCountFromBinarySlaveInfo(byte[] slaveInfo)
        {
            if (slaveInfo == null || slaveInfo.Length < 2)
            {
                return 0;
            }
            return (slaveInfo[0] << 8) | slaveInfo[1];
        }
        #endregion

        #region Internal Methods
        /// <summary>An upload file name given by the host: relative names are in TEMP_DIRECTORY_UPLOAD_PATH.</summary>
        internal static string UploadPath(string fileName)
        {
            return Path.IsPathRooted(fileName) ? fileName : Path.Combine(TEMP_DIRECTORY_UPLOAD_PATH, fileName);
        }

        /// <summary>A download file name: relative names go to TEMP_DIRECTORY_DOWNLOAD_PATH, which is created.</summary>
        internal static string DownloadPath(string fileName)
        {
            string path = Path.IsPathRooted(fileName) ? fileName : Path.Combine(TEMP_DIRECTORY_DOWNLOAD_PATH, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>Reads an upload file; null (and a line in the error log) when it cannot be read.</summary>
        internal static byte[] ReadUpload(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                return null;
            }
            try
            {
                return File.ReadAllBytes(UploadPath(fileName));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                writeErrorLog("Cannot read " + fileName + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>Writes a download file; false (and a line in the error log) when it cannot be written.</summary>
        internal static bool WriteDownload(string fileName, byte[] data)
        {
            try
            {
                File.WriteAllBytes(DownloadPath(fileName), data);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                writeErrorLog("Cannot write " + fileName + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads an integer: decimal, "0x"/"#x" hex, or "0b" binary, possibly followed by more text as in
        /// "12 (0x0C)".
        /// </summary>
        internal static bool TryParseNumber(string text, out decimal value)
        {
            value = 0;
            text = (text ?? String.Empty).Trim();
            int end = text.IndexOfAny(new[] { ' ', '(' });
            if (end > 0)
            {
                text = text.Substring(0, end);
            }
            bool negative = text.StartsWith("-", StringComparison.Ordinal);
            if (negative)
            {
                text = text.Substring(1);
            }
            ulong number;
            bool ok;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || text.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
            {
                ok = UInt64.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out number);
            }
            else if (text.StartsWith("0b", StringComparison.OrdinalIgnoreCase))
            {
                ok = TryParseBinary(text.Substring(2), out number);
            }
            else
            {
                ok = UInt64.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number);
            }
            value = negative ? -(decimal)number : number;
            return ok;
        }

        /// <summary>TryParseNumber as a long; FormatException when the text is no number.</summary>
        internal static long ParseNumber(string text)
        {
            decimal value;
            if (!TryParseNumber(text, out value))
            {
                throw new FormatException("Not a number: " + text);
            }
            return (long)value;
        }

        internal static bool TryParseBinary(string text, out ulong value)
        {
            value = 0;
            if (String.IsNullOrEmpty(text) || text.Length > 64 || text.Any(c => c != '0' && c != '1'))
            {
                return false;
            }
            value = Convert.ToUInt64(text, 2);
            return true;
        }

        /// <summary>The bits of an integer (a bool is 0 or 1, text is read as a number, negative numbers in
        /// the two's complement of their type).</summary>
        internal static ulong ToUInt64Bits(object value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value is bool)
            {
                return (bool)value ? 1UL : 0UL;
            }
            if (value is string)
            {
                decimal number;
                if (!TryParseNumber((string)value, out number))
                {
                    return 0;
                }
                return number < 0 ? unchecked((ulong)(long)number) : (ulong)number;
            }
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.SByte:
                    return unchecked((byte)(sbyte)value);
                case TypeCode.Int16:
                    return unchecked((ushort)(short)value);
                case TypeCode.Int32:
                    return unchecked((uint)(int)value);
                case TypeCode.Int64:
                    return unchecked((ulong)(long)value);
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return unchecked((ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture));
                default:
                    return Convert.ToUInt64(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The byte size of a number's type (0 for what is no number).</summary>
        internal static int ByteSize(object value)
        {
            if (value == null)
            {
                return 0;
            }
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Boolean:
                case TypeCode.SByte:
                case TypeCode.Byte:
                    return 1;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Char:
                    return 2;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Single:
                    return 4;
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Double:
                    return 8;
                default:
                    return 0;
            }
        }

        /// <summary>The access flags of an access word, as EcSlaveCoe lists them (each write state as Write* and AccessWrite*).</summary>
        internal static List<EcSlaveCoe.ECoeOdFlags> AccessToFlags(ushort access)
        {
            List<EcSlaveCoe.ECoeOdFlags> flags = new List<EcSlaveCoe.ECoeOdFlags>();
            if ((access & Coe_Object_Flags.READ_PREOP) != 0)
            {
                flags.Add(EcSlaveCoe.ECoeOdFlags.ReadPreop);
            }
            if ((access & Coe_Object_Flags.READ_SAFEOP) != 0)
            {
                flags.Add(EcSlaveCoe.ECoeOdFlags.ReadSafeop);
            }
            if ((access & Coe_Object_Flags.READ_OP) != 0)
            {
                flags.Add(EcSlaveCoe.ECoeOdFlags.ReadOp);
            }
            if ((access & Coe_Object_Flags.WRITE_PREOP) != 0)
            {
                flags.Add(EcSlaveCoe.ECoeOdFlags.WritePreop);
                flags.Add(EcSlaveCoe.ECoeOdFlags.AccessWritePreOp);
            }
            if ((access & Coe_Object_Flags.WRITE_SAFEOP) != 0)
            {
                flags.Add(EcSlaveCoe.ECoeOdFlags.WriteSafeop);
                flags.Add(EcSlaveCoe.ECoeOdFlags.AccessWriteSafeOp);
            }
            if ((access & Coe_Object_Flags.WRITE_OP) != 0)
            {
                flags.Add(EcSlaveCoe.ECoeOdFlags.WriteOp);
                flags.Add(EcSlaveCoe.ECoeOdFlags.AccessWriteOp);
            }
            if ((access & Coe_Object_Flags.RXPDO) != 0)
            {
                flags.Add(EcSlaveCoe.ECoeOdFlags.RxPdoMapping);
            }
            if ((access & Coe_Object_Flags.TXPDO) != 0)
            {
                flags.Add(EcSlaveCoe.ECoeOdFlags.TxPdoMapping);
            }
            return flags;
        }

        /// <summary>"RO", "RW" or "WO", with " P" when PDO mappable.</summary>
        internal static string FlagsToString(List<EcSlaveCoe.ECoeOdFlags> flags)
        {
            bool readable = flags.Contains(EcSlaveCoe.ECoeOdFlags.ReadPreop) || flags.Contains(EcSlaveCoe.ECoeOdFlags.ReadSafeop) || flags.Contains(EcSlaveCoe.ECoeOdFlags.ReadOp);
            bool writable = flags.Contains(EcSlaveCoe.ECoeOdFlags.WritePreop) || flags.Contains(EcSlaveCoe.ECoeOdFlags.WriteSafeop) || flags.Contains(EcSlaveCoe.ECoeOdFlags.WriteOp);
            string text = readable && writable ? "RW" : writable ? "WO" : "RO";
            if (flags.Contains(EcSlaveCoe.ECoeOdFlags.RxPdoMapping) || flags.Contains(EcSlaveCoe.ECoeOdFlags.TxPdoMapping))
            {
                text += " P";
            }
            return text;
        }
        #endregion

        #region Private Methods
        private static bool IsServoA5B_A6B(uint productCode)
        {
            return _SERVO_A5B_A6B_FAMILIES.Contains(productCode & _PRODUCT_FAMILY_MASK);
        }
        #endregion
    }
}
