using System.Windows.Controls;
using GalvoTro.WPF.Core.Navigation;
using ServiceSoftware.Interfaces;

namespace ServiceSoftware.Views.Robot
{
    /// <summary>
    /// Interaction logic for RobotView.xaml
    /// </summary>
    internal partial class RobotView : UserControl, INavigableView
    {
        private readonly RobotViewModel _robotViewModel;

        /// <summary>
        /// Registers with the collector only after the view is bound to its view model.
        /// </summary>
        public RobotView(RobotViewModel ctx, IViewCollector viewCollector)
        {
            InitializeComponent();
            DataContext = ctx;
            _robotViewModel = ctx;
            viewCollector.Add(this);
        }

        /// <summary>
        /// Leaving the screen detaches the timer and, while the service is active, stops the
        /// video stream started from this screen.
        /// </summary>
        public void NavigateFromCurrentRequested()
        {
            _robotViewModel.UnsubscribeToGlobalTimer();

            if (_robotViewModel.IsMainServiceActived)
            {
                _robotViewModel.StopStreamVideo();
            }
        }

        public void NavigateToCurrentRequested()
        {
            _robotViewModel.SubscribeToGlobalTimer();
            _robotViewModel.ViewIsDisplayed();
        }

        /// <summary>
        /// The timer is already attached while the screen is current, so it is not attached a
        /// second time; only the chip state and the screen are refreshed.
        /// </summary>
        public void NavigateToItSelfRequested()
        {
            _robotViewModel.ViewIsDisplayed();
        }
    }
}
