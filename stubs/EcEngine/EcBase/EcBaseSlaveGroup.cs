// Stand-in for the engine (EcBase): not the real engine.
// A group of slaves found by the dependency checks: group 0 holds the slaves of no special group.
using System.Collections.Generic;

namespace EcBase
{
    public class EcBaseSlaveGroup
    {
        internal EcBaseSlaveGroup(uint groupNo, EcBaseConfigSlaveGroupSettings settings)
        {
            GroupNo = groupNo;
            GroupSettings = settings;
            Slaves = new List<EcBaseConfigSlave>();
        }

        public uint GroupNo { get; private set; }

        /// <summary>Settings of the group; null for group 0.</summary>
        public EcBaseConfigSlaveGroupSettings GroupSettings { get; private set; }

        public List<EcBaseConfigSlave> Slaves { get; private set; }
    }
}
