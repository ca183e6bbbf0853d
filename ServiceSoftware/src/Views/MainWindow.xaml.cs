using System;
using System.Windows;
using GalvoTro.WPF.Core.Controls.BorderlessWindow;
using ServiceSoftware.UserControls;
using ServiceSoftware.Views.Credentials;

namespace ServiceSoftware.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    internal partial class MainWindow : BorderlessWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        /// <param name="mainWindowViewModel">Object of <see cref="MainWindowViewModel"/> to operate.</param>
        public MainWindow(MainWindowViewModel mainWindowViewModel)
        {
            InitializeComponent();
            DataContext = mainWindowViewModel;

            // This is the object just assigned, so the check fails only when a null view model was
            // passed in.
            var context = this.DataContext as MainWindowViewModel;
            if (context != null)
            {
                // Each manufacturing panel gets its own view model built here, not from the
                // container, and shares the window's CommunicationService.
                PressureManufacturing.DataContext = new PressureManufacturingViewModel(context.CommunicationService);
                ThermocyclersManufacturing.DataContext = new ThermocyclersManufacturingViewModel(context.CommunicationService);
            }

            // CloseWindows runs while the window is closing, before it is gone.
            Closing += (sender, obj) => { mainWindowViewModel.CloseWindows(); };

            // The login shows over the window once it is up, as in the parameters tool; the window
            // stays disabled until the login succeeds (UserLoginPopUp enables it again).
            IsEnabled = false;
            EventHandler login = null;
            login = (sender, obj) =>
            {
                ContentRendered -= login;
                _ = new UserLoginPopUp { Owner = this }.ShowDialog();
            };
            ContentRendered += login;
        }
    }
}
