/*
 * Receives the completion of a Firebase token request. A failed task is ignored; on success the
 * token is logged and passed to the shared RegisterPushToken on a background task.
 */
using System;
using Android.Gms.Extensions;
using Android.Gms.Tasks;
using Java.Lang;

namespace Veltelio.NextOfKin.Droid
{
    public class FirebaseInstanceListener : Java.Lang.Object, IOnCompleteListener
    {
        public void OnComplete(Android.Gms.Tasks.Task task)
        {
            if (!task.IsSuccessful)
            {
                return;
            }

            var token = task.Result.ToString();

            Logger.Debug("[Android] FirebaseInstanceListener: OnComplete: token = " + token, true);

            System.Threading.Tasks.Task.Run(() => Veltelio.NextOfKin.PushNotificationService.RegisterPushToken(token));
        }
    }
}
