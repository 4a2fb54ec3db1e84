/*
 * Reads and writes client records of the clients catalog through the core object factory. Most
 * lookups build a filter with CreateNewFilter, add conditions only for non-empty arguments, and
 * run it with GetByFilter or GetItemByFilter, optionally inside the caller's transaction. Phone
 * searches rely on ClearingPhonesRedundancy, which holds every cleaned number between colons, so a
 * LIKE pattern with the delimiter on both sides matches only whole numbers.
 * GetOrCreateClientByClearingPhoneNumbers runs the lookups and CreateClientInfo inside one
 * transaction, and the Safe variants turn any exception into a null result. The balance report
 * bypasses the factory and sums payment rows with direct SQL on the transaction's connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Events;
using DRADELIN.Base.IntegrationData.Clients;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using static Tortalor.Aquilon2.Core.BaseInfo;

namespace DRADELIN.Base.Clients
{
	/// <summary>
	/// Фабрика клиентов (каталог Items_15)
	/// </summary>
	public partial class ClientItemsFactory : CoreBaseObjectFactory<ClientInfo>
	{
		/// <summary>
		/// Catalog id passed to the base factory and also forced onto outside queries in
		/// GetClients(Query), so both paths read the same catalog.
		/// </summary>
		public const long ClientsTableId = 15;

		/// <summary>
		/// Разделители номеров в строке ClearingPhonesRedundancy (":n1:n2:")
		/// </summary>
		private const string PhonesDelimiter = ":";

		public ClientItemsFactory() : base(ClientsTableId) { }

		#region Выборки

		public IEnumerable<ClientInfo> GetByIds(IEnumerable<long> ids, IDbTransaction transaction = null)
		{
			// Null input and lists holding only ids <= 0 both end as an empty tmp and return
			// before any query; duplicates are removed so no id is requested twice. Example: {5,
			// 0, 5, -2, 7} becomes {5, 7}.
			var tmp = ids?.Where(id => id > 0).Distinct().ToList();
			if (tmp == null || tmp.Count == 0)
				return Enumerable.Empty<ClientInfo>();

			var list = new List<ClientInfo>();
			// Each chunk from CommonTools.SplitArray with size 250 becomes its own In query, which
			// keeps the id list of one statement bounded; results are appended chunk after chunk.
			foreach (var chunk in CommonTools.SplitArray(tmp, 250))
			{
				var q = CreateNewFilter();
				q.Condition(DbItemField.ID, SearchSign.In, chunk);
				list.AddRange(GetByFilter(q, transaction));
			}
			return list;
		}

		/// <summary>
		/// Overload without a transaction, passing null to the two-argument GetByFilter.
		/// </summary>
		public IEnumerable<ClientInfo> GetByFilter(Query filter)
		{
			return GetByFilter(filter, null);
		}

		/// <summary>
		/// Клиенты по запросу; каталог и язык запроса устанавливаются здесь
		/// </summary>
		public static IEnumerable<ClientInfo> GetClients(Query query)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));
			// Overwrites the catalog and language on the caller's own query object, so any catalog
			// the caller set is replaced and the change remains after return.
			query.CatalogID = ClientsTableId;
			query.CurrentLanguage = ConfigSettings.DefaultLanguage;
			// Results are copied into a list, so the query runs here and not later during the
			// caller's enumeration.
			return query.QueryItems().Values.Select(i => new ClientInfo(i)).ToList();
		}

		/// <summary>
		/// Клиенты, у которых есть указанный (очищенный) номер телефона
		/// </summary>
		public static IEnumerable<ClientInfo> GetClients(string clearingPhone, IDbTransaction transaction = null)
		{
			if (string.IsNullOrWhiteSpace(clearingPhone))
				return new List<ClientInfo>();
			var factory = new ClientItemsFactory();
			// The delimiter on both sides means only a whole stored number matches. Example:
			// "79001234567" gives "%:79001234567:%", which matches ":79001234567:74950000000:" but
			// not a stored number that merely contains these digits.
			var q = factory.CreateNewFilter()
				.Condition("ClearingPhonesRedundancy", SearchSign.LIKE, "%" + PhonesDelimiter + clearingPhone.Trim() + PhonesDelimiter + "%");
			return factory.GetByFilter(q, transaction).ToList();
		}

		/// <summary>
		/// Клиенты с теми же фамилией, именем, отчеством и датой рождения
		/// </summary>
		public static IEnumerable<ClientInfo> GetClients(Fio fio, DateTime birthday, IDbTransaction transaction = null)
		{
			if (fio == null)
				return new List<ClientInfo>();
			var factory = new ClientItemsFactory();
			// Missing name parts are still added as conditions with an empty value instead of
			// being skipped; the birthday goes in unchanged, whereas GetItems drops its time part
			// with Date.
			var q = factory.CreateNewFilter()
				.Condition((long)ClientInfo.ClientPropertyCodes.surname, fio.LastName ?? "")
				.Condition((long)ClientInfo.ClientPropertyCodes.firstname, fio.FirstName ?? "")
				.Condition((long)ClientInfo.ClientPropertyCodes.middlename, fio.MiddleName ?? "")
				.Condition((long)ClientInfo.ClientPropertyCodes.birthday, birthday);
			return factory.GetByFilter(q, transaction).ToList();
		}

		/// <summary>
		/// Клиенты с ИНН (и КПП, если передан) указанного юридического статуса
		/// </summary>
		public static IEnumerable<ClientInfo> GetClientsByInnAndKpp(string inn, string kpp, ClientLegalStatusTypes legalStatus, IDbTransaction transaction = null)
		{
			if (string.IsNullOrWhiteSpace(inn))
				return new List<ClientInfo>();
			var factory = new ClientItemsFactory();
			var q = factory.CreateNewFilter()
				.Condition("INN", inn.Trim())
				.Condition("ClietntLegalType", (long)legalStatus);
			// Only null skips the KPP condition; an empty or blank string is trimmed to an empty
			// value and still added.
			if (kpp != null)
				q.Condition("urKpp", kpp.Trim());
			return factory.GetByFilter(q, transaction).ToList();
		}

		/// <summary>
		/// Клиенты, у которых ФИО или наименование содержит строку либо код 1/2 или номер телефона
		/// совпадает с ней; при переданных кодах групп - только клиенты этих групп
		/// </summary>
		public static IEnumerable<ClientInfo> GetClientsByFioCompanyNameOrCodes(string pattern, IEnumerable<string> clientGroupCodes, IDbTransaction transaction = null)
		{
			if (string.IsNullOrWhiteSpace(pattern))
				return new List<ClientInfo>();
			pattern = pattern.Trim();
			var factory = new ClientItemsFactory();
			// The name LIKE and both code equalities are joined with Or, so matching any one of
			// them qualifies a client.
			var q = factory.CreateNewFilter()
				.Condition("DisplayNameSt", SearchSign.LIKE, "%" + pattern + "%")
				.Or().Condition("CustomCode1", pattern)
				.Or().Condition("CustomCode2", pattern);
			// The pattern is also run through phone cleaning; when that yields an empty string the
			// phone alternative is left out entirely.
			var cleared = new PhoneInfo { OriginalPhone = pattern }.ClearingPhone;
			if (!string.IsNullOrEmpty(cleared))
				q.Or().Condition("ClearingPhonesRedundancy", SearchSign.LIKE, "%" + PhonesDelimiter + cleared + PhonesDelimiter + "%");

			var clients = factory.GetByFilter(q, transaction);
			// Group codes are checked in memory after the database query: a client passes when any
			// of its group codes is in the list. Null, empty or all-empty code lists apply no
			// group restriction.
			var codes = clientGroupCodes?.Where(c => !string.IsNullOrEmpty(c)).ToList();
			if (codes != null && codes.Count > 0)
				clients = clients.Where(c => c.ClientGroupCodes.Any(codes.Contains));
			return clients.ToList();
		}

		/// <summary>
		/// Выборка клиентов для API: по телефону (основному или любому), типам, паспорту, ИНН, ОГРН,
		/// кодам клиентов, коду веб-интеграции и дате рождения; пустые параметры не ограничивают
		/// </summary>
		public IEnumerable<ClientInfo> GetItems(string phone, bool mainPhoneOnly, IEnumerable<ClientLegalStatusTypes> clientTypes,
			string passportSeries, string passportNumber, string inn, string ogrn, IEnumerable<long> clientIds,
			string integrationId = null, DateTime? birthDate = null, IDbTransaction transaction = null)
		{
			var q = CreateNewFilter();
			// A blank phone skips cleaning and leaves cleared empty, so no phone condition is
			// added.
			var cleared = string.IsNullOrWhiteSpace(phone) ? "" : new PhoneInfo { OriginalPhone = phone }.ClearingPhone;
			if (!string.IsNullOrEmpty(cleared))
			{
				// mainPhoneOnly compares the single primary-phone field by equality; otherwise the
				// delimited LIKE matches any of the client's numbers.
				if (mainPhoneOnly)
					q.Condition("ClearedPrimaryPhone", cleared);
				else
					q.Condition("ClearingPhonesRedundancy", SearchSign.LIKE, "%" + PhonesDelimiter + cleared + PhonesDelimiter + "%");
			}
			// Types are cast to long and deduplicated for the In condition; an empty list adds
			// nothing, so every type qualifies.
			var types = clientTypes?.Select(t => (long)t).Distinct().ToList();
			if (types != null && types.Count > 0)
				q.Condition("ClietntLegalType", SearchSign.In, types);
			if (!string.IsNullOrWhiteSpace(passportSeries))
				q.Condition((long)ClientInfo.ClientPropertyCodes.passportSeries, passportSeries.Trim());
			if (!string.IsNullOrWhiteSpace(passportNumber))
				q.Condition((long)ClientInfo.ClientPropertyCodes.passportNumber, passportNumber.Trim());
			if (!string.IsNullOrWhiteSpace(inn))
				q.Condition("INN", inn.Trim());
			if (!string.IsNullOrWhiteSpace(ogrn))
				q.Condition((long)ClientInfo.ClientPropertyCodes.urOgrn, ogrn.Trim());
			// Same rule as GetByIds: ids <= 0 are dropped, and when none remain no id condition is
			// added rather than an empty In list.
			var ids = clientIds?.Where(id => id > 0).Distinct().ToList();
			if (ids != null && ids.Count > 0)
				q.Condition(DbItemField.ID, SearchSign.In, ids);
			if (!string.IsNullOrWhiteSpace(integrationId))
				q.Condition("WebUiIdRedundancy", integrationId.Trim());
			// The time part is dropped before the condition is added.
			if (birthDate.HasValue)
				q.Condition((long)ClientInfo.ClientPropertyCodes.birthday, birthDate.Value.Date);
			// With every argument empty the filter carries no conditions at all.
			return GetByFilter(q, transaction);
		}

		/// <summary>
		/// Элементы клиентов по фамилии, имени и паспорту (пустые значения не ограничивают)
		/// </summary>
		public static Dictionary<long, Item> SearchClients(string lastName, string firstName, string passportSeries, string passportNumber, long groupId)
		{
			// Builds conditions like GetItems but returns the raw dictionary from QueryItems for
			// the given group, without wrapping items in ClientInfo and without a transaction.
			var q = new ClientItemsFactory().CreateNewFilter();
			if (!string.IsNullOrWhiteSpace(lastName))
				q.Condition((long)ClientInfo.ClientPropertyCodes.surname, lastName.Trim());
			if (!string.IsNullOrWhiteSpace(firstName))
				q.Condition((long)ClientInfo.ClientPropertyCodes.firstname, firstName.Trim());
			if (!string.IsNullOrWhiteSpace(passportSeries))
				q.Condition((long)ClientInfo.ClientPropertyCodes.passportSeries, passportSeries.Trim());
			if (!string.IsNullOrWhiteSpace(passportNumber))
				q.Condition((long)ClientInfo.ClientPropertyCodes.passportNumber, passportNumber.Trim());
			return q.QueryItems(groupId);
		}

		public ClientInfo GetByExternalCode(string externalCode, IDbTransaction transaction = null)
		{
			if (string.IsNullOrWhiteSpace(externalCode))
				return null;
			return GetItemByFilter(CreateNewFilter().Condition("ExternalCode", externalCode.Trim()), transaction);
		}

		/// <summary>
		/// Клиент по коду веб-интеграции (код выдается ClientWebUiIntegrationDataManager)
		/// </summary>
		public ClientInfo GetByIntegrationId(string integrationId, IDbTransaction transaction = null)
		{
			if (string.IsNullOrWhiteSpace(integrationId))
				return null;
			// The integration lookup and the client read share transaction t; a missing or
			// non-positive id gives null without reading the client.
			return TransactionHelper.InTransaction(t =>
			{
				var clientId = ClientWebUiIntegrationDataManager.Instance.GetClientId(integrationId, t);
				return clientId.HasValue && clientId.Value > 0 ? GetById(clientId.Value, t) : null;
			}, transaction);
		}

		/// <summary>
		/// Returns the unexecuted filter, not clients, so the caller runs it and may add more
		/// conditions first; null becomes an empty-string condition.
		/// </summary>
		public static Query GetByTelegramId(string telegramAccount)
		{
			return new ClientItemsFactory().CreateNewFilter().Condition("TelegramAccount", telegramAccount ?? "");
		}

		public static Query GetByAvitoId(string avitoAccount)
		{
			return new ClientItemsFactory().CreateNewFilter().Condition("AvitoAccount", avitoAccount ?? "");
		}

		/// <summary>
		/// Клиент по коду или null (при id &lt;= 0 или ошибке чтения)
		/// </summary>
		public static ClientInfo GetClientSafe(long clientId, IDbTransaction transaction = null)
		{
			if (clientId <= 0)
				return null;
			ClientInfo result = null;
			// TryCallDefault reports failure through its return value, so any exception from the
			// read ends as null; result is assigned inside the lambda only when the read
			// completes.
			if (!ExceptionsEater.TryCallDefault(() => result = new ClientItemsFactory().GetById(clientId, transaction), out _))
				return null;
			return result;
		}

		/// <summary>
		/// Последний созданный клиент с основным телефоном; без телефона - по e-mail, затем по Telegram
		/// </summary>
		public static ClientInfo GetLastClientByClearingPrimaryPhoneNumber(string clearingPhone, string email, string telegramAccount, IDbTransaction transaction = null)
		{
			var factory = new ClientItemsFactory();
			Query q;
			// Exactly one criterion is used, chosen in the order phone, e-mail, Telegram; a
			// non-blank phone makes email and telegramAccount irrelevant, and all three blank
			// returns null without a query.
			if (!string.IsNullOrWhiteSpace(clearingPhone))
				q = factory.CreateNewFilter().Condition("ClearedPrimaryPhone", clearingPhone.Trim());
			else if (!string.IsNullOrWhiteSpace(email))
				q = factory.CreateNewFilter().Condition((long)ClientInfo.ClientPropertyCodes.email, email.Trim());
			else if (!string.IsNullOrWhiteSpace(telegramAccount))
				q = factory.CreateNewFilter().Condition("TelegramAccount", telegramAccount.Trim());
			else
				return null;
			// Descending id order puts the highest id first, which is how the latest client is
			// picked when several share the value.
			q.OrderBy(DbItemField.ID, SortModes.DESC);
			return factory.GetItemByFilter(q, transaction);
		}

		/// <summary>
		/// Клиент по номеру телефона; если нет - создается новый клиент с этим номером. При ошибке - null.
		/// </summary>
		public static ClientInfo GetOrCreateClientByClearingPhoneNumberSafe(string clearingPhone, string email, string telegramAccount, IDbTransaction transaction = null)
		{
			ClientInfo result = null;
			// The single phone is wrapped in a list; a null or blank phone is filtered out there,
			// so the lookup falls back to e-mail and Telegram.
			if (!ExceptionsEater.TryCallDefault(() =>
				result = GetOrCreateClientByClearingPhoneNumbers(new List<string> { clearingPhone }, email, telegramAccount, transaction), out _))
				return null;
			return result;
		}

		/// <summary>
		/// Первый клиент, у которого основной телефон - один из номеров; если такого нет - новый клиент
		/// со всеми номерами
		/// </summary>
		public static ClientInfo GetOrCreateClientByClearingPhoneNumbers(List<string> clearingPhones, string email, string telegramAccount, IDbTransaction transaction = null)
		{
			// Blank entries are removed and the rest trimmed and deduplicated. Example: {"79001",
			// " 79001 ", null, "79002"} becomes {"79001", "79002"}; null input becomes an empty
			// list.
			var numbers = clearingPhones?.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()).Distinct().ToList() ?? new List<string>();
			return TransactionHelper.InTransaction(t =>
			{
				// Numbers are tried in input order, and the first one with an existing
				// primary-phone owner wins even if a later number belongs to another client.
				foreach (var number in numbers)
				{
					var existing = GetLastClientByClearingPrimaryPhoneNumber(number, "", "", t);
					if (existing != null)
						return existing;
				}
				// E-mail and Telegram are searched only when no numbers are given; if numbers
				// exist but none matches, a new client is created without checking them.
				if (numbers.Count == 0)
				{
					var existing = GetLastClientByClearingPrimaryPhoneNumber("", email, telegramAccount, t);
					if (existing != null)
						return existing;
				}

				var phones = new Phones();
				foreach (var number in numbers)
				{
					// The first number becomes the primary phone and the rest additional ones,
					// because phones.List is empty only on the first pass.
					phones.Add(new PhoneInfo
					{
						Title = phones.List.Any() ? "Дополнительный" : "Основной",
						OriginalPhone = number,
						Comment = ""
					});
				}
				// Created in the same transaction as the lookups, with no name and no creation
				// event.
				return CreateClientInfo("", phones, email, telegramAccount, "", "", false, t);
			}, transaction);
		}

		#endregion

		#region Создание и сохранение

		/// <summary>
		/// Создает клиента (физ. лицо) с именем, телефонами и контактами мессенджеров.
		/// isActionCreation / ivNeedLogClientEvent - записать в ленту клиента событие о создании;
		/// sendSmsInfo - клиент, заведенный через API, получает информационные сообщения по договорам.
		/// </summary>
		public static ClientInfo CreateClientInfo(string clientName, Phones phones, string email = "", string telegramAccount = "",
			string avitoAccount = "", string externalCode = "", bool isActionCreation = false, IDbTransaction transaction = null,
			bool sendSmsInfo = false, bool ivNeedLogClientEvent = false)
		{
			return TransactionHelper.InTransaction(tran =>
			{
				var client = new ClientItemsFactory().Create(tran);

				var name = (clientName ?? "").Trim();
				// A null or blank name yields an empty Fio instead of parsing; otherwise the
				// trimmed string goes to Fio.CreateFromString.
				client.FIO = string.IsNullOrEmpty(name) ? new Fio() : Fio.CreateFromString(name);
				client.ClientLegalStatus = ClientLegalStatusTypes.Person;
				client.Phones = phones ?? new Phones();
				client.Email = email ?? "";
				client.TelegramAccount = telegramAccount ?? "";
				client.AvitoAccount = avitoAccount ?? "";
				client.ExternalCode = externalCode ?? "";
				// This method only ever sets the flag to true; false leaves whatever Create put
				// there.
				if (sendSmsInfo)
					client.AgreeDogovorMessages = true;

				// The creation branch comes from the session user; with no user or no branch the
				// -1 fallback leaves CreationFilialId untouched.
				var filialId = ClientSession.Instance.User?.GetUserFilial()?.ID ?? -1;
				if (filialId > 0)
					client.CreationFilialId = filialId;

				// Runs after every property is assigned, so whatever it derives is based on the
				// final values.
				client.SetDependentFields(tran, true);

				// Either flag writes the creation event; a null result from AddEvent throws its
				// reported error, or a generic one if none came back, which ends CreateClientInfo
				// inside the transaction delegate.
				if (isActionCreation || ivNeedLogClientEvent)
				{
					Exception error;
					if (EventsFactory.AddEvent(0, BaseObjectTypes.Client, client.ID, EventSlaveObjectType.Comment, "",
						"Создан клиент", client.DisplayName, DateTime.Now, out error, tran) == null)
					{
						throw error ?? new Exception("ошибка записи события создания клиента");
					}
				}

				return client;
			}, transaction);
		}

		/// <summary>
		/// Сохраняет существующего клиента без пересчетов
		/// </summary>
		public void SimpleUpdate(ClientInfo client, IDbTransaction transaction = null)
		{
			if (client == null)
				throw new ArgumentNullException(nameof(client));
			// A client without DBItem has no database record to update; new clients have to go
			// through Create.
			if (client.DBItem == null)
				throw new Exception($"Переданный клиент отсутствует в базе. Для создания нового клиента необходимо использовать функцию {nameof(Create)}");

			TransactionHelper.InTransaction(t =>
			{
				// Update reports failure by returning false, which is turned into an exception so
				// the transaction helper sees it.
				if (!client.DBItem.Update(t))
					throw new Exception($"Ошибка обновления клиента: '{client}'.");
			}, transaction);
		}

		#endregion

		#region Отчеты

		/// <summary>
		/// Сумма остатков лицевых счетов клиентов (авансов) на дату по филиалу и юр. лицу
		/// (значения &lt;= 0 не ограничивают)
		/// </summary>
		public double GetSymmaryImprestBalancesByDate(DateTime date, long filialId, long companyId, IDbTransaction transaction = null)
		{
			return TransactionHelper.InTransaction(t =>
			{
				// Rows with payDirection 1 add floatSumm and any other direction subtracts it.
				// Example: 100 and 50 with direction 1 plus 30 with another direction give 120.
				// Only rows strictly before date count.
				var sql = "select sum(case payDirection when 1 then floatSumm else floatSumm*(-1) end) from a2_tasks " +
					"where objectType = 0 and systemId = @systemId and objectid_1 = @categoryId and dogovorClientId > 0 and factCreationDate < @date";
				// The command is bound to the transaction's own connection, so the casts succeed
				// only for a SQL Server transaction.
				using (var cmd = new SqlCommand { Connection = (SqlConnection)t.Connection, Transaction = (SqlTransaction)t })
				{
					cmd.Parameters.AddWithValue("@systemId", Payments.Config.PaysTaskCategoryId);
					cmd.Parameters.AddWithValue("@categoryId", PaymentCategories.Config.PaysCategoryClientsDeposit);
					cmd.Parameters.AddWithValue("@date", date);
					// Optional filters extend the text and the parameters together, and
					// CommandText is assigned only after both optional parts.
					if (filialId > 0)
					{
						sql += " and filialId = @filialId";
						cmd.Parameters.AddWithValue("@filialId", filialId);
					}
					if (companyId > 0)
					{
						sql += " and companyId = @companyId";
						cmd.Parameters.AddWithValue("@companyId", companyId);
					}
					cmd.CommandText = sql;
					var res = cmd.ExecuteScalar();
					// SUM over no matching rows returns DBNull, which is reported as 0.
					return res == null || res is DBNull ? 0d : Convert.ToDouble(res);
				}
			}, transaction);
		}

		#endregion
	}
}
