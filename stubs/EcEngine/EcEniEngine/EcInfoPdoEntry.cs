// Stand-in for the engine (EcEniEngine): not the real engine.
// What the ENI engine keeps about a PDO entry besides the entry itself. The program only creates it
// (DeviceViewModel, PDO list read from the device) and hands it to the entry; the stand-in keeps nothing in it.
namespace EcEniEngine
{
    public class EcInfoPdoEntry
    {
    }
}
