// Stand-in for the engine (EcBase): not the real engine.
// Dependency checks of a configuration: here the grouping of slaves into hot-connect and pinned groups.
using System.Collections.Generic;
using EcCore;

namespace EcBase
{
    public class EcBaseDependencyEni
    {
        /// <summary>
        /// Groups the slaves: a hot-connect group or a pinned group (through its head slave's group settings)
        /// gets its own number from 1 on; the other slaves form group 0.
        /// </summary>
        public static IEnumerable<EcBaseSlaveGroup> CreateSlaveGroups(List<EcBaseConfigSlave> slaves)
        {
            var defaultGroup = new EcBaseSlaveGroup(0, null);
            var groups = new List<EcBaseSlaveGroup> { defaultGroup };
            var byHead = new Dictionary<EcSlave, EcBaseSlaveGroup>();
            foreach (EcBaseConfigSlave configSlave in slaves)
            {
                EcSlave head = configSlave.Slave.GroupHead;
                EcDevice.GroupMember member = head != null ? head.n_groupSettings : null;
                bool special = head != null && (head.n_detachedHcNode || (member != null && (member.HcIdentificationValue.HasValue || member.PinGroup)));
                if (!special)
                {
                    defaultGroup.Slaves.Add(configSlave);
                    continue;
                }
                EcBaseSlaveGroup group;
                if (!byHead.TryGetValue(head, out group))
                {
                    group = new EcBaseSlaveGroup((uint)groups.Count, ToSettings(member));
                    byHead[head] = group;
                    groups.Add(group);
                }
                group.Slaves.Add(configSlave);
            }
            return groups;
        }

        private static EcBaseConfigSlaveGroupSettings ToSettings(EcDevice.GroupMember member)
        {
            var settings = new EcBaseConfigSlaveGroupSettings();
            if (member == null)
            {
                return settings;
            }
            if (member.HcIdentificationValue.HasValue || member.HeadSlave.n_detachedHcNode)
            {
                settings.HotConnectGroupSettings = new EcBaseConfigSlaveGroupSettings.HotConnectSettings { IdentificationValue = member.HcIdentificationValue };
            }
            settings.UseSeperateInOutOffset = member.UseSeperateInOutOffset;
            settings.PdiOffset = member.PdiOffset;
            settings.PdiInOffset = member.PdiInOffset;
            settings.PdiOutOffset = member.PdiOutOffset;
            return settings;
        }
    }
}
