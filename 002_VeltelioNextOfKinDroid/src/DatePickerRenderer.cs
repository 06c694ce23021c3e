/*
 * Restyles every Xamarin.Forms DatePicker on Android once the base renderer has created the native
 * control. Its margins, padding and background are removed, and its text is set to Roboto at size
 * 21 to match the entry and picker renderers.
 */
using Xamarin.Forms.Platform.Android;
using DatePickerRenderer = Veltelio.NextOfKin.Droid.DatePickerRenderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(DatePickerRenderer))]
namespace Veltelio.NextOfKin.Droid
{
    public class DatePickerRenderer : Xamarin.Forms.Platform.Android.DatePickerRenderer
    {
        public DatePickerRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);

            // Move Picker controls, so they match Entry's.

            var margins = new Android.Views.ViewGroup.MarginLayoutParams(Control.LayoutParameters);
            margins.SetMargins(0, 0, 0, 0);

            Control.LayoutParameters = margins;
            Control.SetPadding(0, 0, 0, 0);
            Control.Background = null;

            Control.Typeface = Font.Roboto;
            // TextSize on an Android TextView is in scaled pixels, so it follows the user's
            // font-size setting.
            Control.TextSize = 21;
        }
    }
}
