/*
 * Code-behind that loads the XAML and binds the view to the injected FirmwareViewModel; the three
 * INavigableView hooks have empty bodies, so navigation events do nothing here.
 */
using GalvoTro.WPF.Core.Navigation;
using System.Windows;
using System.Windows.Controls;

namespace ServiceSoftware.Views.Firmware
{
    /// <summary>
    /// Interaction logic for FirmwareView.xaml
    /// </summary>
    partial class FirmwareView : UserControl, INavigableView
    {
        public FirmwareView(FirmwareViewModel ctx)
        {
            InitializeComponent();
            DataContext = ctx;
        }

        public void NavigateFromCurrentRequested() { }
        public void NavigateToCurrentRequested() { }
        public void NavigateToItSelfRequested() { }
    }
}
