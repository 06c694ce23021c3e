/*
 * Reads, writes and removes the single JSON UserSettings file through FileManager; GetSettings
 * returns null when no file exists.
 */
namespace Veltelio.NextOfKin
{
	internal static class UserSettingsManager
	{
		private const string UserSettingsFileName = "UserSettings";

		public static UserSettings GetSettings()
		{
			return FileManager.Read<UserSettings>(UserSettingsFileName);
		}

		public static void StoreSettings(UserSettings settings)
		{
			// Null deletes the file outright instead of serializing it.
			if (settings == null)
			{
				FileManager.DeleteFile(UserSettingsFileName);
				return;
			}

			FileManager.Write(UserSettingsFileName, settings);
		}

		public static void DeleteSettings()
		{
			StoreSettings(null);
		}
	}
}
