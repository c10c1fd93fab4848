/*
 * Loads account information from the storage server for the About view and exposes it as display
 * strings. A background task fetches it once at construction, except in the designer. The About
 * setter then raises change notifications for each derived property. Until the data arrives, those
 * properties show empty text or "0 % Used". Their setters store nothing and only re-raise the
 * notification. A failure while loading shows the exception and shuts the application down.
 */
using System;
using System.ComponentModel;
using GDrive.Framework;
using System.Threading.Tasks;
using System.Windows;

namespace GDrive.Explorer.ViewModels
{
    public class AboutViewModel : NotifyPropertyChangedBase
    {
        private GDriveAbout about;

        public AboutViewModel()
        {
            // The designer creates this view model too, and this check keeps it from calling the
            // server.
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                this.GetAbout();
        }

        public GDriveAbout About
        {
            get { return this.about; }
            set
            {
                this.about = value;
                // The other properties are computed from about, so bindings learn of the change
                // only through these extra notifications.
                this.OnPropertyChanged("About");
                this.OnPropertyChanged("ImageUrl");
                this.OnPropertyChanged("UserName");
                this.OnPropertyChanged("QuotaAvailable");
                this.OnPropertyChanged("QuotaString");
            }
        }

        public string ImageUrl
        {
            get { return (this.about == null) ? "" : this.about.PictureUrl; }
            set
            {
                this.OnPropertyChanged("ImageUrl");
            }
        }

        public string UserName
        {
            // The display name is preferred, and the plain user name is used when it is null.
            get { return (this.about == null) ? "" : this.about.UserDisplayName ?? this.about.UserName; }
            set
            {
                this.OnPropertyChanged("UserName");
            }
        }

        public string QuotaAvailable
        {
            // The float division avoids integer truncation to zero. For 512 bytes used of 2048 the
            // result is 25 * 1 = "25 % Used", and 2.9 % truncates to "2 % Used".
            get { return (((this.about != null) ? (int)((float)this.about.BytesUsed / this.about.BytesTotal * 100) : 0) + " % Used"); }
            set
            {
                this.OnPropertyChanged("QuotaAvailable");
            }
        }

        public string QuotaString
        {
            get
            {
                return (this.about == null) ? "" : string.Format("{0} used of {1}", this.about.BytesUsed, this.about.BytesTotal);
            }
            set
            {
                this.OnPropertyChanged("QuotaString");
            }
        
        }

        private void GetAbout()
        {
               
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The About setter, and so every PropertyChanged it raises, runs on the task's
                    // thread.
                    this.About = StorageServer.Current.GetInfo();
                }
                catch (Exception ecp)
                {
                    MessageBox.Show("Exception Caught: " + ecp.ToString());
                    MessageBox.Show("Authentication failed. Application will shutdown");
                    GDrive.Explorer.Application.App.InvokeShutDown();
                }
            });
        }
    }
}
