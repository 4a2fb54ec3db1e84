/*
 * Json.NET data classes that map the remote API's snake_case JSON keys onto properties through
 * JsonProperty, so renaming a property is harmless but changing a key string breaks reading. The
 * V3 classes wrap their payload in an envelope with a success flag and a data member: fines nest
 * as FineV3, then a dictionary of AutoOffensesV3, each holding a dictionary of OffenseInfo;
 * travels nest as CkadTravel, then a dictionary of AutoListItem pairing a CarV3 with a dictionary
 * of Travel. Classes without the V3 suffix describe a layout with no success flag, with cars under
 * data.autos and fines directly under auto_list.
 */
namespace DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd.Dto
{
	using Newtonsoft.Json;
	using System;
	using System.Collections.Generic;

	public class AutoOffenses
	{
		[JsonProperty("auto_id")]
		public long AutoId { get; set; }

		[JsonProperty("auto_cdi")]
		public string AutoCdi { get; set; }

		/// <summary>
		/// The property is named AutoGosNumber but reads the auto_number key; Json.NET matches on
		/// the key string, not the property name.
		/// </summary>
		[JsonProperty("auto_number")]
		public string AutoGosNumber { get; set; }

		[JsonProperty("auto_group_id")]
		public long AutoGroupId { get; set; }

		[JsonProperty("custom")]
		public string Custom { get; set; }

		/// <summary>
		/// A JSON object whose member names become the dictionary keys; the V3 service reads only
		/// the Values of the V3 counterpart and ignores the keys.
		/// </summary>
		[JsonProperty("offense_list")]
		public Dictionary<string, OffenseInfo> OffenseList { get; set; }
	}

	public class AutoOffensesV3
	{
		[JsonProperty("auto_id")]
		public long AutoId { get; set; }
		
		[JsonProperty("auto_number")]
		public string AutoNumber { get; set; }
		
		[JsonProperty("auto_cdi")]
		public string AutoCdi { get; set; }
		
		[JsonProperty("auto_group_id")]
		public long AutoGroupId { get; set; }

		[JsonProperty("offense_list")]
		public Dictionary<string, OffenseInfo> OffenseList { get; set; }
	}

	public class FinesResponse
	{
		[JsonProperty("today_date")]
		public string TodayDate { get; set; }

		[JsonProperty("auto_list")]
		public Dictionary<string, AutoOffenses> AutoList { get; set; }
	}

	/// <summary>
	/// Envelope for the V3 fines reply; the service walks Data.AutoList.Values, so the dictionary
	/// keys carry no meaning there.
	/// </summary>
	public class FinesResponseV3
	{
		[JsonProperty("success")]
		public bool Success { get; set; }

		[JsonProperty("data")]
		public FineV3 Data { get; set; }
	}	
	
	public class FineV3
	{
		[JsonProperty("today_date")]
		public string TodayDate { get; set; }

		[JsonProperty("auto_list")]
		public Dictionary<string, AutoOffensesV3> AutoList { get; set; }
	}

	/// <summary>
	/// Matches bodies shaped like {"errors":{"request":...}}, the same leading text that the V3
	/// service's HandleActionResponse treats as a failed call.
	/// </summary>
	public class ErrorResponse
	{
		[JsonProperty("errors")]
		public Errors Errors { get; set; }
	}

	public class Errors
	{
		[JsonProperty("request")]
		public string Request { get; set; }
	}

	public class AutoResponse
	{
		[JsonProperty("data")]
		public AutoResponseData Data { get; set; }
	}

	public class AutoResponseV3
	{
		[JsonProperty("success")]
		public bool Success { get; set; }

		[JsonProperty("data")]
		public List<AutoV3> Data { get; set; }
	}

	public class AutoResponseData
	{
		[JsonProperty("autos")]
		public Dictionary<string, Auto> Autos { get; set; }
	}

	/// <summary>
	/// Nearly every field is a string; only Uploaded and DateAdded are typed, and since neither
	/// long nor DateTimeOffset is nullable, a JSON null in either makes Json.NET throw for the
	/// whole reply.
	/// </summary>
	public class Auto
	{
		[JsonProperty("auto_id")]
		public string AutoId { get; set; }

		[JsonProperty("partner_id")]
		public string PartnerId { get; set; }

		[JsonProperty("group_id")]
		public string GroupId { get; set; }

		[JsonProperty("auto_type")]
		public string AutoType { get; set; }

		[JsonProperty("auto_number")]
		public string AutoNumber { get; set; }

		[JsonProperty("auto_region")]
		public string AutoRegion { get; set; }

		[JsonProperty("auto_cdi")]
		public string AutoCdi { get; set; }

		[JsonProperty("voditel_number")]
		public string VoditelNumber { get; set; }

		[JsonProperty("kpp")]
		public string Kpp { get; set; }

		[JsonProperty("inn")]
		public string Inn { get; set; }

		[JsonProperty("madi")]
		public string Madi { get; set; }

		[JsonProperty("pozyvnoy")]
		public string Pozyvnoy { get; set; }

		[JsonProperty("voditel")]
		public string Voditel { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("phone")]
		public string Phone { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("uploaded")]
		public long Uploaded { get; set; }

		[JsonProperty("date_deleted")]
		public string DateDeleted { get; set; }

		[JsonProperty("date_last_send")]
		public string DateLastSend { get; set; }

		[JsonProperty("date_added")]
		public DateTimeOffset DateAdded { get; set; }

		[JsonProperty("valid_number")]
		public string ValidNumber { get; set; }

		[JsonProperty("auto_vin")]
		public string AutoVin { get; set; }
	}
	public class AutoV3
	{
		[JsonProperty("id")]
		public string AutoId { get; set; }
		
		[JsonProperty("group_id")]
		public string GroupId { get; set; }
		
		[JsonProperty("auto_cdi")]
		public string AutoCdi { get; set; }
		
		[JsonProperty("auto_number")]
		public string AutoNumber { get; set; }
		
		[JsonProperty("auto_region")]
		public string AutoRegion { get; set; }
		
		[JsonProperty("auto_name")]
		public string AutoName { get; set; }
		
		[JsonProperty("valid_number")]
		public string ValidNumber { get; set; }
		
		[JsonProperty("check_platon")]
		public string CheckPlaton { get; set; }
		
		[JsonProperty("owner_inn")]
		public string OwnerInn { get; set; }
		
		[JsonProperty("auto_vin")]
		public string AutoVin { get; set; }
		
		[JsonProperty("check_auto")]
		public string CheckAuto { get; set; }
		
		[JsonProperty("check_pass")]
		public string CheckPass { get; set; }
	}

	public class CkadTravelResponse
	{
		[JsonProperty("success")]
		public bool Success { get; set; }

		[JsonProperty("data")]
		public CkadTravel Travel { get; set; }
	}

	public class CkadTravel
	{
		/// <summary>
		/// Typed DateTime, so Json.NET must parse the value; an unparsable today_date fails the
		/// whole travels reply.
		/// </summary>
		[JsonProperty("today_date")]
		public DateTime TodayDate { get; set; }

		[JsonProperty("auto_list")]
		public Dictionary<string, AutoListItem> AutoList { get; set; }
	}
	public class AutoListItem
	{
		[JsonProperty("auto_data")]
		public CarV3 Car { get; set; }

		[JsonProperty("travels")]
		public Dictionary<string, Travel> Travels { get; set; }
	}

	/// <summary>
	/// TravelId and DateTravel are nullable: a missing travel_id becomes an empty id string when
	/// the service maps it, and a missing date_travel still passes the service's date filter.
	/// </summary>
	public class Travel
	{
		[JsonProperty("travel_id")]
		public long? TravelId { get; set; }
		
		/// <summary>
		/// Kept as double; the service converts it with Convert.ToInt64, which rounds half to even,
		/// so 150.5 becomes 150 and 151.5 becomes 152.
		/// </summary>
		[JsonProperty("amount")]
		public double Amount { get; set; }
		
		[JsonProperty("date_travel")]
		public DateTime? DateTravel { get; set; }

		[JsonProperty("route")]
		public string Route { get; set; }

		[JsonProperty("bill_id")]
		public string BillId { get; set; }

		[JsonProperty("payment_type")]
		public string PaymentType { get; set; }

		[JsonProperty("date_payed")]
		public string DatePayed { get; set; }
	}

	public class CarResponseV3
	{
		[JsonProperty("success")]
		public bool Success { get; set; }
		
		[JsonProperty("data")]
		public CarV3 Car { get; set; }
	}

	/// <summary>
	/// Serves both the get_auto envelope and each travel's auto_data; number and region arrive
	/// apart and the service joins them, so "A123BC" and "77" give "A123BC77".
	/// </summary>
	public class CarV3
	{
		[JsonProperty("id")]
		public long Id { get; set; }

		[JsonProperty("group_id")]
		public string GroupId { get; set; }
		
		[JsonProperty("auto_number")]
		public string AutoNumber { get; set; }
		
		[JsonProperty("auto_region")]
		public string AutoRegion { get; set; }
		
		[JsonProperty("auto_cdi")]
		public string AutoCdi { get; set; }
		
		[JsonProperty("auto_vin")]
		public string AutoVin { get; set; }
		
		[JsonProperty("auto_name")]
		public string AutoName { get; set; }
	}
}
