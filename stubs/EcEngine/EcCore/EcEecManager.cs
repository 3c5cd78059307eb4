// Stand-in for the engine (EcCore): not the real engine.
// Texts of CoE emergency messages from their error code classes (CiA 301 / ETG.1000.6).
using System.Globalization;
using System.Linq;

namespace EcCore
{
    public class EcEecManager
    {
        /// <summary>An emergency message of a slave.</summary>
        public class EmergencyError
        {
            public ushort n_StationAddress;
            public uint n_VendorId;
            public uint n_ProductCode;
            public uint n_RevisionNo;
            public ushort n_ErrorCode;
            public byte n_ErrorRegister;
            public byte[] n_Data;
        }

        private static readonly EcEecManager _INSTANCE = new EcEecManager();

        public static EcEecManager Instance
        {
            get { return _INSTANCE; }
        }

        /// <summary>The message text, null for an error code of no known class (device specific).</summary>
        public string GetErrorMessage(EmergencyError error)
        {
            if (error == null)
            {
                return null;
            }
            string text = ClassText(error.n_ErrorCode);
            if (text == null)
            {
                return null;
            }
            string data = error.n_Data != null ? string.Join(" ", error.n_Data.Select(b => b.ToString("X2", CultureInfo.InvariantCulture))) : string.Empty;
            return string.Format(CultureInfo.InvariantCulture, "Emergency from slave {0}: 0x{1:X4} {2} (error register 0x{3:X2}, data {4})",
                error.n_StationAddress, error.n_ErrorCode, text, error.n_ErrorRegister, data);
        }

        private static string ClassText(ushort code)
        {
            if (code == 0x0000) return "Error reset or no error";
            switch (code >> 12)
            {
                case 0x1: return "Generic error";
                case 0x2: return "Current";
                case 0x3: return "Voltage";
                case 0x4: return "Temperature";
                case 0x5: return "Device hardware";
                case 0x6: return "Device software";
                case 0x7: return "Additional modules";
                case 0x8: return "Monitoring";
                case 0x9: return "External error";
                case 0xA: return "EtherCAT state machine transition error";
                case 0xF: return code >= 0xFF00 ? null : "Additional functions";
                default: return null;
            }
        }
    }
}
