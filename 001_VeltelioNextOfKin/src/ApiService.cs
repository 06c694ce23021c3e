/*
 * Wraps one HttpClient per instance for the REST API, built from a user's host and credentials.
 * Every public call goes through SendAsync, which reads the whole body and turns any non-success
 * status into an ApiException holding the server's message. GetAsync and PostAsync add JSON on
 * top, and each path segment taken from a caller is URL-escaped. Callers create an instance per
 * operation and dispose it, which disposes the client. The static notification calls build their
 * own instance from the signed-in user or the stored credentials.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Calls the REST API at string.Format(Config.ApiUrlFormat, host) over HTTPS, signed in with the
	/// user's name and password.
	/// </summary>
	public class ApiService : IDisposable
	{
		/// <summary>
		/// Covers each request as a whole; when it runs out, HttpClient cancels the request with a
		/// TaskCanceledException, which ToError reports as status 408.
		/// </summary>
		private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

		private readonly UserCredentials _user;
		private readonly HttpClient _client;

		public ApiService(string apiHost) : this(new UserCredentials(null, null, apiHost))
		{
		}

		public ApiService(UserCredentials user)
		{
			// A null user means nobody is signed in, so construction fails with an ApiException of
			// status 401 instead of a null reference later.
			_user = user ?? throw new ApiException(401);

			var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = ValidateCertificate };
			// The format is filled with the user's host, trimmed, or with Config.ApiHost when the
			// user has none; relative paths such as "devices" are then resolved against this base.
			_client = new HttpClient(handler)
			{
				BaseAddress = new Uri(string.Format(Config.ApiUrlFormat, string.IsNullOrWhiteSpace(user.ApiHost) ? Config.ApiHost : user.ApiHost.Trim())),
				Timeout = RequestTimeout
			};

			// Basic authentication sends the Base64 of the UTF-8 bytes of "name:password" with
			// every request; with no username, as from the host-only constructor, no header is
			// set.
			if (!string.IsNullOrEmpty(user.Username))
				_client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user.Username + ":" + user.Password)));
		}

		/// <summary>
		/// The system's check, where a chain that fails only for want of a root is also accepted
		/// when it ends in ISRG Root X1, which older phones lack.
		/// </summary>
		private static bool ValidateCertificate(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
		{
			// The platform's own validation already accepted the chain.
			if (errors == SslPolicyErrors.None)
				return true;

			// Any other error, such as a name mismatch, is refused; because this compares for
			// equality, a chain error combined with another flag is refused too.
			if (errors != SslPolicyErrors.RemoteCertificateChainErrors || certificate == null)
				return false;

			using (var customChain = new X509Chain())
			{
				// Only the root added below counts as trusted for this build, not the system
				// store.
				customChain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
				customChain.ChainPolicy.CustomTrustStore.Add(X509Certificate2.CreateFromPem(AppSettings.IsrgRootX1Certificate));
				customChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				// Certificates that the platform's chain policy held as extras are passed on, so
				// the build can find intermediates between the server certificate and the root.
				if (chain != null)
					customChain.ChainPolicy.ExtraStore.AddRange(chain.ChainPolicy.ExtraStore);
				return customChain.Build(certificate);
			}
		}

		private async Task<byte[]> SendAsync(HttpMethod method, string path, HttpContent content = null)
		{
			// Disposing the request also disposes its content, so content passed in cannot be sent
			// again.
			using (var request = new HttpRequestMessage(method, path) { Content = content })
			using (var response = await _client.SendAsync(request).ConfigureAwait(false))
			{
				var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				// The line is marked as an error whenever the status is not a success.
				Logger.Debug($"ApiService: {method} {path} -> {(int)response.StatusCode}", !response.IsSuccessStatusCode);

				if (!response.IsSuccessStatusCode)
				{
					var text = Encoding.UTF8.GetString(bytes);
					string message = null;
					try
					{
						// The body is read as a JSON Error for its message. For example, a 404
						// with {"message":"Not found"} throws ApiException(404, "Not found"). An
						// empty body deserialises to null and leaves the message null.
						message = JsonConvert.DeserializeObject<Error>(text)?.Message;
					}
					catch (JsonException)
					{
						// A body that is not JSON, such as an HTML error page, becomes the message
						// as it stands.
						message = text;
					}
					throw new ApiException((int)response.StatusCode, message);
				}

				return bytes;
			}
		}

		private async Task<string> SendTextAsync(HttpMethod method, string path, HttpContent content = null)
		{
			// The body is decoded as UTF-8 whatever charset the response declares.
			return Encoding.UTF8.GetString(await SendAsync(method, path, content).ConfigureAwait(false));
		}

		private async Task<T> GetAsync<T>(string path)
		{
			var text = await SendTextAsync(HttpMethod.Get, path).ConfigureAwait(false);
			// An empty body gives default, which is null for the arrays and objects read here,
			// without calling the deserialiser.
			return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text);
		}

		private Task<string> PostAsync(string path, object value = null)
		{
			// With no value, the POST has no body; otherwise the value is sent as JSON, so new {
			// code } sends {"code":...}.
			return SendTextAsync(HttpMethod.Post, path, value == null ? null : new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json"));
		}

		/// <summary>
		/// A null value becomes an empty string, leaving that path segment empty.
		/// </summary>
		private static string Escape(string value) => Uri.EscapeDataString(value ?? string.Empty);

		public Task<AuthenticationResult> AuthenticateAsync() => GetAsync<AuthenticationResult>("authenticate");

		public Task VerifyAuthenticationCodeAsync(string code) => PostAsync("authenticate/code", new { code });

		public async Task<UserCredentials> GetCredentialsAsync(string deviceActivationKey)
		{
			// The host is copied from this service, not from the response, so services later built
			// from these credentials reach the same server.
			var user = await GetAsync<UserCredentials>("credentials/" + Escape(deviceActivationKey)).ConfigureAwait(false);
			if (user != null)
				user.ApiHost = _user.ApiHost;
			return user;
		}

		public Task<IdentityProviderService[]> GetIdentityProvidersAsync() => GetAsync<IdentityProviderService[]>("identityproviders");

		public Task ResetPasswordAsync(string username) => PostAsync("password/reset", new { username });

		public Task<Device[]> GetDevicesAsync() => GetAsync<Device[]>("devices");

		public Task<DeviceLocation[]> GetDeviceLocationsAsync(string deviceSerialNumber) => GetAsync<DeviceLocation[]>($"devices/{Escape(deviceSerialNumber)}/locations");

		public Task<DeviceEventAllowance> GetDeviceEventAllowanceAsync(string deviceSerialNumber) => GetAsync<DeviceEventAllowance>($"devices/{Escape(deviceSerialNumber)}/allowance");

		public Task<DeviceEventSetup[]> GetDeviceEventSetupsAsync(string deviceSerialNumber) => GetAsync<DeviceEventSetup[]>($"devices/{Escape(deviceSerialNumber)}/eventsetups");

		public async Task<DeviceEventSetup> UpdateDeviceEventSetupAsync(string deviceSerialNumber, DeviceEventSetup deviceEventSetup)
		{
			var text = await PostAsync($"devices/{Escape(deviceSerialNumber)}/eventsetups", deviceEventSetup).ConfigureAwait(false);
			// The reply body is read back as the rule; an empty reply gives null.
			return JsonConvert.DeserializeObject<DeviceEventSetup>(text);
		}

		/// <summary>
		/// This call uses SendAsync directly, since a DELETE sends no body and its reply is not
		/// read.
		/// </summary>
		public Task DeleteDeviceEventSetupAsync(string deviceSerialNumber, long deviceEventSetupId) => SendAsync(HttpMethod.Delete, $"devices/{Escape(deviceSerialNumber)}/eventsetups/{deviceEventSetupId}");

		public Task<DeviceEventLog[]> GetDeviceEventLogsAsync(string deviceSerialNumber, string culture) => GetAsync<DeviceEventLog[]>($"devices/{Escape(deviceSerialNumber)}/logs?culture={Escape(culture)}");

		/// <summary>
		/// The image comes back as raw bytes, not text, so it is not passed through UTF-8 decoding.
		/// </summary>
		public Task<byte[]> GetImageAsync(string deviceSerialNumber) => SendAsync(HttpMethod.Get, $"devices/{Escape(deviceSerialNumber)}/image");

		public Task UploadImageAsync(string deviceSerialNumber, byte[] bytes)
		{
			// The image is sent as an octet stream rather than through the JSON path.
			var content = new ByteArrayContent(bytes);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
			return SendAsync(HttpMethod.Post, $"devices/{Escape(deviceSerialNumber)}/image", content);
		}

		public Task StartTrackingAsync(string deviceSerialNumber) => PostAsync($"devices/{Escape(deviceSerialNumber)}/tracking");

		public Task StartFindMeAsync(string deviceSerialNumber) => PostAsync($"devices/{Escape(deviceSerialNumber)}/findme");

		public Task<Notification[]> GetPushNotificationsAsync() => GetAsync<Notification[]>("notifications");

		public Task RegisterPushTokenAsync(string token, string guiId) => PostAsync("push/register", new { token, guiId });

		public Task UnregisterPushTokenAsync(string guiId) => PostAsync("push/unregister", new { guiId });

		/// <summary>
		/// Push calls may come while the app is closed, so they fall back to the stored user.
		/// </summary>
		private static async Task<ApiService> CreateForStoredUserAsync()
		{
			// The signed-in user is used first, then the stored credentials; if both are null, the
			// constructor throws ApiException 401.
			return new ApiService(App.User ?? await UserCredentialsManager.GetCredentialsAsync().ConfigureAwait(false));
		}

		public static async Task MarkPushNotificationAsReadAsync(long notificationId, bool isRead)
		{
			// Each call opens and disposes its own service; the flag goes in the query string as
			// lowercase "true" or "false".
			using (var api = await CreateForStoredUserAsync().ConfigureAwait(false))
				await api.PostAsync($"notifications/{notificationId}/read?value={(isRead ? "true" : "false")}").ConfigureAwait(false);
		}

		public static async Task MarkPushNotificationAsReceivedAsync(long notificationId)
		{
			using (var api = await CreateForStoredUserAsync().ConfigureAwait(false))
				await api.PostAsync($"notifications/{notificationId}/received").ConfigureAwait(false);
		}

		public void Dispose()
		{
			_client.Dispose();
		}
	}
}
