/*
 * Checks a two-factor code for a user who has just given a password, and on success makes that
 * user current and opens the privacy policy page. VerifyCommand runs the check, and BackCommand
 * returns to the login page with the user's host and username filled in. Page changes are posted
 * to the main thread because the work after ConfigureAwait(false) may resume on a pool thread.
 */
using Veltelio.NextOfKin;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
    public class AuthenticationCodeViewModel : BasePageViewModel
    {
        private UserCredentials _user;
        private bool _isRemember;
        private AuthenticationType _authenticationType;

        public AuthenticationCodeViewModel(UserCredentials user, bool isRemember, AuthenticationType authenticationType)
        {
            _user = user;
            _isRemember = isRemember;
            _authenticationType = authenticationType;

            VerifyCommand = new Command(async () => await VerifyAsync().ConfigureAwait(false));
            BackCommand = new Command(() => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => App.Current.SetLoginAsMainPage(_user?.ApiHost, _user?.Username)));
        }

        private string _code;
        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                    return;
                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        /// <summary>
        /// Prompt that says where the code was sent; it is null for any type other than the two
        /// second-factor ones.
        /// </summary>
        public string CodeText
        {
            get
            {
                switch (_authenticationType)
                {
                    case AuthenticationType.TwoFactorViaSms:
                        return AppResources.EnterCodeReceivedBySms;
                    case AuthenticationType.TwoFactorViaEmail:
                        return AppResources.EnterCodeReceivedByEmail;
                    default:
                        return null;
                }
            }
        }

        private ICommand _verifyCommand;
        public ICommand VerifyCommand
        {
            get => _verifyCommand;
            private set
            {
                if (Equals(_verifyCommand, value))
                    return;
                _verifyCommand = value;
                OnPropertyChanged(nameof(VerifyCommand));
            }
        }

        private ICommand _backCommand;
        public ICommand BackCommand
        {
            get => _backCommand;
            private set
            {
                if (Equals(_backCommand, value))
                    return;
                _backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        private async System.Threading.Tasks.Task VerifyAsync()
        {
            // Returns without a message when busy, when the code is blank or when there is no
            // user.
            if (IsBusy)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(Code)
                || (_user == null))
            {
                return;
            }

            IsBusy = true;

            try
            {
                using (var api = new ApiService(_user))
                {
                    await api.VerifyAuthenticationCodeAsync(Code).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // A 403 status means the server refused the code and is shown as an invalid-code
                // message; other statuses show the server error, and exceptions without one are
                // shown as they are. IsBusy is cleared in this branch because the success path
                // below sits outside the try.
                var error = ex.ToError();
                if (error != null)
                {
                    if (error.Status == 403)
                    {
                        DisplayMessage(AppResources.Unauthorized, AppResources.CodeYouEnteredIsNotValid);
                    }
                    else
                    {
                        DisplayError(error);
                    }
                }
                else
                {
                    DisplayError(ex);
                }

                IsBusy = false;
                return;
            }

            // The user is stored before the page changes, so App.User is already set when the
            // privacy policy page opens.
            await StoreUserAsync().ConfigureAwait(false);

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => App.Current.SetPrivacyPolicyAsMainPage());

            IsBusy = false;
        }

        /// <summary>
        /// Credentials reach the persistent store only when the user asked to be remembered; the
        /// "N" format writes the Guid as 32 hex digits without hyphens.
        /// </summary>
        private async System.Threading.Tasks.Task StoreUserAsync()
        {
            // The push token is registered under this identifier, as after a password login.
            AppSettings.GuiId = Guid.NewGuid().ToString("N");
            if (_isRemember)
            {
                await UserCredentialsManager.StoreCredentialsAsync(_user).ConfigureAwait(false);
            }

            App.User = _user;
        }
    }
}
