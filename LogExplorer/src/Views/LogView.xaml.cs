/*
 * Code-behind of the log panel, bound to a LogViewModel. Entering and leaving the panel subscribe
 * and unsubscribe the view model, grid rows are coloured by thread, F3, F5 and Enter run the
 * search and SQL commands, a dropped file is opened, and a search hit selects its grid cell.
 */
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalvoTro.WPF.Core.Navigation;
using LogExplorer.Managers;
using LogExplorer.Resources;

namespace LogExplorer.Views;

internal partial class LogView : INavigableView
{
    private readonly LogViewModel _logViewModel;
    private readonly FontColors _fontColors = new();

    public LogView(LogViewModel logViewModel)
    {
        InitializeComponent();
        DataContext = logViewModel;
        _logViewModel = logViewModel;
        // Search hits reported by the view model move the grid selection through ShowSearchResult.
        _logViewModel.SearchResultFound += ShowSearchResult;
    }

    public void NavigateToCurrentRequested()
    {
        // Paired with Unsubscribe when the panel is left.
        _logViewModel.Subscribe();
    }

    public void NavigateFromCurrentRequested()
    {
        _logViewModel.Unsubscribe();
    }

    public void NavigateToItSelfRequested()
    {
    }

    /// <summary>
    /// Each thread writes in its own colour, so the lines of one thread can be followed.
    /// </summary>
    private void LogsGrid_LoadingRow(object sender, DataGridRowEventArgs e)
    {
        if (e.Row.Item is not DataRowView row || row["ThreadId"] is System.DBNull) return;
        // ThreadId is read as a long and reduced modulo int.MaxValue to fit the int indexer. For
        // example, 2147483650 becomes 3.
        e.Row.Foreground = new SolidColorBrush(_fontColors[(int)(System.Convert.ToInt64(row["ThreadId"]) % int.MaxValue)]);
    }

    /// <summary>
    /// Selects the row found and puts the focus on the matching cell.
    /// </summary>
    private void ShowSearchResult(int row, int column)
    {
        LogsGrid.SelectedIndex = row;
        var cell = LogsGrid.GetCell(row, column);
        // No cell is focused when GetCell returns null.
        cell?.Focus();
    }

    private void DockPanel_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.F3)
        {
            _logViewModel.SearchCommand.Execute();
            // Returning here keeps F3 from also reaching the F5 check.
            return;
        }

        if (e.Key == Key.F5)
        {
            _logViewModel.SqlCommand.Execute();
        }
    }

    private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            _logViewModel.SearchCommand.Execute();
        }
    }

    private void OpenFile_OnPreviewDrop(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
        // Only the first dropped file is opened; failures are ignored.
        try
        {
            var dragFileList = (string[]?)e.Data.GetData(DataFormats.FileDrop);
            if (dragFileList == null) return;
            _logViewModel.OpenFile(new System.IO.FileInfo(dragFileList.First()));
        }
        catch
        {
        }
        finally
        {
            // The drop is marked handled whether opening succeeded or threw, but not when no file
            // list was present.
            e.Handled = true;
        }
    }
}
