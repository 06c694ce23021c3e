/*
 * Registers an Android renderer for Forms TimePicker that removes the native field's margins,
 * padding and background and sets its font, so the picker text sits flush with the content around
 * it.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Veltelio.NextOfKin.Droid;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(Veltelio.NextOfKin.Droid.TimePickerRenderer))]
namespace Veltelio.NextOfKin.Droid
{
    public class TimePickerRenderer : Xamarin.Forms.Platform.Android.TimePickerRenderer
    {
        public TimePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);

            var marginParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
            marginParams.SetMargins(0, 0, 0, 0);
            Control.LayoutParameters = marginParams;
            Control.SetPadding(0, 0, 0, 0);
            Control.Background = null;

            Control.Typeface = Font.Roboto;
            // Assigning this property sets the size in scaled pixels, so 21 follows the user's
            // font-scale setting.
            Control.TextSize = 21;

        }
    }
}
