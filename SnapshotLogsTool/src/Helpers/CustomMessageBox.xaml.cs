using System.Windows;
using System.Windows.Media;

namespace SnapshotLogsTool.Helpers
{
    /// <summary>
    /// The tool's message dialog: titled after the tool, coloured after the message type, with the
    /// stack trace (when given) folded under Details.
    /// </summary>
    internal partial class CustomMessageBox : Window
    {
        public CustomMessageBox(string title, string message, string stackTrace, MessageButtons buttons, MessageType type)
        {
            InitializeComponent();
            Title = title;
            txtTitle.Text = " Snapshot Logs Tool - " + title;
            txtMessage.Text = message;
            txtStackTrace.Text = stackTrace;
            if (string.IsNullOrEmpty(stackTrace))
            {
                expanderStackTrace.Visibility = Visibility.Collapsed;
            }

            if (type == MessageType.Error)
            {
                header.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C02031"));
            }
        }

        /// <summary>
        /// OK ends ShowDialog with true.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
