/*
 * Runs at startup: creates the main window, waits 15 seconds, then chooses a mode from the
 * command-line arguments. Two arguments run headlessly: "ForceSignParameters" as the second
 * argument loads the first file, adds the software version parameter and saves it back; any other
 * second argument names a file to merge into the first, and the result is saved over the first
 * file. One argument loads that file before the interactive window opens. The interactive path
 * shows the main window disabled, with the login dialog on top.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using ServiceSoftware.Views.Credentials;

namespace ParametersTool;

/// <summary>
/// App.xaml 的互動邏輯
/// </summary>
public partial class App
{
    private void Application_Startup(object sender, StartupEventArgs e)
    {
        var mainWindow = new MainWindow();
        
        // 等伺服任務啟動
        Thread.Sleep(15000);

        if (e.Args.Length == 2)
        {
            var parametersFile = e.Args[0];

            // Any second argument other than this exact string is treated as the path of a file to
            // merge.
            if (e.Args[1] == "ForceSignParameters")
            {
                Invoker.HandleToConsole(() =>
                {
                    try
                    {
                        mainWindow.LoadParametersFile(parametersFile);
                    }
                    catch (CommonException.ManagedException exception)
                    {
                        // Only the corrupted-parameters error is tolerated, because the file stays
                        // loaded and saving rewrites it; other errors are printed and rethrown by
                        // HandleToConsole.
                        if (exception.Code != CommonException.Data.ErrorCodes.LoadedCorruptedParameters)
                            throw;
                    }

                    // 增加軟體版本參數
                    mainWindow.AddSoftwareVersionParameter();
                    
                    mainWindow.SaveParametersFile(parametersFile);
                });

                // Returning here skips showing the window and the login dialog.
                mainWindow.Close();
                return;
            }
            else
            {
                if (File.Exists(parametersFile))
                {
                    try
                    {
                        mainWindow.LoadParametersFile(parametersFile);
                    }
                    catch (Exception exception)
                    {
                        // ignored unless a merge follows, since the save would overwrite the file;
                        // a corrupted-parameters error still leaves the file loaded
                        if (File.Exists(e.Args[1]) && (exception as CommonException.ManagedException)?.Code != CommonException.Data.ErrorCodes.LoadedCorruptedParameters)
                            throw;
                    }
                }

                var mergeParametersFile = e.Args[1];
                // If the merge file is missing, control falls through to the interactive window
                // with whatever loaded.
                if (File.Exists(mergeParametersFile))
                {
                    Invoker.HandleToConsole(() =>
                    {
                        mainWindow.MergeParametersFile(mergeParametersFile, true, true, true);
                    });
                    // The save runs only if the merge did not throw, since HandleToConsole
                    // rethrows out of the first call.
                    Invoker.HandleToConsole(() =>
                    {
                        mainWindow.SaveParametersFile(parametersFile);
                    });
                    mainWindow.Close();
                    return;
                }
            }
        }
        else if (e.Args.Length == 1)
        {
            var parametersFile = e.Args[0];

            if (File.Exists(parametersFile))
            {
                // Load errors appear in a message box and startup still continues to the login.
                Invoker.HandleToMessageBox(() => { mainWindow.LoadParametersFile(parametersFile); });
            }
        }

        // Disabled until the login succeeds: UserLoginPopUp enables the main window again.
        mainWindow.IsEnabled = false;
        mainWindow.Show();
        _ = new UserLoginPopUp().ShowDialog();
    }
}
