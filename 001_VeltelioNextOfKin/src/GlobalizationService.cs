using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// The app's culture: kept here, applied to the threads and to the platform through
	/// IGlobalizationService.
	/// </summary>
	public static class GlobalizationService
	{
		private static CultureInfo _currentCulture;

		public static readonly CultureInfo[] SupportedCultures =
		{
			new CultureInfo("en"),
			new CultureInfo("nb-NO"),
			new CultureInfo("sv-SE"),
			new CultureInfo("da-DK")
		};

		private static IGlobalizationService Platform => DependencyService.Get<IGlobalizationService>();

		public static CultureInfo CurrentCulture => _currentCulture ?? Platform?.GetCurrentCulture() ?? CultureInfo.CurrentCulture;

		/// <summary>
		/// The shortest day names of the current culture, starting on Monday like the rules' day
		/// flags.
		/// </summary>
		public static string[] ShortestDayNames
		{
			get
			{
				var names = CurrentCulture.DateTimeFormat.ShortestDayNames;
				return names.Skip(1).Concat(names.Take(1)).ToArray();
			}
		}

		public static void SetCurrentCulture(CultureInfo culture)
		{
			Platform?.SetCurrentCulture(culture);
			Apply(culture);
		}

		/// <summary>
		/// Back to the phone's own language.
		/// </summary>
		public static void ResetCurrentCulture()
		{
			var platform = Platform;
			platform?.SetCurrentCulture(null);
			Apply(platform?.GetCurrentCulture() ?? CultureInfo.InstalledUICulture);
		}

		private static void Apply(CultureInfo culture)
		{
			_currentCulture = culture;
			AppResources.Culture = culture;
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
			CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
		}
	}
}
