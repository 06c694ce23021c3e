using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Veltelio.NextOfKin.Droid
{
    /// <summary>
    /// Hosts the Forms app. SplashActivity starts it with the launching intent's extras; a tapped
    /// notification reaches the running activity again through OnNewIntent (single top).
    /// </summary>
    [Activity(Theme = "@style/MainTheme", LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);

            PushNotificationService.Initialize(this);
            // Kept once, before the app sets its own language, so a reset can return to the phone's.
            GlobalizationService.DefaultLocale ??= Java.Util.Locale.Default;
            App.IsSmallScreen = Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density < 360;

            // Registered before the app starts, as App's constructor may already use them.
            DependencyService.Register<IPositionService, PositionService>();
            DependencyService.Register<IPushNotificationService, PushNotificationService>();

            LoadApplication(new App());
            OpenNotification(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            OpenNotification(intent);
        }

        /// <summary>
        /// Extras from a tapped notification: the notification is marked read and its device opened.
        /// </summary>
        private static void OpenNotification(Intent intent)
        {
            var deviceSerialNumber = intent?.GetStringExtra("DeviceSerialNumber");
            var notificationId = intent?.GetStringExtra("NotificationId");

            if (long.TryParse(notificationId, out var id))
            {
                Task.Run(() => ApiService.MarkPushNotificationAsReadAsync(id, true));
            }

            if (!string.IsNullOrEmpty(deviceSerialNumber))
            {
                App.Current.NavigateToDeviceTabsPage(deviceSerialNumber);
            }
        }
    }
}
