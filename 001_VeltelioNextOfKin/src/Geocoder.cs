using System;
using System.Linq;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
	public static class Geocoder
	{
		private const double EarthRadiusInKilometers = 6371d;

		/// <summary>
		/// The span in degrees that a map zoom level shows: the whole 360 degrees at level 0,
		/// halved at every level.
		/// </summary>
		public static double ToDegrees(int zoom)
		{
			return 360d / Math.Pow(2, zoom);
		}

		/// <summary>
		/// Great-circle distance by the haversine formula.
		/// </summary>
		public static double DistanceInKilometers(double latitude1, double longitude1, double latitude2, double longitude2)
		{
			var dLatitude = ToRadians(latitude2 - latitude1);
			var dLongitude = ToRadians(longitude2 - longitude1);
			var a = Math.Pow(Math.Sin(dLatitude / 2), 2)
				+ Math.Cos(ToRadians(latitude1)) * Math.Cos(ToRadians(latitude2)) * Math.Pow(Math.Sin(dLongitude / 2), 2);
			return EarthRadiusInKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}

		/// <summary>
		/// The platform's address for a position, its lines joined by ", ", or only its first line;
		/// null when none is found.
		/// </summary>
		public static async Task<string> GetAddressAsync(double latitude, double longitude, bool firstLineOnly)
		{
			try
			{
				var addresses = await new Xamarin.Forms.Maps.Geocoder().GetAddressesForPositionAsync(new Xamarin.Forms.Maps.Position(latitude, longitude)).ConfigureAwait(false);
				var lines = addresses?.FirstOrDefault()?.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
				if (lines == null || lines.Length == 0)
					return null;
				return firstLineOnly ? lines[0] : string.Join(", ", lines);
			}
			catch (Exception ex)
			{
				Logger.Debug("Geocoder: " + ex.Message, true);
				return null;
			}
		}

		private static double ToRadians(double degrees) => degrees * Math.PI / 180d;
	}
}
