/*
 * Code-behind for the optical view. It sets the view model as DataContext and registers the view
 * with the view collector. On navigation it subscribes or unsubscribes the view model from the
 * global timer. When leaving while the main service is active, it also stops the video stream and
 * disconnects the power meter. Two button handlers open .prm file dialogs hosted in m_dialogHost,
 * starting in a folder computed once. The chosen path goes to ImportParameters or
 * ExportParameters.
 */
using GalvoTro.WPF.Core.Navigation;
using MaterialDesignExtensions.Controls;

using ServiceSoftware.Interfaces;

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;


namespace ServiceSoftware.Views.Optical
{
    internal partial class OpticalView : UserControl, INavigableView
    {
        private readonly string _latestDirectory;
        private readonly OpticalViewModel _opticalViewModel;
        public OpticalView(OpticalViewModel ctx, IViewCollector viewCollector)
        {
            InitializeComponent();

            DataContext = ctx;
            _opticalViewModel = ctx;

            viewCollector.Add(this);

            var dir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            // The dialogs start in the folder that contains the shared Documents folder. It is
            // read once here and reused by both dialogs.
            _latestDirectory = dir.Parent.FullName;
        }

        public void NavigateFromCurrentRequested()
        {
            // Unsubscribing happens on every departure, before the video and power meter steps
            // that depend on the service state.
            _opticalViewModel.UnsubscribeToGlobalTimer();

            if (_opticalViewModel.IsMainServiceActived)
            {
                _opticalViewModel.StopStreamVideo();
                // Execute is called directly, so the disconnect runs as part of leaving the view.
                _opticalViewModel.PowerMeterViewModel.DisconnectPowerMeterCommand.Execute();
            }
        }

        public void NavigateToCurrentRequested()
        {
            _opticalViewModel.SubscribeToGlobalTimer();
        }

        public void NavigateToItSelfRequested()
        {
            // Navigating to the already-shown view subscribes again and also tells the view model
            // that the view is displayed.
            _opticalViewModel.SubscribeToGlobalTimer();
            _opticalViewModel.ViewIsDisplayed();
        }
        private async void LoadOpticalParameterFile_Click(object sender, RoutedEventArgs e)
        {
            // Only Button senders proceed; any other sender leaves without opening a dialog.
            if (sender is not Button)
            {
                return;
            }

            var result = await OpenFileDialog.ShowDialogAsync(m_dialogHost, new OpenFileDialogArguments
            {
                Width = 800,
                Filters = "PRM files (*.prm)|*.prm",
                CurrentDirectory = _latestDirectory
            });

            // A cancelled dialog returns before anything is imported.
            if (result.Canceled)
            {
                return;
            }

            _opticalViewModel.ImportParameters(result.FileInfo.FullName);
        }

        private async void SaveOpticalParameterFile_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button)
            {
                return;
            }

            // ForceFileExtensionOfFileFilter makes the saved name carry the .prm extension, and
            // folder creation is disabled in the dialog.
            var result = await SaveFileDialog.ShowDialogAsync(m_dialogHost, new SaveFileDialogArguments
            {
                Width = 800,
                Filters = "PRM files (*.prm)|*.prm",
                CurrentDirectory = _latestDirectory,
                CreateNewDirectoryEnabled = false,
                ForceFileExtensionOfFileFilter = true
            });

            if (result.Canceled)
            {
                return;
            }

            // The export runs only after a confirmed path, using the full path of the chosen file.
            _opticalViewModel.ExportParameters(result.FileInfo.FullName);
        }
    }
}
