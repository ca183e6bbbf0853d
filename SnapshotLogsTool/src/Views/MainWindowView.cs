/*
 * Main window code-behind; it loads its XAML and binds to the view model passed to its
 * constructor.
 */
using GalvoTro.WPF.Core.Controls.BorderlessWindow;

namespace SnapshotLogsTool.Views
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    internal partial class MainWindowView
    {
		public MainWindowView(MainWindowViewModel dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }

        
    }
}
