// Stand-in for the engine (EcCore): not the real engine.
// Expert settings of a slave (start-up checks, timeouts, watchdogs, mailbox polling), kept in memory and
// saved in the project file as the attributes of <Settings>.
using System.Xml.Linq;

namespace EcCore
{
    /// <summary>
    /// Holds a slave's expert settings in memory, with defaults set by the constructor. Write
    /// copies every property from another instance (unless it is null or this same object) and then
    /// tells the slave's device, if there is one, that its configuration changed; it also updates
    /// the device's dependencies unless skipUpdateDependencies is true. Save adds one Settings
    /// child element to the slave element and leaves out any of the three nullable watchdog values
    /// that is null. Load reads that element back and changes nothing if it is absent. It passes
    /// most current values to the parse helpers as fallbacks, while the three watchdog values go
    /// through a parse that can give null.
    /// </summary>
    public class EcSlaveSettings
    {
        /// <summary>How the revision number is checked at start-up. Names that mean the same check share one value.</summary>
        public enum CheckType
        {
            Disabled,
            ECheckOff = Disabled,
            Enabled_Equal,
            ECheckAll = Enabled_Equal,
            Enabled_GreaterEqual,
            Enabled_LesserEqual,
            ECheckMajorOnly,
            ECheckMinorOnly,
        }

        private readonly EcSlave _SLAVE;

        internal EcSlaveSettings(EcSlave slave)
        {
            _SLAVE = slave;
            CheckVendorId = true;
            CheckProductCode = true;
            CheckRevisionNo = CheckType.Disabled;
            MailboxAccessTimout = 3000;
            PreopTimeout = 3000;
            SafeopOpTimeout = 10000;
            BackToInitTimeout = 5000;
            BackToSafeopTimeout = 200;
            MailboxPollingMode = true;
            MailboxPollingPeriod = 20;
            EepromSize = 2048;
            IdentificationAdo = 0x0012;
        }

        #region Settings

        public bool CheckVendorId { get; set; }

        public bool CheckProductCode { get; set; }

        public CheckType CheckRevisionNo { get; set; }

        /// <summary>Use LRD/LWR instead of LRW for the process data.</summary>
        public bool UseLrdLwr { get; set; }

        public uint MailboxAccessTimout { get; set; }

        public uint PreopTimeout { get; set; }

        public uint SafeopOpTimeout { get; set; }

        public uint BackToInitTimeout { get; set; }

        public uint BackToSafeopTimeout { get; set; }

        /// <summary>Watchdog divider; null keeps the slave's default.</summary>
        public uint? WatchdogMultiplier { get; set; }

        public uint? PdiWatchdog { get; set; }

        public uint? SmWatchdog { get; set; }

        public bool MailboxPollingMode { get; set; }

        public uint MailboxPollingPeriod { get; set; }

        /// <summary>EEPROM size in bytes (ESI Eeprom/ByteSize).</summary>
        public uint EepromSize { get; internal set; }

        /// <summary>Register read to identify a hot-connect group (station alias).</summary>
        public ushort IdentificationAdo { get; internal set; }

        #endregion

        /// <summary>Takes the values of settings; skipUpdateDependencies = false also updates the device at once.</summary>
        public void Write(EcSlaveSettings settings, bool skipUpdateDependencies)
        {
            if (settings != null && !ReferenceEquals(settings, this))
            {
                CopyFrom(settings);
            }
            if (_SLAVE.Device != null)
            {
                _SLAVE.Device.OnConfigurationChanged();
                if (!skipUpdateDependencies)
                {
                    _SLAVE.Device.UpdateDependencies();
                }
            }
        }

        internal void CopyFrom(EcSlaveSettings settings)
        {
            CheckVendorId = settings.CheckVendorId;
            CheckProductCode = settings.CheckProductCode;
            CheckRevisionNo = settings.CheckRevisionNo;
            UseLrdLwr = settings.UseLrdLwr;
            MailboxAccessTimout = settings.MailboxAccessTimout;
            PreopTimeout = settings.PreopTimeout;
            SafeopOpTimeout = settings.SafeopOpTimeout;
            BackToInitTimeout = settings.BackToInitTimeout;
            BackToSafeopTimeout = settings.BackToSafeopTimeout;
            WatchdogMultiplier = settings.WatchdogMultiplier;
            PdiWatchdog = settings.PdiWatchdog;
            SmWatchdog = settings.SmWatchdog;
            MailboxPollingMode = settings.MailboxPollingMode;
            MailboxPollingPeriod = settings.MailboxPollingPeriod;
            EepromSize = settings.EepromSize;
            IdentificationAdo = settings.IdentificationAdo;
        }

        #region Project file

        internal void Save(XElement slaveElement)
        {
            var element = new XElement("Settings",
                new XAttribute("CheckVendorId", CheckVendorId ? "1" : "0"),
                new XAttribute("CheckProductCode", CheckProductCode ? "1" : "0"),
                new XAttribute("CheckRevisionNo", CheckRevisionNo.ToString()),
                new XAttribute("UseLrdLwr", UseLrdLwr ? "1" : "0"),
                new XAttribute("MailboxAccessTimeout", EcXmlHelper.Dec(MailboxAccessTimout)),
                new XAttribute("PreopTimeout", EcXmlHelper.Dec(PreopTimeout)),
                new XAttribute("SafeopOpTimeout", EcXmlHelper.Dec(SafeopOpTimeout)),
                new XAttribute("BackToInitTimeout", EcXmlHelper.Dec(BackToInitTimeout)),
                new XAttribute("BackToSafeopTimeout", EcXmlHelper.Dec(BackToSafeopTimeout)),
                new XAttribute("MailboxPollingMode", MailboxPollingMode ? "1" : "0"),
                new XAttribute("MailboxPollingPeriod", EcXmlHelper.Dec(MailboxPollingPeriod)),
                new XAttribute("EepromSize", EcXmlHelper.Dec(EepromSize)),
                new XAttribute("IdentificationAdo", EcXmlHelper.Hex(IdentificationAdo)));
            if (WatchdogMultiplier.HasValue)
            {
                element.Add(new XAttribute("WatchdogMultiplier", EcXmlHelper.Dec(WatchdogMultiplier.Value)));
            }
            if (PdiWatchdog.HasValue)
            {
                element.Add(new XAttribute("PdiWatchdog", EcXmlHelper.Dec(PdiWatchdog.Value)));
            }
            if (SmWatchdog.HasValue)
            {
                element.Add(new XAttribute("SmWatchdog", EcXmlHelper.Dec(SmWatchdog.Value)));
            }
            slaveElement.Add(element);
        }

        internal void Load(XElement slaveElement)
        {
            XElement e = EcXmlHelper.First(slaveElement, "Settings");
            if (e == null)
            {
                return;
            }
            CheckVendorId = EcXmlHelper.ParseBool(EcXmlHelper.Attr(e, "CheckVendorId"), true);
            CheckProductCode = EcXmlHelper.ParseBool(EcXmlHelper.Attr(e, "CheckProductCode"), true);
            CheckType check;
            CheckRevisionNo = System.Enum.TryParse(EcXmlHelper.Attr(e, "CheckRevisionNo"), out check) ? check : CheckType.Disabled;
            UseLrdLwr = EcXmlHelper.ParseBool(EcXmlHelper.Attr(e, "UseLrdLwr"));
            MailboxAccessTimout = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(e, "MailboxAccessTimeout"), MailboxAccessTimout);
            PreopTimeout = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(e, "PreopTimeout"), PreopTimeout);
            SafeopOpTimeout = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(e, "SafeopOpTimeout"), SafeopOpTimeout);
            BackToInitTimeout = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(e, "BackToInitTimeout"), BackToInitTimeout);
            BackToSafeopTimeout = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(e, "BackToSafeopTimeout"), BackToSafeopTimeout);
            MailboxPollingMode = EcXmlHelper.ParseBool(EcXmlHelper.Attr(e, "MailboxPollingMode"), MailboxPollingMode);
            MailboxPollingPeriod = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(e, "MailboxPollingPeriod"), MailboxPollingPeriod);
            EepromSize = EcXmlHelper.ParseUInt(EcXmlHelper.Attr(e, "EepromSize"), EepromSize);
            IdentificationAdo = (ushort)EcXmlHelper.ParseUInt(EcXmlHelper.Attr(e, "IdentificationAdo"), IdentificationAdo);
            WatchdogMultiplier = EcXmlHelper.ParseUIntOrNull(EcXmlHelper.Attr(e, "WatchdogMultiplier"));
            PdiWatchdog = EcXmlHelper.ParseUIntOrNull(EcXmlHelper.Attr(e, "PdiWatchdog"));
            SmWatchdog = EcXmlHelper.ParseUIntOrNull(EcXmlHelper.Attr(e, "SmWatchdog"));
        }

        #endregion
    }
}
