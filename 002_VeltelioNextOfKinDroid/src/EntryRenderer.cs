/*
 * Applies to every Xamarin.Forms Entry on Android. Once the base renderer has created the native
 * text box, its margins, padding and background are removed, and font and size are left to the
 * base renderer.
 */
using Xamarin.Forms.Platform.Android;
using EntryRenderer = Veltelio.NextOfKin.Droid.EntryRenderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(EntryRenderer))]
namespace Veltelio.NextOfKin.Droid
{
    public class EntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
    {
        public EntryRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            // Move Entry controls, so they match Picker's.

            var margins = new Android.Views.ViewGroup.MarginLayoutParams(Control.LayoutParameters);
            margins.SetMargins(0, 0, 0, 0);

            Control.LayoutParameters = margins;
            Control.SetPadding(0, 0, 0, 0);
            Control.Background = null;
        }
    }
}
