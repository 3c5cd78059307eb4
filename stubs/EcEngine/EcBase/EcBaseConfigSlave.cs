// Stand-in for the engine (EcBase): not the real engine.
// The dependency-check view of a configured slave: the slave it stands for and its ESI profile data (the
// diagnosis message texts of <Profile><DiagMessages>).
using System.Collections.Generic;
using System.Xml.Linq;
using EcCore;

namespace EcBase
{
    public class EcBaseConfigSlave
    {
        public class SlaveSettings
        {
            internal SlaveSettings()
            {
                Profile = new SlaveProfile();
            }

            public SlaveProfile Profile { get; private set; }
        }

        public class SlaveProfile
        {
            internal SlaveProfile()
            {
                DiagMessages = new Dictionary<uint, string>();
            }

            /// <summary>Diagnosis message texts by text id.</summary>
            public Dictionary<uint, string> DiagMessages { get; private set; }
        }

        internal EcBaseConfigSlave(EcSlave slave)
        {
            Slave = slave;
            Settings = new SlaveSettings();
        }

        internal EcSlave Slave { get; private set; }

        public SlaveSettings Settings { get; private set; }

        /// <summary>Reads the diagnosis message texts of an ESI &lt;Device&gt;.</summary>
        internal void LoadEsi(XElement esiDevice)
        {
            Settings.Profile.DiagMessages.Clear();
            foreach (XElement profile in esiDevice.Elements())
            {
                if (profile.Name.LocalName != "Profile")
                {
                    continue;
                }
                foreach (XElement messages in profile.Elements())
                {
                    if (messages.Name.LocalName != "DiagMessages")
                    {
                        continue;
                    }
                    foreach (XElement message in messages.Elements())
                    {
                        XElement id = message.Element(message.Name.Namespace + "TextId");
                        XElement text = message.Element(message.Name.Namespace + "MessageText");
                        if (id != null && text != null)
                        {
                            uint textId = EcXmlHelper.ParseUInt(id.Value);
                            Settings.Profile.DiagMessages[textId] = text.Value;
                        }
                    }
                }
            }
        }
    }
}
