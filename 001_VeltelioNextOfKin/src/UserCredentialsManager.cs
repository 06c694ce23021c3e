/*
 * Loads and saves the user's credentials, trying Xamarin.Essentials SecureStorage first and
 * falling back to separate files through FileManager when secure storage throws. A null credential
 * means sign-out and clears what was stored.
 */
using Newtonsoft.Json;
using Veltelio.NextOfKin.Enums;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Veltelio.NextOfKin
{
	internal static class UserCredentialsManager
	{
		private const string PhoneFileName = "Phone";
		private const string PinFileName = "Pin";
		private const string ApiHostFileName = "ApiHost";
		private const string UserTypeFileName = "UserType";
		private const string SecureStorageKey = "UserCredential";


		public static async Task<UserCredentials> GetCredentialsAsync()
		{
			try
			{
				var json = await SecureStorage.GetAsync(SecureStorageKey).ConfigureAwait(false);

				if (!string.IsNullOrEmpty(json))
					return JsonConvert.DeserializeObject<UserCredentials>(json);
			}
			catch
			{
				// Possible that device doesn't support secure storage on device.
				// Fallback to file until capable handset has been installed.
			}

			var phone = FileManager.Read(PhoneFileName);
			var pin = FileManager.Read(PinFileName);
			var apiHost = FileManager.Read(ApiHostFileName);
			var userType = FileManager.Read<UserType>(UserTypeFileName);

			// A missing or empty phone or pin gives null; a missing UserType file gives the enum's
			// default value.
			return string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(pin) ? null : new UserCredentials(phone, pin, apiHost, userType);
		}

		public static async Task StoreCredentialsAsync(UserCredentials credential)
		{
			try
			{
				if (credential != null)
				{
					var json = JsonConvert.SerializeObject(credential);
					await SecureStorage.SetAsync(SecureStorageKey, json).ConfigureAwait(false);

					// ApiHost is mirrored into AppSettings only on this secure path, and success
					// returns before any file is written.
					AppSettings.ApiHost = credential.ApiHost;

					return;
				}

				SecureStorage.Remove(SecureStorageKey);
				AppSettings.ApiHost = null;
			}
			catch
			{
				// Possible that device doesn't support secure storage on device.
				// Fallback to file until capable handset has been installed.
			}

			// Reached when clearing credentials or after secure storage threw. The string fields
			// take the raw-text Write, so null leaves an empty file, while a null UserType takes
			// the generic Write and deletes its file.
			FileManager.Write(PhoneFileName, credential?.Username);
			FileManager.Write(PinFileName, credential?.Password);
			FileManager.Write(ApiHostFileName, credential?.ApiHost);
			FileManager.Write(UserTypeFileName, credential?.UserType);
		}
	}
}
