using System.ComponentModel;
using CyviNor.Client.Utils;

namespace CyviNor.Client.Base
{
    public abstract class NotifyPropertyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Routes through Execute.PostToUIThread, which App.OnStartup initializes before any
        /// service is created. Use this for changes made off the UI thread.
        /// </summary>
        protected void RaisePropertyChangedOnUiThread(string propertyName)
        {
            Execute.PostToUIThread(() => RaisePropertyChanged(propertyName));
        }
    }
}
