// Stand-in for the engine (EcCore): not the real engine.
// The devices of a configuration, and the project file (.ecc): plain XML <EcViewProject> with one <Device>
// element per device (see EcDevice.Xml.cs), written so that what is saved loads back whole and the same
// configuration always gives the same bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace EcCore
{
    public class EcIoDevices
    {
        internal const string ROOT_ELEMENT = "EcViewProject";

        private readonly EcAppInstance _APP_INSTANCE;

        internal EcIoDevices(EcAppInstance appInstance)
        {
            _APP_INSTANCE = appInstance;
            Devices = new List<EcDevice>();
        }

        public List<EcDevice> Devices { get; private set; }

        /// <summary>A new device for the master unit (not yet added).</summary>
        public EcDevice CreateDevice(EcEmi emi)
        {
            return EcDevice.CreateDefaultDevice(_APP_INSTANCE, emi);
        }

        public void AddDevice(EcDevice device)
        {
            if (device != null && !Devices.Contains(device))
            {
                Devices.Add(device);
            }
        }

        public void RemoveDevice(EcDevice device)
        {
            Devices.Remove(device);
        }

        /// <summary>Puts newDevice in the place of oldDevice (which is disconnected).</summary>
        public void ReplaceDevice(EcDevice oldDevice, EcDevice newDevice)
        {
            int index = Devices.IndexOf(oldDevice);
            if (index < 0 || newDevice == null)
            {
                return;
            }
            oldDevice.Disconnect();
            Devices[index] = newDevice;
        }

        /// <summary>Disconnects and removes all devices.</summary>
        public void Reset()
        {
            foreach (EcDevice device in Devices)
            {
                device.Disconnect();
            }
            Devices.Clear();
        }

        /// <summary>Writes the project file. temporary: an in-memory copy (same content; nothing else differs).</summary>
        public bool Save(Stream stream, bool temporary)
        {
            if (stream == null)
            {
                return false;
            }
            var root = new XElement(ROOT_ELEMENT, new XAttribute("Version", "1"));
            foreach (EcDevice device in Devices)
            {
                root.Add(device.Save());
            }
            try
            {
                EcDevice.WriteDocument(new XDocument(new XDeclaration("1.0", "utf-8", null), root), stream);
                return true;
            }
            catch (IOException exc)
            {
                _APP_INSTANCE.ReportError(EcCoreError.Failed, exc.Message);
                return false;
            }
        }

        /// <summary>Reads a project file; the devices read replace the current ones. False when the file is not a project.</summary>
        public bool Load(Stream stream, string configName)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(stream);
            }
            catch (Exception exc)
            {
                _APP_INSTANCE.ReportError(EcCoreError.InvalidConfigurationData, configName, exc.Message);
                return false;
            }
            if (document.Root == null || document.Root.Name.LocalName != ROOT_ELEMENT)
            {
                _APP_INSTANCE.ReportError(EcCoreError.InvalidConfigurationData, configName, "not a project file");
                return false;
            }
            var devices = new List<EcDevice>();
            foreach (XElement element in EcXmlHelper.All(document.Root, "Device"))
            {
                devices.Add(EcDevice.Load(_APP_INSTANCE, element));
            }
            Devices.Clear();
            Devices.AddRange(devices);
            return true;
        }
    }
}
