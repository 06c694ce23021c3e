/*
 * Extends the Xamarin.Forms map with two pin lists, camera moves and a stored map type. The
 * constructors pick the starting region: a default centre at zoom level 5, a caller-given zoom at
 * that centre, or a caller-given position at zoom level 18. Geocoder.ToDegrees converts each zoom
 * level to a degree span. MoveToCenter frames every entry of Pins and Route together, while
 * MoveToPosition centres on one point and does not zoom in. ToggleMapType cycles the map type and
 * stores it in the user settings, and GetMapTypeString gives the localized name of the current
 * type.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Veltelio.NextOfKin
{
	public class CustomMap : Map
	{
        private readonly static Xamarin.Forms.Maps.Position DefaultPosition = new Xamarin.Forms.Maps.Position(59.9132, 10.7571);
        /// <summary>
        /// DefaultZoom is a compile-time constant, so it can be read here even though it is
        /// declared further down.
        /// </summary>
        private readonly static double DefaultDegrees = Geocoder.ToDegrees(DefaultZoom);
        private readonly static double DefaultRouteDegrees = Geocoder.ToDegrees(DefaultRouteZoom);
		private readonly static MapSpan DefaultRegion = new MapSpan(DefaultPosition, DefaultDegrees, DefaultDegrees);

        public const string RefreshPropertyName = "Refresh";

        private const int DefaultZoom = 5;

        private const int DefaultRouteZoom = 18;

		/// <summary>
		/// Each constructor creates both lists and they have no setter, so they are never null.
		/// Callers fill them, and MoveToCenter reads both.
		/// </summary>
		public List<CustomPin> Pins { get; }

		public List<CustomPin> Route { get; }

		public CustomMap() : base(DefaultRegion)
		{
			Pins = new List<CustomPin>();
			Route = new List<CustomPin>();
		}

		public CustomMap(int zoom) : base(new MapSpan(DefaultPosition, Geocoder.ToDegrees(zoom), Geocoder.ToDegrees(zoom)))
		{
			Pins = new List<CustomPin>();
			Route = new List<CustomPin>();
		}

		public CustomMap(Xamarin.Forms.Maps.Position position) : base(new MapSpan(position, DefaultRouteDegrees, DefaultRouteDegrees))
		{
			Pins = new List<CustomPin>();
			Route = new List<CustomPin>();
		}

        /// <summary>
        /// Store map type to user settings
        /// </summary>
        private void StoreMapType()
        {
            // Uses a new UserSettings when none is loaded. It then assigns the settings back, so
            // App.UserSettings matches what was just stored.
            var settings = App.UserSettings ?? new UserSettings();
            settings.MapType = MapType;
            UserSettingsManager.StoreSettings(settings);
            App.UserSettings = settings;
        }

        public void Refresh()
        {
            // No bindable property carries this name. Raising it only notifies PropertyChanged
            // listeners that check for RefreshPropertyName.
            OnPropertyChanged(RefreshPropertyName);
        }

        /// <summary>
        /// Move to center of all pins
        /// </summary>
        public void MoveToCenter()
		{
			// There is nothing to frame when both lists are empty, and Min and Max below would
			// throw on an empty sequence.
			if (!(Pins.Any() || Route.Any()))
			{
				return;
			}

			// The latitudes and longitudes of both lists are pooled, so the bounding box covers
			// pins and route points together.
			var latitudes = Pins.Select(x => x.Pin.Position.Latitude).ToList();
			latitudes.AddRange(Route.Select(x => x.Pin.Position.Latitude).ToList());
			var longitudes = Pins.Select(x => x.Pin.Position.Longitude).ToList();
			longitudes.AddRange(Route.Select(x => x.Pin.Position.Longitude).ToList());

			var minLat = latitudes.Min();
			var maxLat = latitudes.Max();
			var centerLat = (minLat + maxLat) / 2;

			var minLong = longitudes.Min();
			var maxLong = longitudes.Max();
			var centerLong = (minLong + maxLong) / 2;

			// The distance between the box's opposite corners is halved to give the radius, so a
			// span centred on the box midpoint reaches out to the corners. For example, latitudes
			// 10 and 12 give a centreLat of 11.
			var radiusInKm = Geocoder.DistanceInKilometers(minLat, minLong, maxLat, maxLong);

			MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(centerLat, centerLong), Distance.FromKilometers(radiusInKm / 2)));
		}

        /// <summary>
        /// Move to custom position with given radius, if zero, stay at current radius
        /// </summary>
        /// <param name="position">Position</param>
        /// <param name="radiusInKilometers">Radius in kilometers</param>
		public void MoveToPosition(Xamarin.Forms.Maps.Position position, double radiusInKilometers)
        {
            // A positive radius acts as a minimum: if the visible region is already wider, its
            // radius is kept. For example, asking for 2 km while 5 km is visible moves to the
            // position but stays at 5 km.
            if (radiusInKilometers > 0)
            {
                var radiusTarget = Distance.FromKilometers(radiusInKilometers);
                if (VisibleRegion != null)
                {
                    if (VisibleRegion.Radius.Kilometers > radiusInKilometers)
                    {
                        radiusTarget = VisibleRegion.Radius;
                    }
                }
                MoveToRegion(MapSpan.FromCenterAndRadius(position, radiusTarget));
            }
            else if (VisibleRegion != null)
            {
                // A zero or negative radius reuses the current degree spans, so only the centre
                // changes.
                MoveToRegion(new MapSpan(position, VisibleRegion.LatitudeDegrees, VisibleRegion.LongitudeDegrees));
            }
            else
            {
                // With no visible region yet, the route zoom level's span is used.
                MoveToRegion(new MapSpan(position, DefaultRouteDegrees, DefaultRouteDegrees));
            }
        }

        /// <summary>
        /// Get map type descriptor
        /// </summary>
        /// <returns>Map type string</returns>
        public string GetMapTypeString()
		{
			// Any map type outside these three cases falls through to the street label.
			switch (MapType)
			{
				case MapType.Street:
					return AppResources.MapStreet;
				case MapType.Satellite:
					return AppResources.MapSatellite;
				case MapType.Hybrid:
					return AppResources.MapHybrid;
			}
			return AppResources.MapStreet;
		}

        /// <summary>
        /// Toggle map type and store it
        /// </summary>
		public void ToggleMapType()
		{
			// Cycles Street, Satellite, Hybrid and back to Street. Any other type is left
			// unchanged but is still stored.
			if (MapType == MapType.Street)
			{
				MapType = MapType.Satellite;
			}
			else if (MapType == MapType.Satellite)
			{
				MapType = MapType.Hybrid;
			}
			else if (MapType == MapType.Hybrid)
			{
				MapType = MapType.Street;
			}
            StoreMapType();
        }
	}
}
