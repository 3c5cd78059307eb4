// Stand-in for the engine (EcCore): not the real engine.
// Shared handling of the <Mailbox><protocol> elements the slave parts (CoE, EoE, SoE, AoE) write into a slave's
// element of the project file and the ENI, and of their <InitCmd> transitions.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    internal static class EcMailboxXml
    {
        /// <summary>The slave's &lt;Mailbox&gt;&lt;protocol&gt; element, or null.</summary>
        internal static XElement Protocol(XElement slaveElement, string protocol)
        {
            var mailbox = slaveElement.Element("Mailbox");
            return mailbox == null ? null : mailbox.Element(protocol);
        }

        /// <summary>Puts the protocol element into the slave's &lt;Mailbox&gt; (created when missing), replacing an older one.</summary>
        internal static void Replace(XElement slaveElement, XElement protocolElement)
        {
            var mailbox = slaveElement.Element("Mailbox");
            if (mailbox == null)
            {
                mailbox = new XElement("Mailbox");
                slaveElement.Add(mailbox);
            }
            var old = mailbox.Element(protocolElement.Name);
            if (old != null)
            {
                old.Remove();
            }
            mailbox.Add(protocolElement);
        }

        internal static IEnumerable<XElement> TransitionElements(IEnumerable<EcSlaveInitCmd.ETransition> transitions)
        {
            return transitions.Where(t => t != EcSlaveInitCmd.ETransition.ENotApplicable)
                .Select(t => new XElement("Transition", EcSlaveCoe.FormatTransition(t)))
                .ToList();
        }

        internal static List<EcSlaveInitCmd.ETransition> ReadTransitions(XElement initCmd)
        {
            return initCmd.Children("Transition").Select(t => EcSlaveCoe.ParseTransition(t.Value)).ToList();
        }
    }
}
