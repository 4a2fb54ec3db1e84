/*
 * Wraps one row of the client catalog and exposes its values as typed properties. Older values sit
 * in columns with fixed numbers, and newer ones are reached by alias; complex values are stored as
 * JSON strings and rebuilt on every read. The FIO and phone setters also fill duplicate search
 * columns on the raw Item, and the passport properties assemble the main document according to
 * PassportType. Display names can be masked by personal-data access level, and GetFullClientInfo
 * joins the requisites into one line for printed forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients.Agreement;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Flags;
using DRADELIN.Base.MergeUtils;
using DRADELIN.Base.Model.Clients;
using DRADELIN.Base.Users;
using DRADELIN.Images.Dom;
using Address = DRADELIN.Base.Classes.Address;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.Clients
{
	/// <summary>
	/// Клиент: строка каталога клиентов (Items_15). Старые поля лежат в колонках с постоянными номерами
	/// (ClientPropertyCodes), новые - в свойствах с псевдонимом, равным имени поля; сложные значения
	/// (ФИО, телефоны, адреса, документы) хранятся в них как JSON.
	/// </summary>
	public partial class ClientInfo : CoreValues, IContact, IFlags, IPropertiesMergeable
	{
		/// <summary>
		/// Номера колонок Property_1_N каталога клиентов
		/// </summary>
		public enum ClientPropertyCodes : long
		{
			/// <summary>
			/// Each value is a column number, not a sequence, so the gaps hold no property here.
			/// Changing a value makes that property read and write a different column.
			/// </summary>
			fio = 1,
			surname = 2,
			firstname = 3,
			middlename = 4,
			gender = 5,
			phone = 6,
			phone2 = 7,
			birthday = 8,
			passportSeries = 9,
			passportNumber = 10,
			passportDate = 11,
			passportPlace = 12,
			passportPlaceCode = 13,
			ceoName = 14,
			urOgrn = 15,
			contractsListJson = 16,
			messageDeliveryType = 18,
			snils = 20,
			phones = 23,
			email = 25,
			address = 26,
			citizenship = 30,
			filialId = 32,
			urInn = 35,
		}

		public ClientInfo(Item item) : base(item) { }

		public ClientInfo(long id) : base(id, ClientItemsFactory.ClientsTableId) { }

		#region Чтение и запись значений

		private string GetString(ClientPropertyCodes code) => GetStringPropertyValue((long)code);

		/// <summary>
		/// Null is stored as an empty string, so text columns written through these helpers never
		/// receive null.
		/// </summary>
		private void SetString(ClientPropertyCodes code, string value) => SetProperty((long)code, value ?? "");

		private string GetString(string alias) => GetProperty(alias)?.StringValue ?? "";

		private void SetString(string alias, string value) => SetProperty(alias, value ?? "");

		/// <summary>
		/// The object is restored from the stored string on every read, and that string changes
		/// only through a setter. A caller who edits a returned object must assign it back for the
		/// change to be kept.
		/// </summary>
		private T GetJson<T>(long propertyId) where T : class =>
			ClonnableJsonObject.RestoreObject(GetStringPropertyValue(propertyId), typeof(T)) as T;

		private T GetJson<T>(string alias) where T : class =>
			ClonnableJsonObject.RestoreObject(GetString(alias), typeof(T)) as T;

		/// <summary>
		/// Null is stored as an empty string, and dates are serialized with
		/// Config.JsonDateFormatSettings.
		/// </summary>
		private static string ToJson(object value) =>
			value == null ? "" : JsonConvert.SerializeObject(value, Config.JsonDateFormatSettings);

		private void SetJson(long propertyId, object value) => SetProperty(propertyId, ToJson(value));

		private void SetJson(string alias, object value) => SetProperty(alias, ToJson(value));

		/// <summary>
		/// A missing property, or one that is not a DateTimeProperty, reads as
		/// DateTime2.MinSystemDate.
		/// </summary>
		private DateTime GetDate(string alias) => (GetProperty(alias) as DateTimeProperty)?.TypedValue ?? DateTime2.MinSystemDate;

		/// <summary>
		/// The decimal is truncated toward zero (2.9 becomes 2), and a value outside the long range
		/// throws OverflowException.
		/// </summary>
		private long GetLong(string alias) => (long)GetNumber(alias);

		private bool GetBool(string alias)
		{
			var value = GetProperty(alias)?.ObjectValue;
			// Null or DBNull gives false. Otherwise Convert.ToBoolean decides, so a nonzero number
			// gives true and a string that is not a boolean throws.
			return value != null && !(value is DBNull) && Convert.ToBoolean(value);
		}

		/// <summary>
		/// Числовое значение свойства независимо от типа колонки (целое, дробное, денежное); без значения - 0
		/// </summary>
		private decimal GetNumber(string alias)
		{
			var value = GetProperty(alias)?.ObjectValue;
			// Convert.ToDecimal parses a string value with the current culture and throws on text
			// that is not a number.
			return value == null || value is DBNull ? 0m : Convert.ToDecimal(value);
		}

		#endregion

		#region Базовый объект

		public long ID => ItemID;

		public override BaseObjectTypes BaseObjectType => BaseObjectTypes.Client;

		public override string BaseObjectName => DisplayName;

		public override string ToString() => DisplayName;

		/// <summary>
		/// Уникальный код клиента для внешних систем (GUID строки)
		/// </summary>
		public string UniqueId
		{
			get
			{
				// If the row has no GUID, the row ID is used as text instead; for example, ID 42
				// with an empty GUID gives "42".
				var uid = ((GetProperty("UniqueId") as UIDProperty)?.TypedValue ?? Guid.Empty);
				return uid == Guid.Empty ? ID.ToString() : uid.ToString();
			}
		}

		#endregion

		#region ФИО и тип клиента

		/// <summary>
		/// ФИО (JSON Fio). Части ФИО и пол дублируются в отдельных колонках для поиска.
		/// </summary>
		public Fio FIO
		{
			get => GetJson<Fio>((long)ClientPropertyCodes.fio);
			set => SetFioToCoreItem(_item, value);
		}

		/// <summary>
		/// Static so that a bare Item can be filled without a ClientInfo. A null item is ignored.
		/// </summary>
		public static void SetFioToCoreItem(Item item, Fio fio)
		{
			if (item == null)
				return;
			item.Properties[(long)ClientPropertyCodes.fio].ObjectValue = ToJson(fio);
			item.Properties[(long)ClientPropertyCodes.surname].ObjectValue = fio?.LastName ?? "";
			item.Properties[(long)ClientPropertyCodes.firstname].ObjectValue = fio?.FirstName ?? "";
			item.Properties[(long)ClientPropertyCodes.middlename].ObjectValue = fio?.MiddleName ?? "";
			// The boolean column is true only for Male, so Female and Unknown cannot be told apart
			// there; the GenderType alias keeps the full value.
			item.Properties[(long)ClientPropertyCodes.gender].ObjectValue = fio?.Gender == Gender.Male;
			SetAliasValue(item, "GenderType", (long)(fio?.Gender ?? Gender.Unknown));
			// Имя элемента каталога - отображаемое имя клиента
			if (!string.IsNullOrWhiteSpace(fio?.Result))
				item.Title = fio.Result;
		}

		public string FirstName => FIO?.FirstName ?? "";

		/// <summary>
		/// The stored number is cast without checking it, so an undefined value comes back as an
		/// unnamed enum value.
		/// </summary>
		public Gender Sex => (Gender)GetLong("GenderType");

		public ClientLegalStatusTypes ClientLegalStatus
		{
			get
			{
				var val = GetLong("ClietntLegalType");
				// An undefined stored value falls back to Person; for example, 99 reads as Person.
				return Enum.IsDefined(typeof(ClientLegalStatusTypes), (int)val) ? (ClientLegalStatusTypes)val : ClientLegalStatusTypes.Person;
			}
			set => SetProperty("ClietntLegalType", (long)value);
		}

		/// <summary>
		/// A nullable view over ClientLegalStatus: the getter never returns null, and setting null
		/// stores Person.
		/// </summary>
		public ClientLegalStatusTypes? LegalClientType
		{
			get => ClientLegalStatus;
			set => ClientLegalStatus = value ?? ClientLegalStatusTypes.Person;
		}

		public ClientLoyaltyStatusTypes ClientLoyaltyStatus
		{
			get => (ClientLoyaltyStatusTypes)GetLong("ContractsCountClientType");
			set => SetProperty("ContractsCountClientType", (long)value);
		}

		public ClientObjectTypes ClientObjectType
		{
			get => (ClientObjectTypes)GetLong("ClientObjectType");
			set => SetProperty("ClientObjectType", (long)value);
		}

		/// <summary>
		/// Имя клиента: у юр. лица - наименование компании, у остальных - ФИО
		/// </summary>
		public string DisplayName
		{
			get
			{
				// A legal entity with a blank company name falls through to the FIO. Otherwise the
				// company type is placed in front, so type "LLC" and name "Alpha" give "LLC
				// Alpha".
				if (ClientLegalStatus == ClientLegalStatusTypes.Legal && !string.IsNullOrWhiteSpace(CompanyName))
				{
					return (string.IsNullOrWhiteSpace(CompanyType) ? "" : CompanyType + " ") + CompanyName;
				}
				var fio = FIO;
				if (!string.IsNullOrWhiteSpace(fio?.Result))
					return fio.Result;
				// With no usable FIO the catalog item title is used, and "" when there is no item.
				return _item?.Title ?? "";
			}
		}

		public string DisplayShortName
		{
			get
			{
				if (ClientLegalStatus == ClientLegalStatusTypes.Legal)
					return DisplayName;
				var fio = FIO;
				return !string.IsNullOrWhiteSpace(fio?.ShortValue) ? fio.ShortValue : DisplayName;
			}
		}

		/// <summary>
		/// Имя, сохраненное в колонке для поиска по SQL (обновляется в RecalcDependentFields)
		/// </summary>
		public string DisplayNameSt
		{
			get => GetString("DisplayNameSt");
			set => SetString("DisplayNameSt", value);
		}

		/// <summary>
		/// Короткое имя с учетом доступа текущего пользователя к персональным данным
		/// </summary>
		public string DisplayShortNameByAccessLevel =>
			ClientSession.Instance.PersonalDataAccessLevel >= CommonPermitionLevels.Full ? DisplayShortName : MaskName(DisplayShortName);

		/// <summary>
		/// Имя с учетом переданного уровня доступа к персональным данным (полный доступ - без маски)
		/// </summary>
		public string DisplayNameByAccessLevelServer(CommonPermitionLevels accessLevel)
		{
			return accessLevel >= CommonPermitionLevels.Full ? DisplayName : MaskName(DisplayName);
		}

		/// <summary>
		/// Имя для подсказки поиска; если искали по телефону - с найденным номером (маскированным при masked)
		/// </summary>
		public string GetAutoComliteDisplayName(string searchPhone, bool masked)
		{
			var name = masked ? MaskName(DisplayName) : DisplayName;
			if (string.IsNullOrWhiteSpace(searchPhone))
				return name;
			// The search text is cleared the same way as the stored numbers, so only an exact
			// match of the cleared forms counts. An empty cleared value matches no phone, and the
			// plain name is returned.
			var cleared = new PhoneInfo { OriginalPhone = searchPhone }.ClearingPhone;
			var phone = Phones?.List?.FirstOrDefault(p => !string.IsNullOrEmpty(cleared) && p.ClearingPhone == cleared);
			if (phone == null)
				return name;
			return name + " (" + (masked ? phone.MaskedPhone : phone.FormattedPhone) + ")";
		}

		/// <summary>
		/// Оставляет от каждого слова первую букву: "Иванов Иван" -> "И*** И***"
		/// </summary>
		private static string MaskName(string name)
		{
			if (string.IsNullOrEmpty(name))
				return "";
			// Only spaces separate words, so runs of spaces collapse to one and a name of spaces
			// alone becomes "". Tabs stay inside a word.
			return string.Join(" ", name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(w => w.Substring(0, 1) + "***"));
		}

		public IEnumerable<string> ClientGroupCodes
		{
			get => GetJson<List<string>>("ClientGroupCodesString") ?? new List<string>();
			// ToList turns a lazy sequence into a list before serializing, and null stores an
			// empty string.
			set => SetJson("ClientGroupCodesString", value?.ToList());
		}

		public string ClientCategory
		{
			get => GetString("ClientCategory");
			set => SetString("ClientCategory", value);
		}

		/// <summary>
		/// Значение справочника категорий клиентов, соответствующее ClientCategory
		/// </summary>
		public DictValue ClientCategoryObject
		{
			get
			{
				// Returns null when no category is set or when the category dictionary is not
				// configured.
				if (string.IsNullOrEmpty(ClientCategory) || !Dictionaries.Config.Dicts.ContainsKey("user_dicts_client_categories"))
					return null;
				return Dictionaries.Config.GetDictionary("user_dicts_client_categories")?.GetValue(ClientCategory);
			}
		}

		public string Comment
		{
			get => GetString("Comment");
			set => SetString("Comment", value);
		}

		public string Description
		{
			// Kept on the Item itself, not in a property. Without an item the getter returns ""
			// and the setter does nothing.
			get => _item?.Description ?? "";
			set
			{
				if (_item != null)
					_item.Description = value ?? "";
			}
		}

		public DateTime CommentModifiedDateUtc
		{
			get => GetDate("CommentModifiedDateUtc");
			set => SetProperty("CommentModifiedDateUtc", value);
		}

		public long CommentModifiedByUserId
		{
			get => GetLong("CommentModifiedByUserId");
			set => SetProperty("CommentModifiedByUserId", value);
		}

		public string CommentModifiedByUserName
		{
			get => GetString("CommentModifiedByUserName");
			set => SetString("CommentModifiedByUserName", value);
		}

		/// <summary>
		/// Пользователь, последним изменивший комментарий (записывает код и имя)
		/// </summary>
		public User CommentModifiedByUser
		{
			// Write-only setter that fills both fields; a null user stores ID -1 and an empty
			// name.
			set
			{
				CommentModifiedByUserId = value?.ID ?? -1;
				CommentModifiedByUserName = value?.FIO ?? "";
			}
		}

		public bool IsBanned
		{
			get => GetBool("isBanned");
			set => SetProperty("isBanned", value);
		}

		public bool APIDisabled
		{
			get => GetBool("APIDisabled");
			set => SetProperty("APIDisabled", value);
		}

		public bool MobileAppExists
		{
			get => GetBool("MobileAppExists");
			set => SetProperty("MobileAppExists", value);
		}

		public long OrganizationId
		{
			get => GetLong("OrganizationId");
			set => SetProperty("OrganizationId", value);
		}

		/// <summary>
		/// Филиал, в котором заведен клиент
		/// </summary>
		public long CreationFilialId
		{
			get => GetLongPropertyValue((long)ClientPropertyCodes.filialId);
			set => SetProperty((long)ClientPropertyCodes.filialId, value);
		}

		public string CustomCode1
		{
			get => GetString("CustomCode1");
			set => SetString("CustomCode1", value);
		}

		public string CustomCode2
		{
			get => GetString("CustomCode2");
			set => SetString("CustomCode2", value);
		}

		public string ExternalCode
		{
			get => GetString("ExternalCode");
			set => SetString("ExternalCode", value);
		}

		public string MigrationInfo
		{
			get => GetString("MigrationInfo");
			set => SetString("MigrationInfo", value);
		}

		public string Source
		{
			get => GetString("Source");
			set => SetString("Source", value);
		}

		public string EquifaxCode
		{
			get => GetString("EquifaxCode");
			set => SetString("EquifaxCode", value);
		}

		/// <summary>
		/// Код клиента во внешнем веб-интерфейсе (дубль колонки для поиска)
		/// </summary>
		public string WebUiIntegrationCodeRedundancy
		{
			get => GetString("WebUiIdRedundancy");
			set => SetString("WebUiIdRedundancy", value);
		}

		public string TelegramAccount
		{
			get => GetString("TelegramAccount");
			set => SetString("TelegramAccount", value);
		}

		public string AvitoAccount
		{
			get => GetString("AvitoAccount");
			set => SetString("AvitoAccount", value);
		}

		public string CodeWord
		{
			get => GetString("CodeWord");
			set => SetString("CodeWord", value);
		}

		public long CreditRaiting
		{
			get => GetLong("CreditRaiting");
			set => SetProperty("CreditRaiting", value);
		}

		public string Cbrf
		{
			get => GetString("Cbrf");
			set => SetString("Cbrf", value);
		}

		public RiskFactorInfo RiskFactor
		{
			// This and the other getters with a fallback never return null, but they return a
			// fresh empty object that is not stored until it is assigned. JobPlace, Bank,
			// addresses and passport documents can return null.
			get => GetJson<RiskFactorInfo>("RiskFactor") ?? new RiskFactorInfo();
			set => SetJson("RiskFactor", value);
		}

		/// <summary>
		/// Запрет клиента на передачу данных в бюро кредитных историй (НБКИ): дата запрета, дата
		/// начала, срок и вид
		/// </summary>
		public DateTime NbkiClientProhibitionDate
		{
			get => GetDate("NbkiClientProhibitionDate");
			set => SetProperty("NbkiClientProhibitionDate", value);
		}

		public DateTime NbkiClientProhibitionStartDate
		{
			get => GetDate("NbkiClientProhibitionStartDate");
			set => SetProperty("NbkiClientProhibitionStartDate", value);
		}

		public string NbkiClientProhibitionTime
		{
			get => GetString("NbkiClientProhibitionTime");
			set => SetString("NbkiClientProhibitionTime", value);
		}

		public string NbkiClientProhibitionType
		{
			get => GetString("NbkiClientProhibitionType");
			set => SetString("NbkiClientProhibitionType", value);
		}

		public string MessageDeliveryType
		{
			get => GetString(ClientPropertyCodes.messageDeliveryType);
			set => SetString(ClientPropertyCodes.messageDeliveryType, value);
		}

		public bool AgreeReklamaMessages
		{
			get => GetBool("agreeReklamaMessages");
			set => SetProperty("agreeReklamaMessages", value);
		}

		public bool AgreeDogovorMessages
		{
			get => GetBool("agreeDogovorMessages");
			set => SetProperty("agreeDogovorMessages", value);
		}

		public string ClientPhoto
		{
			get => GetString("ClientPhoto");
			set => SetString("ClientPhoto", value);
		}

		public XImagesContainer Images
		{
			get => GetJson<XImagesContainer>("Images") ?? new XImagesContainer();
			set => SetJson("Images", value);
		}

		public IEnumerable<FlagInfo> Flags
		{
			get => GetJson<List<FlagInfo>>("Flags") ?? new List<FlagInfo>();
			set => SetJson("Flags", value?.ToList());
		}

		public ClientAnketa Anketa
		{
			get => GetJson<ClientAnketa>("Anketa") ?? new ClientAnketa();
			set => SetJson("Anketa", value);
		}

		public List<ClientAgreement> Agreements
		{
			get => GetJson<List<ClientAgreement>>("Agreements") ?? new List<ClientAgreement>();
			set => SetJson("Agreements", value);
		}

		public List<ClientServiceToken> ClientServiceTokens
		{
			get => GetJson<List<ClientServiceToken>>("ClientServiceTokens") ?? new List<ClientServiceToken>();
			set => SetJson("ClientServiceTokens", value);
		}

		#endregion

		#region Личные данные

		public DateTime Birthday
		{
			get => GetDateTimePropertyValue((long)ClientPropertyCodes.birthday);
			set => SetProperty((long)ClientPropertyCodes.birthday, value);
		}

		/// <summary>
		/// День рождения без года (для поиска именинников)
		/// </summary>
		public DateTime BirthdayWithoutYear
		{
			get => GetDate("BirthdayWithoutYear");
			set => SetProperty("BirthdayWithoutYear", value);
		}

		public string BirthdayPlace
		{
			get => GetString("BirthdayPlace");
			set => SetString("BirthdayPlace", value);
		}

		public string CitizenShip
		{
			get => GetString(ClientPropertyCodes.citizenship);
			set => SetString(ClientPropertyCodes.citizenship, value);
		}

		public bool IsCitizenshipRF
		{
			get
			{
				var citizenship = CitizenShip;
				// A blank citizenship counts as Russian. Otherwise the trimmed value is compared,
				// ignoring case, with PassportFull.GetDefaultCitizenShip().
				return string.IsNullOrWhiteSpace(citizenship)
					|| string.Equals(citizenship.Trim(), PassportFull.GetDefaultCitizenShip(), StringComparison.OrdinalIgnoreCase);
			}
		}

		public string INN
		{
			get => GetString("INN");
			set => SetString("INN", value);
		}

		public string Snils
		{
			get => GetString(ClientPropertyCodes.snils);
			set => SetString(ClientPropertyCodes.snils, value);
		}

		public string OgrnIp
		{
			get => GetString("OgrnIp");
			set => SetString("OgrnIp", value);
		}

		public string Email
		{
			get => GetString(ClientPropertyCodes.email);
			set => SetString(ClientPropertyCodes.email, value);
		}

		/// <summary>
		/// Адрес регистрации
		/// </summary>
		public Address AddressValue
		{
			get => GetJson<Address>((long)ClientPropertyCodes.address);
			set => SetJson((long)ClientPropertyCodes.address, value);
		}

		/// <summary>
		/// Адрес проживания
		/// </summary>
		public Address LeavingPlaceValue
		{
			get => GetJson<Address>("LeavingPlace");
			set => SetJson("LeavingPlace", value);
		}

		/// <summary>
		/// True only when the residence address produces non-blank display text.
		/// </summary>
		public bool LivingPlaceExists => !string.IsNullOrWhiteSpace(LeavingPlaceValue?.DisplayAddress);

		public string CityOfLeaving
		{
			get => GetString("CityOfLeaving");
			set => SetString("CityOfLeaving", value);
		}

		public string CityOfRegistration
		{
			get => GetString("CityOfRegistration");
			set => SetString("CityOfRegistration", value);
		}

		public JobPlace JobPlace
		{
			get => GetJson<JobPlace>("JobPlace");
			set => SetJson("JobPlace", value);
		}

		public BankInfo Bank
		{
			get => GetJson<BankInfo>("Bank");
			set => SetJson("Bank", value);
		}

		public DriverLicence DriverLicenceInfo
		{
			get => GetJson<DriverLicence>("DriverLicenceInfo");
			set => SetJson("DriverLicenceInfo", value);
		}

		public BankCards BankCards
		{
			get => GetJson<BankCards>("BankCards") ?? new BankCards();
			set => SetJson("BankCards", value);
		}

		public BankCard GetDefaultBankCard()
		{
			var cards = BankCards?.List;
			if (cards == null || cards.Count == 0)
				return null;
			// A main card still in use comes first, then the first card in use. If every card is
			// marked as not in use, the result is null.
			return cards.FirstOrDefault(c => c.IsMainCard && !c.IsNotUsing) ?? cards.FirstOrDefault(c => !c.IsNotUsing);
		}

		public List<ESign> ESigns
		{
			get
			{
				// Unlike the other JSON properties, the list is read once and cached. Later
				// changes to the stored value are not seen by this instance.
				if (_eSigns == null)
					_eSigns = GetJson<List<ESign>>("ESigns") ?? new List<ESign>();
				return _eSigns;
			}
			// The setter only replaces the cached list; nothing reaches the Item until SetESign
			// runs.
			set => _eSigns = value;
		}

		private List<ESign> _eSigns;

		/// <summary>
		/// Переносит список электронных подписей (в том числе добавленных через ESigns.Add) в элемент
		/// </summary>
		public void SetESign()
		{
			// Reading ESigns here loads the list if it was never read, so calling SetESign without
			// edits writes back the stored list unchanged.
			SetJson("ESigns", ESigns);
		}

		public ContactPersons ContactPersons
		{
			get => GetJson<ContactPersons>("ContactPersons") ?? new ContactPersons();
			set => SetJson("ContactPersons", value);
		}

		/// <summary>
		/// Клиенты, у которых этот клиент записан контактным лицом
		/// </summary>
		public ContactPersons ReverseContactPersons
		{
			get => GetJson<ContactPersons>("ReverseContactPersons") ?? new ContactPersons();
			set => SetJson("ReverseContactPersons", value);
		}

		#endregion

		#region Телефоны

		public Phones Phones
		{
			get => GetJson<Phones>((long)ClientPropertyCodes.phones) ?? new Phones();
			// Goes through SetPhonesToCoreItem so that the JSON and the search columns are always
			// written together.
			set => SetPhonesToCoreItem(_item, value);
		}

		/// <summary>
		/// Записывает телефоны в элемент: JSON списка и очищенные номера (основной и первые три) для поиска
		/// </summary>
		public static void SetPhonesToCoreItem(Item item, Phones phones)
		{
			if (item == null)
				return;
			// The list is copied once so that the count, the first three numbers and the joined
			// string all describe the same snapshot.
			var list = phones?.List?.ToList() ?? new List<PhoneInfo>();
			// Null is stored as an empty Phones object, never as an empty string.
			item.Properties[(long)ClientPropertyCodes.phones].ObjectValue = ToJson(phones ?? new Phones());
			SetAliasValue(item, "ClearedPrimaryPhone", phones?.MainClearingNumber ?? "");
			SetAliasValue(item, "ClearedPhone1", ClearedNumber(list.ElementAtOrDefault(0)));
			SetAliasValue(item, "ClearedPhone2", ClearedNumber(list.ElementAtOrDefault(1)));
			SetAliasValue(item, "ClearedPhone3", ClearedNumber(list.ElementAtOrDefault(2)));
			SetAliasValue(item, "CountPhone", (long)list.Count);
			// ":n1:n2:" - по этой строке клиенты ищутся по любому номеру через like '%:n:%'
			SetAliasValue(item, "ClearingPhonesRedundancy", list.Count == 0 ? "" :
				":" + string.Join(":", list.Select(p => p.ClearingPhone ?? "")) + ":");
		}

		private static void SetAliasValue(Item item, string alias, object value)
		{
			// An alias the item does not have is skipped without an error, so these search columns
			// are optional.
			if (item.AliasProperties.ContainsKey(alias))
				item.AliasProperties[alias].ObjectValue = value;
		}

		private static long ClearedNumber(PhoneInfo phone)
		{
			long number;
			// A missing, empty or non-numeric cleared number is stored as 0.
			return long.TryParse(phone?.ClearingPhone ?? "", out number) ? number : 0;
		}

		/// <summary>
		/// Телефон у клиента необязателен (клиент сохраняется без телефона)
		/// </summary>
		public bool NonRequiredPhone
		{
			get => GetBool("NonRequiredPhone");
			set => SetProperty("NonRequiredPhone", value);
		}

		#endregion

		#region Документы

		public PassportType PassportType
		{
			get
			{
				var type = GetLong("PassportType");
				// An undefined type or Unknown reads as Rf, so the main document falls back to the
				// Russian passport.
				return Enum.IsDefined(typeof(PassportType), (int)type) && type != (long)PassportType.Unknown ? (PassportType)type : PassportType.Rf;
			}
			set => SetProperty("PassportType", (long)value);
		}

		/// <summary>
		/// Паспорт РФ, собранный из колонок паспорта, места рождения и адреса регистрации
		/// </summary>
		public PassportFull Passpost
		{
			get
			{
				// Built again from the columns on every read, so it is never null. Birthplace and
				// registration address are shared with BirthdayPlace and AddressValue.
				var passport = new PassportFull
				{
					Series = GetString(ClientPropertyCodes.passportSeries),
					Number = GetString(ClientPropertyCodes.passportNumber),
					IssuedPlace = GetString(ClientPropertyCodes.passportPlace),
					IssuedPlaceNo = GetString(ClientPropertyCodes.passportPlaceCode),
					Birthplace = BirthdayPlace,
					RegisterAddress = AddressValue ?? new Address(),
				};
				var issued = GetDateTimePropertyValue((long)ClientPropertyCodes.passportDate);
				// A stored date at or before MinSystemDate leaves IssuedDate at the PassportFull
				// default.
				if (issued > DateTime2.MinSystemDate)
					passport.IssuedDate = issued;
				return passport;
			}
			set
			{
				SetString(ClientPropertyCodes.passportSeries, value?.Series);
				SetString(ClientPropertyCodes.passportNumber, value?.Number);
				SetString(ClientPropertyCodes.passportPlace, value?.IssuedPlace);
				SetString(ClientPropertyCodes.passportPlaceCode, value?.IssuedPlaceNo);
				SetProperty((long)ClientPropertyCodes.passportDate, value?.IssuedDate ?? DateTime2.MinSystemDate);
				// Setting null clears the passport columns but keeps the birthplace and the
				// registration address. A non-null value also overwrites the client's
				// BirthdayPlace and AddressValue.
				if (value != null)
				{
					BirthdayPlace = value.Birthplace;
					AddressValue = value.RegisterAddress;
				}
			}
		}

		public PassportForegin PasspostForegin
		{
			get => GetJson<PassportForegin>("PasspostForegin");
			set => SetJson("PasspostForegin", value);
		}

		public PassportResidence PasspostResidence
		{
			get => GetJson<PassportResidence>("PasspostResidence");
			set => SetJson("PasspostResidence", value);
		}

		/// <summary>
		/// Основной документ клиента по типу PassportType. Запись сохраняет документ в его поле и
		/// меняет тип.
		/// </summary>
		public IPassport MainPassport
		{
			get
			{
				// The foreign and residence documents come from JSON and can be null, while the Rf
				// branch always builds an object.
				switch (PassportType)
				{
					case PassportType.Foregin:
						return PasspostForegin;
					case PassportType.Residence:
						return PasspostResidence;
					default:
						return Passpost;
				}
			}
			set
			{
				// Null or any other IPassport type is ignored, so neither the documents nor
				// PassportType change. Documents of other types stay stored after the switch.
				if (value is PassportFull)
				{
					Passpost = (PassportFull)value;
					PassportType = PassportType.Rf;
				}
				else if (value is PassportForegin)
				{
					PasspostForegin = (PassportForegin)value;
					PassportType = PassportType.Foregin;
				}
				else if (value is PassportResidence)
				{
					PasspostResidence = (PassportResidence)value;
					PassportType = PassportType.Residence;
				}
			}
		}

		public string PassportSeriesSt => GetString(ClientPropertyCodes.passportSeries);

		public string PassportNumberSt => GetString(ClientPropertyCodes.passportNumber);

		#endregion

		#region Юридическое лицо

		public string CompanyName
		{
			get => GetString("CompanyName");
			set => SetString("CompanyName", value);
		}

		/// <summary>
		/// Страна регистрации компании
		/// </summary>
		public string CompanyCountry
		{
			get => GetString("CompanyCountry");
			set => SetString("CompanyCountry", value);
		}

		public string CompanyType
		{
			get => GetString("CompanyType");
			set => SetString("CompanyType", value);
		}

		public string CompanyKpp
		{
			get => GetString("urKpp");
			set => SetString("urKpp", value);
		}

		public string CompanyOgrn
		{
			get => GetString(ClientPropertyCodes.urOgrn);
			set => SetString(ClientPropertyCodes.urOgrn, value);
		}

		public string CompanyOkpo
		{
			get => GetString("CompanyOkpo");
			set => SetString("CompanyOkpo", value);
		}

		public string CompanyOkved
		{
			get => GetString("CompanyOkved");
			set => SetString("CompanyOkved", value);
		}

		public string CompanyMainActivity
		{
			get => GetString("CompanyMainActivity");
			set => SetString("CompanyMainActivity", value);
		}

		public string CompanyAddressCodeOKSM
		{
			get => GetString("CompanyAddressCodeOKSM");
			set => SetString("CompanyAddressCodeOKSM", value);
		}

		public DateTime? CompanyRegistrationDate
		{
			get
			{
				var date = GetDate("CompanyRegistrationDate");
				// MinSystemDate or earlier reads as null, and setting null stores MinSystemDate.
				return date > DateTime2.MinSystemDate ? date : (DateTime?)null;
			}
			set => SetProperty("CompanyRegistrationDate", value ?? DateTime2.MinSystemDate);
		}

		public Address CompanyRegisterAddress
		{
			get => GetJson<Address>("CompanyRegisterAddress");
			set => SetJson("CompanyRegisterAddress", value);
		}

		public Address CompanyFactAddress
		{
			get => GetJson<Address>("CompanyFactAddress");
			set => SetJson("CompanyFactAddress", value);
		}

		public Address CompanyPostalAddress
		{
			get => GetJson<Address>("CompanyPostalAddress");
			set => SetJson("CompanyPostalAddress", value);
		}

		public string CeoPositionName
		{
			get => GetString("CeoPositionName");
			set => SetString("CeoPositionName", value);
		}

		public Fio CeoName
		{
			get => GetJson<Fio>((long)ClientPropertyCodes.ceoName);
			set => SetJson((long)ClientPropertyCodes.ceoName, value);
		}

		public string CompanyDefaultSignerLawBase
		{
			get => GetString("CompanyDefaultSignerLawBase");
			set => SetString("CompanyDefaultSignerLawBase", value);
		}

		public Fio CompanyDefaultSignerName
		{
			get => GetJson<Fio>("CompanyDefaultSignerName");
			set => SetJson("CompanyDefaultSignerName", value);
		}

		public string CompanyDefaultSignerPosition
		{
			get => GetString("CompanyDefaultSignerPosition");
			set => SetString("CompanyDefaultSignerPosition", value);
		}

		public Fio CompanyGeneralAccountantName
		{
			get => GetJson<Fio>("CompanyGeneralAccountantName");
			set => SetJson("CompanyGeneralAccountantName", value);
		}

		/// <summary>
		/// Корпоративный счет или долгосрочный договор с клиентом
		/// </summary>
		public string SingleContractTitle
		{
			get => GetString("SingleContractTitle");
			set => SetString("SingleContractTitle", value);
		}

		public string SingleContractNumber
		{
			get => GetString("SingleContractNumber");
			set => SetString("SingleContractNumber", value);
		}

		public string SingleContractDate
		{
			get => GetString("SingleContractDate");
			set => SetString("SingleContractDate", value);
		}

		/// <summary>
		/// Подписанты клиента-организации: руководитель и подписант по умолчанию (если заданы)
		/// </summary>
		public List<ContractSignInfo> GetSignInfoValues()
		{
			var result = new List<ContractSignInfo>();
			// Only Person returns an empty list, so Legal and Individual clients both get signers,
			// the CEO first and then the default signer.
			if (ClientLegalStatus == ClientLegalStatusTypes.Person)
				return result;

			var ceo = CeoName;
			if (!string.IsNullOrWhiteSpace(ceo?.Result))
			{
				result.Add(new ContractSignInfo
				{
					ContractSignInfoType = ContractSignInfoTypes.Ceo,
					SignerFio = ceo,
					SignerPositionNominative = CeoPositionName ?? "",
				});
			}

			var signer = CompanyDefaultSignerName;
			if (!string.IsNullOrWhiteSpace(signer?.Result))
			{
				result.Add(new ContractSignInfo
				{
					ContractSignInfoType = ContractSignInfoTypes.DefaultSigner,
					SignerFio = signer,
					SignerPositionNominative = CompanyDefaultSignerPosition ?? "",
					SignerLawBase = CompanyDefaultSignerLawBase ?? "",
				});
			}

			return result;
		}

		/// <summary>
		/// Реквизиты клиента одной строкой (для печатных форм)
		/// </summary>
		public string GetFullClientInfo()
		{
			var parts = new List<string>();
			// Legal clients list company requisites and the company registration address. Every
			// other status lists name, birth date, main document and the personal registration
			// address, and Individual adds INN and OGRNIP.
			if (ClientLegalStatus == ClientLegalStatusTypes.Legal)
			{
				parts.Add(DisplayName);
				if (!string.IsNullOrWhiteSpace(INN)) parts.Add("ИНН " + INN);
				if (!string.IsNullOrWhiteSpace(CompanyKpp)) parts.Add("КПП " + CompanyKpp);
				if (!string.IsNullOrWhiteSpace(CompanyOgrn)) parts.Add("ОГРН " + CompanyOgrn);
				if (!string.IsNullOrWhiteSpace(CompanyRegisterAddress?.DisplayAddress)) parts.Add("адрес: " + CompanyRegisterAddress.DisplayAddress);
			}
			else
			{
				parts.Add(DisplayName);
				// The year of birth appears only when Birthday is after MinSystemDate.
				if (Birthday > DateTime2.MinSystemDate) parts.Add(Birthday.ToString("dd.MM.yyyy") + " г.р.");
				var passport = MainPassport;
				if (passport != null && !passport.IsEmpty) parts.Add(passport.DocumentSimpeDiscription());
				if (ClientLegalStatus == ClientLegalStatusTypes.Individual)
				{
					if (!string.IsNullOrWhiteSpace(INN)) parts.Add("ИНН " + INN);
					if (!string.IsNullOrWhiteSpace(OgrnIp)) parts.Add("ОГРНИП " + OgrnIp);
				}
				if (!string.IsNullOrWhiteSpace(AddressValue?.DisplayAddress)) parts.Add("адрес регистрации: " + AddressValue.DisplayAddress);
			}
			var phone = Phones?.MainPhone;
			if (phone != null && !string.IsNullOrWhiteSpace(phone.OriginalPhone)) parts.Add("тел. " + phone.OriginalPhone);
			if (!string.IsNullOrWhiteSpace(Email)) parts.Add("e-mail: " + Email);
			// Blank parts are dropped before joining. For example, a person with only a name and
			// an e-mail gives "name, e-mail: address".
			return string.Join(", ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
		}

		#endregion

	}
}
