// Stand-in for the engine (EcCore): not the real engine.
// The master mode as the configuration side reports it (EcDevice.ConfigDevice.Settings.Mode); same values as
// EcDevice.MasterMode.
namespace EcCore
{
    public enum MasterMode
    {
        EUndefined,
        EOffline,
        ELocalBusCoupler,
        ERemoteConfiguration,
        Config = EOffline,
        Remote = ERemoteConfiguration,
    }
}
