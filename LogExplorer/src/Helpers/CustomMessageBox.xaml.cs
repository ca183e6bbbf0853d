using System.Windows;
using System.Windows.Media;

namespace LogExplorer.Helpers
{
    /// <summary>
    /// The tool's message dialog: titled after the tool, its header coloured after the message
    /// type, with the stack trace (when given) folded under Details.
    /// </summary>
    internal partial class CustomMessageBox : Window
    {
        public CustomMessageBox(string title, string message, string stackTrace, MessageButtons buttons, MessageType type)
        {
            InitializeComponent();
            Title = title;
            txtTitle.Text = " Log Explorer - " + title;
            txtMessage.Text = message;
            txtStackTrace.Text = stackTrace;
            if (string.IsNullOrEmpty(stackTrace))
            {
                expanderStackTrace.Visibility = Visibility.Collapsed;
            }

            var color = type switch
            {
                MessageType.Warning => Colors.Orange,
                MessageType.Error => (Color)ColorConverter.ConvertFromString("#C02031"),
                _ => (Color)ColorConverter.ConvertFromString("#837E7C")
            };
            header.Background = new SolidColorBrush(color);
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
