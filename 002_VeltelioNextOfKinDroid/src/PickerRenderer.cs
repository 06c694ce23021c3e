/*
 * Restyles every Xamarin.Forms Picker on Android in the same way as the DatePicker renderer.
 * Margins, padding and background are removed, and the text uses Roboto at size 21. Keyboard
 * suggestions are also turned off on the native control.
 */
using Android.Text;
using Xamarin.Forms.Platform.Android;
using PickerRenderer = Veltelio.NextOfKin.Droid.PickerRenderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Picker), typeof(PickerRenderer))]
namespace Veltelio.NextOfKin.Droid
{
    public class PickerRenderer : Xamarin.Forms.Platform.Android.PickerRenderer
    {
        public PickerRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            // Move Picker controls, so they match Entry's.

            var margins = new Android.Views.ViewGroup.MarginLayoutParams(Control.LayoutParameters);
            margins.SetMargins(0, 0, 0, 0);

            Control.LayoutParameters = margins;
            Control.SetPadding(0, 0, 0, 0);
            Control.Background = null;

            Control.Typeface = Font.Roboto;
            // Size 21 is in scaled pixels here as well, so it matches the DatePicker text at any
            // font scale.
            Control.TextSize = 21;

            // Remove auto-capitalization and autocorrect.
            
            Control.InputType = InputTypes.TextFlagNoSuggestions;
        }
    }
}
