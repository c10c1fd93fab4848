using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace GDrive.Explorer.Helpers
{
    /// <summary>
    /// Manager class to initialize notify icon and manage events
    /// </summary>
    public class NotifyIconManager
    {
        /// <summary>
        /// Creates the tray icon and its handlers;
        /// sets application window visibility on tray icon double click
        /// </summary>
        public NotifyIconManager(Window mainwindow)
        {
            try
            {
                //system tray notify icon
                NotifyIcon notifyIcon = new NotifyIcon();
                //get icon associated with this assembly
                notifyIcon.Icon = Icon.ExtractAssociatedIcon(this.GetType().Assembly.Location);
                //context menu
                notifyIcon.ContextMenu = new ContextMenu();
                //hint text
                notifyIcon.Text = "Doubleclick to Show/Hide Window";
                notifyIcon.Visible = true;
                //exit button
                notifyIcon.ContextMenu.MenuItems.Add(new MenuItem("Exit", (o, e) => Explorer.Application.App.InvokeShutDown()));
                //show hide window
                notifyIcon.DoubleClick += (s, args) =>
                {
                    if (!mainwindow.IsVisible)
                    {
                        mainwindow.Show();
                        mainwindow.Activate();
                    }
                    else mainwindow.Hide();
                };
            }
            catch
            {

            }
        }
    }
}
