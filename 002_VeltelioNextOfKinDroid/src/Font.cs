/*
 * Holds the app's Roboto typefaces, loaded from assets when the class is first used, and converts
 * density-independent pixels to pixels.
 */
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Veltelio.NextOfKin.Droid
{
    internal static class Font
    {
        public static readonly Typeface Roboto = Typeface.CreateFromAsset(Application.Context.Assets, "Fonts/RobotoRegular.ttf");
        public static readonly Typeface RobotoBold = Typeface.CreateFromAsset(Application.Context.Assets, "Fonts/RobotoBold.ttf");
        public static readonly Typeface RobotoMedium = Typeface.CreateFromAsset(Application.Context.Assets, "Fonts/RobotoMedium.ttf");

        public static int ConvertToPixels(Context context, int dip)
        {
            var scale = context.Resources.DisplayMetrics.Density;
            // Adding 0.5 before truncation rounds to the nearest value: at density 1.5, 3 dip
            // gives 4.5 + 0.5 = 5 pixels.
            return (int)((dip * scale) + 0.5f);
        }
    }
}
