using System.Globalization;

namespace DRADELIN.Services.Geolink
{
	/// <summary>
	/// Ссылка на Яндекс.Карты с меткой в точке с заданными координатами.
	/// </summary>
	public class GeolinkService : IGeolinkService
	{
		/// <summary>
		/// Адрес Яндекс.Карт; задаётся настройкой, чтобы ссылки можно было направить на другой хост.
		/// </summary>
		public static string MapsUrl = "https://yandex.ru/maps/";

		/// <summary>
		/// Масштаб карты в ссылке.
		/// </summary>
		public static int Zoom = 16;

		/// <inheritdoc />
		public string GetLink(double latitude, double longitude)
		{
			// Яндекс.Карты принимают в параметрах ll и pt сначала долготу, затем широту, с точкой
			// в качестве десятичного разделителя.
			var point = longitude.ToString("0.######", CultureInfo.InvariantCulture) + "," + latitude.ToString("0.######", CultureInfo.InvariantCulture);
			return MapsUrl + "?ll=" + point + "&pt=" + point + "&z=" + Zoom.ToString(CultureInfo.InvariantCulture);
		}
	}
}
