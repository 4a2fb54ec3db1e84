/*
 * Reads and writes the Shtrafovnet module settings, the role code lists and the calculation type
 * as string values under fixed keys in the shared Config store, and also holds process-wide static
 * format strings and defaults. Every property goes back to Config on each get or set, so this
 * class caches no setting values. Init passes each key with its default to
 * Config.InitConfigurationValue and gathers any text those calls return. Typed properties such as
 * Enabled, RequestInterval and CalculationType wrap string properties and convert on each access.
 * Role lists are stored as serialized string lists, and GetSaveDocPath builds a folder name from
 * the static SaveDocType and a contract number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.Configs.Common
{
	public class CommonConfig : IModuleConfig, ICommonConfig
	{
		/// <summary>
		/// Created on first access to Instance; the private constructor leaves Instance as the only
		/// way to obtain an object.
		/// </summary>
		private static CommonConfig _instance;
		public static CommonConfig Instance
		{
			get
			{
				return _instance ?? (_instance = new CommonConfig());
			}
		}

		#region Константы вевдения параметров настроек
		private const string ModulesShtrafovnetEnabled = "ModulesShtrafovnetEnabled";
		private const string ModulesShtrafovnetBaseUri = "ModulesShtrafovnetBaseUri";
		private const string ModulesShtrafovnetLogin = "ModulesShtrafovnetLogin";
		private const string ModulesShtrafovnetPassword = "ModulesShtrafovnetPassword";
		private const string ModulesShtrafovnetToken = "ModulesShtrafovnetToken";
		private const string ModulesShtrafovnetRequestInterval = "ModulesShtrafovnetRequestInterval";
		private const string ModulesShtrafovnetCategoryTitle = "ModulesShtrafovnetCategoryTitle";
		private const string ModulesShtrafovnetCalculationType = "ModulesShtrafovnetCalculationType";
		private const string ModulesCommonAdministratorRoleIds = "ModulesCommonAdministratorRoleIds";
		private const string ModulesCommonParthnerRoleIds = "ModulesCommonParthnerRoleIds";
		private const string ModulesCommonMechanicRoleIds = "ModulesCommonMechanicRoleIds";
		private const string ModulesCommonRequestsRoleIds = "ModulesCommonRequestsRoleIds";
		public const long SettingsCatalogId = 17;
		#endregion

		public static string DefaultTimeFormat = "dd.MM.yyyy HH:mm:ss";
		public static string DefaultTimeMediumFormat = "dd.MM.yyyy HH:mm";
		public static string BackTimeMediumFormat = "HH:mm dd.MM.yyyy";
		public static string DefaultDateFormat = "dd.MM.yyyy";
		public static string OnlyTimeDateFormat = "HH:mm";
		/// <summary>
		/// Newtonsoft settings that make serialized dates use DefaultTimeFormat instead of the
		/// library's default format.
		/// </summary>
		public static JsonSerializerSettings JsonDateFormatSettings = new JsonSerializerSettings
		{
			DateFormatString = CommonConfig.DefaultTimeFormat,
		};
		/// <summary>
		/// These statics are kept in memory, not in Config, and are mutable, so any assignment is
		/// seen by every caller in the process.
		/// </summary>
		public static string ProgrammTitle = "";
		public static string ProgrammName = "XLombard";
		public static string ProgrammVersion = "";
		public static string ServiceRootPath = "";
		public static string ServiceUrl = "";
		public static string LocalRootPath = "";
		public static string RegKey = "";
		public static string PrintSummSeparator = "";
		public static string EditSummSeparator = "";
		public static string ShowConfigButton = "";
		public static string UnknownDefaultString = "неизвестно";
		public static string EmptyDefaultString = "не задано";
		public static string EmptyValueString = "ОТСУТСТВУЕТ";
		public static string HiddenFieldString = "********";
		public static string SaveDocType = "0";
		public static string SaveDocsReadOnlyMode = "";
		public static string OpenDocumentType = "";
		public static string AdminMessage = "";
		
		private CommonConfig()
		{ }

		/// <summary>
		/// Инициализация параметров конфигурации
		/// </summary>
		public bool Init(out string error)
		{
			// Collects whatever text each InitConfigurationValue call returns; an empty builder at
			// the end means no call reported anything.
			StringBuilder errors = new StringBuilder();

			string errorText;
			//Штрафнет. Включен/Выключен
			errors.Append(Config.InitConfigurationValue(
				ModulesShtrafovnetEnabled, out errorText, "0"));
			//Штрафнет. BaseUri API
			errors.Append(Config.InitConfigurationValue(
				ModulesShtrafovnetBaseUri, out errorText, ""));
			//Штрафнет. Логин
			errors.Append(Config.InitConfigurationValue(
				ModulesShtrafovnetLogin, out errorText, ""));
			//Штрафнет. Пароль
			errors.Append(Config.InitConfigurationValue(
				ModulesShtrafovnetPassword, out errorText, ""));
			// Штрафнет. API токен
			errors.Append(Config.InitConfigurationValue(
				ModulesShtrafovnetToken, out errorText, ""));
			// Штрафнет. Интервал запроса штрафов по разным договорам(в чассах)
			errors.Append(Config.InitConfigurationValue(
				ModulesShtrafovnetRequestInterval, out errorText, ""));
			// Штрафнет. Начисленный штраф добавлять к категории
			errors.Append(Config.InitConfigurationValue(
				ModulesShtrafovnetCategoryTitle, out errorText, "Штрафы ГИБДД"));
			//Расчет процентов по договорам
			errors.Append(Config.InitConfigurationValue(
				ModulesShtrafovnetCalculationType, out errorText, "0"));
			//Роли администраторов, партнеров, механиков и работающих с заявками
			errors.Append(Config.InitConfigurationValue(
				ModulesCommonAdministratorRoleIds, out errorText, ""));
			errors.Append(Config.InitConfigurationValue(
				ModulesCommonParthnerRoleIds, out errorText, ""));
			errors.Append(Config.InitConfigurationValue(
				ModulesCommonMechanicRoleIds, out errorText, ""));
			errors.Append(Config.InitConfigurationValue(
				ModulesCommonRequestsRoleIds, out errorText, ""));
			
			// Returns true only when every call returned null or empty text; error then holds the
			// concatenation of all returned texts.
			error = errors.ToString();
			return string.IsNullOrEmpty(error);
		}

		/// <summary>
		/// Штрафнет. Включен/Выключен
		/// </summary>
		public string EnabledString
		{
			get { return Config.GetConfigurationValue(ModulesShtrafovnetEnabled); }
			// A null value is stored as an empty string, so the key always receives a string.
			set { Config.SetConfigurationValue(ModulesShtrafovnetEnabled, value ?? ""); }
		}

		/// <summary>
		/// Штрафнет. Включен/Выключен
		/// </summary>
		public bool Enabled
		{
			// Only the exact string "1" counts as enabled, so "true", " 1" or an empty value all
			// read as false; the setter writes only "1" or "0".
			get { return "1" == EnabledString; }
			set { EnabledString = value?"1":"0"; }
		}

		/// <summary>
		/// Штрафнет. BaseUri API
		/// </summary>
		public string BaseUri
		{
			// A null from Config is turned into an empty string, so callers of these getters never
			// receive null.
			get { return Config.GetConfigurationValue(ModulesShtrafovnetBaseUri) ?? ""; }
			set { Config.SetConfigurationValue(ModulesShtrafovnetBaseUri, value ?? ""); }
		}

		
		/// <summary>
		/// Штрафнет. Логин
		/// </summary>
		public string Login
		{
			get { return Config.GetConfigurationValue(ModulesShtrafovnetLogin) ?? ""; }
			set { Config.SetConfigurationValue(ModulesShtrafovnetLogin, value ?? ""); }
		}


		/// <summary>
		/// Штрафнет. Пароль
		/// </summary>
		public string Password
		{
			get { return Config.GetConfigurationValue(ModulesShtrafovnetPassword) ?? ""; }
			set { Config.SetConfigurationValue(ModulesShtrafovnetPassword, value ?? ""); }
		}

		
		/// <summary>
		/// Штрафнет. API токен
		/// </summary>
		public string Token
		{
			get { return Config.GetConfigurationValue(ModulesShtrafovnetToken) ?? ""; }
			set { Config.SetConfigurationValue(ModulesShtrafovnetToken, value ?? ""); }
		}

		/// <summary>
		/// Штрафнет. Интервал запроса штрафов по разным договорам(в чассах)
		/// </summary>
		public string RequestIntervalString
		{
			get { return Config.GetConfigurationValue(ModulesShtrafovnetRequestInterval) ?? ""; }
			set { Config.SetConfigurationValue(ModulesShtrafovnetRequestInterval, value ?? ""); }
		}

		/// <summary>
		/// Штрафнет. Интервал запроса штрафов по разным договорам
		/// </summary>
		public TimeSpan? RequestInterval
		{
			get
			{
				string value = RequestIntervalString;
				// Empty, unparsable and non-positive values all come back as null, so callers
				// cannot tell these cases apart.
				if(string.IsNullOrWhiteSpace(value))
					return null;

				double hours;
				// Parsing uses the current culture, so whether "1.5" or "1,5" is accepted depends
				// on the machine; "1.5" read as 1.5 hours gives 90 minutes.
				if (!double.TryParse(value, out hours))
					return null;
				
				if (hours <= 0)
					return null;
				
				return TimeSpan.FromHours(hours);
			}
			set
			{
				// A null interval gives a null double, whose ToString is "", which clears the
				// setting; 90 minutes is stored as 1.5 formatted in the current culture.
				RequestIntervalString = (value?.TotalHours).ToString() ?? "";
			}
		}


		/// <summary>
		/// Штрафнет. Начисленный штраф добавлять к категории
		/// </summary>
		public string CalculationCategoryTitle
		{
			get { return Config.GetConfigurationValue(ModulesShtrafovnetCategoryTitle) ?? ""; }
			set { Config.SetConfigurationValue(ModulesShtrafovnetCategoryTitle, value ?? ""); }
		}
		
		/// <summary>
		/// Расчет процентов по договорам
		/// </summary>
		protected string CalculationTypeString
		{
			get { return Config.GetConfigurationValue(ModulesShtrafovnetCalculationType) ?? ""; }
			set { Config.SetConfigurationValue(ModulesShtrafovnetCalculationType, value ?? ""); }
		}

		/// <summary>
		/// Расчет процентов по договорам
		/// </summary>
		public int CalculationType
		{
			// The integer is kept as a decimal string, and reading it is handed to
			// CommonTools.GetInt.
			get { return CommonTools.GetInt(CalculationTypeString); }
			set { CalculationTypeString = value.ToString(); }
		}

		#region Роли

		/// <summary>
		/// Коды ролей из настройки (JSON-массив); пустая настройка - пустой список.
		/// </summary>
		private static IEnumerable<string> GetRoleIds(string key)
		{
			// A null deserialization result is replaced by an empty sequence, so the role getters
			// do not return null from this step.
			return Config.GetConfigurationValue(key).Deserialize<List<string>>() ?? Enumerable.Empty<string>();
		}

		private static void SetRoleIds(string key, IEnumerable<string> value, IDbTransaction transaction = null)
		{
			// A null list is saved as an empty string; otherwise it is copied to a List and
			// serialized. The optional transaction lets callers make the write part of their own
			// database work, while the property setters pass none.
			Config.SetConfigurationValue(key, value?.ToList().Serialize() ?? "", transaction);
		}

		[Obsolete("OldStyle")]
		public IEnumerable<string> AdministratorRoleIds
		{
			get { return GetRoleIds(ModulesCommonAdministratorRoleIds); }
			set { SetRoleIds(ModulesCommonAdministratorRoleIds, value); }
		}

		public IEnumerable<string> ParthnerRoleIds
		{
			get { return GetRoleIds(ModulesCommonParthnerRoleIds); }
			set { SetRoleIds(ModulesCommonParthnerRoleIds, value); }
		}

		public IEnumerable<string> MechanicRoleIds
		{
			get { return GetRoleIds(ModulesCommonMechanicRoleIds); }
			set { SetRoleIds(ModulesCommonMechanicRoleIds, value); }
		}

		public IEnumerable<string> RequestsRoleIds
		{
			get { return GetRoleIds(ModulesCommonRequestsRoleIds); }
			set { SetRoleIds(ModulesCommonRequestsRoleIds, value); }
		}

		/// <summary>
		/// Transaction-aware setters exist for the administrator, partner and mechanic lists; the
		/// requests list can only be set through its property, without a transaction.
		/// </summary>
		public void SetAdministratorRoleIds(IEnumerable<string> roleIds, IDbTransaction transaction)
		{
			SetRoleIds(ModulesCommonAdministratorRoleIds, roleIds, transaction);
		}

		public void SetParthnerRoleIds(IEnumerable<string> roleIds, IDbTransaction transaction)
		{
			SetRoleIds(ModulesCommonParthnerRoleIds, roleIds, transaction);
		}

		public void SetMechanicRoleIds(IEnumerable<string> roleIds, IDbTransaction transaction)
		{
			SetRoleIds(ModulesCommonMechanicRoleIds, roleIds, transaction);
		}

		#endregion

		public static string GetSaveDocPath(BaseDogovor di, int docType)
		{
			string Result = "";
			// Only SaveDocType "1" and "2" produce a folder, and both use the contract's
			// StringNumber, or "0000" when no contract is given; any other value leaves Result
			// empty, meaning no subfolder.
			switch (CommonConfig.SaveDocType)
			{
				case "1":
					Result = (di != null
								? di.StringNumber
								: "0000");
					break;
				case "2":
					Result = (di != null
								? di.StringNumber
								: "0000");
					break;
				default:
					break;
			}
			// A backslash is appended and then every slash and backslash is replaced with an
			// underscore, so "12/3" becomes "12_3_" and a missing contract gives "0000_"; an empty
			// StringNumber stays "".
			if (!string.IsNullOrEmpty(Result))
			{
				Result = Result + "\\";
				Result = Result.Replace("/", "_").Replace("\\", "_");
			}
			return Result;
		}
	}
}
