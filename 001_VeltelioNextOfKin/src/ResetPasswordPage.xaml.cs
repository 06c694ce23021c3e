/*
 * Sends a password reset request for the entered name to the given host. On success it returns to
 * the login page with the name filled in and a confirmation shown there. The _isBusy flag and
 * spinner keep a second send from starting while one runs. A 404 from the API shows as an unknown
 * user, and other failures show as errors.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : ContentPage
    {
        private readonly string _host;
        private bool _isBusy;

        public ResetPasswordPage(string host, string username)
        {
            InitializeComponent();
            _host = host;
            UsernameEntry.Text = username;
        }

        private void SetBusy(bool value)
        {
            _isBusy = value;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Busy.IsRunning = Busy.IsVisible = value);
        }

        private async void OnSendClicked(object sender, EventArgs e)
        {
            var username = UsernameEntry.Text?.Trim();
            // A whitespace-only name trims to empty, so nothing is sent.
            if (_isBusy || string.IsNullOrEmpty(username))
                return;
            SetBusy(true);
            try
            {
                using (var api = new ApiService(_host))
                    await api.ResetPasswordAsync(username).ConfigureAwait(false);
                // Back to login with the name filled in; the message shows there.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    App.Current.SetLoginAsMainPage(_host, username);
                    App.Current.CurrentPage.DisplayMessage(AppResources.ResetPasswordSent);
                });
            }
            catch (Exception ex)
            {
                if (ex.ToError()?.Status == 404)
                    this.DisplayMessage(AppResources.UserNotFound);
                else
                    this.DisplayError(ex);
            }
            // Reached after success and after a handled failure, so the spinner stops in both
            // cases.
            SetBusy(false);
        }

        private void OnBackClicked(object sender, EventArgs e)
        {
            App.Current.SetLoginAsMainPage(_host, UsernameEntry.Text);
        }
    }
}
