// Stand-in for the engine (EcBase): not the real engine.
// Settings of a slave group as the dependency checks see them: hot-connect identification and the process
// data offsets the group is pinned to.
namespace EcBase
{
    public class EcBaseConfigSlaveGroupSettings
    {
        public class HotConnectSettings
        {
            public ushort? IdentificationValue { get; internal set; }
        }

        internal EcBaseConfigSlaveGroupSettings()
        {
        }

        /// <summary>Hot-connect settings; null for a group that is not a hot-connect group.</summary>
        public HotConnectSettings HotConnectGroupSettings { get; internal set; }

        public bool UseSeperateInOutOffset { get; internal set; }

        /// <summary>Common process data offset (bytes) when in and out offsets are not separate.</summary>
        public uint PdiOffset { get; internal set; }

        public uint? PdiInOffset { get; internal set; }

        public uint? PdiOutOffset { get; internal set; }
    }
}
