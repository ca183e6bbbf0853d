/*
 * Lets the user import or export a thermocycler's .prm parameter file, picking the path in an
 * in-app Material Design file dialog shown in "RootDialogHost". Each handler takes the
 * thermocycler id from the clicked button's Tag and passes the chosen full path and that id to the
 * ThermocyclersManufacturingViewModel in DataContext. Both dialogs start in one folder, computed
 * once in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignExtensions.Controls;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace ServiceSoftware.UserControls
{
    /// <summary>
    /// Interaction logic for ThermocyclersManufacturing.xaml
    /// </summary>
    public partial class ThermocyclersManufacturing : UserControl
    {
        private readonly string _latestDirectory;

        public ThermocyclersManufacturing()
        {
            InitializeComponent();
            // The parent of the shared documents folder is fixed here; a folder the user picks is
            // not carried over to later dialogs.
            _latestDirectory =
                new System.IO.DirectoryInfo(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)).Parent.FullName;
        }

        private async void ImportThermocyclerParameterFile_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) return;
            
            // The Tag holds the thermocycler id, such as "TC1"; a missing or empty Tag ends the
            // click with no message.
            var tcId = button.Tag?.ToString();
            if (string.IsNullOrEmpty(tcId)) return;
            
            var dialog = new OpenFileDialogArguments
            {
                Width = 800,
                Filters = "PRM files (*.prm)|*.prm",
                CurrentDirectory = _latestDirectory
            };

            var result = await OpenFileDialog.ShowDialogAsync("RootDialogHost", dialog);
            if (result.Canceled)
                return;

            // The view model is reached only after the user confirms a file.
            var vm = (ThermocyclersManufacturingViewModel)DataContext;
            vm.ImportParameters(result.FileInfo.FullName, tcId);
        }

        private async void ExportThermocyclerFile_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) return;
            
            var tcId = button.Tag?.ToString();
            
            // Unlike import, an empty Tag is let through here and gets the generic file name.
            if (tcId == null) return;

            var vm = (ThermocyclersManufacturingViewModel)DataContext;

            // With tcId "TC1" and SN_TC1 "123", this yields "SN123 Thermocycler_offsets.prm" after
            // the extension is added.
            var proposedName = tcId switch
            {
                "TC1" => "SN" + vm.SN_TC1 + " Thermocycler_offsets",
                "TC2" => "SN" + vm.SN_TC2 + " Thermocycler_offsets",
                _ => "Thermocycler offset"
            };

            if (!string.IsNullOrWhiteSpace(proposedName))
                proposedName += ".prm";

            var dialog = new SaveFileDialogArguments
            {
                Width = 800,
                Filters = "PRM files (*.prm)|*.prm",
                CurrentDirectory = _latestDirectory,
                CreateNewDirectoryEnabled = false,
                ForceFileExtensionOfFileFilter = true,
                Filename = proposedName
            };

            var result = await SaveFileDialog.ShowDialogAsync("RootDialogHost", dialog);
            if (result.Canceled)
                return;

            vm.ExportParameters(result.FileInfo.FullName, tcId);
        }
    }
}
