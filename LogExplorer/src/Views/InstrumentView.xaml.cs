/*
 * Code-behind for the instrument page that forwards keyboard, date picker, slider, list and
 * drag-drop input to InstrumentViewModel. The navigation callbacks stop and restart the model's
 * refresh timer and subscriptions when the page is left or shown again. Every jump to a specific
 * time goes through GotoDate, which parses the text, unchecks automatic refresh and runs the SQL
 * command for that time of day.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalvoTro.WPF.Core.Navigation;
using LogExplorer.Adapters;
using LogExplorer.Helpers;

namespace LogExplorer.Views;

internal partial class InstrumentView : INavigableView
{
    /// <summary>
    /// Same instance as the DataContext, kept typed so that handlers can call its commands
    /// directly.
    /// </summary>
    private readonly InstrumentViewModel _instrumentViewModel;

    public InstrumentView(InstrumentViewModel instrumentViewModel)
    {
        InitializeComponent();
        DataContext = instrumentViewModel;
        _instrumentViewModel = instrumentViewModel;
    }

    public void NavigateFromCurrentRequested()
    {
        // The timer is stopped only when automatic refresh is on, which mirrors the condition used
        // to start it on return.
        if (_instrumentViewModel.IsAutomaticRefresh)
        {
            _instrumentViewModel.DispatcherTimer.Stop();
        }

        _instrumentViewModel.Unsubscribe();
    }

    public void NavigateToCurrentRequested()
    {
        if (!_instrumentViewModel.IsEnabled)
        {
            _instrumentViewModel.CloseCommand.Execute();
        }

        if (_instrumentViewModel.IsAutomaticRefresh)
        {
            _instrumentViewModel.DispatcherTimer.Start();
        }

        // Re-runs the query at the previously selected time, if one exists, before subscriptions
        // resume.
        if (!string.IsNullOrEmpty(_instrumentViewModel.SelectedTime))
        {
            GotoDate(_instrumentViewModel.SelectedTime);
        }

        _instrumentViewModel.Subscribe();
        // Refreshes bindings on return, because the singleton model kept its values while the page
        // was away.
        _instrumentViewModel.NotifyProperties();
    }

    public void NavigateToItSelfRequested()
    {
    }

    private void DockPanel_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.F3)
        {
            _instrumentViewModel.SearchCommand.Execute();
            return;
        }

        if (e.Key == Key.F5)
        {
            _instrumentViewModel.SqlCommand.Execute();
        }
    }

    private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_instrumentViewModel.IsEnabled) return;
        // Ignores a first selection or a cleared date. Only a change of calendar day runs
        // GotoBackwardCommand; for example, 10:00 to 15:00 on the same day does nothing.
        if (e.RemovedItems.Count == 0 || e.AddedItems.Count == 0) return;

        var previousDate = (DateTime)e.RemovedItems[0];
        var newDate = (DateTime)e.AddedItems[0];

        if (newDate.Date == previousDate.Date) return;

        _instrumentViewModel.GotoBackwardCommand.Execute();
    }

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (!_instrumentViewModel.IsEnabled) return;
        if (e.NewValue == e.OldValue) return;
        _instrumentViewModel.SqlCommand.Execute();
    }

    private void ListBoxChips_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not ListBox listBox) return;
        if (listBox.SelectedItem is not ChipAdapter chipAdapter) return;
        _instrumentViewModel.HighLight(chipAdapter.Barcode);
        _instrumentViewModel.UpdateChipHistory(chipAdapter.Barcode);
    }

    private void ListBoxChipHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not ListBox listBox) return;

        if (listBox.SelectedItem is not string historyDate) return;

        if (string.IsNullOrEmpty(historyDate)) return;

        // Entries shorter than 12 characters are ignored. Only the first 12 characters are passed
        // to GotoDate, and any text after them is dropped.
        if (historyDate.Length < 12) return;

        GotoDate(historyDate.Substring(0, 12));
    }

    private void TextBoxTime_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;

        // DateTime.Parse inside GotoDate throws on unreadable text. The catch warns the user,
        // clears the box and returns focus to it.
        try
        {
            GotoDate(TextBoxTime.Text);
        }
        catch
        {
            new CustomMessageBox("Warning", $"Wrong date time format <{TextBoxTime.Text}> !", string.Empty, MessageButtons.Ok, MessageType.Warning)
                .ShowDialog();
            TextBoxTime.Text = string.Empty;
            TextBoxTime.Focus();
        }
    }

    private void GotoDate(string historyDate)
    {
        if (!_instrumentViewModel.IsEnabled) return;

        // Parsing comes before the checkbox change, so invalid text leaves automatic refresh as it
        // was.
        var start = DateTime.Parse(historyDate);

        if (_instrumentViewModel.IsAutomaticRefresh)
        {
            // Automatic refresh is turned off through the checkbox whenever a specific time is
            // requested.
            CheckBoxAutomaticRefresh.IsChecked = false;
        }

        // Only the time of day plus 1 ms is kept. For example, 08:15:30.000 becomes 08:15:30.001,
        // and the date part is dropped.
        _instrumentViewModel.SearchTime = start.AddMilliseconds(1).TimeOfDay;
        _instrumentViewModel.SqlCommand.Execute();
    }

    private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            _instrumentViewModel.SearchCommand.Execute();
        }
    }

    private void OpenFile_OnPreviewDrop(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
        try
        {
            // Only the first dropped file is opened. Any exception is swallowed, and the drop is
            // always marked handled in the finally block.
            var dragFileList = (string[]?)e.Data.GetData(DataFormats.FileDrop);
            if (dragFileList == null) return;
            _instrumentViewModel.OpenFile(new System.IO.FileInfo(dragFileList.First()));
        }
        catch
        {
        }
        finally
        {
            e.Handled = true;
        }
    }
}
