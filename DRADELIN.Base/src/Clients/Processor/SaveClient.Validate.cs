/*
 * Declares the validation rules of the client edit form and the cross-field checks run over them.
 * GetFormFields lists every field code with its type and, where needed, a validator delegate
 * returning a (valid, message) tuple; the small Validate* methods are such delegates.
 * ComplexValidation then receives the same fields keyed by code and reads each value only when its
 * State is Ok. It decides which fields are required and which get an error from the legal status,
 * the stored client, the group list and the Config switches. Every code it looks up must exist in
 * GetFormFields, because lookups by Single or the indexer throw on a missing key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Model.Clients;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Images.Dom;
using DRADELIN.Validator.Validation;
using CategoriesConfig = DRADELIN.Base.PaymentCategories.Config;

namespace DRADELIN.Base.Clients.Processor
{
	public partial class SaveClient
	{
		/// <summary>
		/// Accepts any value that does not come out as a positive id, so an empty selection passes.
		/// Only a positive id that CategoriesFactory cannot find in its buffer fails; e.g. "0"
		/// passes and "42" fails when category 42 is absent.
		/// </summary>
		private Tuple<bool, string> ValidateFinCategory(object val)
		{
			var isValid = true;
			var errorText = "";
			if (CommonTools.GetLong(val.ToString(), -1) > 0 &&
				CategoriesFactory.GetCategoryByIdFromBuffer(CommonTools.GetLong(val.ToString(), -1)) ==
				null)
			{
				isValid = false;
				errorText =
					"Платежная категория по умолчанию не существует, проверьте правильность написания или очистите название категории";
			}
			return new Tuple<bool, string>(isValid, errorText);
		}

		/// <summary>
		/// Discount must lie in 0..100 inclusive, e.g. 100 passes and 100.5 fails. The fallback -1
		/// handed to GetDouble lies below the range, so whenever the helper returns it the value is
		/// rejected too.
		/// </summary>
		private Tuple<bool, string> ValidateTxtDiscount(object val)
		{
			var isValid = true;
			var errorText = "";
			var discount = CommonTools.GetDouble(val.ToString(), -1);
			if (discount < 0 || discount > 100)
			{
				isValid = false;
				errorText = "Скидка клиента должна быть числом от 0 до 100";
			}
			return new Tuple<bool, string>(isValid, errorText);
		}

		/// <summary>
		/// Same pattern as the discount check, but with an integer range of 0..1000 inclusive: 1000
		/// passes, while 1001 and the -1 fallback fail.
		/// </summary>
		private Tuple<bool, string> ValidateTxtCreditRaiting(object val)
		{
			var isValid = true;
			var errorText = "";
			var creditRating = CommonTools.GetLong(val.ToString(), -1);
			if (creditRating < 0 || creditRating > 1000)
			{
				isValid = false;
				errorText = "Кредитный рейтинг клиента должен быть числом от 0 до 1000";
			}
			return new Tuple<bool, string>(isValid, errorText);
		}

		/// <summary>
		/// The code word is mandatory only when ClientsRequiredCodeWord is "1"; otherwise any
		/// value, including an empty one, passes.
		/// </summary>
		private Tuple<bool, string> ValidateTxtCodeWord(object val)
		{
			var isValid = true;
			var errorText = "";
			if (Config.ClientsRequiredCodeWord == "1" && string.IsNullOrEmpty(val.ToString()))
			{
				isValid = false;
				errorText = "Для сохранения информации о клиенте необходимо указать кодовое слово";
			}
			return new Tuple<bool, string>(isValid, errorText);
		}

		/// <summary>
		/// Person, legal, contact, card and bonus fields are all declared together for every
		/// client, and ComplexValidation decides from the legal status which of them must actually
		/// be filled.
		/// </summary>
		public override List<FieldValidResult> GetFormFields(string functionName)
		{
			// JSON-valued fields name the type they must parse into through
			// DtoUtils.ValidateDeserializeObject. ComplexValidation later deserializes with the
			// same types (Fio, Address, List<PhoneDto>, ClientAnketa, List<ContactPersonDto>), so
			// a type changed here must be changed there as well.
			var fieldsRules = new List<FieldValidResult>
			{
				//Скрытые поля
				new FieldValidResult {FieldCode = "ObjectId", FieldTitle = "objectId", FieldType = FieldType.Int},
				//Свойства клиента
				new FieldValidResult {FieldCode = "txtComment", FieldTitle = "Комментарий", FieldType = FieldType.String},
				new FieldValidResult
				{
					FieldCode = "chbBan",
					FieldTitle = "Запрет на заключение договора",
					FieldType = FieldType.Bool
				},
				new FieldValidResult
				{
					FieldCode = "ddlLegalStatus",
					FieldTitle = "Юридический статус",
					FieldType = FieldType.Int,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateEnum<ClientLegalStatusTypes>
				},
				new FieldValidResult
				{
					FieldCode = "ddlClientsGroup",
					FieldTitle = "Группы клиента",
					FieldType = FieldType.String,
					IsArray = true
				},
				new FieldValidResult
				{
					FieldCode = "txtIPDateReg",
					FieldTitle = "Дата присвоения",
					FieldType = FieldType.Date,
					IsRequired = false
				},
				//Персональная информация
				new FieldValidResult
				{
					FieldCode = "ctrlPersonDefaultInfo1_CtrlFio",
					FieldTitle = "ФИО",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<Fio>,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlPersonDefaultInfo1_DateBirthday",
					FieldTitle = "Дата рождения",
					FieldType = FieldType.Date,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlPersonDefaultInfo1_CtrlLivingPlace",
					FieldTitle = "Адрес фактического места жительства",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<Address>,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlPersonDefaultInfo1_NewClientPhotoId",
					FieldTitle = "Фото клиента",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlPersonDefaultInfo1_CitizenShip",
					FieldTitle = "Гражданство",
					FieldType = FieldType.String, IsRequired = false
				},
				new FieldValidResult {FieldCode = "ctrlClientDocument", FieldTitle = "Пасспорт", FieldType = FieldType.String, IsRequired = false},
				new FieldValidResult
				{
					FieldCode = "DocumentType",
					FieldTitle = "Тип пасспорта",
					FieldType = FieldType.Int,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateEnum<PassportType>
				},
				new FieldValidResult {FieldCode = "txtINN", FieldTitle = "ИНН", FieldType = FieldType.String, IsRequired = false},
				new FieldValidResult {FieldCode = "txtSnils", FieldTitle = "Снилс", FieldType = FieldType.String, IsRequired = false},
				new FieldValidResult
				{
					FieldCode = "infoAnketa",
					FieldTitle = "Анкета",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<ClientAnketa>,
					IsRequired = false
				},
				new FieldValidResult {FieldCode = "txtOgrnIp", FieldTitle = "ОГРНИП", FieldType = FieldType.String, IsRequired = false},
				new FieldValidResult
				{
					FieldCode = "infoBankPerson",
					FieldTitle = "Платежные реквизиты",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<BankInfo>,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "infoDriverLicence",
					FieldTitle = "Водительское удостоверение",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<DriverLicence>,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlJobPlace",
					FieldTitle = "Место работы",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<JobPlace>,
					IsRequired = false
				},
				#region Бонусная карта и скидки
				new FieldValidResult
				{
					FieldCode = "txtDiscount",
					FieldTitle = "Скидка",
					FieldType = FieldType.Int,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = ValidateTxtDiscount,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "txtBonus",
					FieldTitle = "Бонус",
					FieldType = FieldType.Int,
					ValidationValueType = ValidationValueType.PositiveDecimal,
					IsRequired = false
				},
				new FieldValidResult {FieldCode = "chbEnabledBonuses", FieldTitle = "Флаг начисления бонусов", FieldType = FieldType.Bool},
				#endregion
				new FieldValidResult
				{
					FieldCode = "txtCreditRaiting",
					FieldTitle = "К-Рейтинг",
					FieldType = FieldType.Int,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = ValidateTxtCreditRaiting,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "txtCodeWord",
					FieldTitle = "Кодовое слово",
					Mapping = "CodeWord",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = ValidateTxtCodeWord
				},
				new FieldValidResult
				{
					FieldCode = "txtSingleContractTitle",
					FieldTitle = "Название постоянного договора",
					FieldType = FieldType.String
				},
				new FieldValidResult
				{
					FieldCode = "txtSingleContractNumber",
					FieldTitle = "Номер постоянного договора",
					FieldType = FieldType.String
				},
				new FieldValidResult
				{
					FieldCode = "txtSingleContractDate",
					FieldTitle = "Дата постоянного договора",
					FieldType = FieldType.Date,
					IsRequired = false
				},
				new FieldValidResult {FieldCode = "ddlCategory", FieldTitle = "Категория клиента", FieldType = FieldType.String},
				new FieldValidResult {FieldCode = "ddlDeliveryType", FieldTitle = "Способ отправки", FieldType = FieldType.String},
				new FieldValidResult
				{
					FieldCode = "ctrlContactPersons_Contacts",
					FieldTitle = "Контакты клиента",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<List<ContactPersonDto>>,
					IsRequired = false
				},
				new FieldValidResult {FieldCode = "txtMail", FieldTitle = "Электронная почта", FieldType = FieldType.String},
				new FieldValidResult
				{
					FieldCode = "chbNoMail",
					FieldTitle = "Флаг отсутствия электронной почты",
					FieldType = FieldType.Bool
				},
				new FieldValidResult
				{
					FieldCode = "chbAgreeReklamaMessages",
					FieldTitle = "Согласен получать рекламные материалы",
					FieldType = FieldType.Bool
				},
				new FieldValidResult
				{
					FieldCode = "chbAgreeDogovorMessages",
					FieldTitle = "Согласен получать уведомления",
					FieldType = FieldType.Bool
				},
				//Юридическая информация
				new FieldValidResult
				{
					FieldCode = "ctrlLegalDefaultInfo2_CtrlCeoFio",
					FieldTitle = "ФИО руководителя",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<Fio>,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlLegalDefaultInfo2_TxtCompanyName",
					FieldTitle = "Наименование юридического лица",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlLegalDefaultInfo2_DdlLegalType",
					FieldTitle = "Форма собственности",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlLegalDefaultInfo2_DdlCeoPosition",
					FieldTitle = "Должность руководителя",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlLegalDefaultInfo2_TxtCompanyInn",
					FieldTitle = "ИНН компании",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlLegalDefaultInfo2_TxtCompanyKpp",
					FieldTitle = "КПП компании",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlLegalDefaultInfo2_TxtCompanyOgrn",
					FieldTitle = "ОРГН компании",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlLegalDefaultInfo2_TxtCompanyOkpo",
					FieldTitle = "ОКПО компании",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlLegalDefaultInfo2_TxtCompanyDateRegistration",
					FieldTitle = "Дата присвоения компании",
					FieldType = FieldType.Date,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlLegalDefaultInfo2_CtrlCompanyAddress",
					FieldTitle = "Адресс регистрации компании",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<Address>,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlCompanyBank",
					FieldTitle = "Банковские реквизиты",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<BankInfo>,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlCompanyActualAddress",
					FieldTitle = "Фактический адресс",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<Address>,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlCompanyAccountantName",
					FieldTitle = "Главный бухгалтер",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<Fio>,
					IsRequired = false
				},
				new FieldValidResult {FieldCode = "txtOkved", FieldTitle = "Коды ОКВЭД", FieldType = FieldType.String, IsRequired = false},
				new FieldValidResult
				{
					FieldCode = "txtCompanyMainActivity",
					FieldTitle = "Основной вид деятельности",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "txtCompanyPlaceOKSMCode",
					FieldTitle = "Код ОКСМ",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlCompanyDefaultSignerName",
					FieldTitle = "ФИО представителя юр.лица",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<Fio>,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "txtCompanyDefaultSignerPosition",
					FieldTitle = "Должность представителя юр.лица",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "txtCompanyDefaultSignerLawBase",
					FieldTitle = "Основание представителя юр.лица",
					FieldType = FieldType.String,
					IsRequired = false
				},
				//Контакты
				new FieldValidResult
				{
					FieldCode = "NonRequiredPhone",
					FieldTitle = "Флаг необязательности контактного номера",
					FieldType = FieldType.Bool
				},
				new FieldValidResult
				{
					FieldCode = "ctrlPhonesTable",
					FieldTitle = "Телефоны",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<List<PhoneDto>>,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "clientImages",
					FieldTitle = "Фотографии",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<XImagesContainer>,
					IsRequired = false
				},
				//Банковские карты
				new FieldValidResult
				{
					FieldCode = "lstCards",
					FieldTitle = "Банковские карты",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<List<BankCardDto>>,
					IsRequired = false
				},
				//Пользовательские поля
				new FieldValidResult {FieldCode = "txtCode1", FieldTitle = "Код 1", FieldType = FieldType.String},
				new FieldValidResult {FieldCode = "txtCode2", FieldTitle = "Код 2", FieldType = FieldType.String},
				//Запрет на подключение API и флагк мобильного приложения
				new FieldValidResult
				{
					FieldCode = "chbApiDisabled",
					FieldTitle = "Запрет на подключение через API",
					FieldType = FieldType.Bool
				},
				new FieldValidResult
				{
					FieldCode = "chbMobileAppExists",
					FieldTitle = "Установлено мобильное приложение",
					FieldType = FieldType.Bool
				},
				//Бонусы клиента
				new FieldValidResult
				{
					FieldCode = "txtInitialBonuses",
					FieldTitle = "Начальное значение бонусов",
					FieldType = FieldType.Int,
					IsRequired = false
				},
				//Бонусная карта
				new FieldValidResult
				{
					FieldCode = "infoBonusCard",
					FieldTitle = "Карта лояльности",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<BonusCard>,
					IsRequired = false
				},
				//Начальное значение клиентского счета
				new FieldValidResult
				{
					FieldCode = "txtInitialPersonalAccount",
					FieldTitle = "Лицевой счет",
					FieldType = FieldType.Int,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "txtInitialProfit",
					FieldTitle = "Доход",
					FieldType = FieldType.Int,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlCategory",
					FieldTitle = "Категория оплаты",
					FieldType = FieldType.Int,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = ValidateFinCategory
				},
				new FieldValidResult
				{
					FieldCode = "ctrlSubCat",
					FieldTitle = "Подкатегория оплаты",
					FieldType = FieldType.String
				},
				//Флаг необходимости валидации основных данных карточки клиента
				new FieldValidResult
				{
					FieldCode = "VaidatePrimaryInfoExternalFlag",
					FieldTitle = "Флаг необходимости валидации основных данных карточки клиента",
					FieldType = FieldType.Bool
				},
				new FieldValidResult
				{
					FieldCode = "ExternalFlags",
					FieldTitle = "Флаги",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.NotEmpty,
					Validator = DtoUtils.ValidateDeserializeObject<List<FlagInfo>>,
					IsRequired = false
				}
			};
			// The list is rebuilt on every call, so no rule object is shared between two
			// validations.
			return fieldsRules;
		}

		/// <summary>
		/// Runs after the per-field checks and changes the passed results in place. It raises
		/// IsRequired on the fields the legal status needs and turns Ok fields into errors with
		/// ValidationError and a message. Its blocks run in order, and later blocks test State ==
		/// Ok, so an error set earlier, such as a rejected passport, silences the later checks on
		/// that field. The stored client is loaded only for comparison and is never written.
		/// </summary>
		public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
		{
			//получаем все данные перед валидацией, кроме данных так или иначе относящихся к контрагенту
			#region Fill misc

			var cIsOnlyMobile = fields.Single(ff => ff.Key == "VaidatePrimaryInfoExternalFlag").Value;
			// Holds the NonRequiredPhone form field; a BoolValue of true means a phone is not
			// demanded.
			var isPhoneRequired = fields.Single(ff => ff.Key == "NonRequiredPhone").Value;
			var email = fields.Single(ff => ff.Key == "txtMail").Value;
			var noEmail = fields.Single(ff => ff.Key == "chbNoMail").Value;
			var fCategory = fields.Single(ff => ff.Key == "ctrlCategory").Value;
			var fSubCateg = fields.Single(ff => ff.Key == "ctrlSubCat").Value;
			// ObjectId carries the edited client's id and is the only link to the stored client
			// used by the lock and contract checks below.
			var fObjectId = fields.Single(ff => ff.Key == "ObjectId").Value;
			var cINN = fields.Single(ff => ff.Key == "txtINN").Value;
			var cLegalStatus = fields.Single(ff => ff.Key == "ddlLegalStatus").Value;
			var idType = fields.Single(ff => ff.Key == "DocumentType").Value;

			// A null ObjectId becomes -1. Every later use of client tests it for null first, so
			// when the lookup yields nothing the lock and contract-based checks are simply
			// skipped.
			var client = new ClientItemsFactory().GetById(fObjectId.LongValue ?? -1, null);

			#endregion

			var passport = fields.Single(ff => ff.Key == "ctrlClientDocument").Value;
			var clientGroups = fields.Single(ff => ff.Key == "ddlClientsGroup").Value;
			var phonesTable = fields.Single(ff => ff.Key == "ctrlPhonesTable").Value;
            // These two are read with the dictionary indexer, which throws on an absent code just
            // as Single does above.
            DRADELIN.Validator.Validation.FieldValidResult txtSnils = fields["txtSnils"];
            DRADELIN.Validator.Validation.FieldValidResult txtOgrnIp = fields["txtOgrnIp"];
            var fio = fields.Single(ff => ff.Key == "ctrlPersonDefaultInfo1_CtrlFio").Value;
			var liv = fields.Single(ff => ff.Key == "ctrlPersonDefaultInfo1_CtrlLivingPlace").Value;
			var contact = fields.Single(ff => ff.Key == "ctrlPersonDefaultInfo1_CitizenShip").Value;
			var birth = fields.Single(ff => ff.Key == "ctrlPersonDefaultInfo1_DateBirthday").Value;
			var photo = fields.Single(ff => ff.Key == "ctrlPersonDefaultInfo1_NewClientPhotoId").Value;

			var legalCompanyName = fields.Single(ff => ff.Key == "ctrlLegalDefaultInfo2_TxtCompanyName").Value;
			var legalCeoFio = fields.Single(ff => ff.Key == "ctrlLegalDefaultInfo2_CtrlCeoFio").Value;
			var rCeoPosition = fields.Single(ff => ff.Key == "ctrlLegalDefaultInfo2_DdlCeoPosition").Value;
			var rOgrn = fields.Single(ff => ff.Key == "ctrlLegalDefaultInfo2_TxtCompanyOgrn").Value;
			var rOkpo = fields.Single(ff => ff.Key == "ctrlLegalDefaultInfo2_TxtCompanyOkpo").Value;
			var cCompanyInn = fields.Single(ff => ff.Key == "ctrlLegalDefaultInfo2_TxtCompanyInn").Value;
			var cCompanyKpp = fields.Single(ff => ff.Key == "ctrlLegalDefaultInfo2_TxtCompanyKpp").Value;
			var rOkved = fields.Single(ff => ff.Key == "txtOkved").Value;
			var rMainActivity = fields.Single(ff => ff.Key == "txtCompanyMainActivity").Value;
			var rOksmCode = fields.Single(ff => ff.Key == "txtCompanyPlaceOKSMCode").Value;
			var rSignerPosition = fields.Single(ff => ff.Key == "txtCompanyDefaultSignerPosition").Value;
			var rSignerLaw = fields.Single(ff => ff.Key == "txtCompanyDefaultSignerLawBase").Value;

			// Stays null unless the status is Person or Individual and ValidatePassport accepts
			// the passport. The lock check and the passport-required rule treat null as no usable
			// passport.
			IPassport clientPassport = null;
			Fio clientName = null;
			// The FIO is deserialized only from an Ok field, so a rejected value leaves clientName
			// null and the name-or-phone rule below does not fire.
			if (fio.State == FieldValidStates.Ok)
			{
				clientName = fio.DeserializeValue<Fio>();
			}

			Phones phones = null;
			// Likewise, phones stays null when the table failed its own check, which disables both
			// phone rules further down.
			if (phonesTable.State == FieldValidStates.Ok)
			{
				phones = Phones.FromDto(phonesTable.DeserializeValue<List<PhoneDto>>());
			}

			var nonRequiredPhone = false;
			// The form flag counts only when its field is Ok; otherwise a phone is treated as
			// required.
			if (isPhoneRequired.State == FieldValidStates.Ok)
			{
				nonRequiredPhone = isPhoneRequired.BoolValue.Value;
			}

			//----------------------------------------Валидация по гражданскому статусу für REST API---------------------------------
			if (client != null)
			{
				// For an existing client the stored NonRequiredPhone replaces the form value,
				// matching Execute, which also keeps the stored flag. E.g. a form sending true for
				// a client stored with false still leaves the phone required.
				nonRequiredPhone = client.NonRequiredPhone;
			}

			// Sets required flags by legal status: Person and Individual share the person fields,
			// and Legal gets the company fields. An enum cast accepts any number, so the default
			// branch catches values outside the known statuses.
			if (cLegalStatus.State == FieldValidStates.Ok)
			{
				switch ((ClientLegalStatusTypes)cLegalStatus.LongValue)
				{
					// For both person kinds the passport is parsed and checked here, before the
					// lock check that compares it with the stored one.
					case ClientLegalStatusTypes.Person: //Физик
					case ClientLegalStatusTypes.Individual:
						passport.IsRequired = true;
						fio.IsRequired = true;
						liv.IsRequired = true;
						contact.IsRequired = true;
						birth.IsRequired = true;
						photo.IsRequired = true;
						cINN.IsRequired = true;
                        txtSnils.IsRequired = true;
                        txtOgrnIp.IsRequired = true;

                        //hot fix для проблемы с неотображением ошибок клиента, сразу возвращаем passport
                        clientPassport = ValidatePassport(passport, idType);
						break;

					// Legal clients must supply the full company card: name, CEO and position,
					// OGRN, OKPO, INN, KPP and OKVED codes, activity data, and the signer's
					// position and legal basis.
					case ClientLegalStatusTypes.Legal: //юрик
						legalCompanyName.IsRequired = true;
						legalCeoFio.IsRequired = true; //для ООО
						rCeoPosition.IsRequired = true;
						rOgrn.IsRequired = true;
						rOkpo.IsRequired = true;
						cCompanyInn.IsRequired = true;
						cCompanyKpp.IsRequired = true;
						rOkved.IsRequired = true;
						rMainActivity.IsRequired = true;
						rOksmCode.IsRequired = true;
						rSignerPosition.IsRequired = true;
						rSignerLaw.IsRequired = true;
						break;

					// Any number that is not a known status, e.g. 99, marks the status field as an
					// error. That also keeps the lock and required-data blocks below from running,
					// because they test for an Ok status.
					default:
						cLegalStatus.State = FieldValidStates.Error;
						cLegalStatus.ErrorCode = ValidErrorCodes.ValidationError;
						cLegalStatus.ErrorDesription = @"Неопознан юридический статус клиента";
						break;
				}
			}
			//----------------------------------------Валидация по гражданскому статусу für REST API---------------------------------

			//---------------------проверка права на изменение фио клиента и паспортных данных для редактирования------------
			if (Config.DisableChangeClientAfterCreateContract == "1")
			{
				// The lock applies only when DisableChangeClientAfterCreateContract is "1" and the
				// stored client already has at least one contract; a client with no contracts can
				// still be changed freely.
				if (client != null && client.CountContracts > 0 && cLegalStatus.State == FieldValidStates.Ok)
				{
					// Once contracts exist, switching the legal status itself is forbidden, e.g.
					// from Person to Legal.
					if ((ClientLegalStatusTypes)cLegalStatus.LongValue != client.LegalClientType)
					{
						cLegalStatus.State = FieldValidStates.Error;
						cLegalStatus.ErrorCode = ValidErrorCodes.ValidationError;
						cLegalStatus.ErrorDesription =
							@"Настройками безопасности запрещено изменение базовых параметров клиента";
					}

					// The comparisons below follow the submitted status; if it differs from the
					// stored one, the status field already carries the error.
					switch ((ClientLegalStatusTypes)cLegalStatus.LongValue)
					{
						// The FIO counts as changed when its trimmed, lower-cased Result differs
						// from the stored one, so "abc " and "ABC" are equal. A blank stored FIO
						// allows any new name.
						case ClientLegalStatusTypes.Person: //Физик
						case ClientLegalStatusTypes.Individual:
							//ФИО
							if (clientName != null &&
                                !string.IsNullOrEmpty(client.FIO.Result.Trim().ToLower()) &&
                                clientName.Result.Trim().ToLower() !=
								client.FIO.Result.Trim().ToLower())
							{
								// The error goes on the FIO field with the shared
								// security-settings message, which the passport, INN, living-place
								// and company-name checks reuse.
								fio.State = FieldValidStates.Error;
								fio.ErrorCode = ValidErrorCodes.ValidationError;
								fio.ErrorDesription =
									@"Настройками безопасности запрещено изменение базовых параметров клиента";
							}
							//Паспорт
							if (client.MainPassport != null && clientPassport != null)
							{
								// Only the number, citizenship, birthplace and registration
								// address text are locked; other passport fields, such as dates,
								// may still change. The check is skipped when either side has no
								// passport, including when ValidatePassport rejected the new one.
								if (clientPassport.Number != client.MainPassport.Number
									|| clientPassport.Citizenship != client.MainPassport.Citizenship
									|| clientPassport.Birthplace != client.MainPassport.Birthplace
									|| clientPassport.RegisterAddress?.DisplayAddress != client.MainPassport.RegisterAddress?.DisplayAddress)
								{
									passport.State = FieldValidStates.Error;
									passport.ErrorCode = ValidErrorCodes.ValidationError;
									passport.ErrorDesription =
										@"Настройками безопасности запрещено изменение базовых параметров клиента";
								}
							}
							//ИНН
							if (!string.IsNullOrEmpty(client.INN) && cINN.State == FieldValidStates.Ok && cINN.StringValue.Trim() != client.INN)
							{
								// Reached when a stored INN exists and the trimmed new INN
								// differs. Unlike the FIO, the comparison is case-sensitive and
								// the stored value is not trimmed.
								cINN.State = FieldValidStates.Error;
								cINN.ErrorCode = ValidErrorCodes.ValidationError;
								cINN.ErrorDesription = @"Настройками безопасности запрещено изменение базовых параметров клиента";
							}
							//Место проживания
							if (!string.IsNullOrEmpty(client.LeavingPlaceValue?.DisplayAddress) && liv.State == FieldValidStates.Ok)
							{
								// The living place is locked only if the stored one has a display
								// address, and the new address is compared by its DisplayAddress
								// text alone.
								var address = liv.DeserializeValue<Address>();
								if (address?.DisplayAddress != client.LeavingPlaceValue?.DisplayAddress)
								{
									liv.State = FieldValidStates.Error;
									liv.ErrorCode = ValidErrorCodes.ValidationError;
									liv.ErrorDesription = @"Настройками безопасности запрещено изменение базовых параметров клиента";
								}
							}
							break;
						case ClientLegalStatusTypes.Legal: //юрик
							// For legal clients only the company name is locked. It is compared
							// trimmed and case-insensitively, and only when a stored name exists.
							if (legalCompanyName.State == FieldValidStates.Ok)
							{
								if (!string.IsNullOrEmpty(client.CompanyName) &&
									client.CompanyName.Trim().ToLower() != legalCompanyName.StringValue.Trim().ToLower())
								{
									legalCompanyName.State = FieldValidStates.Error;
									legalCompanyName.ErrorCode = ValidErrorCodes.ValidationError;
									legalCompanyName.ErrorDesription =
										@"Настройками безопасности запрещено изменение базовых параметров клиента";
								}
							}
							break;
					}
				}
			}
			//---------------------проверка права на изменение фио клиента для редактирования------------

			var personFlag = false;
			// personFlag gates the person data checks below and the CEO-or-contacts rule for legal
			// clients. E.g. groups [] or ["client", "vip"] set it, while ["supplier"] leaves it
			// false, so citizenship, passport, birthday, photo, contacts and phone are not
			// demanded.
			if (clientGroups.State == FieldValidStates.Ok)
			{
				//если в группах пустота или есть группа "клиенты", то считаем что это клиент
				if (clientGroups.LstStringValue.Count() == 0 || clientGroups.LstStringValue.Contains("client"))
				{
					personFlag = true;
				}
			}
			//----------------------------------------Обязательность доп данных до регистрации----------------------------------------
			if (cLegalStatus.State == FieldValidStates.Ok)
			{
				// ?? binds looser than &&, so the form's VaidatePrimaryInfoExternalFlag wins
				// whenever it has a value. Only a missing value falls back to whether the stored
				// client has contracts; e.g. a flag of false on a client with contracts gives
				// false.
				var checkDataFlag = cIsOnlyMobile.BoolValue ??
									client != null && client.CountContracts > 0;

				// This second pass over the status sets errors for missing data rather than
				// required flags. It runs only while the status is still Ok, so an unknown status
				// or one blocked by the lock skips it.
				switch ((ClientLegalStatusTypes)cLegalStatus.LongValue)
				{
					case ClientLegalStatusTypes.Person: //Физик
					case ClientLegalStatusTypes.Individual:
						// This rule applies even without personFlag: the client needs both the
						// nominative and genitive FIO, or a valid phone list. E.g. a blank
						// genitive with one valid phone passes, while a blank genitive with an
						// invalid phone list marks both the FIO and the phone table.
						if (clientName != null && phones != null)
						{
							// Result must be non-whitespace but ResultGenitive only non-empty, so
							// a genitive made of spaces counts as present.
							if (string.IsNullOrWhiteSpace(clientName.Result) || string.IsNullOrEmpty(clientName.ResultGenitive))
							{
								if (!phones.IsValid)
								{
									fio.State = FieldValidStates.Error;
									fio.ErrorCode = ValidErrorCodes.ValidationError;
									fio.ErrorDesription = @"Для клиента обязательно ФИО в именительном и родительном падежах или хотя бы один телефон";

									phonesTable.State = FieldValidStates.Error; //дополнительный контрол
									phonesTable.ErrorCode = ValidErrorCodes.ValidationError;
									phonesTable.ErrorDesription = @"Для клиента обязательно ФИО в именительном и родительном падежах или хотя бы один телефон";
								}
							}
						}
						if (personFlag)
						{
							// The citizenship field, held in contact, must be non-blank for person
							// clients in the client group.
							if (contact.State == FieldValidStates.Ok && string.IsNullOrWhiteSpace(contact.StringValue))
							{
								contact.State = FieldValidStates.Error;
								contact.ErrorCode = ValidErrorCodes.ValidationError;
								contact.ErrorDesription = @"Гражданство не задано";
							}

							// Only a Person, not an Individual, must have a passport, and only
							// when checkDataFlag is true. A passport already rejected by
							// ValidatePassport also lands here and gets this message instead.
							if (checkDataFlag && (ClientLegalStatusTypes)cLegalStatus.LongValue == ClientLegalStatusTypes.Person
								&& clientPassport == null)
							{
								passport.State = FieldValidStates.Error;
								passport.ErrorCode = ValidErrorCodes.ValidationError;
								passport.ErrorDesription = @"Паспорт не валиден";
							}
							// With ClientsRequiredDateOfBirth "1", a Person's birthday must be
							// after the system minimum date and before today; a birthday of today
							// fails.
							if (birth.State == FieldValidStates.Ok && (ClientLegalStatusTypes)cLegalStatus.LongValue == ClientLegalStatusTypes.Person
								&& Config.ClientsRequiredDateOfBirth == "1")
							{
								// The comparison is at day precision against the current local
								// date.
								if (birth.DateTimeValue.Value.Date == DateTime2.MinSystemDate || birth.DateTimeValue.Value.Date >= DateTime.Now.Date)
								{
									birth.State = FieldValidStates.Error;
									birth.ErrorCode = ValidErrorCodes.ValidationError;
									birth.ErrorDesription = @"Дата рождения указана некорректно";
								}
							}

							// The photo requirement looks at PhotoHelper.GetRealValue of the
							// submitted value, so the photo counts as missing whenever that helper
							// returns an empty result.
							if ((ClientLegalStatusTypes)cLegalStatus.LongValue == ClientLegalStatusTypes.Person
								&& Config.ClientsRequiredPhoto == "1" && photo.State == FieldValidStates.Ok
								&& string.IsNullOrEmpty(PhotoHelper.GetRealValue(photo.StringValue)))
							{
								photo.State = FieldValidStates.Error;
								photo.ErrorCode = ValidErrorCodes.ValidationError;
								photo.ErrorDesription = @"Для сохранения информации о клиенте необходимо добавить его фотографию";
							}

							// Contact persons are read inside this branch because here only person
							// clients in the client group need them.
							var contactList = fields.Single(ff => ff.Key == "ctrlContactPersons_Contacts").Value;
							// With ClientsRequiredContactPersons "1", a contacts field that is not
							// Ok or holds an empty list fails and is marked required.
							if (Config.ClientsRequiredContactPersons == "1")
							{
								if (contactList.State != FieldValidStates.Ok ||
									contactList.DeserializeValue<List<ContactPersonDto>>().Count == 0)
								{
									contactList.IsRequired = true;
									contactList.State = FieldValidStates.Error;
									contactList.ErrorCode = ValidErrorCodes.ValidationError;
									contactList.ErrorDesription = @"Для сохранения информации о клиенте необходимо указать контактные лица";
								}
							}

							// The phone is required only when the table parsed, the client is not
							// flagged NonRequiredPhone, and ClientsRequiredPhone is "1". Then an
							// empty list, a list of only empty entries, or an invalid list all
							// fail.
							if (phones != null && !nonRequiredPhone && Config.ClientsRequiredPhone == "1")
							{
								if (phones.IsEmpty || phones.List.All(pi => pi.IsEmpty) || phones.IsValid == false)
								{
									// This is the same field object as phonesTable, looked up
									// again by code.
									var phoneValid = fields.Single(ff => ff.Key == "ctrlPhonesTable").Value;
									phoneValid.State = FieldValidStates.Error;
									phoneValid.ErrorCode = ValidErrorCodes.ValidationError;
									phoneValid.ErrorDesription = @"Для сохранения информации о клиенте необходимо заполнить телефон";
								}
							}
						}

						// The INN and OGRNIP rules apply only to a Russian-type passport whose
						// citizenship, trimmed and lower-cased, is exactly "рф"; any other
						// spelling skips them. They run for Individual as well as Person,
						// regardless of personFlag.
						if (clientPassport != null && clientPassport.DocumentType == PassportType.Rf
							&& clientPassport.Citizenship.Trim().ToLower() == "рф")
						{
							if (Config.ClientsRequiredInn == "1" && cINN.State == FieldValidStates.Ok && string.IsNullOrWhiteSpace(cINN.StringValue))
							{
								cINN.State = FieldValidStates.Error;
								cINN.ErrorCode = ValidErrorCodes.ValidationError;
								cINN.ErrorDesription = @"Для сохранения информации о клиенте необходимо указать ИНН";
							}

							if (Config.ClientsRequiredOgrnIp == "1")
							{
								// OGRNIP is demanded only from Individual clients, never from
								// Person.
								if ((ClientLegalStatusTypes)cLegalStatus.LongValue == ClientLegalStatusTypes.Individual
									&& txtOgrnIp.State == FieldValidStates.Ok && string.IsNullOrWhiteSpace(txtOgrnIp.StringValue))
								{
									txtOgrnIp.State = FieldValidStates.Error;
									txtOgrnIp.ErrorCode = ValidErrorCodes.ValidationError;
									txtOgrnIp.ErrorDesription = @"Для сохранения информации о клиенте необходимо указать ОГРНИП";
								}
							}
						}
						break;
					case ClientLegalStatusTypes.Legal:
						// A legal client needs a non-blank company name whenever that field is Ok,
						// independent of the group list.
						if (legalCompanyName.State == FieldValidStates.Ok && string.IsNullOrWhiteSpace(legalCompanyName.StringValue))
						{
							legalCompanyName.State = FieldValidStates.Error;
							legalCompanyName.ErrorCode = ValidErrorCodes.ValidationError;
							legalCompanyName.ErrorDesription = @"Название юр. лица не задано";
						}

						// Legal clients in the client group need at least one contact person or a
						// complete CEO (both FIO cases and a position). E.g. an empty contacts
						// list with a CEO lacking the genitive form marks the contacts, CEO FIO
						// and position together.
						if (personFlag && legalCeoFio.State == FieldValidStates.Ok && rCeoPosition.State == FieldValidStates.Ok)
						{
							var ceoFio = legalCeoFio.DeserializeValue<Fio>();

							// The same contacts field is checked here, but only to decide whether
							// the CEO data may be left out.
							var contactList = fields.Single(ff => ff.Key == "ctrlContactPersons_Contacts").Value;
							if (contactList.State != FieldValidStates.Ok ||
								contactList.DeserializeValue<List<ContactPersonDto>>().Count == 0)
							{
								if (string.IsNullOrWhiteSpace(ceoFio.Result) ||
									string.IsNullOrWhiteSpace(ceoFio.ResultGenitive) ||
									string.IsNullOrWhiteSpace(rCeoPosition.StringValue))
								{
									contactList.IsRequired = true;
									contactList.State = FieldValidStates.Error;
									contactList.ErrorCode = ValidErrorCodes.ValidationError;
									contactList.ErrorDesription =
										@"Должен быть указан хотя бы 1 представитель или ФИО и должность генерального директора";

									legalCeoFio.State = FieldValidStates.Error;
									legalCeoFio.ErrorCode = ValidErrorCodes.ValidationError;
									legalCeoFio.ErrorDesription =
										@"Должен быть указан хотя бы 1 представитель или ФИО и должность генерального директора";

									rCeoPosition.State = FieldValidStates.Error;
									rCeoPosition.ErrorCode = ValidErrorCodes.ValidationError;
									rCeoPosition.ErrorDesription =
										@"Должен быть указан хотя бы 1 представитель или ФИО и должность генерального директора";
								}
							}
						}

						if (Config.ClientsRequiredInn == "1")
						{
							// With ClientsRequiredInn "1", legal clients must give the company
							// INN, not the person INN.
							if (cCompanyInn.State == FieldValidStates.Ok && string.IsNullOrWhiteSpace(cCompanyInn.StringValue.Trim()))
							{
								cCompanyInn.State = FieldValidStates.Error;
								cCompanyInn.ErrorCode = ValidErrorCodes.ValidationError;
								cCompanyInn.ErrorDesription = @"Для сохранения информации о клиенте необходимо указать ИНН";
							}
						}
						break;
					default:
						cLegalStatus.State = FieldValidStates.Error;
						cLegalStatus.ErrorCode = ValidErrorCodes.ValidationError;
						cLegalStatus.ErrorDesription = @"Неопознан юридический статус клиента";
						break;
				}
			}
			//----------------------------------------Обязательность доп данных до регистрации----------------------------------------
			//----------------------------------------Обязательность Email------------------------------------------------------------
			if (email.State == FieldValidStates.Ok && noEmail.State == FieldValidStates.Ok && Config.ClientsRequiredMail == "1")
			{
				// Under ClientsRequiredMail "1" an email is required unless the no-email checkbox
				// is set; both fields must have passed their own checks first.
				if (noEmail.BoolValue == false && string.IsNullOrEmpty(email.StringValue))
				{
					email.State = FieldValidStates.Error;
					email.ErrorCode = ValidErrorCodes.ValidationError;
					email.ErrorDesription = @"Для сохранения информации о клиенте необходимо указать электронную почту";
				}
			}
			//----------------------------------------Обязательность Email------------------------------------------------------------

			//проверка платежной подкатегории
			if (fCategory.State == FieldValidStates.Ok && fSubCateg.State == FieldValidStates.Ok)
			{
				// This mirrors Execute: when the chosen category has sub-categories, or is
				// CategoriesConfig.PaysCategoryAddServices, a non-blank sub-category must be sent.
				// A category missing from the buffer skips the check.
				var finCategory = CategoriesFactory.GetCategoryByIdFromBuffer(fCategory.LongValue.Value);
				if (finCategory != null)
				{
					if (finCategory.SubCategories.Count > 0 || finCategory.ItemID == CategoriesConfig.PaysCategoryAddServices)
					{
						if (string.IsNullOrEmpty(fSubCateg.StringValue.Trim()))
						{
							email.State = FieldValidStates.Error;
							email.ErrorCode = ValidErrorCodes.ValidationError;
							email.ErrorDesription = @"Не указана платежная подкатегория";
						}
					}
				}
			}

			//доп проверка на анкету
			if (Config.ClientsRequiredAnketaProfit == "1")
			{
				// With ClientsRequiredAnketaProfit "1" the questionnaire becomes required and,
				// when it is valid, its SummaryProfit must be positive; e.g. 0 fails.
				var anketa = fields["infoAnketa"];
				anketa.IsRequired = true;
				var anketaValue = anketa.DeserializeValue<ClientAnketa>();

				if (anketa.IsValid && anketaValue.SummaryProfit <= 0)
				{
					anketa.State = FieldValidStates.Error;
					anketa.ErrorCode = ValidErrorCodes.ValidationError;
					anketa.ErrorDesription = @"Для сохранения информации о клиенте необходимо указать доход в анкете";
				}
			}
		}
	}
}
