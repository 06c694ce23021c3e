/*
 * Loads the host's identity providers once in the background and lists them. Tapping one runs a
 * sign-in through AuthenticationManager, stores the returned user under a new GuiId, and moves on
 * to the privacy policy page. Awaits use ConfigureAwait(false), so every change to controls is
 * posted back with BeginInvokeOnMainThread. _isBusy stops a second tap from starting another
 * sign-in while one runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    /// <summary>
    /// Lists the identity providers of the host; choosing one signs in through its page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleSignOnPage : ContentPage
    {
        private readonly string _host;
        private bool _isLoaded;
        private bool _isBusy;

        public SingleSignOnPage(string host)
        {
            InitializeComponent();
            _host = host;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loaded once; returning from the browser makes the page appear again.
            if (_isLoaded)
                return;
            _isLoaded = true;
            Task.Run(LoadAsync);
        }

        private async Task LoadAsync()
        {
            try
            {
                IdentityProviderService[] providers;
                using (var api = new ApiService(_host))
                    providers = await api.GetIdentityProvidersAsync().ConfigureAwait(false);
                // A null provider list from the API shows as an empty list instead of failing.
                var items = (providers ?? new IdentityProviderService[0]).Select(x => new IdentityProviderServiceViewModel(x)).ToList();
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => ProvidersList.ItemsSource = items);
            }
            catch (Exception ex)
            {
                this.DisplayError(ex);
            }
            // Stops the spinner whether loading worked or failed.
            SetBusy(false);
        }

        private void SetBusy(bool value)
        {
            _isBusy = value;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Busy.IsRunning = Busy.IsVisible = value);
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the highlight at once, including for taps that are ignored below.
            ProvidersList.SelectedItem = null;
            if (_isBusy || !(e.Item is IdentityProviderServiceViewModel provider))
                return;
            SetBusy(true);
            try
            {
                var user = await AuthenticationManager.SingleSignOnAsync(_host, provider.Model.RequestNokUrl ?? provider.Model.RequestUrl).ConfigureAwait(false);
                // Stored like a password login with Remember on.
                AppSettings.GuiId = Guid.NewGuid().ToString("N");
                await UserCredentialsManager.StoreCredentialsAsync(user).ConfigureAwait(false);
                App.User = user;
                // Posted to the main thread because the awaits above may resume on a pool thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => App.Current.SetPrivacyPolicyAsMainPage());
            }
            catch (OperationCanceledException)
            {
                // A cancelled sign-in is reported as a cancelled login, not as an error.
                this.DisplayMessage(AppResources.Unauthorized, AppResources.LoginCanceled);
            }
            catch (Exception ex)
            {
                // 403: the sign-in page gave no user id, or the id is unknown.
                if (ex.ToError()?.Status == 403)
                    this.DisplayMessage(AppResources.Unauthorized, AppResources.SingleSignOnFailed);
                else
                    this.DisplayError(ex);
            }
            SetBusy(false);
        }

        private void OnBackClicked(object sender, EventArgs e)
        {
            // Goes back to login for the same host without passing a user name.
            App.Current.SetLoginAsMainPage(_host);
        }
    }
}
