/*
 * Collects diagnostic files for a date range into a zip archive on a background task.
 * ExecuteBackup starts InternalBackup. InternalBackup gathers files within the range from eight
 * folders and every file from four others, copies each to the temp folder and zips it, and adds
 * Windows event logs exported for the same range. It then copies the archive to the chosen path.
 * ResetBackupProcess clears progress and result when the dates change, and OpenBackupFolderCommand
 * opens the archive's folder once a path is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Controls;
using CommonData.Managers.EnvironmentHelpers;
using GalvoTro.CoreComponents.Extensions;
using GalvoTro.WPF.Core.Browsers;
using GalvoTro.WPF.Core.Commands;
using GalvoTro.WPF.Core.UiWorkerThread;
using Microsoft.Win32;

namespace SnapshotLogsTool.Views
{
    internal class BackupViewModel:GalvoTro.WPF.Core.NotifierBase
    {
        private string _backupFile = string.Empty;
     
        /// <summary>
        /// The default range runs from yesterday through today, both at midnight.
        /// </summary>
        private DateTime _fromDate = DateTime.Today.AddDays(-1);
		private DateTime _toDate = DateTime.Today;
		public BackupViewModel()
        {
            OpenBackupFolderCommand = new DelegateCommandLight(OpenBackupFolder, CanExecuteOpenBackupFolder);
            RetrieveSerialnumber();
        }

        
        public string BackupFile
        {
            get => _backupFile;

            set
            {
                if (_backupFile == value) return;
                _backupFile = value;
                Notify();
            }
        }

        public DateTime FromDate
        {
            get => _fromDate;
            set
            {
				_fromDate = value;
				Notify();
            }
        }
        
        public DateTime ToDate
        {
            get => _toDate;
            set
            {
				_toDate = value;
				Notify();
            }
        }

		public string BackupResult
        {
            get => _backupResult;
            set
            {
                _backupResult = value;
                Notify();
            }
        }

        /// <summary>
        /// Set from the registry in the constructor and used in the default archive name.
        /// </summary>
        public string ISN { get; set; }

        public float BackupProgression
        {
            get => _backupProgression;

            set 
            { 
                _backupProgression = value;
                Notify();
            }
        }
        public IDelegateCommandLight OpenBackupFolderCommand { get; }

        /// <summary>
        /// Reads the SerialNumber value from a key under HKLM\SOFTWARE. A missing key or an empty
        /// value yields the literal UnknownSN.
        /// </summary>
        private void RetrieveSerialnumber()
        {
            var sn = string.Empty;
            var key = RegistryManager.OpenKey(RegistryHive.LocalMachine, "SOFTWARE", "PriviNor", "QX700 Instrument Controller");
            if (key != null)
            {
                sn = RegistryManager.GetValue(key, "SerialNumber");
            }
            ISN = string.IsNullOrEmpty(sn) ? "UnknownSN" : sn;
        }

        public void ExecuteBackup()
        {
			// With no path nothing runs. The work goes to the thread pool, so the UI stays
			// responsive while files are copied and compressed.
			if (string.IsNullOrEmpty(BackupFile)) return;
            Task.Run(() => InternalBackup(new FileInfo(BackupFile)));
        }

		private string _backupResult;
		private float _backupProgression;
		private string? _imagesFolder;
		private int _imagesCount;
		private long _imagesSize;


		public void ResetBackupProcess()
        {
            // Clearing _backupFile makes CanExecuteOpenBackupFolder false. RaiseCanExecuteChanged
            // lets bound controls pick that up.
            _backupFile = string.Empty;
            BackupResult = string.Empty;
            BackupProgression = 0;
            OpenBackupFolderCommand.RaiseCanExecuteChanged();
        }

		private void OpenBackupFolder()
        {
	        // Opens, in Explorer, the directory that holds the archive path.
	        var fileInfo = new FileInfo(_backupFile);
	        if (fileInfo == null) return;
	        var directory = fileInfo.Directory;
	        if (directory == null) return;
	        BrowserDialogManager.OpenFolderInExplorer(directory);
        }

        private bool CanExecuteOpenBackupFolder()
        {
            return !string.IsNullOrEmpty(_backupFile);
        }

        private void InternalBackup(FileInfo fileInfo)
        {
			BackupResult = string.Empty;
            UiThreadDispatcher.DispatchAsync(() => BackupProgression = 0);

            try
            {
                // Any earlier archive at the target is removed first, and a missing file is not an
                // error. A failure, such as a locked file, stops the backup and reports the stack
                // trace as the result.
                File.Delete(fileInfo.FullName);

			} 
            catch(Exception ex)
            {
                BackupResult = "Unable to delete " + fileInfo.FullName + "!, " + ex.StackTrace;
                return;
			}

            List<FileInfo> files = new List<FileInfo>();

			// Dated folders keep only the files whose creation or last-write day lies in the
			// range. Null or missing folders are skipped.
			void AddDir(DirectoryInfo? dir)
            {
                if (dir != null && dir.Exists)
                {
                    files.AddRange(dir.EnumerateFiles().Where(x => IsInTheTimeframe(x, FromDate,ToDate)));
                }
            }
			
			// These folders are taken whole, whatever the file dates.
			void AddAllDir(DirectoryInfo? dir)
			{
				if (dir != null && dir.Exists)
				{
					files.AddRange(dir.GetFiles());
				}
			}

			AddDir(EnvironmentManager.QX700InstrumentControllerLogsFolder);
            AddDir(EnvironmentManager.QX700InstrumentControllerThermocyclingLogsFolder);
            AddDir(EnvironmentManager.QX700InstrumentControllerCurvesFolder);
			AddDir(EnvironmentManager.QX700SystemControlServerLogsFolder);
			AddDir(EnvironmentManager.QX700SystemControlLogsFolder);
			AddDir(EnvironmentManager.QX700AnalysisPremiumLogsFolder);
			AddDir(EnvironmentManager.QX700SystemControlPremiumLogsFolder);
			AddDir(EnvironmentManager.QX700SystemControlServerPremiumLogsFolder);
			AddAllDir(EnvironmentManager.QX700InstrumentControllerParameterFolder);
			AddAllDir(EnvironmentManager.QX700InstrumentControllerRoboticFolder);
			AddAllDir(EnvironmentManager.QX700InstrumentControllerSupervisionFolder);
			AddAllDir(EnvironmentManager.QX700InstrumentControllerImagesFlatFieldFolder);
			try
			{
				// The archive is built in the temp folder under the target's file name and is
				// copied to the chosen path only at the end.
				string tempFilePath = Path.Combine(Path.GetTempPath(), fileInfo.Name);

				using (var archive = ZipFile.Open(tempFilePath, ZipArchiveMode.Create))
				{
					foreach (FileInfo file in files)
					{
						// Each source is copied into the temp folder, overwriting any earlier copy
						// with that name. The entry is made from that copy under the bare file
						// name.
						string d = Path.Combine(Path.GetTempPath(), file.Name);
						File.Copy(file.FullName, d, true);

						ZipFileExtensions.CreateEntryFromFile(archive, d, file.Name, CompressionLevel.Optimal);

						// Copying fills the first half of the bar: each file adds 50/count. For
						// example, 4 files add 12.5 each, reaching 50.
						UiThreadDispatcher.DispatchAsync(() => BackupProgression += 50f / files.Count);
					}

					// After the files, progress jumps to 75 while the event logs are exported.
					UiThreadDispatcher.DispatchAsync(() => BackupProgression = 75);

					foreach (var logName in new[]
							 {
								 "Application",
								 "Security",
								 "System",
								 "Setup",
							 })
					{
						// One .evtx file per log, named from the machine name, today's date and
						// the log name.
						var filePath = Path.Combine(Path.GetTempPath(), $"{Environment.MachineName}_{DateTime.Now:yyyy_MM_dd}_{logName}.evtx");
						var outputFile = new FileInfo(filePath);
						// A failed export is swallowed; if no file then exists at this path, that
						// log is left out of the archive.
						ExportEventLogs(logName, outputFile.FullName, FromDate, ToDate);
						if (File.Exists(outputFile.FullName))
							ZipFileExtensions.CreateEntryFromFile(archive, outputFile.FullName, outputFile.Name, CompressionLevel.Optimal);
						// Added to the list so the finally block deletes the temp export.
						files.Add(outputFile);
					}
				}

				// Added so the cleanup loop removes the temp archive, which shares the target's
				// file name.
				files.Add(fileInfo);

				// The target was deleted earlier, so this copy creates it; no overwrite flag is
				// passed.
				File.Copy(tempFilePath, fileInfo.FullName);

				OpenBackupFolderCommand.RaiseCanExecuteChanged();

				BackupResult = $"{fileInfo} succesfully created.";
			}
			catch (Exception ex)
			{
				BackupResult = $"Unable to compress all files in {fileInfo}!, {ex.StackTrace}";
			}
			finally
			{
				// Progress shows 100, then resets to 0 after temp cleanup, whether or not the
				// backup succeeded.
				UiThreadDispatcher.DispatchAsync(() => BackupProgression = 100);

				foreach (var file in files)
				{
					// Cleanup deletes by file name inside the temp folder, which matches the
					// copies made above, so the source files stay untouched.
					new FileInfo(Path.Combine(Path.GetTempPath(), file.Name)).DeleteIfExist();
				}
				
				UiThreadDispatcher.DispatchAsync(() => BackupProgression = 0);
			}
		}

		public static void ExportEventLogs(string logName, string fileName, DateTime from, DateTime to)
		{
			EventLogSession session = new EventLogSession();
			try
			{
				// XPath filter on event time, in UTC ISO 8601. The end is ToDate plus one day so
				// the whole last day is kept; with ToDate at today's midnight, events up to
				// tomorrow's midnight are included.
				string query = $"*[System[TimeCreated[@SystemTime>='{from.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)}' and @SystemTime<='{to.AddDays(1).ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)}']]]";

				// The final true lets the export go on despite query errors.
				session.ExportLog(logName, PathType.LogName, query, fileName, true);
			}
			catch
			{
				return;
			}
			finally { session.Dispose(); }
        }
        
        /// <summary>
        /// Inclusive at both ends by calendar day. A file counts if either its creation day or its
        /// last-write day is in range, so a file created before FromDate but written today still
        /// qualifies.
        /// </summary>
        static bool IsInTheTimeframe(FileInfo file, DateTime fromDate, DateTime toDate)
        {
			if (file.CreationTime.Date >= fromDate && file.CreationTime.Date <= toDate) return true;
			if (file.LastWriteTime.Date >= fromDate && file.LastWriteTime.Date <= toDate) return true;
			return false;
        }
    }
}
