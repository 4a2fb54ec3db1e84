using Newtonsoft.Json;
using System;
using OBBELOR.Libs;
using DRADELIN.Services.Geolink;

namespace DRADELIN.Base.Observers
{
	/// <summary>
	/// Класс состояния маяков
	/// </summary>
	public class ObserverState
	{
		/// <summary>
		/// Идентификатор терминала.
		/// В качестве IMEI, Serial Number или Phone Number
		/// </summary>
		public string Id { get; set; } = "";

		/// <summary>
		/// ID (ключ) записи с маяком в модуле контроля и диспетчеризации
		/// </summary>
		public string AlternateId { get; set; } = "";

		/// <summary>
		/// Состояние маяков
		/// </summary>
		public ObserverHealthStates State { get; set; }

		/// <summary>
		/// Состояние маяков (был ли переход в другое состояение)
		/// </summary>
		[JsonIgnore]
		public bool StateChanged { get; set; }

		/// <summary>
		/// Значения в состояние маяков изменились (предыдущие значения и новые значения не равны)
		/// </summary>
		[JsonIgnore]
		public bool ValuesChanged { get; set; }

		/// <summary>
		/// Дата последней активности маяка
		/// </summary>
		public DateTime LastActiveTime { get; set; } = DateTime2.MinSystemDate;

		/// <summary>
		/// Дата обновления состояния
		/// </summary>
		public DateTime UpdateTime { get; set; } = DateTime2.MinSystemDate;

		/// <summary>
		/// Дата последней проверки
		/// </summary>
		public DateTime LastCheckDate { get; set; } = DateTime2.MinSystemDate;

		/// <summary>
		/// Широта
		/// </summary>
		public decimal Latitude { get; set; }

		/// <summary>
		/// Долгота
		/// </summary>
		public decimal Longitude { get; set; }

		/// <summary>
		/// Провайдер
		/// </summary>
		public string ProviderKey { get; set; } = "";

		/// <summary>
		/// Геоссылка
		/// </summary>
		[JsonIgnore]
		public string GeoLink
		{
			// Coordinates of zero or below are treated as unset, so positions in the southern or
			// western hemispheres get no link.
			get
			{
				//выводим ссылку только в том случае если координаты были заданы (больше 0)
				if (Latitude <= 0 || Longitude <= 0)
				{
					return "";
				}

				GeolinkService geolinkService = new GeolinkService();
				return geolinkService.GetLink(Convert.ToDouble(Latitude), Convert.ToDouble(Longitude));
			}
		}

        /// <summary>
        /// Состоятельно ли состояние терминала
        /// </summary>
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // Valid only when the state is known and all three timestamps have moved off the
                // system minimum date.
                return State != ObserverHealthStates.Unknown 
                    && !UpdateTime.Equals(DateTime2.MinSystemDate)
                    && !LastActiveTime.Equals(DateTime2.MinSystemDate)
                    && !LastCheckDate.Equals(DateTime2.MinSystemDate);
            }
        }

        /// <summary>
        /// Режим работы оборудования с маяком
        /// </summary>
        public int WorkMode { get; set; }

        /// <summary>
        /// Получить координаты в строковом представлении
        /// </summary>
        public string GetGeoStringView(string format = "0.####", System.IFormatProvider cultureInfo = null)
        {
            // Uses the same rule as GeoLink: coordinates of zero or below give the configured
            // unknown text.
            if (Latitude <= 0 || Longitude <= 0)
            {
                return DRADELIN.Base.Config.UnknownDefaultString;
            }
            // A null format or culture falls back to "0.####" and the current UI culture; for
            // example, 55.75580 prints as 55.7558.
            return Latitude.ToString(format ?? "0.####", cultureInfo ?? System.Globalization.CultureInfo.CurrentUICulture)
                + ", " + Longitude.ToString(format ?? "0.####", cultureInfo ?? System.Globalization.CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Проверить, изменилось ли состояние маяка
        /// </summary>
        public bool IsChanged(ObserverState currentState)
        {
            // Compares only activity time, coordinates, state and provider. UpdateTime,
            // LastCheckDate, WorkMode and the ids are ignored.
            if (currentState == null)
            {
                return true;
            }

            bool result = false;
            if (currentState.LastActiveTime != LastActiveTime ||
                currentState.Latitude != Latitude || currentState.Longitude != Longitude ||
                currentState.State != State || currentState.ProviderKey != ProviderKey)
            {
                result = true;
            }
            return result;
        }
        
        public override string ToString()
        {
            return Id;
        }
    }
}
