using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Shared side of push: the platform's IPushNotificationService gets the token, which is then
	/// registered with the API for this installation's GuiId.
	/// </summary>
	public static class PushNotificationService
	{
		private static string _pendingToken;

		public static bool IsEnabled => Config.PushNotificationIsEnabled;

		internal static TimeSpan RetryInterval { get; set; } = TimeSpan.FromSeconds(AppSettings.PushNotificationRegisterPushTokenRetryIntervalInSeconds);

		private static IPushNotificationService Platform => DependencyService.Get<IPushNotificationService>();

		public static void RegisterForPushNotifications()
		{
			if (IsEnabled)
				Platform?.RegisterForPushNotifications();
		}

		public static async Task UnregisterFromPushNotificationsAsync()
		{
			if (!IsEnabled)
				return;

			_pendingToken = null;
			Platform?.UnregisterFromPushNotifications();

			try
			{
				using (var api = new ApiService(App.User))
					await api.UnregisterPushTokenAsync(AppSettings.GuiId).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Logger.Debug("PushNotificationService: unregister: " + ex.Message, true);
			}
		}

		/// <summary>
		/// Sends the token, and on failure tries again every retry interval until it is taken, a
		/// newer token comes or push is unregistered.
		/// </summary>
		public static async Task RegisterPushToken(string token)
		{
			_pendingToken = token;

			while (IsEnabled && _pendingToken == token)
			{
				try
				{
					using (var api = new ApiService(App.User ?? await UserCredentialsManager.GetCredentialsAsync().ConfigureAwait(false)))
						await api.RegisterPushTokenAsync(token, AppSettings.GuiId).ConfigureAwait(false);
					Logger.Debug("PushNotificationService: token registered", false);
					return;
				}
				catch (Exception ex)
				{
					Logger.Debug("PushNotificationService: register: " + ex.Message, true);
				}

				await Task.Delay(RetryInterval).ConfigureAwait(false);
			}
		}
	}
}
