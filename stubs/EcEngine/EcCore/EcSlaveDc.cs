// Stand-in for the engine (EcCore): not the real engine.
// The distributed-clock settings of a slave as configuration data: the operation modes its ESI <Dc> offers,
// the chosen mode and the SYNC0/SYNC1 cycle and shift times; written to and read from the slave's <DC> element
// of the project file and the ENI. Choosing another mode takes that mode's defaults.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EcEniEngine;

namespace EcCore
{
    public class EcSlaveDc
    {
        #region Types

        /// <summary>How a SYNC cycle time is given: a multiple of the sync unit (master cycle) or a user-defined time.</summary>
        public enum CycleTimeMode
        {
            SyncUnit,
            UserDefined,
        }

        /// <summary>A DC operation mode of the slave's ESI (&lt;Dc&gt;&lt;OpMode&gt;).</summary>
        public class OpModeEntry
        {
            public string Name { get; internal set; }

            internal string Description { get; set; }

            /// <summary>Value for the ESC's DC activation register (0x0980): 0 = no DC, bit 9 = SYNC0, bit 10 = SYNC1.</summary>
            internal uint AssignActivate { get; set; }

            internal double Sync0Factor { get; set; }

            internal int Sync0Shift { get; set; }

            internal double Sync1Factor { get; set; }

            internal int Sync1Shift { get; set; }

            public override string ToString()
            {
                return string.IsNullOrEmpty(Description) ? Name : Description;
            }
        }

        /// <summary>The chosen mode and its SYNC0/SYNC1 times (user-defined cycle times in µs, shift times as entered).</summary>
        public class DcSettings
        {
            private readonly EcSlaveDc _OWNER;

            internal DcSettings(EcSlaveDc owner)
            {
                _OWNER = owner;
                CycleTime0SyncUnitMultiplicator = 1.0;
                CycleTime1SyncUnitMultiplicator = 1.0;
                CycleTime1SyncUnit0Multiplicator = 1.0;
            }

            private OpModeEntry n_opMode;

            /// <summary>The chosen mode; choosing another one sets the SYNC flags, factors and shifts to that mode's defaults.</summary>
            public OpModeEntry OpMode
            {
                get { return n_opMode; }
                set
                {
                    if (value != n_opMode)
                    {
                        n_opMode = value;
                        _OWNER.ApplyDefaults(value);
                    }
                }
            }

            /// <summary>Sets the mode without taking its defaults (project file and ENI).</summary>
            internal void SetOpModeOnly(OpModeEntry mode)
            {
                n_opMode = mode;
            }

            public bool UseSyncUnits { get; set; }

            public bool UseSyncUnit0 { get; set; }

            public bool UseSyncUnit1 { get; set; }

            public CycleTimeMode CycleTime0Mode { get; set; }

            public double CycleTime0SyncUnitMultiplicator { get; set; }

            public uint CycleTime0UserDef { get; set; }

            public int ShiftTime0 { get; set; }

            public CycleTimeMode CycleTime1Mode { get; set; }

            public double CycleTime1SyncUnitMultiplicator { get; set; }

            public double CycleTime1SyncUnit0Multiplicator { get; set; }

            public uint CycleTime1UserDef { get; set; }

            public int ShiftTime1 { get; set; }

            /// <summary>SYNC0 cycle as a multiple of the sync unit, in ms.</summary>
            public double CycleTime0SyncUnitInMs
            {
                get { return _OWNER.SyncUnitUs * CycleTime0SyncUnitMultiplicator / 1000.0; }
            }

            /// <summary>SYNC1 cycle as a multiple of the sync unit, in ms.</summary>
            public double CycleTime1SyncUnitInMs
            {
                get { return _OWNER.SyncUnitUs * CycleTime1SyncUnitMultiplicator / 1000.0; }
            }

            /// <summary>SYNC1 cycle as a multiple of the SYNC0 cycle, in ms.</summary>
            public double CycleTime1SyncUnit0InMs
            {
                get { return _OWNER.Sync0CycleUs * CycleTime1SyncUnit0Multiplicator / 1000.0; }
            }
        }

        #endregion

        #region Fields

        private readonly EcSlave _SLAVE;
        private readonly List<OpModeEntry> _OP_MODES = new List<OpModeEntry>();

        #endregion

        #region Constructors

        internal EcSlaveDc(EcSlave slave)
        {
            _SLAVE = slave;
            Settings = new DcSettings(this);
        }

        #endregion

        #region Properties

        public ReadOnlyCollection<OpModeEntry> OpModes
        {
            get { return _OP_MODES.AsReadOnly(); }
        }

        public DcSettings Settings { get; private set; }

        /// <summary>The sync unit: the master cycle time in µs (1000 without a device).</summary>
        internal double SyncUnitUs
        {
            get
            {
                var device = _SLAVE == null ? null : _SLAVE.Device;
                if (device == null || device.SettingsData == null || device.SettingsData.CycleTimeUs == 0)
                {
                    return 1000.0;
                }
                return device.SettingsData.CycleTimeUs;
            }
        }

        /// <summary>The SYNC0 cycle in µs as the settings give it.</summary>
        internal double Sync0CycleUs
        {
            get
            {
                return Settings.CycleTime0Mode == CycleTimeMode.UserDefined
                    ? Settings.CycleTime0UserDef
                    : SyncUnitUs * Settings.CycleTime0SyncUnitMultiplicator;
            }
        }

        /// <summary>The SYNC1 cycle in µs as the settings give it.</summary>
        internal double Sync1CycleUs
        {
            get
            {
                return Settings.CycleTime1Mode == CycleTimeMode.UserDefined
                    ? Settings.CycleTime1UserDef
                    : SyncUnitUs * Settings.CycleTime1SyncUnitMultiplicator;
            }
        }

        /// <summary>The activation the settings give: 0 without DC, else the mode's value with the SYNC bits as chosen.</summary>
        internal uint AssignActivate
        {
            get
            {
                var mode = Settings.OpMode;
                if (mode == null || mode.AssignActivate == 0 || !Settings.UseSyncUnits)
                {
                    return 0;
                }
                var value = mode.AssignActivate & ~0x0600u;
                if (Settings.UseSyncUnit0)
                {
                    value |= 0x0200;
                }
                if (Settings.UseSyncUnit1)
                {
                    value |= 0x0400;
                }
                return value;
            }
        }

        #endregion

        #region Methods

        /// <summary>Accepts the settings and tells the device DC changed.</summary>
        public void Write()
        {
            Write(true);
        }

        /// <summary>Accepts the settings (without a mode the first one is chosen); notify = tell the device DC changed.</summary>
        public void Write(bool notify)
        {
            if (Settings.OpMode == null && _OP_MODES.Count > 0)
            {
                Settings.OpMode = _OP_MODES[0];
            }
            if (!Settings.UseSyncUnits)
            {
                Settings.UseSyncUnit0 = false;
                Settings.UseSyncUnit1 = false;
            }
            if (notify && _SLAVE != null && _SLAVE.Device != null)
            {
                _SLAVE.Device.SendGenericNotification(NotificationCode.EC_NOTIFY_DC_CHANGED);
            }
        }

        internal void ApplyDefaults(OpModeEntry mode)
        {
            if (mode == null)
            {
                return;
            }
            Settings.UseSyncUnits = mode.AssignActivate != 0;
            Settings.UseSyncUnit0 = (mode.AssignActivate & 0x0200) != 0;
            Settings.UseSyncUnit1 = (mode.AssignActivate & 0x0400) != 0;
            Settings.CycleTime0Mode = CycleTimeMode.SyncUnit;
            Settings.CycleTime0SyncUnitMultiplicator = mode.Sync0Factor > 0 ? mode.Sync0Factor : 1.0;
            Settings.ShiftTime0 = mode.Sync0Shift;
            Settings.CycleTime1Mode = CycleTimeMode.SyncUnit;
            Settings.CycleTime1SyncUnitMultiplicator = mode.Sync1Factor > 0 ? mode.Sync1Factor : 1.0;
            Settings.CycleTime1SyncUnit0Multiplicator = 1.0;
            Settings.ShiftTime1 = mode.Sync1Shift;
        }

        #endregion

        #region ESI

        /// <summary>Takes the operation modes of the ESI &lt;Dc&gt; element; the first one is chosen.</summary>
        internal void LoadEsi(XElement esiDevice)
        {
            _OP_MODES.Clear();
            foreach (var xml in esiDevice.Child("Dc").Children("OpMode"))
            {
                var sync0 = xml.Child("CycleTimeSync0");
                var sync1 = xml.Child("CycleTimeSync1");
                _OP_MODES.Add(new OpModeEntry
                {
                    Name = xml.ChildText("Name") ?? string.Empty,
                    Description = xml.LocalizedName("Desc", "1033") ?? string.Empty,
                    AssignActivate = EcEsiXml.ParseUInt(xml.ChildText("AssignActivate")),
                    Sync0Factor = Factor(sync0),
                    Sync0Shift = (int)EcEsiXml.ParseUInt(xml.ChildText("ShiftTimeSync0")),
                    Sync1Factor = Factor(sync1),
                    Sync1Shift = (int)EcEsiXml.ParseUInt(xml.ChildText("ShiftTimeSync1")),
                });
            }
            Settings = new DcSettings(this);
            if (_OP_MODES.Count > 0)
            {
                Settings.OpMode = _OP_MODES[0];
            }
        }

        private static double Factor(XElement cycleTime)
        {
            if (cycleTime == null)
            {
                return 1.0;
            }
            double factor;
            return double.TryParse(cycleTime.Attr("Factor"), NumberStyles.Float, CultureInfo.InvariantCulture, out factor) && factor != 0 ? Math.Abs(factor) : 1.0;
        }

        #endregion

        #region Project file and ENI

        /// <summary>Writes &lt;DC&gt; (ENI cycle and shift times in ns, plus the stand-in's settings and modes); nothing without modes.</summary>
        internal void Save(XElement slaveElement)
        {
            if (_OP_MODES.Count == 0)
            {
                return;
            }
            var old = slaveElement.Element("DC");
            if (old != null)
            {
                old.Remove();
            }
            var s = Settings;
            var dc = new XElement("DC",
                new XAttribute("OpMode", s.OpMode == null ? string.Empty : s.OpMode.Name),
                new XAttribute("AssignActivate", EcEsiXml.FormatHex(AssignActivate, 4)),
                new XAttribute("UseSyncUnits", s.UseSyncUnits),
                new XAttribute("UseSyncUnit0", s.UseSyncUnit0),
                new XAttribute("UseSyncUnit1", s.UseSyncUnit1),
                new XAttribute("CycleTime0Mode", s.CycleTime0Mode),
                new XAttribute("CycleTime0Multiplicator", s.CycleTime0SyncUnitMultiplicator.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("CycleTime0UserDef", s.CycleTime0UserDef),
                new XAttribute("ShiftTime0", s.ShiftTime0),
                new XAttribute("CycleTime1Mode", s.CycleTime1Mode),
                new XAttribute("CycleTime1Multiplicator", s.CycleTime1SyncUnitMultiplicator.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("CycleTime1Sync0Multiplicator", s.CycleTime1SyncUnit0Multiplicator.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("CycleTime1UserDef", s.CycleTime1UserDef),
                new XAttribute("ShiftTime1", s.ShiftTime1),
                new XElement("CycleTime0", (long)Math.Round(Sync0CycleUs * 1000.0)),
                new XElement("CycleTime1", s.UseSyncUnit1 ? (long)Math.Round(Sync1CycleUs * 1000.0) : 0),
                new XElement("ShiftTime", s.ShiftTime0));
            foreach (var mode in _OP_MODES)
            {
                dc.Add(new XElement("OpMode",
                    new XAttribute("Name", mode.Name ?? string.Empty),
                    new XAttribute("Desc", mode.Description ?? string.Empty),
                    new XAttribute("AssignActivate", EcEsiXml.FormatHex(mode.AssignActivate, 4)),
                    new XAttribute("Sync0Factor", mode.Sync0Factor.ToString("R", CultureInfo.InvariantCulture)),
                    new XAttribute("Sync0Shift", mode.Sync0Shift),
                    new XAttribute("Sync1Factor", mode.Sync1Factor.ToString("R", CultureInfo.InvariantCulture)),
                    new XAttribute("Sync1Shift", mode.Sync1Shift)));
            }
            slaveElement.Add(dc);
        }

        /// <summary>Reads &lt;DC&gt; as Save writes it (no element: no DC modes).</summary>
        internal void Load(XElement slaveElement)
        {
            var dc = slaveElement.Element("DC");
            _OP_MODES.Clear();
            Settings = new DcSettings(this);
            if (dc == null)
            {
                return;
            }
            foreach (var xml in dc.Elements("OpMode"))
            {
                _OP_MODES.Add(new OpModeEntry
                {
                    Name = (string)xml.Attribute("Name") ?? string.Empty,
                    Description = (string)xml.Attribute("Desc") ?? string.Empty,
                    AssignActivate = EcEsiXml.ParseUInt((string)xml.Attribute("AssignActivate")),
                    Sync0Factor = Number((string)xml.Attribute("Sync0Factor"), 1.0),
                    Sync0Shift = (int)Number((string)xml.Attribute("Sync0Shift"), 0),
                    Sync1Factor = Number((string)xml.Attribute("Sync1Factor"), 1.0),
                    Sync1Shift = (int)Number((string)xml.Attribute("Sync1Shift"), 0),
                });
            }
            var s = Settings;
            s.SetOpModeOnly(_OP_MODES.FirstOrDefault(m => m.Name == (string)dc.Attribute("OpMode")) ?? _OP_MODES.FirstOrDefault());
            s.UseSyncUnits = EcEsiXml.ParseBool((string)dc.Attribute("UseSyncUnits"));
            s.UseSyncUnit0 = EcEsiXml.ParseBool((string)dc.Attribute("UseSyncUnit0"));
            s.UseSyncUnit1 = EcEsiXml.ParseBool((string)dc.Attribute("UseSyncUnit1"));
            s.CycleTime0Mode = Mode((string)dc.Attribute("CycleTime0Mode"));
            s.CycleTime0SyncUnitMultiplicator = Number((string)dc.Attribute("CycleTime0Multiplicator"), 1.0);
            s.CycleTime0UserDef = (uint)Number((string)dc.Attribute("CycleTime0UserDef"), 0);
            s.ShiftTime0 = (int)Number((string)dc.Attribute("ShiftTime0"), 0);
            s.CycleTime1Mode = Mode((string)dc.Attribute("CycleTime1Mode"));
            s.CycleTime1SyncUnitMultiplicator = Number((string)dc.Attribute("CycleTime1Multiplicator"), 1.0);
            s.CycleTime1SyncUnit0Multiplicator = Number((string)dc.Attribute("CycleTime1Sync0Multiplicator"), 1.0);
            s.CycleTime1UserDef = (uint)Number((string)dc.Attribute("CycleTime1UserDef"), 0);
            s.ShiftTime1 = (int)Number((string)dc.Attribute("ShiftTime1"), 0);
        }

        private static double Number(string text, double fallback)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        private static CycleTimeMode Mode(string text)
        {
            CycleTimeMode mode;
            return Enum.TryParse(text, out mode) ? mode : CycleTimeMode.SyncUnit;
        }

        #endregion
    }
}
