/*
 * Checks when the application is constructed whether its install looks intact; if the check fails
 * or throws, it shows an error dialog and shuts the application down.
 */
using System;
using System.Windows;
using InteractiveGameClientWPF.Utility;

namespace InteractiveGameClientWPF
{



    public partial class App : Application
    {

        public App()
        {
            bool isCorruptedInstall;
            string errorMessage = "";
            try
            {
                // Sets the working directory to the executable's folder first, so relative paths
                // resolve there rather than against the launch location.
                System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                isCorruptedInstall = !EnvironmentAnalyzer.IsAppCorrectlyUnziped();
                errorMessage = "Failed to start the Chaos Tricks app. This may be due to missing, corrupted, or blocked files. Ensure the the app is placed into an empty folder (where the path is not part of Desktop or any system path). If the issue persists, download the latest app version from the website and extract it into an empty folder.";
            }
            catch (Exception e)
            {
                // Any exception here counts as a corrupted install, and the exception text goes
                // into the message.
                isCorruptedInstall = true;
                errorMessage = $"Failed to start the Chaos Tricks app. Unexpected error: {e}";
            }

            if (isCorruptedInstall)
            {
                MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Runs only after the user closes the dialog, because the message box blocks until
                // then.
                Shutdown();
            }
        }
    }
}
