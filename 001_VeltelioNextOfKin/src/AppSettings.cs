/*
 * Central app settings: fixed limits and intervals as constants, a PEM certificate text, and typed
 * properties read and written through Xamarin.Essentials Preferences. Most properties live in a
 * shared preferences container named by Config.AppGroup, but GuiId is kept in the default
 * container instead. Each getter returns a fallback when its key was never set: null, the Config
 * default URL, or false.
 */
using IdentityModel.OidcClient;
using Xamarin.Essentials;

namespace Veltelio.NextOfKin
{
	public static class AppSettings
	{
		/// <summary>
		/// Container name passed to every shared Preferences call below; changing it makes values
		/// stored earlier unreachable through these properties.
		/// </summary>
		private const string SharedPreferencesName = Config.AppGroup;

		public const int ConsoleOutputMaxLines = 500;
		public const double OldPositionTimeoutInMinutes = 10d;
		public const double OldPositionTimeout2InMinutes = 20d;
		public const double PushNotificationRegisterPushTokenRetryIntervalInSeconds = 60d;
		public const int MaxAlertsNumber = 5;

		/// <summary>
		/// Verbatim string, so the PEM line breaks and the BEGIN/END markers are kept exactly.
		/// </summary>
		public const string IsrgRootX1Certificate = @"-----BEGIN CERTIFICATE-----
MIIFazCCA1OgAwIBAgIRAIIQz7DSQONZRGPgu2OCiwAwDQYJKoZIhvcNAQELBQAw
TzELMAkGA1UEBhMCVVMxKTAnBgNVBAoTIEludGVybmV0IFNlY3VyaXR5IFJlc2Vh
cmNoIEdyb3VwMRUwEwYDVQQDEwxJU1JHIFJvb3QgWDEwHhcNMTUwNjA0MTEwNDM4
WhcNMzUwNjA0MTEwNDM4WjBPMQswCQYDVQQGEwJVUzEpMCcGA1UEChMgSW50ZXJu
ZXQgU2VjdXJpdHkgUmVzZWFyY2ggR3JvdXAxFTATBgNVBAMTDElTUkcgUm9vdCBY
MTCCAiIwDQYJKoZIhvcNAQEBBQADggIPADCCAgoCggIBAK3oJHP0FDfzm54rVygc
h77ct984kIxuPOZXoHj3dcKi/vVqbvYATyjb3miGbESTtrFj/RQSa78f0uoxmyF+
0TM8ukj13Xnfs7j/EvEhmkvBioZxaUpmZmyPfjxwv60pIgbz5MDmgK7iS4+3mX6U
A5/TR5d8mUgjU+g4rk8Kb4Mu0UlXjIB0ttov0DiNewNwIRt18jA8+o+u3dpjq+sW
T8KOEUt+zwvo/7V3LvSye0rgTBIlDHCNAymg4VMk7BPZ7hm/ELNKjD+Jo2FR3qyH
B5T0Y3HsLuJvW5iB4YlcNHlsdu87kGJ55tukmi8mxdAQ4Q7e2RCOFvu396j3x+UC
B5iPNgiV5+I3lg02dZ77DnKxHZu8A/lJBdiB3QW0KtZB6awBdpUKD9jf1b0SHzUv
KBds0pjBqAlkd25HN7rOrFleaJ1/ctaJxQZBKT5ZPt0m9STJEadao0xAH0ahmbWn
OlFuhjuefXKnEgV4We0+UXgVCwOPjdAvBbI+e0ocS3MFEvzG6uBQE3xDk3SzynTn
jh8BCNAw1FtxNrQHusEwMFxIt4I7mKZ9YIqioymCzLq9gwQbooMDQaHWBfEbwrbw
qHyGO0aoSCqI3Haadr8faqU9GY/rOPNk3sgrDQoo//fb4hVC1CLQJ13hef4Y53CI
rU7m2Ys6xt0nUW7/vGT1M0NPAgMBAAGjQjBAMA4GA1UdDwEB/wQEAwIBBjAPBgNV
HRMBAf8EBTADAQH/MB0GA1UdDgQWBBR5tFnme7bl5AFzgAiIyBpY9umbbjANBgkq
hkiG9w0BAQsFAAOCAgEAVR9YqbyyqFDQDLHYGmkgJykIrGF1XIpu+ILlaS/V9lZL
ubhzEFnTIZd+50xx+7LSYK05qAvqFyFWhfFQDlnrzuBZ6brJFe+GnY+EgPbk6ZGQ
3BebYhtF8GaV0nxvwuo77x/Py9auJ/GpsMiu/X1+mvoiBOv/2X/qkSsisRcOj/KK
NFtY2PwByVS5uCbMiogziUwthDyC3+6WVwW6LLv3xLfHTjuCvjHIInNzktHCgKQ5
ORAzI4JMPJ+GslWYHb4phowim57iaztXOoJwTdwJx4nLCgdNbOhdjsnvzqvHu7Ur
TkXWStAmzOVyyghqpZXjFaH3pO3JLF+l+/+sKAIuvtd7u+Nxe5AW0wdeRlN8NwdC
jNPElpzVmbUq4JUagEiuTDkHzsxHpFKVK7q4+63SM1N95R1NbdWhscdCb+ZAJzVc
oyi3B43njTOQ5yOf+1CceWxG1bQVs5ZufpsMljq4Ui0/1lvh+wjChP4kqKOJ2qxq
4RgqsahDYVvTH9w7jXbyLeiNdd8XM2w9U/t7y0Ff/9yi0GE44Za4rF2LN9d11TPA
mRGunUHBcnWEvgJBQl9nJEiU0Zsnvgc/ubhPgXRR4Xq37Z0j4r7g1SgEEzwxA57d
emyPxgcYxn/eR44/KJ4EBs+lVDR3veyJm+kXQ99b21/+jh5Xos1AnX5iItreGCc=
-----END CERTIFICATE-----";

		/// <summary>
		/// Stored without a container name, so it lands in the app's default preferences, not the
		/// shared one; sign-out sets it to null.
		/// </summary>
		public static string GuiId
		{
			get => Preferences.Get(nameof(GuiId), null);
			set => Preferences.Set(nameof(GuiId), value);
		}

		/// <summary>
		/// Written by UserCredentialsManager when credentials are stored in or removed from secure
		/// storage; null until then.
		/// </summary>
		public static string ApiHost
		{
			get => Preferences.Get(nameof(ApiHost), null, SharedPreferencesName);
			set => Preferences.Set(nameof(ApiHost), value, SharedPreferencesName);
		}

		/// <summary>
		/// ID-porten's base URL; its authorize and token endpoints lie under it.
		/// </summary>
		public static string IdPortenEndpointUrl
		{
			// Falls back to Config.IdPortenEndpointUrl until overridden;
			// IdPortenAuthenticationManager appends "authorize" and "token" straight onto it, so
			// the value needs a trailing slash.
			get => Preferences.Get(nameof(IdPortenEndpointUrl), Config.IdPortenEndpointUrl, SharedPreferencesName);
			set => Preferences.Set(nameof(IdPortenEndpointUrl), value, SharedPreferencesName);
		}

		public static bool IsDebugEnabled
		{
			get => Preferences.Get(nameof(IsDebugEnabled), false, SharedPreferencesName);

			set
			{
				// Persisted before logging, so the debug line records the value just stored.
				Preferences.Set(nameof(IsDebugEnabled), value, SharedPreferencesName);
				Logger.Debug($"AppSettings: {nameof(IsDebugEnabled)} = {value}", false);
			}
		}
	}
}
