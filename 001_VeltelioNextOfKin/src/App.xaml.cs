using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Application
	{
		/// <summary>
		/// Restores the stored user, settings and language, then opens Login, the privacy policy or
		/// the main page.
		/// </summary>
		public App()
		{
			InitializeComponent();

			UserSettings = UserSettingsManager.GetSettings();
			if (string.IsNullOrEmpty(UserSettings?.CultureName))
				GlobalizationService.ResetCurrentCulture();
			else
				GlobalizationService.SetCurrentCulture(new CultureInfo(UserSettings.CultureName));

			User = UserCredentialsManager.GetCredentialsAsync().GetAwaiter().GetResult();
			Logger.Debug($"App: started, user = {User?.Username ?? "none"}", false);

			if (User == null)
				SetLoginAsMainPage();
			else
				SetPrivacyPolicyAsMainPage();
		}

		public static new App Current => (App)Application.Current;

		public static UserCredentials User { get; set; }

		public static UserSettings UserSettings { get; set; }

		public static string UserMarket { get; set; }

		/// <summary>
		/// Set by the platform from the screen's width.
		/// </summary>
		public static bool IsSmallScreen { get; set; }

		/// <summary>
		/// The page on screen, through the flyout's detail, navigation stacks and tabs.
		/// </summary>
		public Page CurrentPage
		{
			get
			{
				var page = MainPage;
				while (PageExtensions.GetChild(page) is Page child)
					page = child;
				return page;
			}
		}

		public void SetLoginAsMainPage(string apiHost = null, string username = null)
		{
			MainPage = new LoginPage(new LoginViewModel(apiHost ?? AppSettings.ApiHost, username));
		}

		public void SetAuthenticationCodePageAsMainPage(UserCredentials user, bool isRemember, AuthenticationType authenticationType)
		{
			MainPage = new AuthenticationCodePage(new AuthenticationCodeViewModel(user, isRemember, authenticationType));
		}

		/// <summary>
		/// The policy is shown to be accepted until it has been, then the main page.
		/// </summary>
		public void SetPrivacyPolicyAsMainPage()
		{
			if (UserSettings?.PrivacyPolicyAccepted == true)
				SetMainPage();
			else
				MainPage = new PrivacyPolicyPage(true);
		}

		public void SetMainPage()
		{
			MainPage = new Veltelio.NextOfKin.MainPage();
		}

		public void SetSingleSignOnAsMainPage(string apiHost)
		{
			MainPage = new SingleSignOnPage(apiHost);
		}

		public void SetResetPasswordAsMainPage(string apiHost, string username)
		{
			MainPage = new ResetPasswordPage(apiHost, username);
		}

		/// <summary>
		/// Opens a device's tabs on the main page's navigation, with the allowance the API gives.
		/// </summary>
		public async Task NavigateToDeviceTabsPage(string deviceSerialNumber)
		{
			if (User == null || string.IsNullOrEmpty(deviceSerialNumber))
				return;

			try
			{
				DeviceViewModel viewModel;
				using (var api = new ApiService(User))
				{
					var device = DeviceLoader.Devices?.FirstOrDefault(x => x.SerialNumber == deviceSerialNumber);
					if (device == null)
					{
						DeviceLoader.Devices = await api.GetDevicesAsync().ConfigureAwait(false);
						device = DeviceLoader.Devices?.FirstOrDefault(x => x.SerialNumber == deviceSerialNumber);
					}

					if (device == null)
						return;

					viewModel = new DeviceViewModel(device) { AllowanceModel = await api.GetDeviceEventAllowanceAsync(deviceSerialNumber).ConfigureAwait(false) };
				}

				Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
				{
					if (MainPage is Veltelio.NextOfKin.MainPage mainPage)
						await mainPage.Detail.Navigation.PushAsync(new DeviceTabsPage(viewModel));
				});
			}
			catch (Exception ex)
			{
				CurrentPage.DisplayError(ex);
			}
		}

		protected override void OnSleep()
		{
			MainPage?.Stop();
		}

		protected override void OnResume()
		{
			MainPage?.Start();
		}
	}
}
