// Stand-in for the engine (EcCore, package P2 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public class EcMasterUnit
    {
        public class Cache
        {
            public class Od0X3000
            {
            }
        }

        public class MasterInfo
        {
        }

        public class SlaveBusInfo
        {
        }

        public class SlaveErr
        {
        }
    }
}
