/*
 * Shared base for page view models: a notifying IsBusy flag, helpers that forward errors and
 * messages to App.Current.CurrentPage, and empty Start and Stop hooks that list pages override.
 */
using System;
using System.Runtime.CompilerServices;

namespace Veltelio.NextOfKin
{
    public abstract class BasePageViewModel : BaseViewModel
    {
        private bool _isBusy;
        /// <summary>
        /// Only a real change raises the notification.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if(_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public void DisplayError(Error error)
        {
            App.Current.CurrentPage.DisplayError(error);
        }

        public void DisplayError(string title, Error error)
        {
            App.Current.CurrentPage.DisplayError(title, error);
        }

        public void DisplayError(Exception exception)
        {
            App.Current.CurrentPage.DisplayError(exception);
        }

        public void DisplayError(string title, Exception exception)
        {
            App.Current.CurrentPage.DisplayError(title, exception);
        }

        public void DisplayMessage(string message)
        {
            App.Current.CurrentPage.DisplayMessage(message);
        }

        public void DisplayMessage(string title, string message)
        {
            App.Current.CurrentPage.DisplayMessage(title, message);
        }

        /// <summary>
        /// Does nothing here; derived models start their loading in an override.
        /// </summary>
        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }
    }
}
