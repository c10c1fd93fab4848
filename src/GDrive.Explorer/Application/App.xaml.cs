/*
 * Starts the WPF app by creating and showing the main window and then handing it to a
 * NotifyIconManager. Also offers a static way to shut the app down from any thread through the UI
 * dispatcher.
 */
using System.Windows;
using GDrive.Explorer.Helpers;

namespace GDrive.Explorer.Application
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            this.MainWindow = new MainWindow();
            this.MainWindow.Show();
            new NotifyIconManager(this.MainWindow);
        }

        /// <summary>
        /// Shuts the application down from any thread
        /// </summary>
        public static void InvokeShutDown()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
        }
    }
}
