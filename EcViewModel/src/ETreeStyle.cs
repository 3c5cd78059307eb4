/*
 * How the project tree arranges the slaves of a master.
 */
namespace EcViewModel
{
    /// <summary>
    /// Layout of the slave tree.
    /// </summary>
    public enum ETreeStyle
    {
        /// <summary>Slaves below the master, couplers with their terminals below them (two levels).</summary>
        E2LevelMode,
        /// <summary>All slaves directly below the master, in bus order.</summary>
        EFlatMode,
        /// <summary>The bus topology, drawn by the topology plug-in.</summary>
        ETopoMode
    }
}
