namespace EcViewModel
{
    /// <summary>
    /// One process variable as an export format (IVariableExportFormat) sees it.
    /// </summary>
    public interface IVariableExportFormatElem
    {
        /// <summary>
        /// Gets the name of the variable as shown in the variables list.
        /// </summary>
        string GetName();

        /// <summary>
        /// Gets the comment of the variable (may be empty).
        /// </summary>
        string GetComment();

        /// <summary>
        /// Gets the data type name of the variable (e.g. "BOOL", "UINT").
        /// </summary>
        string GetDatatype();

        /// <summary>
        /// Gets the station address of the slave the variable belongs to.
        /// </summary>
        uint GetSlaveAddress();

        /// <summary>
        /// Gets the name of the slave the variable belongs to.
        /// </summary>
        string GetSlaveName();

        /// <summary>
        /// Gets the bit offset of the variable in the process image of its direction.
        /// </summary>
        uint GetBitOffset();

        /// <summary>
        /// Gets the size of the variable in bits.
        /// </summary>
        uint GetBitSize();

        /// <summary>
        /// Gets the unit memory (UM) address through which the PLC reaches the variable.
        /// </summary>
        string GetUMAddress();

        /// <summary>
        /// Gets whether the variable only fills a gap in the process image.
        /// </summary>
        bool IsAlignmentEntry();

        /// <summary>
        /// Gets whether the variable is an input (slave to master, TxPDO).
        /// </summary>
        bool IsInput();
    }
}
