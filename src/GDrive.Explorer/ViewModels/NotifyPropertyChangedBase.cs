/*
 * Base for view models that raise PropertyChanged by name. The handler is copied to a local first,
 * so an unsubscribe between the check and the call cannot leave it null.
 */
using System.ComponentModel;

namespace GDrive.Explorer.ViewModels
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
