/*
 * Hosts the tools panel and binds it to its view model. It refreshes the serial number whenever
 * the panel is navigated to, including re-selecting itself, and leaving the panel does nothing.
 */
using System.Windows.Controls;
using GalvoTro.WPF.Core.Navigation;

namespace ServiceSoftware.Views.Tools;

internal partial class ToolsView : UserControl, INavigableView
{
    private ToolsViewModel _toolsViewModel;

    public ToolsView(ToolsViewModel toolsViewModel)
    {
        InitializeComponent();
        DataContext = toolsViewModel;
        _toolsViewModel = toolsViewModel;
    }

    public void NavigateToCurrentRequested()
    {
        _toolsViewModel.UpdateSerialNumber();
    }

    public void NavigateFromCurrentRequested()
    {
    }

    public void NavigateToItSelfRequested()
    {
        _toolsViewModel.UpdateSerialNumber();
    }
}
