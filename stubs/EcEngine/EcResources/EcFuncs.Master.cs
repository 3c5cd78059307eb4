// Stand-in for the engine (EcResources): not the real engine.
// Master and bus diagnosis files exchanged with the host (see EcFuncs.cs): master information (XML), port
// status (the ESC error counter bytes 0x0300-0x0313), ESM requests (XML), and the DC settings of a slave
// read from an ENI (Config/Slave with Info/PhysAddr, DC/CycleTime0 and DC/CycleTime1 in ns, and the
// AssignActivate attribute whose bit 0x0200 activates SYNC0).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace EcResources
{
    public static partial class EcFuncs
    {
        #region Types
        /// <summary>State of the master and its bus.</summary>
        public struct TMasterInformationData
        {
            public int nNumberOfFoundSlaves;
            public int nNumberOfDCSlaves;
            public bool bDcInSync;
            public bool bToporogyOk;
            public bool bLinkConnected;
            public bool bSlavesInMasterState;
        }

        /// <summary>Error counters of a slave's ports (ESC 0x0300-0x0313).</summary>
        public struct TPortStatusData
        {
            public byte invalidFrameCounter_Port0;
            public byte invalidFrameCounter_Port1;
            public byte invalidFrameCounter_Port2;
            public byte invalidFrameCounter_Port3;
            public byte rxErrorCounter_Port0;
            public byte rxErrorCounter_Port1;
            public byte rxErrorCounter_Port2;
            public byte rxErrorCounter_Port3;
            /// <summary>Forwarded RX error counters of ports 0-3.</summary>
            public byte[] fwdRxCounter;
            public byte procUnitErrorCounter;
            public byte pdiErrorCounter;
            /// <summary>Lost link counters of ports 0-3.</summary>
            public byte[] lostLinkCounter;
        }
        #endregion

        #region Constants
        private const int _PORT_STATUS_BYTES = 0x14;
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads a master information upload file.
        /// </summary>
        /// <returns>false, with all counts 0 and flags false, when it cannot be read.</returns>
        public static bool convertToolCommMasterInformationData(string fileName, out TMasterInformationData info)
        {
            info = new TMasterInformationData();
            try
            {
                XElement root = XDocument.Load(UploadPath(fileName)).Root;
                if (root == null || root.Name.LocalName != "MasterInformation")
                {
                    return false;
                }
                info.nNumberOfFoundSlaves = (int?)root.Attribute("NumberOfFoundSlaves") ?? 0;
                info.nNumberOfDCSlaves = (int?)root.Attribute("NumberOfDcSlaves") ?? 0;
                info.bDcInSync = (bool?)root.Attribute("DcInSync") ?? false;
                info.bToporogyOk = (bool?)root.Attribute("TopologyOk") ?? false;
                info.bLinkConnected = (bool?)root.Attribute("LinkConnected") ?? false;
                info.bSlavesInMasterState = (bool?)root.Attribute("SlavesInMasterState") ?? false;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException
                || ex is FormatException || ex is ArgumentException || ex is NotSupportedException)
            {
                info = new TMasterInformationData();
                return false;
            }
        }

        /// <summary>
        /// Reads a port status upload file (ESC bytes 0x0300-0x0313).
        /// </summary>
        /// <returns>false, with zero counters, when it cannot be read or is too short.</returns>
        public static bool convertToolCommPortStatusData(string fileName, out TPortStatusData status)
        {
            status = new TPortStatusData { fwdRxCounter = new byte[4], lostLinkCounter = new byte[4] };
            byte[] data = ReadUpload(fileName);
            if (data == null || data.Length < _PORT_STATUS_BYTES)
            {
                return false;
            }
            status.invalidFrameCounter_Port0 = data[0x00];
            status.rxErrorCounter_Port0 = data[0x01];
            status.invalidFrameCounter_Port1 = data[0x02];
            status.rxErrorCounter_Port1 = data[0x03];
            status.invalidFrameCounter_Port2 = data[0x04];
            status.rxErrorCounter_Port2 = data[0x05];
            status.invalidFrameCounter_Port3 = data[0x06];
            status.rxErrorCounter_Port3 = data[0x07];
            Array.Copy(data, 0x08, status.fwdRxCounter, 0, 4);
            status.procUnitErrorCounter = data[0x0C];
            status.pdiErrorCounter = data[0x0D];
            Array.Copy(data, 0x10, status.lostLinkCounter, 0, 4);
            return true;
        }

        /// <summary>Writes an ESM download file asking for a state or an operation.</summary>
        public static bool makeToolCommEsmDataDownloadFile(string fileName, EsmOperation operation)
        {
            XElement root = new XElement("Esm",
                new XAttribute("Code", (int)operation),
                new XAttribute("Name", EsmName(operation)));
            try
            {
                new XDocument(root).Save(DownloadPath(fileName));
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                writeErrorLog("Cannot write the ESM file " + fileName + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the DC settings of the slave at a station address (decimal text) from an ENI.
        /// </summary>
        /// <returns>false, with no pulse and zero cycles, when the file, the slave or its DC settings are missing.</returns>
        public static bool GetEni_DC(string eniFileName, string stationAddress, out bool syncPulseActive, out uint sync0CycleTime, out uint sync1CycleTime)
        {
            syncPulseActive = false;
            sync0CycleTime = 0;
            sync1CycleTime = 0;
            long address;
            try
            {
                address = ParseNumber(stationAddress);
                XElement root = XDocument.Load(eniFileName).Root;
                XElement slave = root == null ? null : root.Descendants().Where(e => e.Name.LocalName == "Slave").FirstOrDefault(e =>
                {
                    XElement physAddr = e.Elements().Where(i => i.Name.LocalName == "Info").Elements().FirstOrDefault(p => p.Name.LocalName == "PhysAddr");
                    decimal value;
                    return physAddr != null && TryParseNumber(physAddr.Value, out value) && value == address;
                });
                XElement dc = slave == null ? null : slave.Elements().FirstOrDefault(e => e.Name.LocalName == "DC");
                if (dc == null)
                {
                    return false;
                }
                sync0CycleTime = (uint)ChildNumber(dc, "CycleTime0");
                sync1CycleTime = (uint)ChildNumber(dc, "CycleTime1");
                string assignActivate = (string)dc.Attribute("AssignActivate");
                syncPulseActive = String.IsNullOrEmpty(assignActivate) ? sync0CycleTime > 0 : (ParseNumber(assignActivate) & 0x0200) != 0;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException
                || ex is FormatException || ex is OverflowException || ex is ArgumentException || ex is NotSupportedException)
            {
                syncPulseActive = false;
                sync0CycleTime = 0;
                sync1CycleTime = 0;
                return false;
            }
        }
        #endregion

        #region Private Methods
        private static long ChildNumber(XElement parent, string name)
        {
            XElement child = parent.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            return child == null ? 0 : ParseNumber(child.Value);
        }

        private static string EsmName(EsmOperation operation)
        {
            switch (operation)
            {
                case EsmOperation.O_NONE:
                    return "None";
                case EsmOperation.O_INIT:
                    return "Init";
                case EsmOperation.O_PREOP:
                    return "PreOp";
                case EsmOperation.O_SAFEOP:
                    return "SafeOp";
                case EsmOperation.O_OP:
                    return "Op";
                case EsmOperation.ESMOP_ECCONFIG_STOP:
                    return "EcConfigStop";
                case EsmOperation.ESMOP_PARAM_UPLOAD:
                    return "ParameterUpload";
                default:
                    return ((int)operation).ToString(CultureInfo.InvariantCulture);
            }
        }
        #endregion
    }
}
