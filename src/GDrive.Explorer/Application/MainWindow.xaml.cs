/*
 * Code-behind for the main window; InitializeComponent loads its markup.
 */
using System.Windows;

namespace GDrive.Explorer.Application
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
