// Stand-in for the engine (EcCore, package P2 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public class EcDevice
    {
        public class GroupMember
        {
        }

        public class MasterDiffItem
        {
        }

        public enum MasterMode
        {
            Config,
            ELocalBusCoupler,
            EOffline,
            ERemoteConfiguration,
            EUndefined,
            Remote,
        }

        public class Settings
        {
        }

        public enum SettingsDcMode
        {
            DC_MODE_SYNC_0,
        }
    }
}
