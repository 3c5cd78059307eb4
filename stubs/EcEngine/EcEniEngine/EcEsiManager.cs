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
