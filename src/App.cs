/*
 * Opens the main window as a blocking dialog, shows any thrown exception's message, then shuts
 * down.
 */
using System;
using System.Windows;

namespace TVPlayer
{
    public partial class App : Application
    {
        MainWindow _main = null;
        void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                _main = new MainWindow();
                _main.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            // Runs after a normal close or a caught error, so the app exits either way.
            this.Shutdown();
        }
    }
}
