/*
 * Handles push registration on Android. Initialize starts FirebaseApp once,
 * RegisterForPushNotifications requests a token whose result FirebaseInstanceListener registers,
 * and UnregisterFromPushNotifications deletes the token on a background task.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using AndroidX.Core.App;
using Firebase;
using Firebase.Messaging;
using Veltelio.NextOfKin.Droid;

namespace Veltelio.NextOfKin.Droid
{
    public class PushNotificationService : IPushNotificationService
    {
        private static bool IsInitialized
        {
            get; set;
        }

        private static bool DeleteFirebaseInstanceToken()
        {
            try
            {
                FirebaseMessaging.Instance.DeleteToken();
                return true;
            }
            catch (Exception ex)
            {
                // Errors are only logged, and UnregisterFromPushNotifications discards the false
                // result.
                Android.Util.Log.Error(nameof(PushNotificationService), ex.ToString());
            }

            return false;
        }

        public static void Initialize(Context context)
        {
            // When push is disabled the flag stays false, so a later call after enabling still
            // initializes. Once the flag is set, further calls return at once.
            if (!Veltelio.NextOfKin.PushNotificationService.IsEnabled || IsInitialized)
            {
                return;
            }

            IsInitialized = true;
            FirebaseApp.InitializeApp(context);
        }

        public void RegisterForPushNotifications()
        {
            Task.Run(() =>
            {
                FirebaseMessaging.Instance.GetToken().AddOnCompleteListener(new FirebaseInstanceListener());
            });
        }

        public void UnregisterFromPushNotifications()
        {
            Task.Run(DeleteFirebaseInstanceToken);
        }
    }
}
