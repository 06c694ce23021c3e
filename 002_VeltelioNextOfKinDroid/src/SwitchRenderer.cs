/*
 * Registers an Android renderer for every Forms Switch that tints its thumb and track with an on
 * color or an off color from the app's resources. Colors are read once when the renderer is built,
 * applied when an element attaches, and reapplied on each native checked change, which also writes
 * the new state back to Forms.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Veltelio.NextOfKin.Droid;
using Xamarin.Forms.Platform.Android;
using Switch = Xamarin.Forms.Switch;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Switch), typeof(Veltelio.NextOfKin.Droid.SwitchRenderer))]

namespace Veltelio.NextOfKin.Droid
{
    public class SwitchRenderer : Xamarin.Forms.Platform.Android.SwitchRenderer
    {
        private readonly Color _onColor;
        private readonly Color _offColor;

        public SwitchRenderer(Context context) : base(context)
        {
            // Each resource key must hold a Forms Color, or the cast throws and the renderer is
            // never created.
            _onColor = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["SwitchOnColor"]).ToAndroid();
            _offColor = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["SwitchOffColor"]).ToAndroid();

        }
        /// <summary>
        /// Thumb and track get the same tint. SrcAtop keeps each drawable's shape and alpha but
        /// replaces its color, and the null checks skip any drawable the native switch lacks.
        /// </summary>
        void SetControlColor()
        {
            if (Control.Checked)
            {
                Control.ThumbDrawable?.SetColorFilter(new PorterDuffColorFilter(_onColor, PorterDuff.Mode.SrcAtop));
                Control.TrackDrawable?.SetColorFilter(new PorterDuffColorFilter(_onColor, PorterDuff.Mode.SrcAtop));
            }
            else
            {
                Control.ThumbDrawable?.SetColorFilter(new PorterDuffColorFilter(_offColor, PorterDuff.Mode.SrcAtop));
                Control.TrackDrawable?.SetColorFilter(new PorterDuffColorFilter(_offColor, PorterDuff.Mode.SrcAtop));
            }
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);

            // Unhooking from the old element keeps a reused renderer from running the handler
            // twice for one toggle.
            if (e.OldElement != null)
            {
                Control.CheckedChange -= OnCheckedChange;
            }
            if (e.NewElement != null)
            {
                SetControlColor();

                Control.CheckedChange += OnCheckedChange;
            }

        }
        void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // The switch is recolored first, then the native state is pushed into IsToggled so
            // that Forms bindings see a toggle made by the user.
            SetControlColor();

            ((Xamarin.Forms.IElementController)Element).SetValueFromRenderer(Switch.IsToggledProperty, e.IsChecked);
        }
    }
}
