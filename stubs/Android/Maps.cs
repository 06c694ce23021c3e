// Stand-in for Google Play services maps (Android.Gms.Maps): a GoogleMap that keeps the markers, circles and lines added to it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;

namespace Android.Gms.Maps
{
	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap map);
	}

	public class UiSettings : Java.Lang.Object
	{
		/// <summary>
		/// These setters ignore their values, where the real map shows or hides the controls.
		/// </summary>
		public bool ZoomControlsEnabled { set { } }
		public bool MapToolbarEnabled { set { } }
	}

	public class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeNormal = 1, MapTypeSatellite = 2, MapTypeHybrid = 4;
		public int MapType { get; set; } = MapTypeNormal;
		public UiSettings UiSettings { get; } = new UiSettings();
		public List<Marker> Markers { get; } = new List<Marker>();
		public List<Circle> Circles { get; } = new List<Circle>();
		public List<Polyline> Polylines { get; } = new List<Polyline>();
		public IInfoWindowAdapter InfoWindowAdapter { get; private set; }
		public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

		public Marker AddMarker(MarkerOptions options)
		{
			var marker = new Marker(this, options);
			Markers.Add(marker);
			return marker;
		}
		public Circle AddCircle(CircleOptions options) { var c = new Circle(options); Circles.Add(c); return c; }
		public Polyline AddPolyline(PolylineOptions options) { var p = new Polyline(options); Polylines.Add(p); return p; }
		public void Clear() { Markers.Clear(); Circles.Clear(); Polylines.Clear(); }
		public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;
		/// <summary>The user taps the marker's open info window.</summary>
		public void ClickInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));

		public interface IInfoWindowAdapter
		{
			Android.Views.View GetInfoContents(Marker marker);
			Android.Views.View GetInfoWindow(Marker marker);
		}

		public class InfoWindowClickEventArgs : EventArgs
		{
			public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
			public Marker Marker { get; }
		}
	}

	/// <summary>The map's view: GetMapAsync answers on the main thread with its one map.</summary>
	public class MapView : Android.Views.View
	{
		readonly GoogleMap _map = new GoogleMap();
		public MapView(Context context) : base(context) { }
		public void GetMapAsync(IOnMapReadyCallback callback) => Android.OS.Looper.Post(() => callback.OnMapReady(_map));
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng : Java.Lang.Object
	{
		public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
		public double Latitude { get; }
		public double Longitude { get; }
		public override string ToString() => FormattableString.Invariant($"{Latitude:0.######},{Longitude:0.######}");
	}

	public class BitmapDescriptor : Java.Lang.Object
	{
		public int ResourceId { get; internal set; }
		public Bitmap Bitmap { get; internal set; }
	}

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor FromResource(int id) => new BitmapDescriptor { ResourceId = id };
		public static BitmapDescriptor FromBitmap(Bitmap bitmap) => new BitmapDescriptor { Bitmap = bitmap };
	}

	public class MarkerOptions : Java.Lang.Object
	{
		internal LatLng Position;
		internal string Title, Snippet;
		internal float Alpha = 1f;
		internal BitmapDescriptor Icon;
		public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
		public MarkerOptions SetTitle(string title) { Title = title; return this; }
		public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
		/// <summary>
		/// The anchor is ignored, and the marker keeps no anchor point.
		/// </summary>
		public MarkerOptions Anchor(float u, float v) => this;
		public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
		public MarkerOptions SetAlpha(float alpha) { Alpha = alpha; return this; }
	}

	public class Marker : Java.Lang.Object
	{
		readonly GoogleMap _map;
		internal Marker(GoogleMap map, MarkerOptions o)
		{
			_map = map;
			Position = o.Position; Title = o.Title; Snippet = o.Snippet; Icon = o.Icon; Alpha = o.Alpha;
		}
		public LatLng Position { get; }
		public string Title { get; }
		public string Snippet { get; }
		public BitmapDescriptor Icon { get; }
		public float Alpha { get; }
		public bool IsInfoWindowShown { get; private set; }
		/// <summary>The open info window's view, from the map's adapter.</summary>
		public Android.Views.View InfoWindow { get; private set; }

		/// <summary>As the map does (one window open at a time): the adapter's window, else its contents, else the title and snippet.</summary>
		public void ShowInfoWindow()
		{
			var adapter = _map.InfoWindowAdapter;
			_map.Markers.ForEach(m => m.HideInfoWindow());
			InfoWindow = adapter?.GetInfoWindow(this) ?? adapter?.GetInfoContents(this);
			IsInfoWindowShown = InfoWindow != null || Title != null;
		}

		public void HideInfoWindow() { IsInfoWindowShown = false; InfoWindow = null; }
	}

	public class CircleOptions : Java.Lang.Object
	{
		internal LatLng Center;
		internal double Radius;
		public CircleOptions InvokeCenter(LatLng center) { Center = center; return this; }
		public CircleOptions InvokeRadius(double radius) { Radius = radius; return this; }
		/// <summary>
		/// Stroke width, stroke color and fill color are dropped: a circle here keeps only its
		/// center and radius.
		/// </summary>
		public CircleOptions InvokeStrokeWidth(float width) => this;
		public CircleOptions InvokeStrokeColor(int color) => this;
		public CircleOptions InvokeFillColor(int color) => this;
	}

	public class Circle : Java.Lang.Object
	{
		internal Circle(CircleOptions o) { Center = o.Center; Radius = o.Radius; }
		public LatLng Center { get; }
		public double Radius { get; }
	}

	public class PolylineOptions : Java.Lang.Object
	{
		internal readonly List<LatLng> Points = new List<LatLng>();
		public PolylineOptions Add(params LatLng[] points) { Points.AddRange(points); return this; }
	}

	public class Polyline : Java.Lang.Object
	{
		internal Polyline(PolylineOptions o) { Points = o.Points.ToList(); }
		public IList<LatLng> Points { get; }
		public int Color { get; set; }
	}
}
