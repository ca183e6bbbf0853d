/*
 * Code-behind for the pressure manufacturing view. It lets the user pick a .prm parameter file
 * through Material Design dialogs shown in the host named RootDialogHost. It then hands the chosen
 * path to the view model held in DataContext, for import or export. Both dialogs start in the same
 * folder, which is worked out once in the constructor. A canceled dialog leaves the view model
 * untouched.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignExtensions.Controls;

namespace ServiceSoftware.UserControls;

public partial class PressureManufacturing
{
    private readonly string _latestDirectory;

    public PressureManufacturing()
    {
        InitializeComponent();
        // The parent of the shared documents folder is the starting folder for both the open and
        // the save dialogs.
        _latestDirectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments))
            .Parent!.FullName;
    }

    private async void LoadPressureParameterFile_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button)
            return;

        var dialog = new OpenFileDialogArguments
        {
            Width = 800,
            Filters = "PRM files (*.prm)|*.prm",
            CurrentDirectory = _latestDirectory
        };

        var result = await OpenFileDialog.ShowDialogAsync("RootDialogHost", dialog);
        if (result.Canceled)
            return;

        ((PressureManufacturingViewModel)DataContext).ImportParameters(result.FileInfo.FullName);
    }

    private async void SavePressureParameterFile_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button)
            return;

        var vm = (PressureManufacturingViewModel)DataContext;
        var sn = vm.SN;
        // Default file name: an empty serial gives PressureModule.prm, and serial 123 gives
        // SN123.prm.
        if (sn == string.Empty)
        {
            sn = "PressureModule";
        }
        else
        {
            sn = "SN" + sn;
        }
        if (!string.IsNullOrWhiteSpace(sn))
        {
            sn += ".prm";
        }
        var dialog = new SaveFileDialogArguments
        {
            Width = 800,
            Filters = "PRM files (*.prm)|*.prm",
            CurrentDirectory = _latestDirectory,
            CreateNewDirectoryEnabled = false,
            ForceFileExtensionOfFileFilter = true,
            Filename = sn
        };

        var result = await SaveFileDialog.ShowDialogAsync("RootDialogHost", dialog);
        if (result.Canceled)
            return;
        vm.ExportParameters(result.FileInfo.FullName);
    }
}
