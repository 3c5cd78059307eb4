// Stand-in for the third-party control suite's row initialisation (Infragistics.Controls.Grids.Row and
// InitializeRowEventArgs): the row wraps a WPF DataGridRow; expanding it shows its row details (child band).
using System;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Grids
{
    /// <summary>
    /// Arguments of <see cref="XamGrid.InitializeRow"/>.
    /// </summary>
    public class InitializeRowEventArgs : EventArgs
    {
        public InitializeRowEventArgs(Row row)
        {
            Row = row;
        }

        public Row Row { get; private set; }
    }

    /// <summary>
    /// A row of <see cref="XamGrid"/>.
    /// </summary>
    public class Row
    {
        private readonly DataGridRow _ROW;

        public Row(DataGridRow row)
        {
            _ROW = row;
        }

        /// <summary>
        /// Whether the row's child band (its row details) is shown.
        /// </summary>
        public bool IsExpanded
        {
            get { return _ROW.DetailsVisibility == Visibility.Visible; }
            set { _ROW.DetailsVisibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
