/*
 * Passes Android long-presses on a native button to the shared CustomButton element. When an
 * element is attached, the renderer keeps it and subscribes OnLongClick to the native control's
 * LongClick event, and that handler calls the element's OnLongPressed.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Veltelio.NextOfKin;
using Veltelio.NextOfKin.Droid;
using ButtonRenderer = Xamarin.Forms.Platform.Android.ButtonRenderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomButton), typeof(CustomButtonRenderer))]
namespace Veltelio.NextOfKin.Droid
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// Null when the attached element is a plain Button rather than a CustomButton; the
        /// null-conditional call then ignores long-presses.
        /// </summary>
        CustomButton _customButton;

        public CustomButtonRenderer(Context context) : base(context)
        {
        }

        void OnLongClick(object sender, View.LongClickEventArgs e)
        {
            _customButton?.OnLongPressed();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                _customButton = e.NewElement as CustomButton;
                Control.LongClick += OnLongClick;
            }

            if (e.OldElement != null)
            {
                Control.LongClick -= OnLongClick;
            }
        }
    }
}
