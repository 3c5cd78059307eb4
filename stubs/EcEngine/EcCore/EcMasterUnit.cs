// Stand-in for the engine (EcCore): not the real engine.
// Data the master unit reports: master information, per-slave error counters and DC bus information, the DC
// object 0x3000, and a CSV writer for exported tables.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EcCore
{
    public class EcMasterUnit
    {
        #region Nested types

        public class Cache
        {
            /// <summary>DC state object 0x3000 of a slave.</summary>
            public class Od0X3000
            {
                public bool SyncPulseActive { get; set; }

                /// <summary>SYNC0 period in ns.</summary>
                public uint DcSync0Period { get; set; }

                /// <summary>SYNC1 period in ns.</summary>
                public uint DcSync1Period { get; set; }
            }
        }

        public class MasterInfo
        {
            public int NumOfBusSlaves { get; set; }

            public uint NumOfCfgSlaves { get; set; }

            public int NumOfDcSlaves { get; set; }

            public bool DcInSync { get; set; }

            public bool TopologyOk { get; set; }

            public bool LinkConnected { get; set; }

            public bool SlavesInMasterState { get; set; }

            public uint NumOfTxFrames { get; set; }

            public uint NumOfLostFrames { get; set; }

            public uint NumOfCyclicFrames { get; set; }

            public uint NumOfAcyclicFrames { get; set; }
        }

        /// <summary>DC information of a slave on the bus.</summary>
        public class SlaveBusInfo
        {
            /// <summary>System time difference in ns (sign in the top bit).</summary>
            public uint SystemTimeDifference { get; set; }
        }

        /// <summary>AL status code and error counters of a slave (per port where there are four).</summary>
        public class SlaveErr
        {
            public uint ErrCode { get; set; }

            public byte ProcUnitErrCntr { get; set; }

            public byte PdiErrorCntr { get; set; }

            public byte[] InvalidFrameCntr { get; set; }

            public byte[] RxErrCntr { get; set; }

            public byte[] FwdRxErrCntr { get; set; }

            public byte[] LostLinkCntr { get; set; }
        }

        /// <summary>Writes tables as CSV files.</summary>
        public class Csv
        {
            internal Csv()
            {
            }

            /// <summary>Writes the rows (semicolon separated; fields with separators or quotes are quoted).</summary>
            public void Write(string fileName, IEnumerable<string[]> rows)
            {
                var text = new StringBuilder();
                foreach (string[] row in rows)
                {
                    text.AppendLine(string.Join(";", row.Select(Quote)));
                }
                File.WriteAllText(fileName, text.ToString(), Encoding.UTF8);
            }

            private static string Quote(string field)
            {
                field = field ?? string.Empty;
                if (field.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0)
                {
                    return field;
                }
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }
        }

        #endregion

        private static readonly Csv _CSV = new Csv();

        public static Csv CsvHelper
        {
            get { return _CSV; }
        }
    }
}
