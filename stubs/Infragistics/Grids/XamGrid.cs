// Stand-in for the third-party control suite's data grid (Infragistics.Controls.Grids.XamGrid):
// a plain WPF DataGrid with the grid's events (CellDoubleClicked, InitializeRow), its SelectionSettings
// and a child band given as a member path.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Infragistics.Controls.Grids
{
    /// <summary>
    /// A grid over <see cref="ItemsControl.ItemsSource"/>; columns are DataGrid columns, the active item is
    /// SelectedItem. <see cref="ChildBandMemberPath"/> shows the children of a row in its row details.
    /// </summary>
    public class XamGrid : DataGrid
    {
        public static readonly DependencyProperty ChildBandMemberPathProperty = DependencyProperty.Register(
            "ChildBandMemberPath", typeof(string), typeof(XamGrid), new PropertyMetadata(null, OnChildBandMemberPathChanged));

        static XamGrid()
        {
            // Like the grid it stands in for: no row for adding or deleting items unless asked for.
            CanUserAddRowsProperty.OverrideMetadata(typeof(XamGrid), new FrameworkPropertyMetadata(false));
            CanUserDeleteRowsProperty.OverrideMetadata(typeof(XamGrid), new FrameworkPropertyMetadata(false));
        }

        public XamGrid()
        {
            SelectionSettings = new SelectionSettings(this);
            LoadingRow += (sender, e) => InitializeRow?.Invoke(this, new InitializeRowEventArgs(new Row(e.Row)));
        }

        /// <summary>
        /// Raised on a double click on a cell.
        /// </summary>
        public event EventHandler<CellClickedEventArgs> CellDoubleClicked;

        /// <summary>
        /// Raised when a row is made ready for display.
        /// </summary>
        public event EventHandler<InitializeRowEventArgs> InitializeRow;

        /// <summary>
        /// The selected rows and cells.
        /// </summary>
        public SelectionSettings SelectionSettings { get; private set; }

        /// <summary>
        /// Path, relative to a row's item, of the collection shown as its child band (in the row details,
        /// with generated columns). A RowDetailsTemplate set on the grid takes its place.
        /// </summary>
        public string ChildBandMemberPath
        {
            get { return (string)GetValue(ChildBandMemberPathProperty); }
            set { SetValue(ChildBandMemberPathProperty, value); }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            var element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is DataGridCell))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : null;
            }
            if (element != null)
            {
                CellDoubleClicked?.Invoke(this, new CellClickedEventArgs());
            }
        }

        private static void OnChildBandMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (XamGrid)d;
            var path = (string)e.NewValue;
            if (string.IsNullOrEmpty(path) || BindingOperations.GetBindingBase(grid, RowDetailsTemplateProperty) != null)
            {
                return;
            }

            var band = new FrameworkElementFactory(typeof(XamGrid));
            band.SetBinding(ItemsSourceProperty, new Binding(path));
            grid.RowDetailsTemplate = new DataTemplate { VisualTree = band };
        }
    }
}
