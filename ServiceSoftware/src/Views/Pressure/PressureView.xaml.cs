/*
 * Code-behind for a WPF pressure view that uses the given view model as its binding context and
 * registers itself with the view collector. The navigation callbacks switch the model's graphics
 * updates and global-timer subscription on when the view is shown and off when it is left.
 */
using System.Windows.Controls;
using GalvoTro.WPF.Core.Navigation;
using ServiceSoftware.Interfaces;

namespace ServiceSoftware.Views.Pressure;

internal partial class PressureView : INavigableView
{
        private readonly PressureViewModel _pressureViewModel;

        public PressureView(PressureViewModel ctx, IViewCollector viewCollector)
        {
            InitializeComponent();
            DataContext = ctx;
            _pressureViewModel = ctx;
            viewCollector.Add(this);
        }

        public void NavigateFromCurrentRequested()
        {
            // Turn off graphics updates and detach from the timer before leaving, so nothing keeps
            // redrawing while the view is hidden.
            _pressureViewModel.UpdateGraphics = false;
            _pressureViewModel.UnsubscribeToGlobalTimer();
        }

        public void NavigateToCurrentRequested()
        {
            _pressureViewModel.UpdateGraphics = true;
            _pressureViewModel.SubscribeToGlobalTimer();
            _pressureViewModel.ViewIsDisplayed();
        }
        
        public void NavigateToItSelfRequested()
        {
            // Unlike a normal arrival, re-navigating to this view does not set UpdateGraphics and
            // leaves the existing flag as it is.
            _pressureViewModel.SubscribeToGlobalTimer();
            _pressureViewModel.ViewIsDisplayed();
        }
}
