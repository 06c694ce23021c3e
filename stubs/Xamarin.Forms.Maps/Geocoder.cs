// Stand-in for the platform reverse geocoder of Xamarin.Forms.Maps: names the position by its nearest town from a small built-in list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
	public class Geocoder
	{
		/// <summary>Beyond this distance no town is named, only the coordinates.</summary>
		private const double MaxNamedDistanceKm = 100d;
		private const double EarthRadiusKm = 6371d;

		private static readonly (string Name, double Latitude, double Longitude)[] Places =
		{
			("Oslo, Norway", 59.9139, 10.7522),
			("Bergen, Norway", 60.3913, 5.3221),
			("Trondheim, Norway", 63.4305, 10.3951),
			("Stavanger, Norway", 58.9700, 5.7331),
			("Kristiansand, Norway", 58.1467, 7.9956),
			("Tromsø, Norway", 69.6492, 18.9553),
			("Bodø, Norway", 67.2804, 14.4049),
			("Stockholm, Sweden", 59.3293, 18.0686),
			("Gothenburg, Sweden", 57.7089, 11.9746),
			("Copenhagen, Denmark", 55.6761, 12.5683),
			("Helsinki, Finland", 60.1699, 24.9384),
		};

		private static readonly string[] Compass = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };

		/// <summary>
		/// One line such as "2.3 km NE of Oslo, Norway" (just the town within 0.5 km),
		/// or "Lat 59.9132, Lon 10.7571" when no listed town is within 100 km.
		/// </summary>
		public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
		{
			var nearest = Places
				.Select(p => (p.Name, Km: DistanceKm(p.Latitude, p.Longitude, position), p.Latitude, p.Longitude))
				.OrderBy(p => p.Km).First();

			string address;
			if (nearest.Km > MaxNamedDistanceKm)
				address = string.Format(CultureInfo.InvariantCulture, "Lat {0:0.0000}, Lon {1:0.0000}", position.Latitude, position.Longitude);
			else if (nearest.Km < 0.5d)
				address = nearest.Name;
			else
				address = string.Format(CultureInfo.InvariantCulture, "{0:0.0} km {1} of {2}", nearest.Km, Compass[Bearing(nearest.Latitude, nearest.Longitude, position)], nearest.Name);

			return Task.FromResult<IEnumerable<string>>(new[] { address });
		}

		private static double Radians(double degrees) => degrees * Math.PI / 180d;

		/// <summary>Great-circle distance (haversine).</summary>
		private static double DistanceKm(double latitude, double longitude, Position to)
		{
			var dLat = Radians(to.Latitude - latitude);
			var dLon = Radians(to.Longitude - longitude);
			var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Radians(latitude)) * Math.Cos(Radians(to.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
			return 2 * EarthRadiusKm * Math.Asin(Math.Min(1d, Math.Sqrt(a)));
		}

		/// <summary>Index into Compass of the initial bearing from the town to the position.</summary>
		private static int Bearing(double latitude, double longitude, Position to)
		{
			var dLon = Radians(to.Longitude - longitude);
			var y = Math.Sin(dLon) * Math.Cos(Radians(to.Latitude));
			var x = Math.Cos(Radians(latitude)) * Math.Sin(Radians(to.Latitude)) - Math.Sin(Radians(latitude)) * Math.Cos(Radians(to.Latitude)) * Math.Cos(dLon);
			var degrees = (Math.Atan2(y, x) * 180d / Math.PI + 360d) % 360d;
			return (int)Math.Round(degrees / 45d) % 8;
		}
	}
}
