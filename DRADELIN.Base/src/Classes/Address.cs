/*
 * Holds a parsed postal address as flat string properties that go to and from JSON, plus computed
 * views over them. Region, area, city, settlement, street, house and block each carry a name and a
 * type. The computed properties pick the most specific non-empty level; for example, City falls
 * back through settlement, area and region. RegionId trims region_kladr_id to a short region code,
 * which OKATOCode looks up in a fixed table. The qc code drives ValidationStatus and its text, and
 * the display properties are written to JSON only when NeedSerializeIgnoredAttributes is set.
 */
using OBBELOR.Libs;

using LANBEREX.Fields;

using Newtonsoft.Json;

using System;
using System.Data.SqlClient;
using System.Linq;

using DRADELIN.Base.Common.Utils.String;

using Field = LANBEREX.Fields.Field;

namespace DRADELIN.Base.Classes
{
	public class Address : JsonObject
	{
		#region Информация об адресе

		//Код региона(первые 2 цифры)
		public static string CutRegionId(string fullRegionId)
		{
			// Null or empty input gives an empty string, so RegionId and OKATOCode are then empty
			// as well.
			if(string.IsNullOrEmpty(fullRegionId))
				return "";

			// Only the first three characters matter. Take copes with shorter ids, so "5" comes
			// back unchanged as "5".
			char[] regionIdCharArray = fullRegionId.Take(3).ToArray();
			// A zero third character is dropped: "7700000000000" takes "770" and returns "77". An
			// id starting "123" returns "123" because its third character is not zero.
			if(3 == regionIdCharArray.Length && '0' == regionIdCharArray[2])
				return new string(regionIdCharArray, 0, 2);

			return new string(regionIdCharArray);
		}
		[JsonIgnore]
		public string RegionId
		{
			get
			{
				return CutRegionId(region_kladr_id);
			}
		}

		//Код ОКАТО региона
		[JsonIgnore]
		public string OKATOCode
		{
			get
			{
				// Lookup keyed by the two-character RegionId. A three-character id from
				// CutRegionId, an empty id or any region not listed falls through to an empty
				// string. Example: region_kladr_id "7700000000000" gives RegionId "77", which
				// returns "45".
				switch(RegionId)
				{
					case "01":
						return "79";
					case "04":
						return "84";
					case "02":
						return"80";
					case "03":
						return "81";
					case "05":
						return "82";
					case "06":
						return "26";
					case "07":
						return "83";
					case "08":
						return "85";
					case "09":
						return "91";
					case "10":
						return "86";
					case "11":
						return "87";
					case "91":
						return "35";
					case "12":
						return "88";
					case "13":
						return "89";
					case "14":
						return "98";
					case "15":
						return "90";
					case "16":
						return "92";
					case "17":
						return "93";
					case "18":
						return "94";
					case "19":
						return "95";
					case "20":
						return "96";
					case "21":
						return "97";
					case "22":
						return "01";
					case "75":
						return "76";
					case "41":
						return "30";
					case "23":
						return "03";
					case "24":
						return "04";
					case "59":
						return "57";
					case "25":
						return "05";
					case "26":
						return "07";
					case "27":
						return "08";
					case "28":
						return "10";
					case "29":
						return "11";
					case "30":
						return "12";
					case "31":
						return "14";
					case "32":
						return "15";
					case "33":
						return "17";
					case "34":
						return "18";
					case "35":
						return "19";
					case "36":
						return "20";
					case "37":
						return "24";
					case "38":
						return "25";
					case "39":
						return "27";
					case "40":
						return "29";
					case "42":
						return "32";
					case "43":
						return "33";
					case "44":
						return "34";
					case "45":
						return "37";
					case "46":
						return "38";
					case "47":
						return "41";
					case "48":
						return "42";
					case "49":
						return "44";
					case "50":
						return "46";
					case "51":
						return "47";
					case "52":
						return "22";
					case "53":
						return "49";
					case "54":
						return "50";
					case "55":
						return "52";
					case "56":
						return "53";
					case "57":
						return "54";
					case "58":
						return "56";
					case "60":
						return "58";
					case "61":
						return "60";
					case "62":
						return "61";
					case "63":
						return "36";
					case "64":
						return "63";
					case "65":
						return "64";
					case "66":
						return "65";
					case "67":
						return "66";
					case "68":
						return "68";
					case "69":
						return "28";
					case "70":
						return "69";
					case "71":
						return "70";
					case "72":
						return "71";
					case "73":
						return "73";
					case "74":
						return "75";
					case "76":
						return "78";
					case "77":
						return "45";
					case "78":
						return "40";
					case "92":
						return "67";
					case "79":
						return "99";
					// Results are not all two characters long: "83" maps to "111", and "86" and
					// "89" map to five-character codes, so callers must not assume a fixed width.
					case "83":
						return "111";
					case "86":
						return "71100";
					case "87":
						return "77";
					case "89":
						return "71140";
					default:
						return "";
				}
			}
		}

		[JsonIgnore]
		public string RegiontWithType //Обл/Респ/Край
		{
			get
			{
				return DRADELIN.Base.Common.Utils.String.ChooseUtils.CombineValues(region, region_type);
			}
		}
		[JsonIgnore]
		public string AreaWithType //Район
		{
			get
			{
				return DRADELIN.Base.Common.Utils.String.ChooseUtils.CombineValues(area, area_type);
			}
		}
		[JsonIgnore]
		public string City
		{
			get
			{
				// Candidates are passed from most to least specific, so a city name wins over a
				// settlement, then area, then region.
				return DRADELIN.Base.Common.Utils.String.ChooseUtils.ChooseFirstNotNullOrEmpty(new string[] { city, settlement, area, region });
			}
		}
		[JsonIgnore]
		public string CityFiasId
		{
			get
			{
				// Picks among the *_fias_id fields on its own. If city is set but city_fias_id is
				// empty, the id comes from a wider level while City still names the city.
				return DRADELIN.Base.Common.Utils.String.ChooseUtils.ChooseFirstNotNullOrEmpty(new string[] { city_fias_id, settlement_fias_id, area_fias_id, region_fias_id });
			}
		}
		[JsonIgnore]
		public string CityType
		{
			get
			{
				// Checks the same levels in the same order as City, so the type belongs to the
				// name City picked. With every level empty it returns an empty string.
				if(!string.IsNullOrEmpty(city))
					return city_type;
				if(!string.IsNullOrEmpty(settlement))
					return settlement_type;
				if(!string.IsNullOrEmpty(area))
					return area_type;
				if(!string.IsNullOrEmpty(region))
					return region_type;

				return "";
			}
		}
		[JsonIgnore]
		public string CityTypeFull
		{
			get
			{
				if(!string.IsNullOrEmpty(city))
					return city_type_full;
				if(!string.IsNullOrEmpty(settlement))
					return settlement_type_full;
				if(!string.IsNullOrEmpty(area))
					return area_type_full;
				if(!string.IsNullOrEmpty(region))
					return region_type_full;

				return "";
			}
		}
		[JsonIgnore]
		public string CityWithType
		{
			get
			{
				// CityWithType and CityWithTypeFull differ only in whether City is paired with the
				// short or the full type.
				return DRADELIN.Base.Common.Utils.String.ChooseUtils.CombineValues(City, CityType);
			}
		}
		[JsonIgnore]
		public string CityWithTypeFull
		{
			get
			{
				return DRADELIN.Base.Common.Utils.String.ChooseUtils.CombineValues(City, CityTypeFull);
			}
		}
		[JsonIgnore]
		public string Street
		{
			get
			{
				string value = street;
				// With no street, the settlement name is returned instead. If both are empty, the
				// empty street value comes back.
				if(string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(settlement))
					value = settlement;

				return value;
			}
		}
		[JsonIgnore]
		public string StreetWithType
		{
			get
			{
				// Prefers the short street type and uses the full one only when the short one is
				// empty.
				string type = street_type;
				if(string.IsNullOrEmpty(type))
					type = street_type_full;

				string value = DRADELIN.Base.Common.Utils.String.ChooseUtils.CombineValues(street, type);
				// Fallback when no street text resulted: builds "settlement_type settlement", so
				// type "d" and settlement "X" give "d X". With no settlement type, value stays
				// empty, no space is added and only the settlement name is returned.
				if(string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(settlement))
				{
					if(!string.IsNullOrEmpty(settlement_type))
						value = settlement_type;
					if(!string.IsNullOrEmpty(value))
						value += " ";
					value += settlement;
				}

				return value;
			}
		}
		[JsonIgnore]
		public string HouseWithType
		{
			get
			{
				return DRADELIN.Base.Common.Utils.String.ChooseUtils.CombineValues(house, house_type);
			}
		}
		[JsonIgnore]
		public string BlockWithType
		{
			get
			{
				return DRADELIN.Base.Common.Utils.String.ChooseUtils.CombineValues(block, block_type);
			}
		}

		#endregion

		/// <summary>
		/// Every raw field defaults to an empty string rather than null, and its JSON key is the
		/// property name as written.
		/// </summary>
		public string region_kladr_id { get; set; } = "";
		public string okato { get; set; } = "";
		public string region_fias_id { get; set; } = "";
		public string area_fias_id { get; set; } = "";
		public string city_fias_id { get; set; } = "";
		public string street_fias_id { get; set; } = "";
		public string house_fias_id { get; set; } = "";
		public string settlement_fias_id { get; set; } = "";

		public string source { get; set; } = "";
		public string result { get; set; } = "";

		public string postal_code { get; set; } = "";
		public string country { get; set; } = "";
		public string country_iso_code { get; set; } = "";
		public string federal_district { get; set; } = "";

		public string region { get; set; } = "";
		public string region_type { get; set; } = "";
		public string region_type_full { get; set; } = "";

		public string area { get; set; } = "";
		public string area_type { get; set; } = "";
		public string area_type_full { get; set; } = "";

		public string city_area { get; set; } = "";
		public string city_district { get; set; } = "";

		public string city { get; set; } = "";
		public string city_type { get; set; } = "";
		public string city_type_full { get; set; } = "";

		public string settlement { get; set; } = "";
		public string settlement_type { get; set; } = "";
		public string settlement_type_full { get; set; } = "";

		public string street { get; set; } = "";
		public string street_type { get; set; } = "";
		public string street_type_full { get; set; } = "";

		public string house { get; set; } = "";
		public string house_type { get; set; } = "";
		public string house_type_full { get; set; } = "";

		public string block { get; set; } = "";
		public string block_type { get; set; } = "";
		public string block_type_full { get; set; } = "";

		public string flat_area { get; set; } = "";
		public string flat_price { get; set; } = "";
		public string flat_type_full { get; set; } = "";
		public string flat { get; set; } = "";

		public string geo_lat { get; set; } = "";
		public string geo_lon { get; set; } = "";

		/// <summary>
		/// Read and written by ValidationStatus. Codes other than "0", "1", "2", "3" and "1005"
		/// read as None.
		/// </summary>
		public string qc { get; set; } = ""; //код обработки

		public override ObjectWarningState WarningState => ObjectWarningState.Normal;

		#region Расчетные данные

		public override bool CompareTo(JsonObject other)
		{
			// Equality uses only result and the two coordinates. Source and every component field
			// are ignored.
			if(other is Address otherAddress)
				return result == otherAddress.result &&
				geo_lon == otherAddress.geo_lon &&
				geo_lat == otherAddress.geo_lat;

			return false;
		}
		public override bool IsFullyCompleted
		{
			get
			{
				// Needs both result and source, whereas either one alone is enough to make IsEmpty
				// false.
				return !string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(source);
			}
		}
		public string GeoLink
		{
			get
			{
				string link = "";
				// Geo returns Config.UnknownDefaultString whenever a coordinate is missing, so the
				// link stays empty unless both geo_lat and geo_lon are set. It searches Yandex
				// Maps in lat,lon order.
				if(Geo != Config.UnknownDefaultString)
					link = "https://maps.yandex.ru/?text=" + geo_lat + "," + geo_lon;
				return link;
			}
		}
		/// <summary>
		/// Json.NET calls ShouldSerialize&lt;Property&gt; methods by convention. GeoLink is written
		/// only when NeedSerializeIgnoredAttributes is true, and the same guard covers Geo,
		/// ObjectType, ValidationStatus, ValidationStatusString and DisplayAddress.
		/// </summary>
		public bool ShouldSerializeGeoLink()//Для WAM
		{
			if(NeedSerializeIgnoredAttributes)
				return true;

			return false;
		}
		[JsonIgnore]
		public string YandexLink //Для поиска этого адреса
		{
			get
			{
				return "https://yandex.ru/maps/213/moscow/?mode=serach&text=" + result;
			}
		}
		public string Geo
		{
			get
			{
				if(!string.IsNullOrEmpty(geo_lat) && !string.IsNullOrEmpty(geo_lon))
					return geo_lat + ", " + geo_lon;
				return Config.UnknownDefaultString;
			}
		}
		public bool ShouldSerializeGeo()//Для WAM
		{
			if(NeedSerializeIgnoredAttributes)
				return true;

			return false;
		}
		public string ObjectType
		{
			get
			{
				// Prefers the flat type over the house type, falling back to
				// Config.UnknownDefaultString when both are empty.
				string value = Config.UnknownDefaultString;
				if(!string.IsNullOrEmpty(flat_type_full))
					value = flat_type_full;
				else if(!string.IsNullOrEmpty(house_type_full))
					value = house_type_full;

				return value;
			}
		}
		public bool ShouldSerializeObjectType()//Для WAM
		{
			if(NeedSerializeIgnoredAttributes)
				return true;

			return false;
		}
		public enum ValidationTypes { None, Success, Warning, Fail, Manual }
		public ValidationTypes ValidationStatus
		{
			get
			{
				ValidationTypes type = ValidationTypes.None;
				switch(qc)
				{
					case "0":
						type = ValidationTypes.Success;
						break;
					case "2":
					case "3":
						type = ValidationTypes.Fail;
						break;
					case "1":
						type = ValidationTypes.Warning;
						break;
					case "1005":
						type = ValidationTypes.Manual;
						break;
				}
				// Example: qc "1" with postal_code "101000" reads as Success, while with an empty
				// postal_code it stays Warning.
				if(type == ValidationTypes.Warning && !string.IsNullOrEmpty(postal_code))//Для тех случаев когда ошибки связаны с тем, что указан дом и квартира
					type = ValidationTypes.Success;
				return type;
			}
			set
			{
				// Stores one code per status, so Fail always writes "2" even if it was read from
				// "3", and None clears qc. Because of the postal_code rule, setting Warning can
				// read back as Success. Json.NET also runs this setter when serialized data
				// carries ValidationStatus.
				switch(value)
				{
					case ValidationTypes.Success:
						qc = "0";
						break;
					case ValidationTypes.Fail:
						qc = "2";
						break;
					case ValidationTypes.Warning:
						qc = "1";
						break;
					case ValidationTypes.Manual:
						qc = "1005";
						break;
					default:
						qc = "";
						break;
				}
			}
		}
		public bool ShouldSerializeValidationStatus() //Для wam
		{
			if(NeedSerializeIgnoredAttributes)
				return true;

			return false;
		}
		public string ValidationStatusString
		{
			get
			{
				string status = "";
				// Uses the derived status, not raw qc, so the postal_code upgrade applies here
				// too. None gives an empty string.
				switch(ValidationStatus)
				{
					case ValidationTypes.Manual:
						status = "введен вручную";
						break;
					case ValidationTypes.Success:
						status = "распознан уверенно";
						break;
					case ValidationTypes.Fail:
						status = "ошибочный адрес";
						break;
					case ValidationTypes.Warning:
						status = "требуется ручная проверка";
						break;
				}
				return status;
			}
		}
		public bool ShouldSerializeValidationStatusString() //Для wam
		{
			if(NeedSerializeIgnoredAttributes)
				return true;

			return false;
		}
		public string DisplayAddress
		{
			get
			{
				string displayAddress = "";
				// Example: result "R" with postal_code "P" gives "P, R". With result empty, source
				// is returned as is, without the postal code.
				if(!string.IsNullOrEmpty(result))
				{
					displayAddress = result;
					if(!string.IsNullOrEmpty(postal_code))
						displayAddress = postal_code + ", " + displayAddress;
				}
				else
					displayAddress = source;
				return displayAddress;
			}
		}
		public bool ShouldSerializeDisplayAddress()//Для WAM
		{
			if(NeedSerializeIgnoredAttributes)
				return true;

			return false;
		}

		[JsonIgnore]
		public override bool NeedSerializeIgnoredAttributes { get; set; }

		#endregion

		#region OVERRIDES

		/// <summary>
		/// Resets source, result, country, flat area and price, coordinates and qc. Region, city,
		/// street, house and the other components keep their values, yet IsEmpty becomes true
		/// because it checks only source and result.
		/// </summary>
		public override void Clear()
		{
			source = "";
			result = "";
			country = "";
			flat_area = "";
			flat_price = "";
			geo_lat = "";
			geo_lon = "";
			qc = "";
		}
		public override bool Remove(SqlTransaction tran = null)
		{
			// Nothing is removed: it reports false and leaves every field as it was.
			return false;
		}
		public override string ClassDescription
		{
			get
			{
				return "Адрес";
			}
		}
		public override string ShortValue
		{
			get
			{
				return DisplayAddress;
			}
		}
		public override bool IsEmpty
		{
			get
			{
				return string.IsNullOrEmpty(source) && string.IsNullOrEmpty(result) ? true : false;
			}
		}
		public override bool IsValid
		{
			get
			{
				// DisplayAddress has text exactly when result or source is set, so this always
				// equals !IsEmpty.
				return !string.IsNullOrEmpty(DisplayAddress) ? true : false;
			}
		}
		/// <summary>
		/// Address exposes no field group: this ignores its argument and GetFieldsValues returns
		/// null.
		/// </summary>
		public override void SetFieldsValues(FieldGroup group)
		{
		}
		public override FieldGroup GetFieldsValues()
		{
			return null;
		}

		#endregion 
	}
}
