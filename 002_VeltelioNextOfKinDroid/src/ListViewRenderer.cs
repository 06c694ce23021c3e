/*
 * Gives the pull-to-refresh spinner of Material-visual ListViews the app's accent colour. When the
 * native list sits inside a SwipeRefreshLayout, the spinner colour is set from the "AccentColor"
 * application resource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ListViewRenderer = Veltelio.NextOfKin.Droid.ListViewRenderer;

[assembly: ExportRenderer(typeof(ListView), typeof(ListViewRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]
namespace Veltelio.NextOfKin.Droid
{
    public class ListViewRenderer : Xamarin.Forms.Platform.Android.ListViewRenderer
    {
        public ListViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);

            // Only lists placed in a SwipeRefreshLayout are changed; all others keep the base
            // rendering.
            if (Control.Parent is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout swipeRefreshLayout)
            {
                var accentColor = (Color)Xamarin.Forms.Application.Current.Resources["AccentColor"];

                swipeRefreshLayout.SetColorSchemeColors(accentColor.ToAndroid());
            }
        }
    }
}
