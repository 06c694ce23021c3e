/*
 * Compile-time constants for API access, App Center, the app group, ID-porten sign-in, callback
 * URLs, single sign-on and push notifications, gathered in one static class so other code reads
 * them without an instance.
 */
namespace Veltelio.NextOfKin
{
    public static class Config
    {
        public const string ApiKey = "YOUR_API_KEY";

        public const string ApiSecret = "YOUR_API_SECRET";

        public const string ApiHost = "api.alarmservice.example";

        /// <summary>
        /// The {0} placeholder takes a host name through string.Format.
        /// </summary>
        public const string ApiUrlFormat = "https://{0}/api/sec/nextofkin/";

        /// <summary>
        /// Holds one secret per platform, written as platform=value pairs separated by semicolons.
        /// </summary>
        public const string AppCenterSecret = "android=YOUR_ANDROID_APPCENTER_SECRET;ios=YOUR_IOS_APPCENTER_SECRET";

        public const string AppGroup = "group.no.veltelio.safecall.nextofkin";

        public const string IdPortenClientId = "";

        public const string IdPortenEndpointUrl = "https://oidc.difi.no/idporten-oidc-provider/";

        public const string CallbackUrlScheme = "no.veltelio.safecall.nextofkin";

        public const string CallbackUrlHost = "callback";

        /// <summary>
        /// Being const, this flag is copied into callers at compile time, so changing it needs
        /// those callers recompiled.
        /// </summary>
        public const bool SingleSignOnIsEnabled = true;

        public const string SingleSignOnCallbackUrlId = "callbacksafecall";

        public const string SingleSignOnRequestCallbackUrl = "requestSafecallNextOfKin";

        public const bool PushNotificationIsEnabled = true;

        public const string PushNotificationChannelId = "safecall_notification_channel";

        public const string PushNotificationChannelName = "Safecall Notification Channel";
    }
}
