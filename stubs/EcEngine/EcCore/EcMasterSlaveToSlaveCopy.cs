// Stand-in for the engine (EcCore): not the real engine.
// The slave-to-slave copy table of a device: links that copy an input variable of one slave to an output
// variable of another slave. Kept in memory and saved in the project file (<SlaveToSlaveCopy>).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace EcCore
{
    public class EcMasterSlaveToSlaveCopy
    {
        /// <summary>A copy link from an input variable (Src) to an output variable (Dst).</summary>
        public class EcCoreSlaveToSlaveCopyLink
        {
            internal EcCoreSlaveToSlaveCopyLink(EcSlaveVariables.Variable src, EcSlaveVariables.Variable dst)
            {
                Src = src;
                Dst = dst;
            }

            public EcSlaveVariables.Variable Src { get; private set; }

            public EcSlaveVariables.Variable Dst { get; private set; }
        }

        private readonly EcDevice _DEVICE;
        private readonly List<EcCoreSlaveToSlaveCopyLink> _LINKS = new List<EcCoreSlaveToSlaveCopyLink>();

        internal EcMasterSlaveToSlaveCopy(EcDevice device)
        {
            _DEVICE = device;
        }

        public ReadOnlyCollection<EcCoreSlaveToSlaveCopyLink> Links
        {
            get { return _LINKS.AsReadOnly(); }
        }

        /// <summary>src must be an input and dst an output variable of another slave, of the same bit size, no gap entries.</summary>
        public bool CanAddLink(EcSlaveVariables.Variable src, EcSlaveVariables.Variable dst)
        {
            return src != null && dst != null && src.IsInput && !dst.IsInput && !src.IsAlignmentEntry && !dst.IsAlignmentEntry &&
                   src.Parent.Slave != dst.Parent.Slave && src.BitSize == dst.BitSize &&
                   src.Parent.Slave.Device == _DEVICE && dst.Parent.Slave.Device == _DEVICE;
        }

        /// <summary>Adds a link; a link to the same destination is replaced.</summary>
        public bool AddLink(EcSlaveVariables.Variable src, EcSlaveVariables.Variable dst)
        {
            if (!CanAddLink(src, dst))
            {
                return false;
            }
            _LINKS.RemoveAll(l => l.Dst == dst);
            _LINKS.Add(new EcCoreSlaveToSlaveCopyLink(src, dst));
            _DEVICE.OnConfigurationChanged();
            _DEVICE.SendGenericNotification(NotificationCode.CfgUpdateRequest);
            return true;
        }

        public bool RemoveLink(EcCoreSlaveToSlaveCopyLink link)
        {
            if (!_LINKS.Remove(link))
            {
                return false;
            }
            _DEVICE.OnConfigurationChanged();
            _DEVICE.SendGenericNotification(NotificationCode.CfgUpdateRequest);
            return true;
        }

        internal void RemoveLinksOf(EcSlave slave)
        {
            _LINKS.RemoveAll(l => l.Src.Parent.Slave == slave || l.Dst.Parent.Slave == slave);
        }

        internal void Clear()
        {
            _LINKS.Clear();
        }

        internal void Save(XElement deviceElement, System.Func<EcSlave, int> indexOf)
        {
            if (_LINKS.Count == 0)
            {
                return;
            }
            deviceElement.Add(new XElement("SlaveToSlaveCopy", _LINKS.Select(l => new XElement("Link",
                new XAttribute("SrcSlave", EcXmlHelper.Dec(indexOf(l.Src.Parent.Slave))),
                new XAttribute("Src", l.Src.Key),
                new XAttribute("DstSlave", EcXmlHelper.Dec(indexOf(l.Dst.Parent.Slave))),
                new XAttribute("Dst", l.Dst.Key)))));
        }

        internal void Load(XElement deviceElement, IList<EcSlave> slaves)
        {
            _LINKS.Clear();
            foreach (XElement link in EcXmlHelper.All(EcXmlHelper.First(deviceElement, "SlaveToSlaveCopy"), "Link"))
            {
                EcSlaveVariables.Variable src = Find(slaves, EcXmlHelper.Attr(link, "SrcSlave"), EcXmlHelper.Attr(link, "Src"));
                EcSlaveVariables.Variable dst = Find(slaves, EcXmlHelper.Attr(link, "DstSlave"), EcXmlHelper.Attr(link, "Dst"));
                if (src != null && dst != null)
                {
                    _LINKS.Add(new EcCoreSlaveToSlaveCopyLink(src, dst));
                }
            }
        }

        private static EcSlaveVariables.Variable Find(IList<EcSlave> slaves, string slave, string key)
        {
            int index = (int)EcXmlHelper.ParseNumber(slave, -1);
            if (index < 0 || index >= slaves.Count)
            {
                return null;
            }
            return slaves[index].VariablesData.CfgVariables.FirstOrDefault(v => v.Key == key);
        }
    }
}
