// Stand-in for the in-house control EcViewControls.XamGridEx: the control suite's data grid, unchanged.
using Infragistics.Controls.Grids;

namespace EcViewControls
{
    /// <summary>
    /// The program's data grid (see <see cref="XamGrid"/> for items, columns and child band).
    /// </summary>
    public class XamGridEx : XamGrid
    {
    }
}
