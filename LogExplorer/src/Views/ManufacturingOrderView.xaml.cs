/*
 * The code-behind of the manufacturing-order panel. It forwards navigation, key presses, date,
 * slider, tree selection, typed times and dropped files to the view model's commands. Leaving the
 * panel stops the automatic-refresh timer and unsubscribes. Coming back restarts the timer,
 * replays the shared selected time through GotoDate, resubscribes and refreshes the bindings.
 * GotoDate turns a typed time into the view model's SearchTime and reruns the query.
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

internal partial class ManufacturingOrderView : INavigableView
{
    private readonly ManufacturingOrderViewModel _manufacturingOrderViewModel;

    public ManufacturingOrderView(ManufacturingOrderViewModel manufacturingOrderViewModel)
    {
        InitializeComponent();
        DataContext = manufacturingOrderViewModel;
        _manufacturingOrderViewModel = manufacturingOrderViewModel;
    }

    public void NavigateFromCurrentRequested()
    {
        // The timer is stopped here and started again in NavigateToCurrentRequested, both only
        // when automatic refresh is on, so the two calls stay paired.
        if (_manufacturingOrderViewModel.IsAutomaticRefresh)
        {
            _manufacturingOrderViewModel.DispatcherTimer.Stop();
        }

        _manufacturingOrderViewModel.Unsubscribe();
    }

    public void NavigateToCurrentRequested()
    {
        // When no database is open, the close command is run before the panel is shown.
        if (!_manufacturingOrderViewModel.IsEnabled)
        {
            _manufacturingOrderViewModel.CloseCommand.Execute();
        }

        if (_manufacturingOrderViewModel.IsAutomaticRefresh)
        {
            _manufacturingOrderViewModel.DispatcherTimer.Start();
        }

        // The instrument panel shares the selected date and time: the orders follow the time it
        // was left on.
        if (!string.IsNullOrEmpty(_manufacturingOrderViewModel.SelectedTime))
        {
            // The date part of the stored time is dropped in GotoDate, so only its time of day
            // counts.
            GotoDate(_manufacturingOrderViewModel.SelectedTime);
        }

        _manufacturingOrderViewModel.Subscribe();
        _manufacturingOrderViewModel.NotifyProperties();
    }

    public void NavigateToItSelfRequested()
    {
    }

    private void DockPanel_KeyDown(object sender, KeyEventArgs e)
    {
        // The return keeps a single key press to one command.
        if (e.Key == Key.F3)
        {
            _manufacturingOrderViewModel.SearchCommand.Execute();
            return;
        }

        if (e.Key == Key.F5)
        {
            _manufacturingOrderViewModel.SqlCommand.Execute();
        }
    }

    private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_manufacturingOrderViewModel.IsEnabled) return;
        // Only a change of day, not the first selection, reloads from the start of the day.
        if (e.RemovedItems.Count == 0 || e.AddedItems.Count == 0) return;

        var previousDate = (DateTime)e.RemovedItems[0];
        var newDate = (DateTime)e.AddedItems[0];

        // Only a change of day acts. Moving from the 3rd to the 4th runs GotoBackwardCommand; a
        // new selection on the same day does nothing.
        if (newDate.Date == previousDate.Date) return;

        _manufacturingOrderViewModel.GotoBackwardCommand.Execute();
    }

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (!_manufacturingOrderViewModel.IsEnabled) return;
        // Guards against a value change event that leaves the value unchanged, which would
        // otherwise rerun the query.
        if (e.NewValue == e.OldValue) return;
        _manufacturingOrderViewModel.SqlCommand.Execute();
    }

    /// <summary>
    /// Shows the data of the order picked in the tree.
    /// </summary>
    private void TreeViewManufacturingOrders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (!_manufacturingOrderViewModel.IsEnabled) return;
        _manufacturingOrderViewModel.GetManufacturingOrdersData(e.NewValue as ManufacturingOrderAdapter);
    }

    private void TextBoxTime_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;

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

    /// <summary>
    /// Loads the orders as they stood at the given time of the selected day.
    /// </summary>
    private void GotoDate(string time)
    {
        if (!_manufacturingOrderViewModel.IsEnabled) return;

        // DateTime.Parse throws on text it cannot read. TextBoxTime_KeyDown catches that and
        // warns, but the call from NavigateToCurrentRequested has no catch.
        var start = DateTime.Parse(time);

        if (_manufacturingOrderViewModel.IsAutomaticRefresh)
        {
            // Automatic refresh is switched off through its check box, so the view shows it
            // unchecked.
            CheckBoxAutomaticRefresh.IsChecked = false;
        }

        // Example: "10:15:30" gives SearchTime 10:15:30.001. Only the time of day is kept.
        _manufacturingOrderViewModel.SearchTime = start.AddMilliseconds(1).TimeOfDay;
        _manufacturingOrderViewModel.SqlCommand.Execute();
    }

    private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            _manufacturingOrderViewModel.SearchCommand.Execute();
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
            // Only the first dropped file is opened; the rest are ignored.
            _manufacturingOrderViewModel.OpenFile(new System.IO.FileInfo(dragFileList.First()));
        }
        catch
        {
        }
        finally
        {
            // Set in finally, so the drop is consumed even when the file list is missing or
            // opening fails.
            e.Handled = true;
        }
    }
}
