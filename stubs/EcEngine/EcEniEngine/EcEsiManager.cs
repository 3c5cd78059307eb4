// Stand-in for the engine (EcEniEngine, package P5 of shared/gaps/engine.md): not the real engine.
namespace EcEniEngine
{
    public class EcEsiManager
    {
        public class AddEsiResult
        {
            public class Entry
            {
            }

            public class File
            {
            }
        }

        public class Device
        {
            /// <summary>The ESI &lt;Device&gt; element this device was read from.</summary>
            internal System.Xml.Linq.XElement Xml { get; set; }

            public uint VendorId { get; set; }
            public uint ProductCode { get; set; }
            public uint RevisionNo { get; set; }
        }

        public class DeviceGroup
        {
        }

        public class EsiFile
        {
        }

        public class Vendor
        {
        }
    }
}
