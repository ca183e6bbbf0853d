/*
 * Backs a modal dialog window that shows a titled message, tints its header and buttons by message
 * kind, and shows one of three button sets. The constructor fills in the texts, passes a color to
 * ChangeBackgroundThemeColor and toggles button visibility. The Yes and Ok handlers set
 * DialogResult to true, and the No, Cancel and close handlers set it to false; each handler then
 * closes the window, so a caller using ShowDialog receives that result. Double-clicking the header
 * toggles between maximized and normal size.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ServiceSoftware.Resources.Helpers
{
    public partial class CustomMessageBox : Window
    {
        public CustomMessageBox(
            string title,
            string message,
            string stackTrace,
            MessageButtons Buttons = MessageButtons.Ok,
            MessageType Type = MessageType.Error)
        {
            InitializeComponent();
            // The title is appended after a fixed prefix, so "Error" is shown as " Service
            // Software - Error".
            txtTitle.Text = " Service Software - " + title;
            txtMessage.Text = message;

            stackTrace = string.Empty;
            if (string.IsNullOrEmpty(stackTrace))
            {
                expanderStackTrace.Visibility = Visibility.Collapsed;
            }

            // Each listed message kind maps to one header color; a kind not listed leaves the
            // colors set in the window markup.
            switch (Type)
            {
                case MessageType.Information:
                    var colorBackgroundInfo =
                        (Color)ColorConverter.ConvertFromString("#837E7C");
                    ChangeBackgroundThemeColor(colorBackgroundInfo);
                    break;
                case MessageType.Confirmation:
                    var colorBackgroundConf =
                        (Color)ColorConverter.ConvertFromString("#837E7C");
                    ChangeBackgroundThemeColor(colorBackgroundConf);
                    break;
                case MessageType.Success:
                    var colorBackgroundSucc =
                        (Color)ColorConverter.ConvertFromString("#8E8279");
                    ChangeBackgroundThemeColor(colorBackgroundSucc);
                    break;
                case MessageType.Warning:
                    var colorBackgroundWarn =
                        (Color)ColorConverter.ConvertFromString("#FFA500");
                    ChangeBackgroundThemeColor(Colors.Orange);
                    break;
                case MessageType.Error:
                    var colorBackgroundError =
                        (Color)ColorConverter.ConvertFromString("#C02031");
                    ChangeBackgroundThemeColor(colorBackgroundError);
                    break;

                default:
                    break;
            }

            // OkCancel and YesNo each show two buttons and Ok shows one; any other value keeps the
            // visibility set in the markup.
            switch (Buttons)
            {
                case MessageButtons.OkCancel:
                    btnYes.Visibility = Visibility.Collapsed;
                    btnNo.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Visible;
                    btnOk.Visibility = Visibility.Visible;
                    break;
                case MessageButtons.YesNo:
                    btnOk.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    break;
                case MessageButtons.Ok:
                    btnOk.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Collapsed;
                    btnYes.Visibility = Visibility.Collapsed;
                    btnNo.Visibility = Visibility.Collapsed;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The header and the four action buttons get the color as their background, and the close
        /// button gets it as its foreground; each element receives its own new brush.
        /// </summary>
        public void ChangeBackgroundThemeColor(Color newColor)
        {
            cardHeader.Background = new SolidColorBrush(newColor);
            btnClose.Foreground = new SolidColorBrush(newColor);
            btnYes.Background = new SolidColorBrush(newColor);
            btnNo.Background = new SolidColorBrush(newColor);
            btnOk.Background = new SolidColorBrush(newColor);
            btnCancel.Background = new SolidColorBrush(newColor);
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult may only be set on a window opened with ShowDialog; otherwise WPF
            // throws InvalidOperationException.
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing through the close button counts as a refusal, the same as No and Cancel.
            DialogResult = false;
            Close();
        }

        private void CardHeader_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }
    }
}
