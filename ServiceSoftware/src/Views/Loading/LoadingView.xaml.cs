/*
 * Code-behind for the loading screen, bound to a LoadingViewModel that does the actual work.
 * Navigation callbacks turn the view model's global-timer subscription on when the view is shown
 * and off when it is left. Two button handlers open Material Design file dialogs filtered to .prm
 * files. On confirmation they pass the chosen path to the view model to import or export loading
 * parameters. A cancelled dialog changes nothing.
 */
using GalvoTro.WPF.Core.Navigation;
using MaterialDesignExtensions.Controls;
using ServiceSoftware.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ServiceSoftware.Views.Loading
{
    /// <summary>
    /// Interaction logic for LoadingView.xaml
    /// </summary>
    partial class LoadingView : UserControl, INavigableView
    {
        private readonly LoadingViewModel _loadingViewModel;
        private readonly string _latestDirectory;

        public LoadingView(LoadingViewModel ctx, IViewCollector viewCollector)
        {
            InitializeComponent();
            DataContext = ctx;
            _loadingViewModel = ctx;
            // The view registers itself with the collector so the navigation callbacks below can
            // be invoked on it.
            viewCollector.Add(this);
            // Computed once at construction as the parent of the common documents folder, so every
            // open or save dialog starts in this same folder and never in the one last picked.
            _latestDirectory = new System.IO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)).Parent.FullName;
        }

        public void NavigateFromCurrentRequested()
        {
            // Leaving the view stops its timer-driven updates.
            _loadingViewModel.UnsubscribeToGlobalTimer();
        }

        public void NavigateToCurrentRequested()
        {
            // Both arriving at the view and re-navigating to it resubscribe to the timer.
            _loadingViewModel.SubscribeToGlobalTimer();
        }

        public void NavigateToItSelfRequested()
        {
            _loadingViewModel.SubscribeToGlobalTimer();
        }

        /// <summary>
        /// To import the loading parameter file
        /// </summary>
        /// <param name="sender">From who fire this event</param>
        /// <param name="e">Routed Event Arguments</param>
        private async void LoadLoadingParameterFile_Click(object sender, RoutedEventArgs e)
        {
            // Only a Button sender proceeds; any other source is ignored.
            if (!(sender is Button))
                return;

            var dialog = new OpenFileDialogArguments
            {
                Width = 800,
                Filters = "PRM files (*.prm)|*.prm",
                CurrentDirectory = _latestDirectory
            };

            OpenFileDialogResult result = await OpenFileDialog.ShowDialogAsync(m_dialogHost, dialog);
            // A cancelled dialog returns before the view model is touched, so no import is
            // attempted.
            if (result.Canceled)
            {
                return;
            }
            // The view model receives the absolute path of the selected file.
            _loadingViewModel.ImportParameters(result.FileInfo.FullName);
        }

        /// <summary>
        /// To export the loading parameter file
        /// </summary>
        /// <param name="sender">From who fire this event</param>
        /// <param name="e">Routed Event Arguments</param>
        private async void SaveLoadingParameterFile_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
                return;

            var dialog = new SaveFileDialogArguments
            {
                Width = 800,
                Filters = "PRM files (*.prm)|*.prm",
                CurrentDirectory = _latestDirectory,
                CreateNewDirectoryEnabled = false,
                ForceFileExtensionOfFileFilter = true // ensure ist prm extension
            };

            SaveFileDialogResult result = await SaveFileDialog.ShowDialogAsync(m_dialogHost, dialog);
            if (result.Canceled)
            {
                return;
            }
            // The path passed here already carries the .prm extension, because the dialog forces
            // the filter's extension.
            _loadingViewModel.ExportParameters(result.FileInfo.FullName);
        }
    }
}
