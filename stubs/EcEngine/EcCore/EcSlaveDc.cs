// Stand-in for the engine (EcCore, package P4 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public class EcSlaveDc
    {
        #region Slave part (called by EcSlave)

        readonly EcSlave _SLAVE;

        internal EcSlaveDc(EcSlave slave)
        {
            _SLAVE = slave;
        }

        /// <summary>Writes this part's child elements into the slave's element (project file and ENI).</summary>
        internal void Save(System.Xml.Linq.XElement slaveElement)
        {
        }

        /// <summary>Reads this part's child elements from the slave's element (project file and ENI).</summary>
        internal void Load(System.Xml.Linq.XElement slaveElement)
        {
        }

        /// <summary>Takes the settings an ESI &lt;Device&gt; defines for this part.</summary>
        internal void LoadEsi(System.Xml.Linq.XElement esiDevice)
        {
        }

        #endregion
        public class CycleTimeMode
        {
        }

        public class OpModeEntry
        {
        }
    }
}
