/*
 * Static entry points for signing in with credentials, signing in through a browser-based single
 * sign-on, and signing out; each path resets the cached DeviceLoader.Devices so device data is
 * reloaded for the new session.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Veltelio.NextOfKin
{
	internal static class AuthenticationManager
	{
		public static async Task<AuthenticationResult> AuthenticateAsync(UserCredentials user)
		{
			AuthenticationResult authenticationResult;

			// The ApiService is disposed before the result is returned; the device cache is
			// cleared only after a call that didn't throw.
			using (var api = new ApiService(user))
				authenticationResult = await api.AuthenticateAsync().ConfigureAwait(false);

			DeviceLoader.Devices = null;

			return authenticationResult;
		}

		public static async Task SignOutAsync()
		{
			// Push unregistration runs first, before stored credentials, settings, culture and
			// cached user data are cleared.
			await PushNotificationService.UnregisterFromPushNotificationsAsync().ConfigureAwait(false);
			await UserCredentialsManager.StoreCredentialsAsync(null).ConfigureAwait(false);
			AlertsViewModel.DeleteDisabledItems();
			UserSettingsManager.DeleteSettings();
			GlobalizationService.ResetCurrentCulture();
			AppSettings.GuiId = null;
			App.User = null;
			App.UserSettings = null;
			DeviceLoader.Devices = null;
		}

		public static async Task<UserCredentials> SingleSignOnAsync(string apiHost, string url)
		{
			// Adds RelayState with '&' when the URL already has a query, otherwise with '?':
			// "…/sso?x=1" becomes "…/sso?x=1&RelayState=…".
			var authUrl = url + (url.IndexOf("?", StringComparison.OrdinalIgnoreCase) > -1 ? "&" : "?") + "RelayState=" + Config.SingleSignOnCallbackUrlId;
			var authResult = await WebAuthenticator.AuthenticateAsync(new Uri(authUrl), new Uri(CallbackUrl));

			UserCredentials user = null;

			if (authResult != null && authResult.Properties != null && authResult.Properties.ContainsKey("SAFEMATEID"))
			{
				var deviceActivationKey = authResult.Properties["SAFEMATEID"];

				using (var api = new ApiService(apiHost))
					user = await api.GetCredentialsAsync(deviceActivationKey).ConfigureAwait(false);

				DeviceLoader.Devices = null;
			}

			// A missing SAFEMATEID property and a null lookup result both end in
			// ApiException(403).
			if (user == null)
				throw new ApiException(403);

			return user;
		}

		public static readonly string CallbackUrl = Config.CallbackUrlScheme + Uri.SchemeDelimiter + Config.CallbackUrlHost;
	}
}
