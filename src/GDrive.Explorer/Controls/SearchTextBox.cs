/*
 * Text box exposing a command that empties its own text when invoked.
 */
using System.Windows.Controls;
using System.Windows.Input;
using GDrive.Explorer.Command;

namespace GDrive.Explorer.Controls
{
    public class SearchTextBox : TextBox
    {
        public ICommand ClearTextCommand { get; private set; }

        public SearchTextBox()
        {
            // The command ignores its parameter and is always executable, even for null.
            this.ClearTextCommand = new GenericCommandBase<string>((o) => true, (o) => 
                {
                    base.Text = string.Empty; 
                });
        }
        
    }
}
