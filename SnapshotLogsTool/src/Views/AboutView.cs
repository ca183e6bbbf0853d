/*
 * About page bound to its view model. The navigation callbacks that INavigableView requires do
 * nothing here, so entering or leaving the page has no side effects.
 */
using System.Windows;
using System.Windows.Controls;
using GalvoTro.WPF.Core.Navigation;

namespace SnapshotLogsTool.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    internal partial class AboutView : INavigableView
    {
        public AboutView(AboutViewModel aboutViewModel)
        {
            InitializeComponent();
            DataContext = aboutViewModel;
        }
        public void NavigateToCurrentRequested()
        {

        }

        public void NavigateFromCurrentRequested()
        {

        }

        public void NavigateToItSelfRequested()
        {

        }
    }
}
