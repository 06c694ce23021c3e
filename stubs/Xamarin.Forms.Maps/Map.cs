// Stand-in for Xamarin.Forms.Maps Map, MapType and Pin: a view that keeps its map type and visible region for a renderer.
namespace Xamarin.Forms.Maps
{
	public enum MapType
	{
		Street,
		Satellite,
		Hybrid
	}

	public class Map : View
	{
		public static readonly BindableProperty MapTypeProperty =
			BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

		public Map(MapSpan region)
		{
			VisibleRegion = region;
		}

		public MapType MapType
		{
			get => (MapType)GetValue(MapTypeProperty);
			set => SetValue(MapTypeProperty, value);
		}

		/// <summary>The region on screen: the constructor's, then the last one moved to.</summary>
		public MapSpan VisibleRegion { get; private set; }

		public void MoveToRegion(MapSpan mapSpan)
		{
			VisibleRegion = mapSpan ?? throw new System.ArgumentNullException(nameof(mapSpan));
		}
	}

	public class Pin
	{
		public Position Position { get; set; }
		public string Label { get; set; }
		public string Address { get; set; }
	}
}
