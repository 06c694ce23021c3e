/*
 * Drives the login page. LoginCommand authenticates against Host, then acts on the authentication
 * type that comes back: it stores the user and opens the privacy policy page, starts an IdPorten
 * login, or opens the code page for SMS or email two-factor. IsBusy guards every command against
 * overlapping runs and has to be cleared on each exit path. Page changes are queued with
 * BeginInvokeOnMainThread because continuations after ConfigureAwait(false) may run off the UI
 * thread.
 */
using IdentityModel.OidcClient;
using Veltelio.NextOfKin.Enums;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	public class LoginViewModel : BasePageViewModel
	{
		/// <summary>
		/// Counts logo taps; on every seventh tap it toggles AppSettings.IsDebugEnabled and starts
		/// counting again from zero.
		/// </summary>
		private int _logoTapCount;
		private UserCredentials _user;
		private string _username;
		private string _password;
		private string _host;
		private bool _isRemember;
		private bool _isHostVisible;
		private ICommand _loginCommand;
		private ICommand _loginLongPressedCommand;
		private ICommand _singleSignOnCommand;
		private ICommand _forgotCommand;
		private ICommand _logoTapCommand;

		/// <summary>
		/// A blank apiHost falls back to Config.ApiHost, and a blank username leaves Username
		/// unset. Remember-me starts switched on.
		/// </summary>
		public LoginViewModel(string apiHost, string username)
		{
			IsRemember = true;
			Host = string.IsNullOrWhiteSpace(apiHost) ? Config.ApiHost : apiHost;
			if (!string.IsNullOrWhiteSpace(username))
				Username = username;
			LoginCommand = new Command(async () => await LoginAsync().ConfigureAwait(false));
			LoginLongPressedCommand = new Command(LoginLongPressed);
			SingleSignOnCommand = new Command(SingleSignOn);
			ForgotCommand = new Command(ForgotPassword);
			LogoTapCommand = new Command(() =>
			{
				_logoTapCount++;
				if (_logoTapCount == 7)
				{
					AppSettings.IsDebugEnabled = !AppSettings.IsDebugEnabled;
					_logoTapCount = 0;
				}
			});
		}

		public string Username
		{
			get => _username;
			set
			{
				if (string.Equals(_username, value, StringComparison.Ordinal))
					return;
				_username = value;
				OnPropertyChanged();
			}
		}

		public string Password
		{
			get => _password;
			set
			{
				if (string.Equals(_password, value, StringComparison.Ordinal))
					return;
				_password = value;
				OnPropertyChanged();
			}
		}

		public string Host
		{
			get => _host;
			set
			{
				if (string.Equals(_host, value, StringComparison.Ordinal))
					return;
				_host = value;
				OnPropertyChanged();
			}
		}

		public bool IsRemember
		{
			get => _isRemember;
			set
			{
				if (_isRemember == value)
					return;
				_isRemember = value;
				OnPropertyChanged();
			}
		}

		public bool IsHostVisible
		{
			get => _isHostVisible;
			set
			{
				if (_isHostVisible == value)
					return;
				_isHostVisible = value;
				OnPropertyChanged();
			}
		}

		public bool IsSingleSignOnVisible => true;

		public ICommand LoginCommand
		{
			get => _loginCommand;
			private set
			{
				if (object.Equals(_loginCommand, value))
					return;
				_loginCommand = value;
				OnPropertyChanged();
			}
		}

		public ICommand LoginLongPressedCommand
		{
			get => _loginLongPressedCommand;
			private set
			{
				if (object.Equals(_loginLongPressedCommand, value))
					return;
				_loginLongPressedCommand = value;
				OnPropertyChanged();
			}
		}

		public ICommand SingleSignOnCommand
		{
			get => _singleSignOnCommand;
			private set
			{
				if (object.Equals(_singleSignOnCommand, value))
					return;
				_singleSignOnCommand = value;
				OnPropertyChanged();
			}
		}

		public ICommand ForgotCommand
		{
			get => _forgotCommand;
			private set
			{
				if (object.Equals(_forgotCommand, value))
					return;
				_forgotCommand = value;
				OnPropertyChanged();
			}
		}

		public ICommand LogoTapCommand
		{
			get => _logoTapCommand;
			private set
			{
				if (object.Equals(_logoTapCommand, value))
					return;
				_logoTapCommand = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Returns silently when the username or password is blank. The user type starts as
		/// nextOfKin and is replaced by the LoginType from the authentication result.
		/// </summary>
		private async Task LoginAsync()
		{
			if (IsBusy)
				return;
			if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
				return;
			IsBusy = true;
			_user = new UserCredentials(Username, Password, Host, UserType.nextOfKin);
			AuthenticationResult authenticationResult;
			try
			{
				authenticationResult = await AuthenticationManager.AuthenticateAsync(_user).ConfigureAwait(false);
				_user.UserType = authenticationResult.LoginType;
				App.UserMarket = authenticationResult.UserMarketString;
			}
			catch (Exception ex)
			{
				// Server errors are mapped by status: 401, 403 and 408 show the wrong-credentials
				// message; 409 formats the server message into the single sign-on notice; any
				// other status shows the error itself. An exception that yields no error object is
				// shown directly.
				var error = ex.ToError();
				if (error != null)
				{
					if (error.Status == 401 || error.Status == 403 || error.Status == 408)
						DisplayMessage(AppResources.Unauthorized, AppResources.IncorrectUsernameAndPasswordCombination);
					else if (error.Status == 409)
						DisplayMessage(
							AppResources.Unauthorized,
							string.Format(CultureInfo.CurrentUICulture, AppResources.SingleSignOnRequired, error.Message));
					else
						DisplayError(error);
				}
				else
					DisplayError(ex);
				IsBusy = false;
				return;
			}
			var authType = authenticationResult.AuthenticationType;
			if (authType == AuthenticationType.Password)
			{
				await StoreUserAsync().ConfigureAwait(false);
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					App.Current.SetPrivacyPolicyAsMainPage();
				});
				IsBusy = false;
			}
			else if (authType == AuthenticationType.IdPorten)
			{
				// IsBusy stays set on this path. IdPortenAuthorizeAsync clears it on failure, and
				// OnIdPortenAuthenticationCompleted clears it otherwise.
				Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await IdPortenAuthorizeAsync().ConfigureAwait(false));
			}
			else if (authType == AuthenticationType.TwoFactorViaSms || authType == AuthenticationType.TwoFactorViaEmail)
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					App.Current.SetAuthenticationCodePageAsMainPage(_user, IsRemember, authType);
				});
				IsBusy = false;
			}
		}

		/// <summary>
		/// The completion handler is subscribed before the login starts, so a successful result is
		/// handled there. Cancellation shows the login-canceled message and any other exception
		/// shows the error; both clear IsBusy.
		/// </summary>
		private async Task IdPortenAuthorizeAsync()
		{
			var authenticationManager = new IdPortenAuthenticationManager();
			authenticationManager.AuthenticationCompleted += OnIdPortenAuthenticationCompleted;
			try
			{
				await authenticationManager.AuthenticateAsync();
			}
			catch (OperationCanceledException)
			{
				DisplayMessage(AppResources.Unauthorized, AppResources.LoginCanceled);
				IsBusy = false;
			}
			catch (Exception ex)
			{
				DisplayError(AppResources.Unauthorized, ex);
				IsBusy = false;
			}
		}

		private async void OnIdPortenAuthenticationCompleted(object sender, LoginResult e)
		{
			if (e.IsError)
			{
				DisplayMessage(AppResources.Unauthorized, e.Error);
			}
			else
			{
				await StoreUserAsync().ConfigureAwait(false);
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					App.Current.SetPrivacyPolicyAsMainPage();
				});
			}
			IsBusy = false;
		}

		/// <summary>
		/// Generates a new GuiId in 32-digit hex form on every successful login. The credentials
		/// are persisted only when IsRemember is set, and then the user is published to App.User.
		/// </summary>
		private async Task StoreUserAsync()
		{
			AppSettings.GuiId = Guid.NewGuid().ToString("N");
			if (IsRemember)
				await UserCredentialsManager.StoreCredentialsAsync(_user).ConfigureAwait(false);
			App.User = _user;
		}

		/// <summary>
		/// Toggles the host field inside the same busy guard the other commands use.
		/// </summary>
		private void LoginLongPressed()
		{
			if (IsBusy)
				return;
			IsBusy = true;
			IsHostVisible = !IsHostVisible;
			IsBusy = false;
		}

		/// <summary>
		/// IsBusy is cleared right after the navigation is queued, not after the navigation runs.
		/// </summary>
		private void SingleSignOn()
		{
			if (IsBusy)
				return;
			IsBusy = true;
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				App.Current.SetSingleSignOnAsMainPage(Host);
			});
			IsBusy = false;
		}

		private void ForgotPassword()
		{
			if (IsBusy)
				return;
			IsBusy = true;
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				App.Current.SetResetPasswordAsMainPage(Host, Username);
			});
			IsBusy = false;
		}
	}
}
