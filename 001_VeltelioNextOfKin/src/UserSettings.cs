/*
 * Per-user preferences persisted as JSON by UserSettingsManager; MapType is nullable, so it can
 * stay unset.
 */
using Xamarin.Forms.Maps;

namespace Veltelio.NextOfKin
{
	public class UserSettings
	{
		public string CultureName { get; set; }
		public bool PrivacyPolicyAccepted { get; set; }
		public MapType? MapType { get; set; }
		public string IMEI { get; set; }
	}
}
