namespace DRADELIN.Services.Geolink
{
	/// <summary>
	/// Returns a map link for the coordinates; latitude comes first and longitude second.
	/// </summary>
	public interface IGeolinkService
	{
		/// <summary>
		/// Получение ссылки яндекс.карт
		/// </summary>
		/// <param name="latitude">Широта</param>
		/// <param name="longitude">Долгота</param>
		/// <returns>Ссылка на карту Яндекса</returns>
		string GetLink(double latitude, double longitude);
	}
}
