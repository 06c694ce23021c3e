// Stand-in for Xamarin.Essentials Preferences and SecureStorage: JSON files under $PHONE_HOME.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
	/// <summary>One JSON object per file; every call reads the file, every change writes it back, under one lock.</summary>
	internal static class JsonStore
	{
		private static readonly object Gate = new object();

		public static string Home
		{
			get
			{
				var home = Environment.GetEnvironmentVariable("PHONE_HOME");
				return string.IsNullOrEmpty(home) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".veltelio-phone") : home;
			}
		}

		public static T Read<T>(string file, Func<JObject, T> read)
		{
			lock (Gate)
				return read(Load(file));
		}

		public static void Change(string file, Action<JObject> change)
		{
			lock (Gate)
			{
				var data = Load(file);
				change(data);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				var temp = file + ".tmp";
				File.WriteAllText(temp, data.ToString(Formatting.Indented));
				File.Move(temp, file, true);
			}
		}

		private static JObject Load(string file)
		{
			if (!File.Exists(file))
				return new JObject();
			var text = File.ReadAllText(file);
			return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
		}
	}

	public static class Preferences
	{
		/// <summary>
		/// Each shared name maps to its own JSON file under $PHONE_HOME/prefs, and a null or empty
		/// name maps to default.json, whereas Xamarin.Essentials keeps preferences in the platform
		/// store (SharedPreferences on Android, NSUserDefaults on iOS).
		/// </summary>
		private static string FileOf(string sharedName) =>
			Path.Combine(JsonStore.Home, "prefs", (string.IsNullOrEmpty(sharedName) ? "default" : sharedName) + ".json");

		private static T GetValue<T>(string key, T defaultValue, string sharedName) =>
			JsonStore.Read(FileOf(sharedName), data =>
			{
				var token = data[key];
				if (token == null || token.Type == JTokenType.Null)
					return defaultValue;
				try { return token.ToObject<T>(); }
				catch (Exception) { return defaultValue; }
			});

		private static void SetValue(string key, object value, string sharedName) =>
			JsonStore.Change(FileOf(sharedName), data =>
			{
				// As on the phone, storing a null string removes the key.
				if (value == null) data.Remove(key);
				else data[key] = JToken.FromObject(value);
			});

		public static string Get(string key, string defaultValue) => GetValue(key, defaultValue, null);
		public static string Get(string key, string defaultValue, string sharedName) => GetValue(key, defaultValue, sharedName);
		public static bool Get(string key, bool defaultValue, string sharedName) => GetValue(key, defaultValue, sharedName);

		public static void Set(string key, string value) => SetValue(key, value, null);
		public static void Set(string key, string value, string sharedName) => SetValue(key, value, sharedName);
		public static void Set(string key, bool value, string sharedName) => SetValue(key, value, sharedName);
	}

	/// <summary>Kept in $PHONE_HOME/secure.json as plain text: the phone stand-in has no key store.</summary>
	public static class SecureStorage
	{
		private static string FileName => Path.Combine(JsonStore.Home, "secure.json");

		public static Task<string> GetAsync(string key) =>
			Task.FromResult(JsonStore.Read(FileName, data => (string)data[key]));

		public static Task SetAsync(string key, string value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));
			JsonStore.Change(FileName, data => data[key] = value);
			return Task.CompletedTask;
		}

		public static void Remove(string key) => JsonStore.Change(FileName, data => data.Remove(key));
	}
}
