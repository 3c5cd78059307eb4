// Stand-in for the engine (EcCore): not the real engine.
// A network adapter of this computer a master can use.
using System.Net.NetworkInformation;

namespace EcCore
{
    public class NetworkAdapterProperties
    {
        internal NetworkAdapterProperties(NetworkInterface adapter)
        {
            NetworkAdapter = adapter;
        }

        public NetworkInterface NetworkAdapter { get; private set; }

        public override string ToString()
        {
            return NetworkAdapter.Name + " (" + NetworkAdapter.Description + ")";
        }
    }
}
