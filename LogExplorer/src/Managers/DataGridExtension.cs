/*
 * Helpers that fetch the generated row and cell containers of a DataGrid by index, which may not
 * exist yet because rows and cells are created on demand. Each lookup tries the generator first.
 * If that fails, it forces layout or scrolls the item into view, then tries again, and returns
 * null if the container is still missing. The int overload of GetCell chains GetRow into the row
 * overload.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LogExplorer.Managers;

public static partial class DataGridExtension
{
    public static DataGridRow? GetRow(this DataGrid grid, int index)
    {
        if (grid.ItemContainerGenerator.ContainerFromIndex(index) is DataGridRow row)
        {
            return row;
        }

        grid.UpdateLayout();
        grid.ScrollIntoView(grid.Items[index]);
        row = grid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;

        return row;
    }

    public static DataGridCell? GetCell(this DataGrid grid, DataGridRow row, int column)
    {
        if (row == null)
        {
            return null;
        }

        var presenter = GetVisualChild<DataGridCellsPresenter>(row);
        if (presenter == null)
        {
            grid.ScrollIntoView(row, grid.Columns[column]);
            presenter = GetVisualChild<DataGridCellsPresenter>(row);
        }

        return presenter?.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
    }

    public static DataGridCell? GetCell(this DataGrid grid, int row, int column)
    {
        var rowContainer = GetRow(grid, row);

        return grid.GetCell(rowContainer, column);
    }
}
