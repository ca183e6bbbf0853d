/*
 * Backup page. Two calendars choose the date range held in the view model, and a button asks for a
 * target zip path through a save dialog and then starts the backup. Each date change clears the
 * previous backup's path, result and progress, then closes the open dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Browsers;
using GalvoTro.WPF.Core.Navigation;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;

namespace SnapshotLogsTool.Views
{
    /// <summary>
    /// Interaction logic for BackupView.xaml
    /// </summary>
    internal partial class BackupView : INavigableView
    {
        private readonly BackupViewModel _backupViewModel;
        private readonly string _defaultFolder;

		public BackupView(BackupViewModel backupViewModel)
        {
            InitializeComponent();

			DataContext = backupViewModel;
			_backupViewModel = backupViewModel;
			
			// The calendars start from the view model's defaults, yesterday and today.
			Calendar.SelectedDate = _backupViewModel.FromDate;
			Calendar2.SelectedDate = _backupViewModel.ToDate;
			// The save dialog opens on the desktop by default.
			_defaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
		}

		public void NavigateToCurrentRequested()
        {

        }

        public void NavigateFromCurrentRequested()
        {

        }

        public void NavigateToItSelfRequested()
        {

        }

        private void SelectFilename_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button)) return;
            // The default name joins the ISN, both range dates as yyyyMMdd and the current time as
            // yyyyMMdd_HHmmss, for example Snapshot_UnknownSN_<from>_to_<to>_<now>.zip when no
            // serial number was found.
            string defaultName = $"Snapshot_{_backupViewModel.ISN}_{_backupViewModel.FromDate.ToString("yyyyMMdd")}_to_{_backupViewModel.ToDate.ToString("yyyyMMdd")}_{DateTime.Now.ToString("yyyyMMdd_HHmmss")}.zip";
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Zip files (*.zip)|*.zip",
                FileName = defaultName,
                InitialDirectory = _defaultFolder
            };

            var result = saveFileDialog.ShowDialog();
            // Cancelling or closing the dialog gives null or false, which leaves the view model
            // untouched.
            if (result != true) return;
			_backupViewModel.BackupFile = saveFileDialog.FileName;
            _backupViewModel.ExecuteBackup();
        }

        public void SelectedFromDateEventHandler(object sender, SelectionChangedEventArgs e) 
        {
	        // Precondition: the calendar has a selected date whenever its selection changes.
	        _backupViewModel.FromDate = Calendar.SelectedDate.Value;
	        _backupViewModel.ResetBackupProcess();
	        // A null parameter and null target close the currently open DialogHost dialog once a
	        // date is picked.
	        DialogHost.CloseDialogCommand.Execute(null, null);
        }
        public void SelectedToDateEventHandler(object sender, SelectionChangedEventArgs e) 
        {
	        _backupViewModel.ToDate = Calendar2.SelectedDate.Value;
            _backupViewModel.ResetBackupProcess();
            DialogHost.CloseDialogCommand.Execute(null, null);
            
        }
	}
}
