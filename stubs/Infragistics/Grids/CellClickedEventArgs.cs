// Stand-in for the third-party control suite's cell click arguments
// (Infragistics.Controls.Grids.CellClickedEventArgs).
using System;

namespace Infragistics.Controls.Grids
{
    /// <summary>
    /// Arguments of <see cref="XamGrid.CellDoubleClicked"/>.
    /// </summary>
    public class CellClickedEventArgs : EventArgs
    {
    }
}
