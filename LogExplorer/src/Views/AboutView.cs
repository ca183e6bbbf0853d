/*
 * Shows the about page as a user control bound to the injected view model, and leaves all three
 * navigation callbacks empty.
 */
using System.Windows.Controls;
using GalvoTro.WPF.Core.Navigation;

namespace LogExplorer.Views;

/// <summary>
/// Interaktionslogik für AboutView.xaml
/// </summary>
internal partial class AboutView : UserControl, INavigableView
{
    /// <summary>
    /// InitializeComponent builds the XAML controls first, so bindings resolve once DataContext is
    /// set.
    /// </summary>
    public AboutView(AboutViewModel aboutViewModel) {
        InitializeComponent();
        DataContext = aboutViewModel;
    }

    public void NavigateToCurrentRequested() {
    }

    public void NavigateFromCurrentRequested() {
    }

    public void NavigateToItSelfRequested() {
        
    }
}
