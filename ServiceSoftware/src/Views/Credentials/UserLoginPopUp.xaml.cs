/*
 * Login dialog that keeps the typed password as a SecureString and checks it, with the user name,
 * against the authenticator. On success it re-enables the application main window, if there is
 * one, and closes itself. The exit button closes the dialog and shuts down the whole application.
 * A one-shot timer puts focus in the login box shortly after the dialog is built.
 */
using System;
using System.Net;
using System.Security;
using System.Windows;
using System.Windows.Threading;
using CommonData.Managers.EnvironmentHelpers;
using GalvoTro.WPF.Core.Controls.BorderlessWindow;

namespace ServiceSoftware.Views.Credentials
{
    internal partial class UserLoginPopUp : BorderlessWindow
    {
        private SecureString SecurePassword { get; set; }
        private DispatcherTimer GlobalTimer { get; }

        public UserLoginPopUp()
        {
            InitializeComponent();

            // Fires after 100 ms, and the tick handler stops it at once, so focus is set only a
            // single time.
            GlobalTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, 100)
            };

            GlobalTimer.Tick += GlobalTimer_Tick;
            GlobalTimer.Start();
        }

        private void GlobalTimer_Tick(object sender, EventArgs e)
        {
            GlobalTimer.Stop();
            loginTxtBox.Focus();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each password change replaces the stored SecureString with the one the box currently
            // holds.
            SecurePassword = ((System.Windows.Controls.PasswordBox)sender).SecurePassword;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            authenticationErrorMessage.Text = string.Empty;
            // The SecureString becomes a plain string here only so it can be passed to the
            // credential check.
            var password = new NetworkCredential(string.Empty, SecurePassword).Password;
            var result = AuthenticatorManager.CheckLoginAndPassword(loginTxtBox.Text, password);
            // On success this clears the error text. A failed check shows the message and leaves
            // the dialog open.
            authenticationErrorMessage.Text = result ? "" : "Login or password incorrect";

            if (result)
            {
                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.IsEnabled = true;
                }
                Close();
            }
        }

        private void ExitBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Application.Current.Shutdown();
        }
    }
}
