/*
 * Code-behind that loads the XAML and sets the injected IMFPanelViewModel as DataContext, so
 * bindings resolve against it; the three navigation callbacks have empty bodies.
 */
using GalvoTro.WPF.Core.Navigation;
using System.Windows;
using System.Windows.Controls;

namespace ServiceSoftware.Views.IMFPanel
{
    /// <summary>
    /// Interaction logic for IMFPanelView.xaml
    /// </summary>
    public partial class IMFPanelView:UserControl, INavigableView
    {
        public IMFPanelView(IMFPanelViewModel panelViewModel)
        {
            InitializeComponent();
            DataContext = panelViewModel;
        }
        public void NavigateFromCurrentRequested() { }
        public void NavigateToCurrentRequested() { }

        public void NavigateToItSelfRequested() { }
    }
}
