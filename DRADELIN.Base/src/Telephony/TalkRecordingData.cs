using System;
using Newtonsoft.Json;

namespace DRADELIN.Base.Telephony
{
	/// <summary>
	/// Внутренняя информация о записи беседы
	/// </summary>
	public class TalkRecordingData
	{
		/// <summary> Идентификатор записи беседы </summary>
		[JsonProperty]
		public string RecordingId { get; set; }

		/// <summary>
		/// Внутренняя ссылка на запись беседы - например идентификатор Objects_Blob когда он известен
		/// </summary>
		[JsonProperty]
		public string InternalReference { get; set; }

		/// <summary>
		/// Время начала записи
		/// </summary>
		[JsonProperty]
		public DateTime? StartTime { get; set; }

		/// <summary>
		/// Время окончания записи
		/// </summary>
		[JsonProperty]
		public DateTime? EndTime { get; set; }
		
		/// <summary>
		/// Внешняя ссылка на запись телефонного разговора
		/// </summary>
		[JsonProperty]
		public RecordingLink ExternalReference { get; set; }

		/// <summary>
		/// Provider that produced the recording, serialized together with the other recording
		/// fields.
		/// </summary>
		[JsonProperty]
		public TelephonyProvider ProviderType { get; set; }

		/// <summary>
		/// Длительность записи
		/// </summary>
		[JsonIgnore]
		public TimeSpan? Duration
		{
			// Null unless both ends are known, so an unfinished recording has no duration.
			get 
			{
				if ( !StartTime.HasValue || !EndTime.HasValue )
					return null;
				// Plain subtraction: an EndTime earlier than StartTime yields a negative span.
				return EndTime.Value - StartTime.Value;
			}
		}

		/// <summary>
		/// Запись завершена (считается завершенной, если EndTime - не null)
		/// </summary>
		[JsonIgnore]
		public bool Finished 
		{
			// Only EndTime is checked, so a recording with an end but no start still counts as
			// finished.
			get { return EndTime.HasValue; }
		}
		
		/// <summary>
		/// Идентификатор файла записи из БД
		/// </summary>
		[JsonIgnore]
		public long? InternalBlobId 
		{
			get
			{
				// Null or empty reference means no stored file.
				if ( string.IsNullOrEmpty( InternalReference ) )
					return null;
				
				long id;
				// Only a numeric reference yields an id, e.g. "12345" gives 12345; any other text
				// gives null.
				if ( long.TryParse( InternalReference, out id ) )
					return id;

				return null;
			}
		}
	}
}
