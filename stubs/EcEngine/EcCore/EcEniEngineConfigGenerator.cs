// Stand-in for the engine (EcCore): not the real engine.
// Writes the input an ENI builder needs for a device's configuration, as plain XML: the master (name, cycle
// time) and per slave its name, physical address, identity, ESI file, assigned PDOs, and the slave parts'
// settings (CoE init commands and objects, DC, mailbox protocols) in the form of the project file.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    public static class EcEniEngineConfigGenerator
    {
        public static void Generate(EcDevice device, string fileName)
        {
            if (device == null || string.IsNullOrEmpty(fileName))
            {
                return;
            }
            var esiManager = EcEsiManager.Create(device.AppInstance == null ? null : device.AppInstance.EniEngine);
            var root = new XElement("EniBuilderConfig",
                new XElement("Master",
                    new XElement("Name", device.Name ?? string.Empty),
                    new XElement("CycleTime", device.SettingsData == null ? 0 : device.SettingsData.CycleTimeUs)));
            var slaves = new XElement("Slaves");
            foreach (var slave in device.Slaves.Where(s => !s.IsRootSlave))
            {
                var esi = esiManager.FindDevice(slave.VendorId, slave.ProductCode, slave.RevisionNo);
                var slaveXml = new XElement("Slave",
                    new XElement("Name", slave.Name ?? string.Empty),
                    new XElement("PhysAddr", slave.Address),
                    new XElement("VendorId", slave.VendorId),
                    new XElement("ProductCode", slave.ProductCode),
                    new XElement("RevisionNo", slave.RevisionNo),
                    new XElement("EsiFile", esi == null ? (slave.EsiFileName ?? string.Empty) : Path.GetFileName(esi.FilePath)));
                var pdos = new XElement("AssignedPdos");
                if (slave.PdosData != null)
                {
                    foreach (var pdo in slave.PdosData.OutputPdos.Where(p => p.Sm.HasValue))
                    {
                        pdos.Add(new XElement("RxPdo", new XAttribute("Sm", pdo.Sm.Value), EcEsiXml.FormatHex(pdo.Index, 4)));
                    }
                    foreach (var pdo in slave.PdosData.InputPdos.Where(p => p.Sm.HasValue))
                    {
                        pdos.Add(new XElement("TxPdo", new XAttribute("Sm", pdo.Sm.Value), EcEsiXml.FormatHex(pdo.Index, 4)));
                    }
                }
                slaveXml.Add(pdos);
                slave.CoeData.Save(slaveXml);
                slave.DcData.Save(slaveXml);
                slave.AoeData.Save(slaveXml);
                slave.EoeData.Save(slaveXml);
                slave.SoeData.Save(slaveXml);
                slaves.Add(slaveXml);
            }
            root.Add(slaves);
            var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            new XDocument(new XComment(" ENI builder configuration written by the EcEngine stand-in "), root).Save(fileName);
        }
    }
}
