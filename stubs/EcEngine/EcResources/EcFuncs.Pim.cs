// Stand-in for the engine (EcResources): not the real engine.
// Parameter index mapping (PIM): the base map of the objects of an axis (CiA 402 drive objects) that can be
// mapped, and the PIM file that keeps the mapping of each axis:
//   <Pim>
//     <Axis No="1" VendorId="#x0000066F" ProductCode="#x51500001" RevisionNo="#x00010000">
//       <Mapping Name="Controlword" SourceIndex="#x6040" SourceSubIndex="0" SourceUseBitPosition="0"
//                DestinationIndex="#x6040" DestinationSubIndex="0" DestinationUseBitPosition="0" ByteLength="2"
//                DataType="U16" PdoSdo="RxPdo" ReadWrite="ReadWrite" MappingFlag="Inherit" FixedValue="0"
//                EnableWhenEncoder="false"/>
//     </Axis>
//   </Pim>
// A use-bit position is 0 for the whole object, or 0x100 plus the number of the single bit used.
using System;
using System.Collections.Generic;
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
        public enum PIM_DataType
        {
            Unknown,
            I8,
            I16,
            I32,
            I64,
            U8,
            U16,
            U32,
            U64,
        }

        /// <summary>How a mapping entry is used; PMF_NA (not applicable) and Disable both leave it out.</summary>
        public enum PIM_MappingFlag
        {
            PMF_NA = 0,
            Disable = PMF_NA,
            Inherit = 1,
            ForceInvalid = 2,
            Rewrite = 3,
        }

        public enum PIM_PdoSdoFlag
        {
            None,
            TxPdo,
            RxPdo,
            Sdo,
        }

        public enum PIM_ReadWriteFlag
        {
            ReadOnly,
            WriteOnly,
            ReadWrite,
        }

        /// <summary>The mapping of one axis.</summary>
        public struct TPIM_DATA
        {
            public ushort axisNo;
            public uint vendorId;
            public uint productCode;
            public uint revisionNo;
            public List<TPIM_MAPPING_DATA> mappingDatas;
        }

        /// <summary>One mapped object of an axis.</summary>
        public struct TPIM_MAPPING_DATA
        {
            public string name;
            public ushort sourceIndex;
            public ushort sourceSubIndex;
            public ushort sourceUseBitPosition;
            public ushort destinationIndex;
            public ushort destinationSubIndex;
            public ushort destinationUseBitPosition;
            public ushort byteLength;
            public PIM_DataType dataType;
            public PIM_PdoSdoFlag pdoSdoFlag;
            public PIM_ReadWriteFlag readWriteFlag;
            public PIM_MappingFlag mappingFlag;
            public decimal fixedValue;
            public bool isEnableWhenEncorder;
        }
        #endregion

        #region Constants
        private const ushort _USE_BIT = 0x0100;
        #endregion

        #region Public Methods
        /// <summary>
        /// The objects of an axis that can be mapped, keyed by (index, sub-index, use-bit position): name,
        /// byte length, data type (I8..U64), access (RO, WO, RW), transfer (TxPDO, RxPDO, SDO) and whether the
        /// entry is usable when the axis is an encoder. A new map each call, in display order.
        /// </summary>
        public static Dictionary<Tuple<ushort, ushort, ushort>, Tuple<string, ushort, string, string, string, bool>> GetPimBaseMap()
        {
            Dictionary<Tuple<ushort, ushort, ushort>, Tuple<string, ushort, string, string, string, bool>> map = new Dictionary<Tuple<ushort, ushort, ushort>, Tuple<string, ushort, string, string, string, bool>>();
            Action<int, int, string, int, string, string, string, bool> add = (index, bit, name, bytes, type, access, transfer, encoder) =>
                map.Add(Tuple.Create((ushort)index, (ushort)0, (ushort)(bit < 0 ? 0 : _USE_BIT | bit)), Tuple.Create(name, (ushort)bytes, type, access, transfer, encoder));
            add(0x603F, -1, "Error code", 2, "U16", "RO", "TxPDO", true);
            add(0x6040, -1, "Controlword", 2, "U16", "RW", "RxPDO", false);
            add(0x6041, -1, "Statusword", 2, "U16", "RO", "TxPDO", true);
            add(0x6060, -1, "Modes of operation", 1, "I8", "RW", "RxPDO", false);
            add(0x6061, -1, "Modes of operation display", 1, "I8", "RO", "TxPDO", true);
            add(0x6064, -1, "Position actual value", 4, "I32", "RO", "TxPDO", true);
            add(0x606C, -1, "Velocity actual value", 4, "I32", "RO", "TxPDO", true);
            add(0x6071, -1, "Target torque", 2, "I16", "RW", "RxPDO", false);
            add(0x6072, -1, "Max torque", 2, "U16", "RW", "SDO", false);
            add(0x6077, -1, "Torque actual value", 2, "I16", "RO", "TxPDO", false);
            add(0x607A, -1, "Target position", 4, "I32", "RW", "RxPDO", false);
            add(0x6081, -1, "Profile velocity", 4, "U32", "RW", "SDO", false);
            add(0x6083, -1, "Profile acceleration", 4, "U32", "RW", "SDO", false);
            add(0x6084, -1, "Profile deceleration", 4, "U32", "RW", "SDO", false);
            add(0x6098, -1, "Homing method", 1, "I8", "RW", "SDO", false);
            add(0x60B8, -1, "Touch probe function", 2, "U16", "RW", "RxPDO", true);
            add(0x60B9, -1, "Touch probe status", 2, "U16", "RO", "TxPDO", true);
            add(0x60BA, -1, "Touch probe 1 positive edge", 4, "I32", "RO", "TxPDO", true);
            add(0x60F4, -1, "Following error actual value", 4, "I32", "RO", "TxPDO", false);
            add(0x60FD, 0, "Negative limit switch", 4, "U32", "RO", "TxPDO", true);
            add(0x60FD, 1, "Positive limit switch", 4, "U32", "RO", "TxPDO", true);
            add(0x60FD, 2, "Home switch", 4, "U32", "RO", "TxPDO", true);
            add(0x60FF, -1, "Target velocity", 4, "I32", "RW", "RxPDO", false);
            return map;
        }

        /// <summary>The access flag of RO, WO or RW (ReadWrite for anything else).</summary>
        public static PIM_ReadWriteFlag convEnumReadWriteFlag(string access)
        {
            switch ((access ?? String.Empty).Trim().ToUpperInvariant())
            {
                case "RO":
                    return PIM_ReadWriteFlag.ReadOnly;
                case "WO":
                    return PIM_ReadWriteFlag.WriteOnly;
                default:
                    return PIM_ReadWriteFlag.ReadWrite;
            }
        }

        /// <summary>Writes a PIM file with the mapping of the axes.</summary>
        public static bool makeToolCommPimDataDownloadFile(string fileName, List<TPIM_DATA> axes)
        {
            XElement root = new XElement("Pim");
            foreach (TPIM_DATA axis in axes ?? new List<TPIM_DATA>())
            {
                XElement axisXml = new XElement("Axis",
                    new XAttribute("No", axis.axisNo),
                    new XAttribute("VendorId", Hex(axis.vendorId, 8)),
                    new XAttribute("ProductCode", Hex(axis.productCode, 8)),
                    new XAttribute("RevisionNo", Hex(axis.revisionNo, 8)));
                foreach (TPIM_MAPPING_DATA mapping in axis.mappingDatas ?? new List<TPIM_MAPPING_DATA>())
                {
                    axisXml.Add(new XElement("Mapping",
                        new XAttribute("Name", mapping.name ?? String.Empty),
                        new XAttribute("SourceIndex", Hex(mapping.sourceIndex, 4)),
                        new XAttribute("SourceSubIndex", mapping.sourceSubIndex),
                        new XAttribute("SourceUseBitPosition", mapping.sourceUseBitPosition),
                        new XAttribute("DestinationIndex", Hex(mapping.destinationIndex, 4)),
                        new XAttribute("DestinationSubIndex", mapping.destinationSubIndex),
                        new XAttribute("DestinationUseBitPosition", mapping.destinationUseBitPosition),
                        new XAttribute("ByteLength", mapping.byteLength),
                        new XAttribute("DataType", mapping.dataType),
                        new XAttribute("PdoSdo", mapping.pdoSdoFlag),
                        new XAttribute("ReadWrite", mapping.readWriteFlag),
                        new XAttribute("MappingFlag", mapping.mappingFlag == PIM_MappingFlag.PMF_NA ? "PMF_NA" : mapping.mappingFlag.ToString()),
                        new XAttribute("FixedValue", mapping.fixedValue.ToString(CultureInfo.InvariantCulture)),
                        new XAttribute("EnableWhenEncoder", mapping.isEnableWhenEncorder)));
                }
                root.Add(axisXml);
            }
            try
            {
                new XDocument(root).Save(DownloadPath(fileName));
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                writeErrorLog("Cannot write the PIM file " + fileName + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>Reads a PIM file.</summary>
        /// <returns>false, with no axes, when it cannot be read or is no PIM file.</returns>
        public static bool convertToolCommPimData(string fileName, out List<TPIM_DATA> axes)
        {
            axes = new List<TPIM_DATA>();
            try
            {
                XElement root = XDocument.Load(UploadPath(fileName)).Root;
                if (root == null || root.Name.LocalName != "Pim")
                {
                    return false;
                }
                foreach (XElement axisXml in root.Elements("Axis"))
                {
                    TPIM_DATA axis = new TPIM_DATA
                    {
                        axisNo = (ushort)ParseNumber((string)axisXml.Attribute("No")),
                        vendorId = (uint)ParseNumber((string)axisXml.Attribute("VendorId")),
                        productCode = (uint)ParseNumber((string)axisXml.Attribute("ProductCode")),
                        revisionNo = (uint)ParseNumber((string)axisXml.Attribute("RevisionNo")),
                        mappingDatas = new List<TPIM_MAPPING_DATA>(),
                    };
                    foreach (XElement mapping in axisXml.Elements("Mapping"))
                    {
                        axis.mappingDatas.Add(new TPIM_MAPPING_DATA
                        {
                            name = (string)mapping.Attribute("Name") ?? String.Empty,
                            sourceIndex = (ushort)ParseNumber((string)mapping.Attribute("SourceIndex")),
                            sourceSubIndex = (ushort)ParseNumber((string)mapping.Attribute("SourceSubIndex")),
                            sourceUseBitPosition = (ushort)ParseNumber((string)mapping.Attribute("SourceUseBitPosition")),
                            destinationIndex = (ushort)ParseNumber((string)mapping.Attribute("DestinationIndex")),
                            destinationSubIndex = (ushort)ParseNumber((string)mapping.Attribute("DestinationSubIndex")),
                            destinationUseBitPosition = (ushort)ParseNumber((string)mapping.Attribute("DestinationUseBitPosition")),
                            byteLength = (ushort)ParseNumber((string)mapping.Attribute("ByteLength")),
                            dataType = (PIM_DataType)Enum.Parse(typeof(PIM_DataType), (string)mapping.Attribute("DataType")),
                            pdoSdoFlag = (PIM_PdoSdoFlag)Enum.Parse(typeof(PIM_PdoSdoFlag), (string)mapping.Attribute("PdoSdo")),
                            readWriteFlag = (PIM_ReadWriteFlag)Enum.Parse(typeof(PIM_ReadWriteFlag), (string)mapping.Attribute("ReadWrite")),
                            mappingFlag = (PIM_MappingFlag)Enum.Parse(typeof(PIM_MappingFlag), (string)mapping.Attribute("MappingFlag")),
                            fixedValue = Decimal.Parse((string)mapping.Attribute("FixedValue") ?? "0", NumberStyles.Number, CultureInfo.InvariantCulture),
                            isEnableWhenEncorder = (bool?)mapping.Attribute("EnableWhenEncoder") ?? false,
                        });
                    }
                    axes.Add(axis);
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException
                || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                writeErrorLog("Cannot read the PIM file " + fileName + ": " + ex.Message);
                axes = new List<TPIM_DATA>();
                return false;
            }
        }
        #endregion

        #region Private Methods
        private static string Hex(uint value, int digits)
        {
            return "#x" + value.ToString("X" + digits.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
