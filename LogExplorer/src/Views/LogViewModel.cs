using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using CommonData.Managers.EnvironmentHelpers;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Browsers;
using GalvoTro.WPF.Core.Commands;
using LogExplorer.Helpers;
using LogExplorer.Interfaces;
using LogExplorer.Managers;
using LogExplorer.Navigation;

namespace LogExplorer.Views;

/// <summary>
/// Lists the rows of one log database (the LOGS table the controller writes, one file a day),
/// narrowed by the filters, which are kept from one run to the next.
/// </summary>
internal class LogViewModel : NotifierBase
{
    /// <summary>
    /// The filters, in the order Save and Load walk them; each holds one value per line.
    /// </summary>
    private static readonly string[] FilterNames =
    {
        "StartTime", "EndTime", "WithThreadId", "WithoutThreadId", "WithMessage", "WithoutMessage",
        "WithEventType", "WithoutEventType", "WithSource", "WithoutSource", "WithAdditionalData", "WithoutAdditionalData"
    };

    /// <summary>
    /// Exposes the time of day as DateTime ("HH:mm:ss.fff", cut from the ISO local time), which is
    /// what the time filters compare with; the WHERE text applies to this inner select.
    /// </summary>
    private const string LogsSQL =
        "SELECT * FROM (SELECT Id, substr(DateTimeLocal, 12, 12) AS DateTime, EventType, ThreadId, Source, Message, AdditionalData FROM LOGS)";

    private static readonly FileInfo FiltersFile =
        new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LogExplorer", "Filters.bin"));

    private readonly IMainPanelNavigation _mainPanelNavigation;
    private readonly IFilterManagement _filterManagement;
    /// <summary>
    /// A database of its own, so a log file stays open beside the supervision database of the
    /// other panels.
    /// </summary>
    private readonly IDatabaseManagement _databaseManagement = new DatabaseManagement();
    private readonly DataSet _dataSet = new();

    private string _logsFileDir = string.Empty;
    private string _sqlText = string.Empty;
    private string _searchText = string.Empty;
    private string _currentSearchText = string.Empty;
    private int _currentSearchIndex;

    public LogViewModel(IMainPanelNavigation mainPanelNavigation, IFilterManagement filterManagement)
    {
        _mainPanelNavigation = mainPanelNavigation;
        _filterManagement = filterManagement;

        foreach (var name in FilterNames)
        {
            _filterManagement.Register(name);
        }

        LoadFilters();
        _filterManagement.Refresh();
        _sqlText = WhereText(_filterManagement.Filter);

        OpenCommand = new DelegateCommandLight(ExecuteOpen);
        CloseCommand = new DelegateCommandLight(ExecuteClose, CanExecuteCommand);
        SqlCommand = new DelegateCommandLight(ExecuteSql, CanExecuteCommand);
        SqlTextCommand = new DelegateCommandLight(ExecuteSqlText, CanExecuteCommand);
        ClearFiltersCommand = new DelegateCommandLight(ExecuteClearFilters);
        ExportCommand = new DelegateCommandLight(ExecuteExport, CanExecuteCommand);
        SearchCommand = new DelegateCommandLight(ExecuteSearch, CanExecuteCommand);
    }

    public bool IsEnabled => _databaseManagement.Opened;

    /// <summary>
    /// The text of one filter, bound as [FilterName]; a change shows in SqlText at the next query.
    /// </summary>
    public string this[string name]
    {
        get => _filterManagement.Filters[name];
        set => _filterManagement.Update(name, value ?? string.Empty);
    }

    /// <summary>
    /// The WHERE clause of the last query; it may be edited and run as it stands.
    /// </summary>
    public string SqlText
    {
        get => _sqlText;
        set
        {
            if (_sqlText == value) return;
            _sqlText = value;
            Notify();
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (_searchText == value) return;
            _searchText = value;
            Notify();
        }
    }

    public DataView? LogsView => _dataSet.Tables.Count > 0 ? _dataSet.Tables[0].DefaultView : null;

    public int RowCount => _dataSet.Tables.Count > 0 ? _dataSet.Tables[0].Rows.Count : 0;

    /// <summary>
    /// Raised with the row and column index of the next cell holding the search text.
    /// </summary>
    public event Action<int, int>? SearchResultFound;

    public IDelegateCommandLight OpenCommand { get; }
    public IDelegateCommandLight CloseCommand { get; }
    public IDelegateCommandLight SqlCommand { get; }
    public IDelegateCommandLight SqlTextCommand { get; }
    public IDelegateCommandLight ClearFiltersCommand { get; }
    public IDelegateCommandLight ExportCommand { get; }
    public IDelegateCommandLight SearchCommand { get; }

    public void OpenFile(FileInfo fileInfo)
    {
        ExecuteClose();
        // Exports are written beside the open file.
        _logsFileDir = fileInfo.DirectoryName ?? string.Empty;
        _databaseManagement.Open(fileInfo.FullName);
        UpdateTitle();
        ExecuteSql();
    }

    /// <summary>
    /// Handler of the main window's Closing: the filters are kept for the next run.
    /// </summary>
    public void OnClosing(object? sender, CancelEventArgs e)
    {
        try
        {
            FiltersFile.Directory?.Create();
            using var writer = new BinaryWriter(File.Create(FiltersFile.FullName));
            _filterManagement.Save(writer);
        }
        catch (Exception)
        {
            // Closing goes on; the filters are only lost.
        }

        _databaseManagement.Close();
    }

    private void LoadFilters()
    {
        if (!FiltersFile.Exists) return;
        try
        {
            using var reader = new BinaryReader(File.OpenRead(FiltersFile.FullName));
            _filterManagement.Load(reader);
        }
        catch (Exception)
        {
            // A file written for another set of filters, or cut short, is dropped.
            _filterManagement.ClearAll();
        }
    }

    private void ExecuteOpen()
    {
        var directory = string.IsNullOrEmpty(_logsFileDir) ? EnvironmentManager.QX700InstrumentControllerLogsFolder.FullName : _logsFileDir;
        var fileInfo = BrowserDialogManager.OpenFileBrowser("Logs | *.db", "Choose a file", directory);
        if (fileInfo == null) return;

        OpenFile(fileInfo);
    }

    private void ExecuteClose()
    {
        _dataSet.Tables.Clear();
        _databaseManagement.Close();
        _currentSearchIndex = 0;
        UpdateTitle();
        NotifyProperties();
    }

    /// <summary>
    /// Builds the WHERE clause from the filters and runs it.
    /// </summary>
    private void ExecuteSql()
    {
        _filterManagement.Refresh();
        SqlText = WhereText(_filterManagement.Filter);
        Query();
    }

    /// <summary>
    /// Runs the WHERE clause as edited; the value filters are read back from it, the time filters
    /// stay as they are.
    /// </summary>
    private void ExecuteSqlText()
    {
        _filterManagement.ClearFilters();
        if (SqlText.TrimStart().StartsWith("WHERE", StringComparison.OrdinalIgnoreCase))
        {
            _filterManagement.FillFilters(SqlText);
        }

        Notify("Item[]");
        Query();
    }

    private void ExecuteClearFilters()
    {
        _filterManagement.ClearAll();
        Notify("Item[]");
        _filterManagement.Refresh();
        SqlText = WhereText(_filterManagement.Filter);
    }

    private void Query()
    {
        try
        {
            _databaseManagement.Fill($"{LogsSQL} {SqlText} ORDER BY Id", _dataSet);
        }
        catch (Exception e)
        {
            _dataSet.Tables.Clear();
            new CustomMessageBox("Error", e.Message, e.StackTrace ?? "", MessageButtons.Ok, MessageType.Error).ShowDialog();
        }

        _currentSearchIndex = 0;
        NotifyProperties();
    }

    /// <summary>
    /// Writes the listed rows, without their Id, to a CSV file beside the log file.
    /// </summary>
    private void ExecuteExport()
    {
        if (_dataSet.Tables.Count == 0) return;
        var fileName = $"Logs_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
        try
        {
            _databaseManagement.ExportToCsv(_dataSet, Path.Combine(_logsFileDir, fileName));
            new CustomMessageBox("Export to CSV", $"Logs successfully export to {fileName}.", string.Empty, MessageButtons.Ok, MessageType.Information).ShowDialog();
        }
        catch (Exception e)
        {
            new CustomMessageBox("Error", e.Message, e.StackTrace ?? "", MessageButtons.Ok, MessageType.Error).ShowDialog();
        }
    }

    /// <summary>
    /// Case-insensitive search over every column but Id. Repeating it with the same text moves to
    /// the next matching row; after the last row it starts over from the top.
    /// </summary>
    private void ExecuteSearch()
    {
        if (string.IsNullOrEmpty(SearchText) || _dataSet.Tables.Count == 0) return;

        if (_currentSearchText != SearchText.ToLower())
        {
            _currentSearchIndex = 0;
            _currentSearchText = SearchText.ToLower();
        }

        var table = _dataSet.Tables[0];
        for (var row = _currentSearchIndex; row < table.Rows.Count; row++)
        {
            _currentSearchIndex = row + 1;
            for (var column = 1; column < table.Columns.Count; column++)
            {
                if (table.Rows[row][column].ToString()?.ToLower().Contains(_currentSearchText) != true) continue;
                SearchResultFound?.Invoke(row, column);
                return;
            }
        }

        _currentSearchIndex = 0;
    }

    private bool CanExecuteCommand() => IsEnabled;

    private static string WhereText(string filter) => string.IsNullOrEmpty(filter) ? string.Empty : "WHERE " + filter;

    private void NotifyProperties()
    {
        Notify(nameof(IsEnabled));
        Notify(nameof(LogsView));
        Notify(nameof(RowCount));
        CloseCommand.RaiseCanExecuteChanged();
        SqlCommand.RaiseCanExecuteChanged();
        SqlTextCommand.RaiseCanExecuteChanged();
        ExportCommand.RaiseCanExecuteChanged();
        SearchCommand.RaiseCanExecuteChanged();
    }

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
        _mainPanelNavigation.CommandName = _databaseManagement.FileName == null ? "Logs" : $"Logs - {_databaseManagement.FileName}";
    }
}
