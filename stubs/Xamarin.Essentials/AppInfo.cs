// Stand-in for Xamarin.Essentials AppInfo and Clipboard: the app's version, and a clipboard kept in memory.
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public static class AppInfo
	{
		/// <summary>The entry assembly's version in three parts, e.g. "1.0.0".</summary>
		public static string VersionString =>
			(Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version?.ToString(3) ?? "1.0.0";
	}

	public static class Clipboard
	{
		private static readonly object Gate = new object();
		private static string _text;

		public static Task SetTextAsync(string text)
		{
			lock (Gate)
				_text = text;
			return Task.CompletedTask;
		}

		public static Task<string> GetTextAsync()
		{
			lock (Gate)
				return Task.FromResult(_text);
		}
	}
}
