/*
 * Draws the shared CustomMap's route and pins on a Google map and builds their info windows. When
 * an element is attached, its Route and Pins lists are kept and the native map is requested. Once
 * the map is ready, InitializeMap sets it up once per element, and RefreshMap clears it and
 * redraws everything. The route is drawn as markers joined by a polyline, then the pins are drawn
 * with optional accuracy circles, and any entry can also get a bitmap text label as a second
 * marker. A "Refresh" property change repeats the redraw, and tapping an info window copies its
 * coordinates to the clipboard.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Veltelio.NextOfKin;
using Veltelio.NextOfKin.Droid;
using CustomMapRenderer = Veltelio.NextOfKin.Droid.CustomMapRenderer;
using MapRenderer = Xamarin.Forms.Maps.Android.MapRenderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
namespace Veltelio.NextOfKin.Droid
{
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        #region Constants
        /// <summary>
        /// Snippet value that marks markers for which GetInfoContents builds no custom view. It is
        /// set on labels, route markers and blue markers.
        /// </summary>
        private const string MarkerWithoutInfoWindow = "{MARKER_WITHOUT_INFO_WINDOW}";

        static readonly Color LabelTextColor = Color.Rgb(57, 57, 57);
        static readonly Color LabelBorderColor = Color.Rgb(188, 188, 188);
        static readonly Color LabelBackgroundColor = Color.White;
        static readonly Color RouteColor = Color.Rgb(136, 136, 136);

        /// <summary>
        /// Label and info-window sizes in device pixels, converted from dp in the constructor for
        /// the current screen density.
        /// </summary>
        readonly float LabelMarginX;
        readonly float LabelMarginY;
        readonly float LabelOffsetX;
        readonly float LabelCornerRadius;
        readonly float LabelBorderWidth;
        readonly float CircleBlackLabelOffsetX;
        readonly int InfoWindowPadding;
        #endregion

        /// <summary>
        /// Taken from the attached CustomMap, and RefreshMap redraws from these lists. They are set
        /// in OnElementChanged, before the map is requested.
        /// </summary>
        IList<CustomPin> _route;
        IList<CustomPin> _pins;
        /// <summary>
        /// Reset to false when the element changes, so the next OnMapReady sets up the map again
        /// for the new element.
        /// </summary>
        bool _isMapInitialized;

        #region Constructors

        public CustomMapRenderer(Context context) : base(context)
        {
            LabelMarginX = TypedValue.ApplyDimension(ComplexUnitType.Dip, 6, Context.Resources.DisplayMetrics);
            LabelMarginY = TypedValue.ApplyDimension(ComplexUnitType.Dip, 0, Context.Resources.DisplayMetrics);
            LabelOffsetX = TypedValue.ApplyDimension(ComplexUnitType.Dip, 6, Context.Resources.DisplayMetrics);
            LabelCornerRadius = TypedValue.ApplyDimension(ComplexUnitType.Dip, 4, Context.Resources.DisplayMetrics);
            LabelBorderWidth = TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, Context.Resources.DisplayMetrics);
            CircleBlackLabelOffsetX = TypedValue.ApplyDimension(ComplexUnitType.Dip, 7, Context.Resources.DisplayMetrics);
            InfoWindowPadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 4, Context.Resources.DisplayMetrics);
        }

        #endregion

        #region External Event Handlers

        /// <summary>
        /// Finds the entry behind a marker by exact position equality, searching pins before route
        /// points. If a pin and a route point share a coordinate, the pin wins. Returns null when
        /// nothing sits at exactly that coordinate.
        /// </summary>
        private CustomPin GetCustomPin(LatLng coordinate)
        {
            var position = new Xamarin.Forms.Maps.Position(coordinate.Latitude, coordinate.Longitude);

            var pin = _pins.FirstOrDefault(x => x.Pin.Position == position);

            if (pin == null)
                pin = _route.FirstOrDefault(x => x.Pin.Position == position);

            return pin;
        }
        #endregion

        #region Map
        /// <summary>
        /// Adds one marker and one label for each distinct route coordinate. The distinct points
        /// are then joined, in list order, by a single polyline in RouteColor.
        /// </summary>
        private void AddRoute()
        {
            if (!_route.Any())
                return;

            var coordinates = new List<LatLng>();

            foreach (var pin in _route)
            {
                if (pin.Pin?.Position == null)
                    continue;

                var coordinate = new LatLng(pin.Pin.Position.Latitude, pin.Pin.Position.Longitude);

                // Exact duplicates are skipped entirely. For a route A, B, A the vertices are A
                // and B, with markers and labels only for the first A and for B, so the line does
                // not run back to A.
                if (coordinates.FirstOrDefault(x => x.Latitude == coordinate.Latitude && x.Longitude == coordinate.Longitude) != null)
                    continue;

                coordinates.Add(coordinate);

                AddMarker(pin);

                AddCustomLabel(pin, CircleBlackLabelOffsetX, 0);
            }

            // Nothing is drawn when every entry was skipped for lacking a position.
            if (coordinates.Any())
            {
                var line = new PolylineOptions();
                line.Add(coordinates.ToArray());
                NativeMap.AddPolyline(line).Color = (int)RouteColor;
            }
        }
        private void AddPins()
        {
            if (!_pins.Any())
                return;

            foreach (var pin in _pins)
            {
                if (pin.Pin?.Position == null)
                    continue;

                var position = new LatLng(pin.Pin.Position.Latitude, pin.Pin.Position.Longitude);

                // Accuracy becomes the circle radius, which Google Maps reads in metres. Zero or
                // negative accuracy draws no circle.
                if (pin.Accuracy > 0)
                {
                    var circleOptions = new CircleOptions();
                    circleOptions.InvokeCenter(position);
                    circleOptions.InvokeRadius(pin.Accuracy);
                    circleOptions.InvokeStrokeWidth(2.0f);
                    circleOptions.InvokeStrokeColor(0x260000FF);
                    circleOptions.InvokeFillColor(0x0D0000FF);
                    NativeMap.AddCircle(circleOptions);
                }

                AddMarker(pin);

                // Pin labels use anchorV 0.7 and route labels use 0. A pin label therefore rises
                // mostly above its point, while a route label hangs below its point.
                AddCustomLabel(pin, LabelOffsetX, 0.7f);
            }
        }
        /// <summary>
        /// Chooses the icon by pin type. Black and any unlisted type get the sentinel snippet and a
        /// centre anchor, so the icon is centred on the point. Red, Yellow and Green keep the
        /// marker's default bottom-centre anchor.
        /// </summary>
        private void AddMarker(CustomPin pin)
        {
            var position = new LatLng(pin.Pin.Position.Latitude, pin.Pin.Position.Longitude);

            var markerOptions = new MarkerOptions();
            markerOptions.SetPosition(position);

            if (!string.IsNullOrEmpty(pin.Pin.Label))
            {
                markerOptions.SetTitle(pin.Pin.Label);
            }

            int iconResId;

            switch (pin.PinType)
            {
                case CustomPinType.Red:
                    iconResId = Resource.Drawable.pin_red;
                    break;
                case CustomPinType.Yellow:
                    iconResId = Resource.Drawable.pin_yellow;
                    break;
                case CustomPinType.Green:
                    iconResId = Resource.Drawable.pin_green;
                    break;
                case CustomPinType.Black:
                    iconResId = Resource.Drawable.marker_route;
                    markerOptions.SetSnippet(MarkerWithoutInfoWindow);
                    markerOptions.Anchor(0.5f, 0.5f);
                    break;
                default:
                    iconResId = Resource.Drawable.marker_blue;
                    markerOptions.SetSnippet(MarkerWithoutInfoWindow);
                    markerOptions.Anchor(0.5f, 0.5f);
                    break;
            }

            markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(iconResId));
            markerOptions.SetAlpha(pin.Alpha);

            NativeMap.AddMarker(markerOptions);
        }
        private void AddCustomLabel(CustomPin pin, float offsetX, float anchorV)
        {
            var text = pin.CustomLabel;

            if (string.IsNullOrEmpty(text))
                return;

            var position = new LatLng(pin.Pin.Position.Latitude,
                pin.Pin.Position.Longitude);

            var layoutTextPaint = new TextPaint();
            layoutTextPaint.Color = LabelTextColor;
            layoutTextPaint.AntiAlias = true;
            layoutTextPaint.SetTypeface(Font.RobotoBold);
            layoutTextPaint.TextSize = Font.ConvertToPixels(Context, 11);

            var longestLine = text.GetLineWithMaxLength();
            var bounds = new Rect();
            // Only the line returned by GetLineWithMaxLength is measured. StaticLayout then lays
            // out the text at that width and centres each line.
            layoutTextPaint.GetTextBounds(longestLine, 0, longestLine.Length, bounds);

            var layoutWidth = bounds.Width() + (LabelMarginX + LabelBorderWidth) * 2;
            var layout = new StaticLayout(text, layoutTextPaint, (int)Math.Ceiling(layoutWidth), Layout.Alignment.AlignCenter,
                1.0f, 0.0f, false);

            // The bitmap is widened only after the layout is built, so the text keeps its width
            // and the extra space becomes the transparent left gap.
            layoutWidth += offsetX;
            var layoutHeight = layout.Height + (LabelMarginY + LabelBorderWidth) * 2;

            var labelBmp = Bitmap.CreateBitmap((int)Math.Ceiling(layoutWidth), (int)Math.Ceiling(layoutHeight), Bitmap.Config.Argb8888);

            var textBgPaint = new Paint();
            textBgPaint.Color = LabelBackgroundColor;
            textBgPaint.SetStyle(Paint.Style.Fill);

            var textBorderPaint = new Paint();
            textBorderPaint.Color = LabelBorderColor;
            textBorderPaint.SetStyle(Paint.Style.Stroke);
            textBorderPaint.StrokeWidth = LabelBorderWidth;

            var labelCanvas = new Canvas(labelBmp);
            // The background is drawn first, inset by the border width, and the border stroke is
            // drawn over it on the outer rectangle.
            labelCanvas.DrawRoundRect(new RectF(offsetX + LabelBorderWidth, LabelBorderWidth, layoutWidth - LabelBorderWidth, layoutHeight - LabelBorderWidth),
                LabelCornerRadius, LabelCornerRadius, textBgPaint);
            labelCanvas.DrawRoundRect(new RectF(offsetX, 0, layoutWidth, layoutHeight),
                LabelCornerRadius, LabelCornerRadius, textBorderPaint);
            // Moves the origin past the transparent gap so the text lands inside the box.
            labelCanvas.Translate(offsetX, LabelMarginY);
            layout.Draw(labelCanvas);

            var markerOptions = new MarkerOptions();
            markerOptions.SetPosition(position);
            markerOptions.SetSnippet(MarkerWithoutInfoWindow);
            // The vertical anchor is divided by the line count. With anchorV 0.7, a one-line label
            // anchors at 0.7 of its height and a two-line label at 0.35, which keeps the position
            // near the first line.
            markerOptions.Anchor(0, anchorV / text.GetLinesCount());
            markerOptions.SetIcon(BitmapDescriptorFactory.FromBitmap(labelBmp));
            // The label has its own alpha, separate from the pin marker's alpha.
            markerOptions.SetAlpha(pin.CustomLabelAlpha);

            NativeMap.AddMarker(markerOptions);
        }

        #endregion

        #region DataBinding

        private void ClearMap()
        {
            NativeMap.Clear();
        }

        /// <summary>
        /// NativeMap is null until the map is ready, so earlier refreshes are skipped; OnMapReady
        /// draws the lists anyway. Clearing first makes each call rebuild everything rather than
        /// add duplicate markers.
        /// </summary>
        private void RefreshMap()
        {
            if (NativeMap != null)
            {
                ClearMap();
                AddRoute();
                AddPins();
            }
        }
        #endregion // DataBinding

        #region Info Window
        private TextView CreateTextView(string text, Typeface typeface)
        {
            var view = new TextView(Context);
            view.SetTypeface(typeface, typeface.Style);
            view.SetTextSize(ComplexUnitType.Dip, 14);
            view.Text = text;
            view.SetTextColor(Android.Graphics.Color.Black);
            return view;
        }

        private TextView CreateCaptionView(string text)
        {
            return CreateTextView(text + ": ", Font.RobotoBold);
        }

        private TextView CreateValueView(string text)
        {
            return CreateTextView(text, Font.Roboto);
        }

        /// <summary>
        /// Builds a horizontal row from a bold "caption: " view and a regular value view, leaving
        /// out whichever part is empty. A null value gives a heading row with only the caption, and
        /// a null caption gives a row with only the value.
        /// </summary>
        private LinearLayout CreateRowView(string text, string value)
        {
            var layout = new LinearLayout(Context);

            if (!string.IsNullOrEmpty(text))
            {
                layout.AddView(CreateCaptionView(text));
            }

            if (!string.IsNullOrEmpty(value))
            {
                layout.AddView(CreateValueView(value));
            }

            return layout;
        }
        #endregion // Info Window

        #region Map initialization
        private void InitializeMap()
        {
            // OnMapReady can run again for the same element; this guard keeps the setup to one
            // pass per element.
            if (_isMapInitialized)
                return;

            _isMapInitialized = true;
            // Removing the handler before adding it keeps exactly one subscription if this runs
            // again on the same native map.
            NativeMap.InfoWindowClick -= OnInfoWindowClick;
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            // Makes the map call GetInfoWindow and GetInfoContents on this renderer for each
            // marker's info window.
            NativeMap.SetInfoWindowAdapter(this);

            // Map types other than these three leave the native map type unchanged.
            switch (Element.MapType)
            {
                case MapType.Street:
                    NativeMap.MapType = GoogleMap.MapTypeNormal;
                    break;
                case MapType.Satellite:
                    NativeMap.MapType = GoogleMap.MapTypeSatellite;
                    break;
                case MapType.Hybrid:
                    NativeMap.MapType = GoogleMap.MapTypeHybrid;
                    break;
            }

            NativeMap.UiSettings.ZoomControlsEnabled = false;
            NativeMap.UiSettings.MapToolbarEnabled = false;
        }
        private void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            // Invariant culture keeps '.' as the decimal separator on every locale, for example
            // "52.37, 4.89".
            Clipboard.SetTextAsync(FormattableString.Invariant($"{e.Marker.Position.Latitude}, {e.Marker.Position.Longitude}"));
        }
        #endregion

        #region Overriden Methods

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null && NativeMap != null)
            {
                // Drops the old element's drawing and click handler before the new element's pins
                // are taken over; the setup runs again when the map is ready for the new element.
                ClearMap();
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
                _isMapInitialized = false;
            }

            if (e.NewElement != null)
            {
                var customMap = (CustomMap)e.NewElement;
                _route = customMap.Route;
                _pins = customMap.Pins;
                // OnMapReady runs once the native map is available and does the first draw.
                Control.GetMapAsync(this);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only a property named "Refresh" triggers a redraw; every other change goes only to
            // the base renderer.
            if (e.PropertyName.Equals("Refresh"))
            {
                RefreshMap();
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            // Setup runs first, then the current route and pins are drawn.
            InitializeMap();
            RefreshMap();
        }

        /// <summary>
        /// Returns null, which hands the marker back to the map's default info-window handling, in
        /// three cases: sentinel-snippet markers, markers that match no entry, and Blue or Black
        /// pins.
        /// </summary>
        public View GetInfoContents(Marker marker)
        {
            if (string.Compare(marker.Snippet, MarkerWithoutInfoWindow, StringComparison.Ordinal) == 0)
                return null;

            var pin = GetCustomPin(marker.Position);

            if (pin == null)
                return null;

            if (pin.PinType is CustomPinType.Blue or CustomPinType.Black)
                return null;

            var address = pin.Pin.Address;
            var latitude = marker.Position.Latitude;
            var longitude = marker.Position.Longitude;

            var layout = new LinearLayout(Context);
            layout.Orientation = Orientation.Vertical;
            layout.SetPadding(InfoWindowPadding, InfoWindowPadding, InfoWindowPadding, InfoWindowPadding);

            if (!string.IsNullOrEmpty(address))
            {
                // Splits the address at ", " onto separate lines, so "Main St 1, 1000 Town"
                // becomes two lines. The result is written back to the pin so later openings reuse
                // it.
                address = string.Join('\n', address.Split(", "));

                pin.Pin.Address = address;

                layout.AddView(CreateRowView(AppResources.Address, null));
                layout.AddView(CreateRowView(null, address));
            }

            layout.AddView(CreateRowView(AppResources.Latitude, latitude.ToString(CultureInfo.InvariantCulture)));
            layout.AddView(CreateRowView(AppResources.Longitude, longitude.ToString(CultureInfo.InvariantCulture)));
            layout.AddView(CreateRowView(AppResources.SAT, pin.NumberOfSatellites.ToString(CultureInfo.InvariantCulture)));
            layout.AddView(CreateRowView(AppResources.PositionPrecision, pin.PositionPrecision));

            // Without a stored address the window opens with coordinates only while a background
            // lookup runs. If that lookup finds an address, it stores it on the pin and then, on
            // the main thread, reopens the window if it is still shown. Reopening calls this
            // method again, which now adds the address rows. This step is needed because the map
            // draws the returned view as an image and does not track later changes to it.
            if (string.IsNullOrEmpty(address))
            {
                Task.Run(async () =>
                {
                    address = await Geocoder.GetAddressAsync(latitude, longitude, false).ConfigureAwait(false);

                    if (!string.IsNullOrEmpty(address))
                    {
                        if (pin != null)
                        {
                            pin.Pin.Address = address;
                        }

                        if (marker != null)
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                if (marker.IsInfoWindowShown)
                                {
                                    marker.HideInfoWindow();
                                    marker.ShowInfoWindow();
                                }
                            });
                        }
                    }
                });
            }

            return layout;
        }

        /// <summary>
        /// Null lets the map use its default window frame, filled with the view from
        /// GetInfoContents.
        /// </summary>
        public View GetInfoWindow(Marker marker)
        {
            return null;
        }

        #endregion // Overriden Methods
    }
}
