// Stands in for GeoCoordinate of the .NET Framework's System.Device assembly (System.Device.Location),
// which Mono does not ship: a point given by latitude and longitude and the great-circle distance
// between two points.
using System;

namespace System.Device.Location
{
	public class GeoCoordinate
	{
		// Earth radius in meters used for the distance.
		private const double EarthRadius = 6376500.0;

		public double Latitude { get; }
		public double Longitude { get; }

		public GeoCoordinate(double latitude, double longitude)
		{
			if (double.IsNaN(latitude) || latitude < -90.0 || latitude > 90.0)
				throw new ArgumentOutOfRangeException(nameof(latitude), "Latitude must be between -90 and 90.");
			if (double.IsNaN(longitude) || longitude < -180.0 || longitude > 180.0)
				throw new ArgumentOutOfRangeException(nameof(longitude), "Longitude must be between -180 and 180.");

			Latitude = latitude;
			Longitude = longitude;
		}

		/// <summary>
		/// Distance in meters to the other point along the earth's surface (haversine formula).
		/// </summary>
		public double GetDistanceTo(GeoCoordinate other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			var lat1 = Latitude * Math.PI / 180.0;
			var lat2 = other.Latitude * Math.PI / 180.0;
			var dLat = lat2 - lat1;
			var dLon = (other.Longitude - Longitude) * Math.PI / 180.0;

			var a = Math.Pow(Math.Sin(dLat / 2.0), 2.0) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2.0), 2.0);
			return EarthRadius * 2.0 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1.0 - a));
		}
	}
}
