// Stand-in for the engine (EcCore): not the real engine.
// A list of described ESC registers of a slave (with their bit fields and named values), which the program
// fills in from its register map. The register values of a connected slave are kept by the simulated slave's
// memory (EcSimulatedSlaveMemory.ReadEsc/WriteEsc), which the host's device access reads and writes.
using System.Collections.Generic;

namespace EcCore
{
    public class EcSlaveEscReg
    {
        #region Types

        /// <summary>A named value of a register bit field.</summary>
        public class EnumEntry
        {
            public string Name { get; set; }

            public string Value { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>A bit field of a register.</summary>
        public class SubEntry
        {
            public SubEntry()
            {
                EnumValues = new List<EnumEntry>();
            }

            public Entry Parent { get; set; }

            /// <summary>The bits: "3" or "7:4".</summary>
            public string Bits { get; set; }

            public string Name { get; set; }

            public string Type { get; set; }

            public ulong Value { get; set; }

            public string ValueAsString { get; set; }

            public List<EnumEntry> EnumValues { get; set; }
        }

        /// <summary>A register.</summary>
        public class Entry
        {
            public Entry()
            {
                SubEntries = new List<SubEntry>();
            }

            public EcSlaveEscReg Parent { get; set; }

            public ushort Offset { get; set; }

            public string Name { get; set; }

            public string Type { get; set; }

            public ulong Value { get; set; }

            public string ValueAsString { get; set; }

            public List<SubEntry> SubEntries { get; private set; }
        }

        #endregion

        #region Constructors

        private EcSlaveEscReg(EcSlave slave)
        {
            Slave = slave;
            Entries = new List<Entry>();
        }

        #endregion

        #region Properties

        internal EcSlave Slave { get; private set; }

        public List<Entry> Entries { get; private set; }

        #endregion

        #region Methods

        /// <summary>An empty register list of the slave, for the program to fill in.</summary>
        public static EcSlaveEscReg Create(EcSlave slave)
        {
            return new EcSlaveEscReg(slave);
        }

        #endregion
    }
}
