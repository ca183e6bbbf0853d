/*
 * Feature view that binds to its view model and registers itself with the view collector when it
 * is constructed. Its navigation callbacks do nothing.
 */
using GalvoTro.WPF.Core.Navigation;
using ServiceSoftware.Interfaces;
using System.Windows.Controls;

namespace ServiceSoftware.Views.Feature
{
    /// <summary>
    /// Interaction logic for FeaturesView.xaml
    /// </summary>
    partial class FeaturesView : UserControl, INavigableView
    {
        public FeaturesView(FeaturesViewModel ctx, IViewCollector viewCollector)
        {
            InitializeComponent();
            DataContext = ctx;
            // Registration happens after DataContext is set, so the collector receives a view that
            // is already bound.
            viewCollector.Add(this);
        }

        public void NavigateFromCurrentRequested()
        {
        }

        public void NavigateToCurrentRequested()
        {
        }

        public void NavigateToItSelfRequested()
        {
        }
    }
}
