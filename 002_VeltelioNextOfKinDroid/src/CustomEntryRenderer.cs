/*
 * Styles the native text box behind a CustomEntry once the base renderer has created it. The box
 * gets a drawable background, black 21dp Roboto Medium text and 10dp side padding. When the entry
 * names an image file, that image is also drawn at the box's start edge.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Veltelio.NextOfKin;
using Veltelio.NextOfKin.Droid;
using CustomEntryRenderer = Veltelio.NextOfKin.Droid.CustomEntryRenderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomEntry), typeof(CustomEntryRenderer))]

namespace Veltelio.NextOfKin.Droid
{
    public class CustomEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Ten density-independent pixels, converted once to device pixels. The value is used both
        /// for the side padding and for the gap between the start image and the text.
        /// </summary>
        int _padding;

        public CustomEntryRenderer(Context context) : base(context)
        {
            _padding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Context.Resources.DisplayMetrics);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            var entryBase = Control;

            // With no new element the renderer is being detached, and without a native control
            // there is nothing to style.
            if (e.NewElement == null || entryBase == null)
            {
                return;
            }

            var entry = (CustomEntry)e.NewElement;

            entryBase.Background = ResourceManager.GetDrawable(Context, "custom_entry.xml");
            entryBase.SetTextColor(Android.Graphics.Color.Black);
            entryBase.SetTypeface(Font.RobotoMedium, Font.RobotoMedium.Style);
            entryBase.SetTextSize(ComplexUnitType.Dip, 21);
            entryBase.SetPadding(_padding, 0, _padding, 0);

            if (!string.IsNullOrEmpty(entry.Image?.File))
            {
                entryBase.CompoundDrawablePadding = _padding;
                // The image is scaled to the line height in both width and height, so it stays as
                // tall as one line. It must come after SetTextSize so that LineHeight reflects the
                // 21dp size.
                entryBase.SetCompoundDrawablesWithIntrinsicBounds(Image.GetDrawable(Context, entry.Image.File, entryBase.LineHeight, entryBase.LineHeight), null, null, null);
            }
        }
    }
}
