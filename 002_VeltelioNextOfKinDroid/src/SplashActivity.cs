/*
 * Launcher activity shown with the splash theme. It immediately starts MainActivity, passing on
 * any extras it was opened with, such as those set by a tapped notification.
 */
using Android.App;
using AndroidX.AppCompat.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin.Droid
{
    [Activity(Theme = "@style/AppTheme.Splash",
        MainLauncher = true,
        NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        private void StartMainActivity()
        {
            var intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);

            var extras = Intent.Extras;
            if (extras != null)
            {
                intent.PutExtras(extras);
            }

            StartActivity(intent);
        }

        #region Overrided methods

        protected override void OnResume()
        {
            base.OnResume();

            // NoHistory keeps this activity out of the back stack once MainActivity starts.
            new Task(StartMainActivity).Start();
        }

        /// <summary>
        /// Empty override: back presses are ignored while the splash is shown.
        /// </summary>
        public override void OnBackPressed()
        {
        }
        #endregion
    }
}
