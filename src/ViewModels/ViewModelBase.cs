/*
 * Provides base view-model support for Xamarin.Forms pages: property-change notification, alert
 * dialogs shown on the application's current main page, and two float progress values set from
 * integer percentages. Each property setter raises PropertyChanged only when the new value differs
 * from the stored one, so bound views refresh once per real change.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanvaTix.ViewModels
{
    public abstract class ViewModelBaseNotify : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name, so a bare OnPropertyChanged()
        /// inside the Progress setter reports "Progress".
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName
            = null)
                => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    public abstract class ViewModelBase : ViewModelBaseNotify
    {
        /// <summary>
        /// One minute: 0 hours, 1 minute, 0 seconds.
        /// </summary>
        protected TimeSpan progressTimeLimit = new TimeSpan(0, 1, 0);
        protected DateTime progressStartTime = DateTime.Now;
        protected int progressTarget = 100;
        protected int progressInterval = 300;

        /// <summary>
        /// Being async void, this cannot be awaited, so callers continue before the user dismisses
        /// the alert.
        /// </summary>
        public async void ShowUserMessage(string message, string title = "Alert")
        {
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, "OK");
        }

        /// <summary>
        /// Resolves to true when the user taps the ok button and false for cancel.
        /// </summary>
        public async Task<bool> PromptUser(string message, string title, string ok = "OK", string cancel = "Cancel")
        {
            return await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, ok, cancel);
        }

        private string modelTitle;
        public string ModelTitle
        {
            get => modelTitle;
            set
            {
                if (value != modelTitle)
                {
                    modelTitle = value;
                    OnPropertyChanged();
                }
            }
        }

        protected void ProgressPercentUpdate(int percent)
        {
            // Scales a percentage to a fraction, e.g. 45 becomes 0.45; the float cast avoids
            // integer division, which would give 0 for any value below 100.
            Progress = (float)percent / 100;
        }

        protected void DBProgressPercentUpdate(int percent)
        {
            DBProgress = (float)percent / 100;
        }

        float progress;
        public float Progress
        {
            get => progress;
            set
            {
                if (progress != value)
                {
                    progress = value;
                    OnPropertyChanged();
                }
            }
        }

        float dbProgress;
        public float DBProgress
        {
            get => dbProgress;
            set
            {
                if (dbProgress != value)
                {
                    dbProgress = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
