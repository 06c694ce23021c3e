/*
 * Receives browser redirects to the app's custom scheme with host "callback" and lets the
 * Xamarin.Essentials WebAuthenticator base class complete the pending authentication.
 */
using Android.App;
using Android.Content.PM;

namespace Veltelio.NextOfKin.Droid
{
    [Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTop, Exported = true)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
        DataHost = "callback",
        DataScheme = "no.veltelio.safecall.nextofkin")]
    public class WebAuthenticationCallbackActivity : Xamarin.Essentials.WebAuthenticatorCallbackActivity
    {
    }
}
