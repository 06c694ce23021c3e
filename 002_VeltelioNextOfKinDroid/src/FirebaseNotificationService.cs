/*
 * Turns Firebase data messages into local Android notifications and forwards refreshed tokens to
 * the shared RegisterPushToken. OnMessageReceived reads the payload keys and copies the device
 * serial number and message id into a Bundle. It reports a numeric message id back through
 * ApiService, picks a large icon from the log type and hands everything to SendNotification on a
 * background task. The instance counter _notificationId gives each message its own notification id
 * and PendingIntent request code, so earlier notifications are not replaced.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Text;
using AndroidX.Core.App;
using Firebase.Messaging;
using Veltelio.NextOfKin.Droid;

namespace Veltelio.NextOfKin.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[]{"com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        // Next notification id; it starts at 1 and wraps back to 1 after int.MaxValue.
        private int _notificationId = 1;

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            Task.Run(() => Veltelio.NextOfKin.PushNotificationService.RegisterPushToken(token));
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            // The "message" key is the only required field. A missing, empty or whitespace value
            // drops the message with no notification.
            var notificationText = message.Data.ContainsKey("message") ? message.Data["message"] : null;
            if (string.IsNullOrWhiteSpace(notificationText))
            {
                return;
            }

            var notificationTitle = message.Data.ContainsKey("title") ? message.Data["title"] : null;

            // Read data from payload
            var deviceSerialNumber = message.Data.ContainsKey("deviceSNNum") ? message.Data["deviceSNNum"] : null;
            var notificationMessageId = message.Data.ContainsKey("notId") ? message.Data["notId"] : null;

            // Prepare extra data for intent
            var extras = new Bundle();
            if (!string.IsNullOrWhiteSpace(deviceSerialNumber))
            {
                extras.PutString("DeviceSerialNumber", deviceSerialNumber);
            }
            if (!string.IsNullOrWhiteSpace(notificationMessageId))
            {
                extras.PutString("NotificationId", notificationMessageId);

                // Only ids that parse as long are reported as received: "42" is reported, while
                // "abc" is only passed on as an extra string.
                if (long.TryParse(notificationMessageId, out var notificationId))
                {
                    Task.Run(async () =>
                    {
                        await ApiService.MarkPushNotificationAsReceivedAsync(notificationId).ConfigureAwait(false);
                    });
                }
            }

            var logTypeId = 0;
            if (message.Data.ContainsKey("logTypeId"))
            {
                // A missing or unparsable logTypeId leaves 0, since TryParse writes 0 on failure,
                // so the icon for log type 0 is used.
                int.TryParse(message.Data["logTypeId"], out logTypeId);
            }
            // Load notification icon
            var notificationIconFileName = LogViewModel.GetTypeImageFileName(logTypeId);
            // GetDrawableResource strips the extension and looks the name up among drawables.
            var notificationIconResource = Droid.Image.GetDrawableResource(this, notificationIconFileName);
            var notificationIcon = BitmapFactory.DecodeResource(Resources, notificationIconResource);

            // The id is taken now, as the task may run only after the counter moved on.
            var currentNotificationId = _notificationId;
            Task.Run(() =>
            {
                SendNotification(this,
                    currentNotificationId,
                    notificationTitle,
                    notificationText,
                    notificationIcon,
                    extras,
                    "safecall_notification_channel",
                    "Safecall Notification Channel");
            });

            // Wrapping to 1 instead of incrementing past int.MaxValue keeps ids from overflowing
            // into negative values.
            if (_notificationId < int.MaxValue)
            {
                _notificationId++;
            }
            else
            {
                _notificationId = 1;
            }
        }

        private static void SendNotification(Context context, int notificationId, string notificationTitle, string notificationText, Bitmap notificationIcon, Bundle extras, string notificationChannelId, string notificationChannelName)
        {
            // Tapping the notification opens SplashActivity, which forwards these extras on to
            // MainActivity.
            var intent = new Intent(context, typeof(SplashActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            if (extras != null)
            {
                intent.PutExtras(extras);
            }

            PendingIntent pendingIntent = null;
            // API 31 requires an explicit mutability flag, so Mutable is added there; UpdateCurrent
            // gives a reused request code this message's extras.
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                pendingIntent = PendingIntent.GetActivity(context, notificationId, intent, PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent);
            }
            else
            {
                pendingIntent = PendingIntent.GetActivity(context, notificationId, intent, PendingIntentFlags.UpdateCurrent);
            }

            var notificationBuilder = new NotificationCompat.Builder(context, notificationChannelId)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetLargeIcon(notificationIcon)
                .SetContentText(notificationText)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .SetPriority(NotificationCompat.PriorityMax);
            // The title is optional; without one, no content title is set and only the text is
            // shown.
            if (!string.IsNullOrEmpty(notificationTitle))
            {
                notificationBuilder.SetContentTitle(notificationTitle);
            }

            var notificationManager = NotificationManager.FromContext(context);
            // Any notification already shown under this id is removed before the new one is
            // posted, for example after the counter has wrapped.
            notificationManager.Cancel(notificationId);
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // The channel is created only the first time. Later calls find it by id and reuse
                // it, so the settings below apply only on creation.
                var notificationChannel = notificationManager.NotificationChannels?.FirstOrDefault(x => x.Id == notificationChannelId);
                if (notificationChannel == null)
                {
                    notificationChannel = new NotificationChannel(notificationChannelId, notificationChannelName, NotificationImportance.Max)
                    {
                        LockscreenVisibility = NotificationVisibility.Public
                    };
                    notificationChannel.SetBypassDnd(true);
                    notificationChannel.SetShowBadge(true);
                    notificationManager.CreateNotificationChannel(notificationChannel);
                }
                notificationBuilder.SetChannelId(notificationChannelId);
            }
            else
            {
                // Below API 26 there are no channels, so the default notification sound is played
                // here directly.
                var uri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                RingtoneManager.GetRingtone(context, uri).Play();
            }

            var notification = notificationBuilder.Build();
            notificationManager.Notify(notificationId, notification);
        }
    }
}
