// Stand-in for the engine (EcCore): not the real engine.
// The EEPROM (SII) of a slave: a list of described EEPROM words the program fills in, and whole-EEPROM reads
// and writes of the connected slave, answered by the simulated slave's memory (which starts from the image
// EcEsiToEeprom builds from the slave's ESI and identity).
using System.Collections.Generic;

namespace EcCore
{
    public class EcSlaveEeprom
    {
        #region Types

        /// <summary>A described EEPROM word (or double word) of the list the program shows.</summary>
        public class Entry
        {
            public EcSlaveEeprom Parent { get; set; }

            /// <summary>Word address in the EEPROM.</summary>
            public int Offset { get; set; }

            public string Name { get; set; }

            /// <summary>Length of the entry in words.</summary>
            public uint Length { get; set; }

            public string Type { get; set; }

            public bool ReadOnly { get; set; }

            public ulong Value { get; set; }

            public string ValueAsString { get; set; }
        }

        #endregion

        #region Constructors

        private EcSlaveEeprom(EcSlave slave)
        {
            Slave = slave;
            Entries = new List<Entry>();
        }

        #endregion

        #region Properties

        internal EcSlave Slave { get; private set; }

        public List<Entry> Entries { get; private set; }

        /// <summary>Word address of the first entry listed.</summary>
        public ushort Offset { get; set; }

        /// <summary>Last word address listed.</summary>
        public uint Length { get; set; }

        #endregion

        #region Methods

        /// <summary>An empty EEPROM description of the slave, for the program to fill in.</summary>
        public static EcSlaveEeprom Create(EcSlave slave)
        {
            return new EcSlaveEeprom(slave);
        }

        /// <summary>
        /// Reads size bytes from the EEPROM of the connected slave from word address offset
        /// (fewer when the EEPROM ends before); false when the slave is not connected.
        /// </summary>
        public static bool ReadSlaveEeprom(EcSlave slave, int offset, uint size, out byte[] data, uint timeout)
        {
            data = null;
            var memory = EcSimulatedSlaveMemory.Of(slave);
            return memory != null && memory.ReadEeprom(offset * 2, (int)size, out data);
        }

        /// <summary>Writes the bytes to the EEPROM of the connected slave from word address offset; false when not connected or too long.</summary>
        public static bool WriteSlaveEeprom(EcSlave slave, int offset, byte[] data, uint timeout)
        {
            var memory = EcSimulatedSlaveMemory.Of(slave);
            return memory != null && data != null && memory.WriteEeprom(offset * 2, data);
        }

        #endregion
    }
}
