// Stand-in for the third-party control suite's grid selection (Infragistics.Controls.Grids.SelectionSettings
// with its selected rows and cells): clearing them clears the WPF DataGrid's selection.
namespace Infragistics.Controls.Grids
{
    /// <summary>
    /// The selection of a <see cref="XamGrid"/>.
    /// </summary>
    public class SelectionSettings
    {
        public SelectionSettings(XamGrid grid)
        {
            SelectedRows = new SelectedRowsCollection(grid);
            SelectedCells = new SelectedCellsCollection(grid);
        }

        public SelectedRowsCollection SelectedRows { get; private set; }

        public SelectedCellsCollection SelectedCells { get; private set; }
    }

    /// <summary>
    /// The selected rows of a <see cref="XamGrid"/>.
    /// </summary>
    public class SelectedRowsCollection
    {
        private readonly XamGrid _GRID;

        public SelectedRowsCollection(XamGrid grid)
        {
            _GRID = grid;
        }

        public void Clear()
        {
            _GRID.UnselectAll();
        }
    }

    /// <summary>
    /// The selected cells of a <see cref="XamGrid"/>.
    /// </summary>
    public class SelectedCellsCollection
    {
        private readonly XamGrid _GRID;

        public SelectedCellsCollection(XamGrid grid)
        {
            _GRID = grid;
        }

        public void Clear()
        {
            _GRID.UnselectAllCells();
        }
    }
}
