/*
 * WPF code-behind for the thermocycler view, which turns button clicks into file selections on a
 * ThermoViewModel and enables or disables buttons per thermocycler. Each clicked button's Name or
 * Tag picks which view model property or thermocycler is affected, so the handlers depend on the
 * names set in the XAML. File choices go through asynchronous Material Design dialogs shown in
 * m_dialogHost, and only a confirmed dialog changes view model state. Navigation callbacks start
 * and stop the view model's global timer subscription, and the view model raises OnUpdateButtons
 * so the view can refresh which buttons are enabled.
 */
using CommonData.Managers.EnvironmentHelpers;
using GalvoTro.WPF.Core.Navigation;
using MaterialDesignExtensions.Controls;
using ServiceSoftware.Interfaces;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ServiceSoftware.Views.Thermocycler
{
    /// <summary>
    ///     Interaction logic for ThermoView.xaml
    /// </summary>
    internal partial class ThermoView : INavigableView
    {
        /// <summary>
        /// View model
        /// </summary>
        private readonly ThermoViewModel _thermoViewModel;

        /// <summary>
        /// Folder where the last XML file was picked, so the next XML dialog opens there; it is
        /// empty until the first load and is not used by the PRM dialogs.
        /// </summary>
        private string _latestDirectory;

        /// <summary>
        /// Parent of the shared CommonDocuments folder, computed once per view instance and used as
        /// the starting folder for both offset import and export dialogs.
        /// </summary>
        private readonly string _importExportOffsetsDirectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)).Parent.FullName;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public ThermoView(ThermoViewModel ctx, IViewCollector viewCollector)
        {
            InitializeComponent();
            // The same instance is kept in _thermoViewModel so handlers can call it without
            // casting DataContext.
            DataContext = ctx;

            _thermoViewModel = ctx;
            viewCollector.Add(this);
            // Lets the view model request a button-state refresh, for example after SelectedIndex
            // or DisabledThermo changes.
            ctx.OnUpdateButtons += UpdateButtonsAvailable;
        }

        /// <summary>
        ///     Unsubscribe to timer when we leave the view
        /// </summary>
        public void NavigateFromCurrentRequested()
        {
            // Pairs with the subscribe calls in the two NavigateTo methods, so the timer only
            // reaches the view model while this view is shown.
            _thermoViewModel.UnsubscribeToGlobalTimer();
        }

        /// <summary>
        /// Entering from another view subscribes, notifies the view model, then refreshes the
        /// buttons.
        /// </summary>
        public void NavigateToCurrentRequested()
        {
            _thermoViewModel.SubscribeToGlobalTimer();
            _thermoViewModel.ViewIsDisplayed();
            UpdateButtonsAvailable();
        }

        /// <summary>
        /// Re-navigating to the view that is already shown does the same subscription and
        /// notification but does not refresh button states.
        /// </summary>
        public void NavigateToItSelfRequested()
        {
            _thermoViewModel.SubscribeToGlobalTimer();
            _thermoViewModel.ViewIsDisplayed();
        }

        /// <summary>
        /// Shared by all ten load buttons; async void because it is a WPF event handler that awaits
        /// the dialog.
        /// </summary>
        private async void LoadXMLFile_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button)
                return;

            // On first use the dialog starts in the instrument controller XML folder from
            // EnvironmentManager.
            if (string.IsNullOrEmpty(_latestDirectory))
                _latestDirectory = EnvironmentManager.QX700InstrumentControllerXmlFolder.FullName;

            var args = new OpenFileDialogArguments()
            {
                Width = 800,
                Filters = "XML files (*.xml)|*.xml",
                CurrentDirectory = _latestDirectory
            };

            var dialog = await OpenFileDialog.ShowDialogAsync(m_dialogHost, args);
            // A cancelled dialog leaves both the remembered folder and the view model unchanged.
            if (dialog.Canceled)
            {
                return;
            }
            // Updated before the name match, so a button whose name matches none of the branches
            // still changes the starting folder without assigning any file.
            _latestDirectory = dialog.FileInfo.Directory.ToString();
            // The suffix digits are thermocycler then heater, e.g. "LoadThermocycle23" sets
            // XMLFileThermocycle2HP3.
            if (button.Name == "LoadPartition1")
                _thermoViewModel.XMLFilePartition1 = dialog.FileInfo;
            else if (button.Name == "LoadThermocycle11")
                _thermoViewModel.XMLFileThermocycle1HP1 = dialog.FileInfo;
            else if (button.Name == "LoadThermocycle12")
                _thermoViewModel.XMLFileThermocycle1HP2 = dialog.FileInfo;
            else if (button.Name == "LoadThermocycle13")
                _thermoViewModel.XMLFileThermocycle1HP3 = dialog.FileInfo;
            else if (button.Name == "LoadRelease1")
                _thermoViewModel.XMLFileRelease1 = dialog.FileInfo;
            else if (button.Name == "LoadPartition2")
                _thermoViewModel.XMLFilePartition2 = dialog.FileInfo;
            else if (button.Name == "LoadThermocycle21")
                _thermoViewModel.XMLFileThermocycle2HP1 = dialog.FileInfo;
            else if (button.Name == "LoadThermocycle22")
                _thermoViewModel.XMLFileThermocycle2HP2 = dialog.FileInfo;
            else if (button.Name == "LoadThermocycle23")
                _thermoViewModel.XMLFileThermocycle2HP3 = dialog.FileInfo;
            else if (button.Name == "LoadRelease2")
                _thermoViewModel.XMLFileRelease2 = dialog.FileInfo;
        }

        /// <summary>
        /// Mirrors LoadXMLFile_Click by button name, but assigns a FileInfo built from the fixed
        /// path "/ " instead of null to the matching property.
        /// </summary>
        private void ClearXMLFile_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button)
                return;

            if (button.Name == "ClearPartition1")
                _thermoViewModel.XMLFilePartition1 = new FileInfo("/ ");
            else if (button.Name == "ClearThermocycle11")
                _thermoViewModel.XMLFileThermocycle1HP1 = new FileInfo("/ ");
            else if (button.Name == "ClearThermocycle12")
                _thermoViewModel.XMLFileThermocycle1HP2 = new FileInfo("/ ");
            else if (button.Name == "ClearThermocycle13")
                _thermoViewModel.XMLFileThermocycle1HP3 = new FileInfo("/ ");
            else if (button.Name == "ClearRelease1")
                _thermoViewModel.XMLFileRelease1 = new FileInfo("/ ");
            else if (button.Name == "ClearPartition2")
                _thermoViewModel.XMLFilePartition2 = new FileInfo("/ ");
            else if (button.Name == "ClearThermocycle21")
                _thermoViewModel.XMLFileThermocycle2HP1 = new FileInfo("/ ");
            else if (button.Name == "ClearThermocycle22")
                _thermoViewModel.XMLFileThermocycle2HP2 = new FileInfo("/ ");
            else if (button.Name == "ClearThermocycle23")
                _thermoViewModel.XMLFileThermocycle2HP3 = new FileInfo("/ ");
            else if (button.Name == "ClearRelease2")
                _thermoViewModel.XMLFileRelease2 = new FileInfo("/ ");
        }

        /// <summary>
        /// Enables the load and clear buttons of the selected thermocycler unless it is disabled
        /// </summary>
        private void UpdateButtonsAvailable()
        {

            // Only the ten buttons for the selected index are touched. For example, with
            // SelectedIndex 1 and DisabledThermo TC2, all TC2 load and clear buttons are disabled,
            // while the TC1 buttons keep whatever state they last had. Any index other than 0 or 1
            // changes nothing.
            if (_thermoViewModel.SelectedIndex == 0)
            {
                bool isThermo0Enabled = _thermoViewModel.DisabledThermo != CommonDataEnumTypes.ThermoID.TC1;

                LoadPartition1.IsEnabled = isThermo0Enabled;
                LoadThermocycle11.IsEnabled = isThermo0Enabled;
                LoadThermocycle12.IsEnabled = isThermo0Enabled;
                LoadThermocycle13.IsEnabled = isThermo0Enabled;
                LoadRelease1.IsEnabled = isThermo0Enabled;

                ClearPartition1.IsEnabled = isThermo0Enabled;
                ClearThermocycle11.IsEnabled = isThermo0Enabled;
                ClearThermocycle12.IsEnabled = isThermo0Enabled;
                ClearThermocycle13.IsEnabled = isThermo0Enabled;
                ClearRelease1.IsEnabled = isThermo0Enabled;
            }

            if (_thermoViewModel.SelectedIndex == 1)
            {
                bool isThermo1Enabled = _thermoViewModel.DisabledThermo != CommonDataEnumTypes.ThermoID.TC2;

                LoadPartition2.IsEnabled = isThermo1Enabled;
                LoadThermocycle21.IsEnabled = isThermo1Enabled;
                LoadThermocycle22.IsEnabled = isThermo1Enabled;
                LoadThermocycle23.IsEnabled = isThermo1Enabled;
                LoadRelease2.IsEnabled = isThermo1Enabled;

                ClearPartition2.IsEnabled = isThermo1Enabled;
                ClearThermocycle21.IsEnabled = isThermo1Enabled;
                ClearThermocycle22.IsEnabled = isThermo1Enabled;
                ClearThermocycle23.IsEnabled = isThermo1Enabled;
                ClearRelease2.IsEnabled = isThermo1Enabled;
            }
        }

        /// <summary>
        ///     Import PRM File
        /// </summary>
        private async void ImportOffsetsTemperatureFile_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button obj)
                return;

            // Any Tag whose text contains "TC1" selects TC1 and every other Tag selects TC2, so
            // each import and export button needs a Tag.
            var tc = obj.Tag.ToString().Contains("TC1") ? CommonDataEnumTypes.ThermoID.TC1 : CommonDataEnumTypes.ThermoID.TC2;

            var args = new OpenFileDialogArguments()
            {
                Width = 800,
                Filters = "PRM files (*.prm)|*.prm",
                CurrentDirectory = _importExportOffsetsDirectory
            };

            var dialog = await OpenFileDialog.ShowDialogAsync(m_dialogHost, args);
            if (dialog.Canceled)
                return;

            // Only the chosen path is passed on; reading the file and applying the offsets are
            // left to the view model.
            _thermoViewModel.ImportOffsetsTemperature(tc, dialog.FileInfo.FullName);
        }

        private async void ExportOffsetsTemperatureFile_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button obj)
                return;

            // Uses the same Tag rule as import, so one tag value works for both button types.
            var tc = obj.Tag.ToString().Contains("TC1") ? CommonDataEnumTypes.ThermoID.TC1 : CommonDataEnumTypes.ThermoID.TC2;

            // The dialog cannot create folders, and the .prm filter extension is forced onto the
            // chosen file name.
            var args = new SaveFileDialogArguments()
            {
                Width = 800,
                Filters = "PRM files (*.prm)|*.prm",
                CurrentDirectory = _importExportOffsetsDirectory,
                CreateNewDirectoryEnabled = false,
                ForceFileExtensionOfFileFilter = true
            };

            var dialog = await SaveFileDialog.ShowDialogAsync(m_dialogHost, args);

            if (dialog.Canceled)
                return;

            // The view model writes the offsets for the chosen thermocycler to the selected path.
            _thermoViewModel.ExportOffsetsTemperature(tc, dialog.FileInfo.FullName);
        }

    }
}
