// Stand-in for Xamarin.Forms.Maps Position, Distance and MapSpan: coordinates and regions on a spherical earth.
using System;

namespace Xamarin.Forms.Maps
{
	public readonly struct Position : IEquatable<Position>
	{
		/// <summary>Latitude is clamped to ±90 and longitude to ±180 degrees.</summary>
		public Position(double latitude, double longitude)
		{
			Latitude = Math.Clamp(latitude, -90d, 90d);
			Longitude = Math.Clamp(longitude, -180d, 180d);
		}

		public double Latitude { get; }
		public double Longitude { get; }

		public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
		public override bool Equals(object obj) => obj is Position other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
		public static bool operator ==(Position left, Position right) => left.Equals(right);
		public static bool operator !=(Position left, Position right) => !left.Equals(right);
	}

	public readonly struct Distance
	{
		public Distance(double meters)
		{
			Meters = meters;
		}

		public double Meters { get; }
		public double Kilometers => Meters / 1000d;

		public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000d);
	}

	/// <summary>A region: its centre and its full height and width in degrees.</summary>
	public sealed class MapSpan
	{
		/// <summary>One degree of latitude (the earth's mean circumference, 40 075 km, over 360).</summary>
		internal const double KilometersPerDegree = 40075d / 360d;

		/// <summary>About one metre: the smallest span kept.</summary>
		private const double MinimumDegrees = 0.001d / KilometersPerDegree;

		public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
		{
			Center = center;
			LatitudeDegrees = Math.Clamp(latitudeDegrees, MinimumDegrees, 90d);
			LongitudeDegrees = Math.Clamp(longitudeDegrees, MinimumDegrees, 180d);
		}

		public Position Center { get; }
		public double LatitudeDegrees { get; }
		public double LongitudeDegrees { get; }

		/// <summary>Half the shorter side of the region, the longitude side measured along the centre's parallel.</summary>
		public Distance Radius
		{
			get
			{
				var heightKm = LatitudeDegrees * KilometersPerDegree;
				var widthKm = LongitudeDegrees * KilometersPerDegree * ParallelScale(Center);
				return Distance.FromKilometers(Math.Min(heightKm, widthKm) / 2d);
			}
		}

		/// <summary>The region that reaches the given distance north, south, east and west of the centre.</summary>
		public static MapSpan FromCenterAndRadius(Position center, Distance radius)
		{
			var latitudeDegrees = 2d * radius.Kilometers / KilometersPerDegree;
			var longitudeDegrees = latitudeDegrees / ParallelScale(center);
			return new MapSpan(center, latitudeDegrees, longitudeDegrees);
		}

		/// <summary>How much shorter a degree of longitude is than one of latitude at the position (cos latitude), kept off zero at the poles.</summary>
		private static double ParallelScale(Position position) =>
			Math.Max(Math.Cos(position.Latitude * Math.PI / 180d), 1e-6);
	}
}
