/*
 * Code-behind that sets the injected LogExplorerViewModel as the DataContext and attaches
 * LogViewModel.OnClosing, so that handler runs whenever this window starts closing.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalvoTro.WPF.Core.Commands;
using LogExplorer.Managers;
using LogExplorer.Navigation;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Browsers;
using System.Windows;

namespace LogExplorer.Views
{
    internal partial class LogExplorerView
    {
        public LogExplorerView(LogExplorerViewModel dataContext, LogViewModel logViewModel)
        {
            InitializeComponent();

            DataContext = dataContext;
            Closing += logViewModel.OnClosing;            
        }
    }
}
