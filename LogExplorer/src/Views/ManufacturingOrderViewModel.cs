/*
 * View model for browsing the manufacturing orders stored in a supervision database file. Opening
 * a file resets all state, opens the database and defaults the date to today. ExecuteSql then
 * queries orders for the selected day and hands the rows to the supervision manager, which fills
 * the displayed collection and a flat list used for search, export and parent lookup, and returns
 * the paging position and count. Selecting an order loads its name/value data into a second
 * collection. Every command but Open follows the database's open state, and a one-second timer
 * re-runs the query at the last row while automatic refresh is on.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Browsers;
using GalvoTro.WPF.Core.Commands;
using GalvoTro.WPF.Core.CustomCollections;
using LogExplorer.Adapters;
using LogExplorer.Helpers;
using LogExplorer.Interfaces;
using LogExplorer.Managers;
using LogExplorer.Navigation;

namespace LogExplorer.Views;

internal class ManufacturingOrderViewModel : NotifierBase
{
    private readonly object _key = new();
    private readonly IMainPanelNavigation _mainPanelNavigation;
    private readonly ISupervisionManagement _supervisionManagement;
    private readonly IDatabaseManagement _databaseManagement;
    private readonly InstrumentViewModel _instrumentViewModel;
    /// <summary>
    /// Orders shown through ManufacturingOrdersView; expand all and collapse all walk only these
    /// items and their direct children.
    /// </summary>
    private readonly ObservableCollectionRanged<ManufacturingOrderAdapter> _manufacturingOrderAdapters;
    /// <summary>
    /// Flat list of all loaded orders; search, CSV export and Expand's parent lookup use it instead
    /// of the displayed collection.
    /// </summary>
    private readonly List<ManufacturingOrderAdapter> _allManufacturingOrderAdapters;
    /// <summary>
    /// Index in _allManufacturingOrderAdapters where the next search resumes; reset to 0 on new
    /// search text, on close and after passing the end.
    /// </summary>
    private int _currentSearchIndex;
    private string _currentSearchText = string.Empty;

    public readonly DispatcherTimer DispatcherTimer;

    public ManufacturingOrderViewModel(IMainPanelNavigation mainPanelNavigation,
        ISupervisionManagement supervisionManagement, IDatabaseManagement databaseManagement,
        InstrumentViewModel instrumentViewModel)
    {
        _mainPanelNavigation = mainPanelNavigation;
        _supervisionManagement = supervisionManagement;
        _databaseManagement = databaseManagement;
        _instrumentViewModel = instrumentViewModel;

        _manufacturingOrderAdapters = new ObservableCollectionRanged<ManufacturingOrderAdapter>(true);
        ManufacturingOrdersView = CollectionViewSource.GetDefaultView(_manufacturingOrderAdapters);
        // Sorting applies to the view only, so FirstOrDefault in ExecuteSql takes the first item
        // of the source collection, not necessarily the lowest Id.
        ManufacturingOrdersView.SortDescriptions.Add(new SortDescription("Id", ListSortDirection.Ascending));

        ManufacturingOrderDataAdapters = new ObservableCollection<ManufacturingOrderDataAdapter>();
        BindingOperations.EnableCollectionSynchronization(ManufacturingOrderDataAdapters, _key);

        _allManufacturingOrderAdapters = new List<ManufacturingOrderAdapter>();

        DispatcherTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        DispatcherTimer.Tick += DispatcherTimer_Tick;

        OpenCommand = new DelegateCommandLight(ExecuteOpen);
        CloseCommand = new DelegateCommandLight(ExecuteClose, CanExecuteCommand);
        SqlCommand = new DelegateCommandLight(ExecuteSql, CanExecuteCommand);
        ExportCommand = new DelegateCommandLight(ExecuteExport, CanExecuteCommand);
        SearchCommand = new DelegateCommandLight(ExecuteSearch, CanExecuteCommand);
        ExpandAllCommand = new DelegateCommandLight(ExecuteExpandAll, CanExecuteCommand);
        CollapseAllCommand = new DelegateCommandLight(ExecuteCollapseAll, CanExecuteCommand);
        GotoBackwardCommand = new DelegateCommandLight(ExecuteGotoBackward, CanExecuteCommand);
        GotoPreviousCommand = new DelegateCommandLight(ExecuteGotoPrevious, CanExecuteCommand);
        GotoNextCommand = new DelegateCommandLight(ExecuteGotoNext, CanExecuteCommand);
        GotoForwardCommand = new DelegateCommandLight(ExecuteGotoForward, CanExecuteCommand);
    }

    /// <summary>
    /// Read straight from the database manager with no notification of its own, which is why
    /// NotifyProperties raises it after open and close.
    /// </summary>
    public bool IsEnabled => _databaseManagement.Opened;

    public long RowIndex
    {
        get => _rowIndex;
        set
        {
            if (_rowIndex == value)
            {
                return;
            }

            _rowIndex = value;
            Notify();
        }
    }

    public long RowCount
    {
        get => _rowCount;
        set
        {
            if (_rowCount == value)
            {
                return;
            }

            _rowCount = value;
            Notify();
        }
    }

    public DateTime SelectedDate
    {
        get => _supervisionManagement.SelectedDate;
        set
        {
            if (_supervisionManagement.SelectedDate == value)
            {
                return;
            }

            _supervisionManagement.SelectedDate = value;
            Notify();
        }
    }

    public string SelectedTime
    {
        get => _supervisionManagement.SelectedTime;
        set
        {
            if (_supervisionManagement.SelectedTime == value)
            {
                return;
            }

            _supervisionManagement.SelectedTime = value;
            Notify();
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (_searchText == value)
            {
                return;
            }

            _searchText = value;
            Notify();
        }
    }

    /// <summary>
    /// Turning refresh on starts the timer and turning it off stops it; the early return keeps a
    /// repeated value from restarting it.
    /// </summary>
    public bool IsAutomaticRefresh
    {
        get => _isAutomaticRefresh;
        set
        {
            if (_isAutomaticRefresh == value)
            {
                return;
            }

            _isAutomaticRefresh = value;
            Notify();

            if (value)
            {
                DispatcherTimer.Start();
            }
            else
            {
                DispatcherTimer.Stop();
            }
        }
    }

    /// <summary>
    /// Optional time handed to the next query and cleared right after, so it affects one ExecuteSql
    /// only.
    /// </summary>
    public TimeSpan? SearchTime { get; set; }

    public ICollectionView ManufacturingOrdersView { get; }

    public ObservableCollection<ManufacturingOrderDataAdapter> ManufacturingOrderDataAdapters { get; }

    public IDelegateCommandLight OpenCommand { get; }
    public IDelegateCommandLight CloseCommand { get; }
    public IDelegateCommandLight SqlCommand { get; }
    public IDelegateCommandLight ExportCommand { get; }
    public IDelegateCommandLight SearchCommand { get; }
    public IDelegateCommandLight ExpandAllCommand { get; }
    public IDelegateCommandLight CollapseAllCommand { get; }
    public IDelegateCommandLight GotoBackwardCommand { get; }
    public IDelegateCommandLight GotoPreviousCommand { get; }
    public IDelegateCommandLight GotoNextCommand { get; }
    public IDelegateCommandLight GotoForwardCommand { get; }

    private string _filePath = string.Empty;
    private bool _isAutomaticRefresh;
    private long _rowCount;
    private long _rowIndex;
    private string _searchText = string.Empty;

    /// <summary>
    /// Base query joining each order with its nomenclature step and priority, work action code and
    /// history rows; ExecuteSql appends the WHERE clause.
    /// </summary>
    private const string ManufacturingOrdersSQL =
        "SELECT m.Id, m.CreationDate, m.StartDate, m.EndDate, w.Code, n.Step, n.Priority, m.ParentId, hs.DateTimeModification, hs.StatusId FROM ManufacturingOrders m\n" +
        "              LEFT OUTER JOIN Nomenclatures n ON n.Id = m.NomenclatureId\n" +
        "              LEFT OUTER JOIN WorkActions w ON w.Id = n.WorkActionId\n" +
        "              LEFT OUTER JOIN ManufacturingOrdersHistory hs ON hs.ManufacturingOrderId = m.Id";

    /// <summary>
    /// Ends with the equals sign, so GetManufacturingOrdersData appends a space and the order Id.
    /// </summary>
    private const string ManufacturingOrdersDataSQL =
        "SELECT d.ManufacturingOrderId, o.OrderDataName, d.OrderDataValue FROM ManufacturingOrderDatas d\n" +
        "              LEFT OUTER JOIN OrderDataNames o on o.Id = d.OrderDataNameId\n" +
        "              WHERE d.ManufacturingOrderId =";

    public void OpenFile(FileInfo fileInfo)
    {
        // Kept for exports, which write their CSV into the directory of the opened database file.
        _filePath = fileInfo.DirectoryName ?? "";

        ExecuteClose();

        _databaseManagement.Open(fileInfo.FullName);

        UpdateTitle();

        // Defaults the query day to today; no query runs here, only when the Sql command is
        // executed.
        SelectedDate = DateTime.Now;

        NotifyProperties();
    }

    private void ExecuteOpen()
    {
        var fileInfo = BrowserDialogManager.OpenFileBrowser("Supervision | *.db", "Choose a file", _instrumentViewModel.SupervisionFileDir);

        if (fileInfo == null)
        {
            return;
        }

        // Remembers the folder on the shared instrument view model so the next browse starts
        // there.
        _instrumentViewModel.SupervisionFileDir = Path.GetDirectoryName(fileInfo.FullName);
        OpenFile(fileInfo);
    }

    private void ExecuteClose()
    {
        IsAutomaticRefresh = false;

        _manufacturingOrderAdapters.Clear();
        _allManufacturingOrderAdapters.Clear();
        _currentSearchIndex = 0;
        ManufacturingOrderDataAdapters.Clear();

        _databaseManagement.Close();

        SelectedTime = string.Empty;
        RowIndex = 0;
        SearchText = string.Empty;
        UpdateTitle();

        NotifyProperties();
    }

    private void ExecuteSql()
    {
        var data = new DataSet();
        var sql = ManufacturingOrdersSQL;
        // Keeps orders created after the start of the selected day whose history entries were
        // modified before its last instant, 23:59:59.9999999; the date is written as yyyy-MM-dd
        // text.
        sql += $" WHERE (m.CreationDate > '{SelectedDate:yyyy-MM-dd}') AND (hs.DateTimeModification < '{SelectedDate:yyyy-MM-dd}T23:59:59.9999999')";
        // Fills the DataSet that GetManufacturingOrders turns into adapters for both order
        // collections, returning the new RowIndex, RowCount and a selected time.
        _databaseManagement.Fill(sql, data);

        (RowIndex, RowCount, var selectedDate) = _supervisionManagement.GetManufacturingOrders(data, _manufacturingOrderAdapters, _allManufacturingOrderAdapters, RowIndex, SearchTime);
        SearchTime = null;
        // A returned time of 14:05:09.25 shows as 14:05:09; no returned time leaves SelectedTime
        // empty.
        SelectedTime = selectedDate != null ? selectedDate.Value.TimeOfDay.ToString(@"hh\:mm\:ss") : string.Empty;

        // Shows the data of the first order in the source collection, or clears the data list when
        // nothing was loaded.
        GetManufacturingOrdersData(_manufacturingOrderAdapters.FirstOrDefault());

        NotifyProperties();
    }

    private void ExecuteExport()
    {
        // Refresh is paused so no tick re-queries while the export and its modal dialog run, and
        // the finally block restores the earlier state even on failure.
        var automaticRefresh = _isAutomaticRefresh;
        IsAutomaticRefresh = false;
        var fileName = $"MOs_{DateTime.Now:yyyyMMdd_HHmmss}.csv";

        try
        {
            _databaseManagement.ExportToCsv(_allManufacturingOrderAdapters, Path.Combine(_filePath, fileName));

            var message = $"Manufacturing orders successfully export to {fileName}.";
            var customMessageBox = new CustomMessageBox("Export to CSV", message, string.Empty, MessageButtons.Ok, MessageType.Information);
            customMessageBox.ShowDialog();
        }
        catch (Exception e)
        {
            var message = e.Message;
            if (e.InnerException != null)
            {
                message += Environment.NewLine + e.InnerException.Message;
            }

            var customMessageBox = new CustomMessageBox("Error", message, e.StackTrace ?? "", MessageButtons.Ok, MessageType.Error);
            customMessageBox.ShowDialog();
        }
        finally
        {
            IsAutomaticRefresh = automaticRefresh;
        }
    }

    private void ExecuteSearch()
    {
        if (string.IsNullOrEmpty(SearchText))
        {
            return;
        }

        // The comparison is case-insensitive through lower-casing; new text restarts the scan at
        // the first order.
        if (_currentSearchText != SearchText.ToLower())
        {
            _currentSearchIndex = 0;
            _currentSearchText = SearchText.ToLower();
        }

        // Resumes after the previous hit. With three orders and a hit at index 1, the index
        // becomes 2, so the next call starts at 2; if nothing matches from there the loop ends at
        // 3 and the index wraps to 0, so the call after starts over.
        for (var i = _currentSearchIndex; i < _allManufacturingOrderAdapters.Count; i++)
        {
            _currentSearchIndex = i + 1;
            var result = FindText(_currentSearchText, _allManufacturingOrderAdapters[i]);
            if (result == null)
            {
                continue;
            }

            // Expands the hit and, through its parent chain, every ancestor, so the selected node
            // is visible in the tree.
            Expand(result);
            result.IsSelected = true;

            break;
        }

        if (_currentSearchIndex >= _allManufacturingOrderAdapters.Count)
        {
            _currentSearchIndex = 0;
        }
    }

    private void ExecuteExpandAll()
    {
        // Only two levels are touched, the displayed orders and their direct children, and
        // selection is cleared on both.
        foreach (var manufacturingOrderAdapter in _manufacturingOrderAdapters)
        {
            manufacturingOrderAdapter.IsSelected = false;
            manufacturingOrderAdapter.IsExpanded = true;

            foreach (var child in manufacturingOrderAdapter.Children)
            {
                child.IsSelected = false;
                child.IsExpanded = true;
            }
        }
    }

    private void ExecuteCollapseAll()
    {
        foreach (var adapter in _manufacturingOrderAdapters)
        {
            adapter.IsSelected = false;
            adapter.IsExpanded = false;

            foreach (var child in adapter.Children)
            {
                child.IsSelected = false;
                child.IsExpanded = false;
            }
        }
    }

    private void ExecuteGotoBackward()
    {
        RowIndex = 0;
        ExecuteSql();
    }

    private void ExecuteGotoPrevious()
    {
        // Only moves RowIndex, clamped at 0; the new position is used by the next ExecuteSql.
        RowIndex--;
        if (RowIndex < 0)
        {
            RowIndex = 0;
        }
    }

    private void ExecuteGotoNext()
    {
        RowIndex++;
        if (RowIndex > _rowCount)
        {
            RowIndex = _rowCount;
        }
    }

    private void ExecuteGotoForward()
    {
        // Jumps to the last row; the timer calls this before each refresh query.
        RowIndex = _rowCount;
    }

    private bool CanExecuteCommand()
    {
        return IsEnabled;
    }

    private static ManufacturingOrderAdapter? FindText(string text, ManufacturingOrderAdapter manufacturingOrderAdapter)
    {
        // Matches when the lower-cased Id equals the text exactly or the lower-cased Code contains
        // it: the text 12 finds Id 12 but not Id 120, unless that order's code contains 12.
        if (manufacturingOrderAdapter.Id.ToString().ToLower() != text && !manufacturingOrderAdapter.Code.ToLower().Contains(text))
        {
            return null;
        }

        return manufacturingOrderAdapter;
    }

    private void Expand(ManufacturingOrderAdapter manufacturingOrderAdapter)
    {
        manufacturingOrderAdapter.IsExpanded = true;

        if (!manufacturingOrderAdapter.ParentManufactoringOrderId.HasValue)
        {
            return;
        }

        Expand(_allManufacturingOrderAdapters.First(m => m.Id == manufacturingOrderAdapter.ParentManufactoringOrderId.Value));
    }

    public void GetManufacturingOrdersData(ManufacturingOrderAdapter? adapter)
    {
        ManufacturingOrderDataAdapters.Clear();

        if (adapter == null)
        {
            return;
        }

        // With Id 42 the query ends in WHERE d.ManufacturingOrderId = 42.
        var sql = $"{ManufacturingOrdersDataSQL} {adapter.Id}";
        var dataSet = new DataSet();
        _databaseManagement.Fill(sql, dataSet);
        _supervisionManagement.GetManufacturingOrdersData(dataSet, ManufacturingOrderDataAdapters);
    }

    private void DispatcherTimer_Tick(object? sender, EventArgs e)
    {
        if (!IsEnabled)
        {
            return;
        }

        // Moves the day to today and the time to now, then jumps to the last row before querying,
        // so each tick shows the newest orders.
        SelectedDate = DateTime.Now;
        SelectedTime = SelectedDate.TimeOfDay.ToString(@"hh\:mm\:ss");
        ExecuteGotoForward();
        ExecuteSql();
    }

    /// <summary>
    /// Needed after any change to the open state, because IsEnabled and the command predicates
    /// depend on the database manager, which this class only reads. OpenCommand is left out as it
    /// has no predicate.
    /// </summary>
    public void NotifyProperties()
    {
        Notify(nameof(IsEnabled));
        Notify(nameof(SelectedDate));
        Notify(nameof(SelectedTime));

        CloseCommand.RaiseCanExecuteChanged();
        SqlCommand.RaiseCanExecuteChanged();
        ExportCommand.RaiseCanExecuteChanged();
        SearchCommand.RaiseCanExecuteChanged();
        ExpandAllCommand.RaiseCanExecuteChanged();
        CollapseAllCommand.RaiseCanExecuteChanged();
        GotoBackwardCommand.RaiseCanExecuteChanged();
        GotoPreviousCommand.RaiseCanExecuteChanged();
        GotoNextCommand.RaiseCanExecuteChanged();
        GotoForwardCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Pairs with Unsubscribe; while subscribed, the title with the file name replaces the plain
    /// command name after every navigation.
    /// </summary>
    internal void Subscribe()
    {
        _mainPanelNavigation.OnNavigationEnded += UpdateTitle;
    }

    internal void Unsubscribe()
    {
        _mainPanelNavigation.OnNavigationEnded -= UpdateTitle;
    }

    private void UpdateTitle()
    {
        _mainPanelNavigation.CommandName = _databaseManagement.FileName == null ? "Manufacturing orders" : $"Manufacturing orders - {_databaseManagement.FileName}";
    }
}
