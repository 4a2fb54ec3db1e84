/*
 * One-off migrations that fill or reshape data on contract records, each wrapping its work in
 * TransactionHelper.InTransaction. Some run set-based SQL updates over items_16 and a2_tasks. The
 * others load contracts through ContractItemsFactory, rewrite item properties in C#, and save each
 * one. Most of these throw "FAIL" when a save returns false. Most methods pass the caller's
 * optional transaction through. SetFlagCodes instead runs one InTransaction call per page of
 * contracts. The methods share no state, but inside a method the statements that copy manager
 * names depend on the id updates that run before them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.DB;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.CommonChecks;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Parsing;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Flags;
using static DRADELIN.Base.Flags.Config;
using DRADELIN.Base.UtilsContainer;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.DbMigrations.Contracts {
	/// <summary>
	/// Holds no state; each method is a standalone migration step that can be run on its own.
	/// </summary>
	public static class Actual {

		/// <summary> Обновление поля "Пол клиента" в договоре </summary>
		public static void UpdateClientGender(IDbTransaction transaction = null) {
			// Property ids are resolved by name at run time, so the columns in the SQL below
			// follow whatever ids the schema holds; only the birthday source column is fixed at 8.
			var contractClientGenderPropertyId = CoreValues.GetPropertyId(16, "ClientGender");
			var contractClientBirthdayPropertyId = CoreValues.GetPropertyId(16, "ClientBirthday");
			var clientGenderPropertyId = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "GenderType");
			var clientBirthdayPropertyId = 8L;

			TransactionHelper.InTransaction(
				t => {
					// Copies gender and birthday from the items_15 row whose id equals the
					// contract's property_1_11; the left join plus the not-null filter leaves
					// unmatched contracts untouched. No CommandTimeout is set, so the SqlCommand
					// default of 30 seconds applies.
					new SqlCommand(
						"update items_16 " +
						$"set items_16.property_1_{contractClientGenderPropertyId} = c.property_1_{clientGenderPropertyId}, " +
						$"items_16.property_1_{contractClientBirthdayPropertyId} = c.property_1_{clientBirthdayPropertyId} " +
						"from items_16 d " +
						"left join items_15 c on (d.property_1_11 = c.id) " +
						"where c.id is not null",
						t.Connection as SqlConnection) {Transaction = (t as SqlTransaction)}.ExecuteNonQuery();
				}, transaction);
		}

		/// <summary> Обновление поля "Менеджер подписавший договор" </summary>
		public static void UpdateSignContractManager(IDbTransaction transaction = null) {
			TransactionHelper.InTransaction(
				t => {
					// A task row matches a contract either as its base object or as its secondary
					// object, each with object type 2; rows matching neither keep their current
					// value. The 300-second timeout allows for a full-table update.
					new SqlCommand(
						"update a2_tasks set a2_tasks.SignContractManagerId = contracts.property_1_76 " +
						"from a2_tasks payments " +
						"left join items_16 contracts on ((payments.dogId = contracts.id and payments.baseObjectType = 2) or (payments.SecondaryObjectId = contracts.id and payments.SecondaryObjectType = 2)) " +
						"where payments.dogId is not null and contracts.id is not null",
						t.Connection as SqlConnection) {Transaction = (t as SqlTransaction), CommandTimeout = 300}.ExecuteNonQuery();

					// Must run after the id update above, since it reads the ids just written and
					// looks up the user name in items_1; ids of 0 or less, or ids with no user
					// row, leave the name unchanged.
					new SqlCommand(
						"update a2_tasks set SignContractManagerName = users.property_1_5 " +
						"from a2_tasks pays " +
						"left join items_1 users on (pays.SignContractManagerId = users.id) " +
						"where pays.SignContractManagerId > 0 and users.id is not null",
						t.Connection as SqlConnection) {Transaction = (t as SqlTransaction), CommandTimeout = 300}.ExecuteNonQuery();
				}, transaction);
		}

		/// <summary> Обновление поля "Менеджер создавший" поляны </summary>
		public static void UpdateRequestCreatorContractManager(IDbTransaction transaction = null) {
			var requestCreatorManagerId = CoreValues.GetPropertyId(16, "RequestCreatorManagerId");

			TransactionHelper.InTransaction(
				t => {
					// First fills the contract's creator-manager property from property_1_7 of the
					// items_14 row referenced by property_1_6, so the task update that follows has
					// a value to read.
					new SqlCommand(
						"update items_16 " +
						$"set items_16.property_1_{requestCreatorManagerId} = r.property_1_7 " +
						"from items_16 c " +
						"left join items_14 r on (c.property_1_6 = r.id) " +
						"where c.property_1_6 > 0 and r.id is not null",
						t.Connection as SqlConnection) {Transaction = (t as SqlTransaction), CommandTimeout = 300}.ExecuteNonQuery();

					// Reads the contract property written by the previous statement; running it
					// first would copy the old values into the tasks.
					new SqlCommand(
						$"update a2_tasks set a2_tasks.RequestCreatorManagerId = contracts.property_1_{requestCreatorManagerId} " +
						"from a2_tasks payments " +
						"left join items_16 contracts on ((payments.dogId = contracts.id and payments.baseObjectType = 2) or (payments.SecondaryObjectId = contracts.id and payments.SecondaryObjectType = 2)) " +
						"where payments.dogId is not null and contracts.id is not null",
						t.Connection as SqlConnection) {Transaction = (t as SqlTransaction), CommandTimeout = 300}.ExecuteNonQuery();

					// Same name lookup as in the other manager migrations, keyed by the
					// creator-manager id just written.
					new SqlCommand(
						"update a2_tasks set RequestCreatorManagerName = users.property_1_5 " +
						"from a2_tasks pays " +
						"left join items_1 users on (pays.RequestCreatorManagerId = users.id) " +
						"where pays.RequestCreatorManagerId > 0 and users.id is not null",
						t.Connection as SqlConnection) {Transaction = (t as SqlTransaction), CommandTimeout = 300}.ExecuteNonQuery();
				}, transaction);
		}

		/// <summary> Обновление поля "Менеждер открывший" </summary>
		public static void UpdateOpenedContractManager(IDbTransaction transaction = null) {
			TransactionHelper.InTransaction(
				t => {
					// Same matching rule as in UpdateSignContractManager, taking the id from
					// contract column property_1_49.
					new SqlCommand(
						"update a2_tasks set a2_tasks.openedContractManagerId = contracts.property_1_49 " +
						"from a2_tasks payments " +
						"left join items_16 contracts on ((payments.dogId = contracts.id and payments.baseObjectType = 2) or (payments.SecondaryObjectId = contracts.id and payments.SecondaryObjectType = 2)) " +
						"where payments.dogId is not null and contracts.id is not null",
						t.Connection as SqlConnection) {Transaction = (t as SqlTransaction), CommandTimeout = 300}.ExecuteNonQuery();

					new SqlCommand(
						"update a2_tasks set openedContractManagerName = users.property_1_5 " +
						"from a2_tasks pays " +
						"left join items_1 users on (pays.openedContractManagerId = users.id) " +
						"where pays.openedContractManagerId > 0 and users.id is not null",
						t.Connection as SqlConnection) {Transaction = (t as SqlTransaction), CommandTimeout = 300}.ExecuteNonQuery();
				}, transaction);
		}

		/// <summary> Обновление поля "Менеджер, ответственный за KPI" </summary>
		public static void UpdateKPIManager(IDbTransaction transaction = null) {
			var KPIManagerId = CoreValues.GetPropertyId(16, "KPIManagerId");

			TransactionHelper.InTransaction(
				t => {
					// The source column is found by property name, so it follows the schema's id
					// for KPIManagerId.
					new SqlCommand(
						$"update a2_tasks set a2_tasks.kpiManagerId = contracts.property_1_{KPIManagerId} " +
						"from a2_tasks payments " +
						"left join items_16 contracts on ((payments.dogId = contracts.id and payments.baseObjectType = 2) or (payments.SecondaryObjectId = contracts.id and payments.SecondaryObjectType = 2)) " +
						"where payments.dogId is not null and contracts.id is not null",
						t.Connection as SqlConnection) {Transaction = (t as SqlTransaction), CommandTimeout = 300}.ExecuteNonQuery();

					new SqlCommand(
						"update a2_tasks set kpiManagerName = users.property_1_5 " +
						"from a2_tasks pays " +
						"left join items_1 users on (pays.kpiManagerId = users.id) " +
						"where pays.kpiManagerId > 0 and users.id is not null",
						t.Connection as SqlConnection) {Transaction = (t as SqlTransaction), CommandTimeout = 300}.ExecuteNonQuery();
				}, transaction);
		}

		/// <summary> Перенос данных о проверках из отдельных свойств в новый вид хранения в таблице CommonCheck </summary>
		public static void UpdateChecks(IDbTransaction transaction = null) {
			TransactionHelper.InTransaction(
				t => {
					// Loads every contract in the transaction; each contract's certificate list is
					// turned into CommonCheck records, and the list is then cleared on the item.
					var contracts = new ContractItemsFactory().GetAll(t);

					var factory = new CommonCheckItemsFactory();

					foreach(BaseDogovor c in contracts) {
						var item = c.DBItem;
						if(item != null) {
							var update = false;
							var has = false;

							var certs = c.Certs;
							List<CommonCheck> commonChecks = new List<CommonCheck>();

							// Null entries are skipped; has stays false when the list is empty or
							// all null, and such contracts are not saved.
							foreach(CertInfo certInfo in certs.Where(cert => (cert != null))) {
								has = true;
								CommonCheck newCheck = factory.Create();
								// The client lookup may return null, in which case ClientData
								// stays null and the driver licence is converted from a null value
								// through the null-conditional access.
								ClientInfo client = (new ClientItemsFactory()).GetById(c.ClientId, t);

								MinimalPersonData clientCheckData = null;

								if(client != null) {
									clientCheckData = new MinimalPersonData() {
										Birtday = client.Birthday,
										ClientFio = client.FIO,
										Passport = client.Passpost
									};
								}

								// The same auto data goes into every check of the contract; it is
								// built only when at least one of properties 7, 15 and 14 is
								// non-empty, and null parts become empty strings.
								string s = item.Properties[7].StringValue;
								string gz = item.Properties[15].StringValue;
								string sts = item.Properties[14].StringValue;

								MinimalAutoData autoCheckData = null;

								if(!string.IsNullOrEmpty(s) || !string.IsNullOrEmpty(gz) || !string.IsNullOrEmpty(sts)) {
									autoCheckData = new MinimalAutoData() {
										Vin = s ?? "",
										GosNumber = gz ?? "",
										Sts = sts ?? ""
									};
								}

								// Property 31 is read as AttorneyLetter JSON here, and property 30
								// as the principal's client id.
								AttorneyLetter attorney = JsonConvert.DeserializeObject<AttorneyLetter>(item.Properties[31].StringValue);

								ClientInfo principal = (new ClientItemsFactory()).GetById((item.Properties[30] as IntegerProperty).TypedValue, t);

								MinimalPersonData principalCheckData = null;

								if(principal != null) {
									principalCheckData = new MinimalPersonData() {
										Birtday = principal.Birthday,
										ClientFio = principal.FIO,
										Passport = principal.Passpost
									};
								}

								newCheck.Contract = c;
								newCheck.Client = client;
								newCheck.TotalReportCheckType = certInfo.CheckType;
								// A user id that does not parse becomes -1 through
								// ParseLongOrDefault.
								newCheck.CheckAuthorCode = certInfo.UserId.ParseLongOrDefault(-1);
								newCheck.CheckAuthorName = certInfo.UserFio;
								newCheck.CreationTime = certInfo.creationTime;
								newCheck.PersonalDataProcessor = c.Company;
								newCheck.TotalReportCheckResult = certInfo;
								newCheck.ClientData = clientCheckData;
								newCheck.AutoData = autoCheckData;
								newCheck.ClientDriverLicence = DRADELIN.Base.Classes.InputCheckData.ConvertDriverLicenceToTotalReportData(client?.DriverLicenceInfo);
								newCheck.ClientAttorney = attorney;
								newCheck.PrincipalData = principalCheckData;

								commonChecks.Add(newCheck);
							}

							// Clearing Certs removes the old storage on the item before it is
							// saved, so a repeated run finds nothing to move.
							if(has) {
								c.Certs = null;
								update = true;
							}

							if(update) {
								if(CoreValues.UpdateCoreItem(item, t)) {
									// All stops at the first TryAdd that returns false; a failed
									// item update or any failed add falls through to the
									// exception, which ends the whole migration.
									if(commonChecks.All(commonCheck => factory.TryAdd(commonCheck, t))) {
										continue;
									}
								}

								throw new Exception("FAIL");
							}
						}
					}
				}, transaction);
		}

		/// <summary> Обновление поля доверенности b поляне договора </summary>
		public static void UpdateAttorneys(IDbTransaction transaction = null) {
			TransactionHelper.InTransaction(
				t => {
					var contracts = new ContractItemsFactory().GetAll(t);

					foreach(BaseDogovor contract in contracts) {
						Item item = contract.DBItem;

						if(item != null) {
							bool update = false;

							// The stored value is kept when it deserializes to a non-null
							// AttorneyLetter; a parse error, or a null result turned into an
							// exception, sends the item down the rebuild path.
							if(!ExceptionsEater.TryCallDefault(() => {
								AttorneyLetter deserialized = JsonConvert.DeserializeObject<AttorneyLetter>(item.Properties[31].StringValue);
								if(deserialized == null) {
									throw new Exception();
								}
							}, out Exception exception)) {

								var newAttorney = new AttorneyLetter();

								// When boolean property 12 is set, the letter is rebuilt from
								// properties 32, 33, 34 and 87, and the old raw text of property
								// 31 becomes NotaryName; otherwise an empty letter is stored. For
								// example, plain non-JSON text in property 31 ends up as the
								// notary name inside the new JSON.
								if(((BooleanProperty)item.Properties[12]).TypedValue) {
									newAttorney = new AttorneyLetter() {
										Date = ((DateProperty)item.Properties[32]).TypedValue,
										Validity = item.Properties[33]?.StringValue ?? "",
										RegistryNumber = item.Properties[34]?.StringValue ?? "",
										SeriesNumber = item.Properties[87]?.StringValue ?? "",
										NotaryName = item.Properties[31]?.StringValue ?? ""
									};
								}

								// Overwrites property 31 with JSON, so a second run deserializes
								// it and leaves the item alone.
								item.SetItemProperty(31, JsonConvert.SerializeObject(newAttorney));

								update = true;

							}

							if(update) {
								if(!CoreValues.UpdateCoreItem(item, t)) {
									throw new Exception("FAIL");
								}
							}
						}
					}
				}, transaction);
		}

		/// <summary> Обновление поля "Флаги поляны" </summary>
		public static void UpdateFlags(IDbTransaction transaction = null) {
			TransactionHelper.InTransaction(
				t => {
					var contractsFactory = new ContractItemsFactory();
					// Only contracts with a non-empty dogFlags value are loaded.
					var filter = contractsFactory.CreateNewFilter().Condition("dogFlags", SearchSign.NotEqual, "");
					var contracts = contractsFactory.GetByFilter(filter, t);

					foreach(BaseDogovor c in contracts) {
						var item = c.DBItem;
						if(item != null) {

							bool update = false;

							string flagsStr = item.AliasProperties["dogFlags"].StringValue;
							// Values already starting with "[" are taken as JSON from an earlier
							// run and skipped. For example "3,,7" splits into "3" and "7" because
							// empty entries are removed. Each id is kept only if it parses to a
							// positive number present in FlagsCache; anything else is dropped
							// without notice.
							if(!string.IsNullOrEmpty(flagsStr) && !flagsStr.StartsWith("[")) {
								string[] flagsIds = flagsStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

								var flagsInfo = new List<FlagInfo>();

								foreach(string id in flagsIds) {
									long flagId = 0;
									long.TryParse(id, out flagId);
									if(flagId > 0 && FlagsCache.ContainsKey(flagId)) {
										flagsInfo.Add(FlagsCache[flagId].GetFlagInfo());
									}
								}

								item.AliasProperties["dogFlags"].ObjectValue = JsonConvert.SerializeObject(flagsInfo);

								update = true;
							}

							if(update) {
								if(!CoreValues.UpdateCoreItem(item, t)) {
									throw new Exception("FAIL");
								}
							}
						}
					}
				}, transaction);
		}

		/// <summary> Синхронизация типов клиента из полян в поляны </summary>
		public static void UpdateClientsTypes(IDbTransaction transaction = null) {
			TransactionHelper.InTransaction(
				t => {
					var contracts = new ContractItemsFactory().GetAll(t);

					foreach(var c in contracts) {
						// Contracts without a client id are skipped; the legal status falls back
						// to the default of its type when the client has none.
						if(c.ClientId > 0) {
							var client = (new ClientItemsFactory()).GetById(c.ClientId, t);

							c.ClientLegalStatus = client.LegalClientType.GetValueOrDefault();
							c.ClientLoyaltyStatus = client.ClientLoyaltyStatus;

							// Update returning false aborts the whole run through the exception.
							if(!c.Update(t)) {
								throw new Exception("FAIL");
							}
						}
					}

				}, transaction);
		}

		/// <summary> Установка для всех полян значений по умолчанию для даты напоминания обратной связи </summary>
		public static void InitFeedBackTime(IDbTransaction transaction = null) {
			TransactionHelper.InTransaction(
				t => {
					long propId = CoreValues.GetPropertyId(16, "feedBackReminderTime");

					// Every contract whose feedback reminder time equals the minimum system date
					// is moved to the maximum system date; other values are left as they are. Both
					// dates are passed as parameters, not embedded in the SQL text.
					using(var command = new SqlCommand(
						$"update Items_16 set Property_1_{propId} = @maxDate where Property_1_{propId} = @minDate",
						(SqlConnection) t.Connection,
						(SqlTransaction) t
					)) {
						command.Parameters.AddWithValue("minDate", DateTime2.MinSystemDate);
						command.Parameters.AddWithValue("maxDate", DateTime2.MaxSystemDate);

						command.ExecuteNonQuery();
					}
				}, transaction);
		}

		/// <summary> Установка в полянах номера телефона из карточки клиента </summary>
		public static void InitClientPhoneInClontract(IDbTransaction transaction = null) {
			TransactionHelper.InTransaction(
				t => {
					// Caches each client's formatted main phone by client id, so a client shared
					// by many contracts is loaded once; an empty string is stored when the client
					// has no main phone.
					var phonesCache = new Dictionary<long, string>();

					var clientsFactory = new ClientItemsFactory();
					var contractsFactory = new ContractItemsFactory();

					Query filter = contractsFactory.CreateNewFilter();

					// Selects only contracts whose property 11 equals 0.
					filter.Condition(11L, SearchSign.Equal, 0);

					IEnumerable<BaseDogovor> contracts = contractsFactory.GetByFilter(filter, t);

					foreach(BaseDogovor dog in contracts) {
						var clientId = dog.ClientId;

						if(!phonesCache.ContainsKey(clientId)) {
							var client = clientsFactory.GetById(clientId, t);
							phonesCache.Add(clientId, client.Phones?.MainPhone?.FormattedPhone ?? "");
						}

						dog.MainClientPhone = phonesCache[clientId];
						// Each contract is saved through the factory; the result of Modify is not
						// checked.
						contractsFactory.Modify(dog, t);
					}
				}, transaction);
		}

		/// <summary> Исправление дефолтного значения источника поступлений (вместо 0 делается -1) </summary>
		public static void FixFirstPaymentSource(IDbTransaction transaction = null) {
			TransactionHelper.InTransaction(
				t => {
					long propId = CoreValues.GetPropertyId(16, "FirstPaymentSourceCode");

					// For each of the two properties, the stored default in Properties_16 becomes
					// -1 and the column default constraint is dropped and re-added with -1. The
					// drop must come before the add because both use the same constraint name.
					// Existing rows keep their values.
					var sql = $"update Properties_16 set DefaultValue_1 = '-1'  where id = {propId};" +
						$"alter table Items_16 drop constraint DF_Property_1_{propId}_16;" +
						$"alter table Items_16 add constraint DF_Property_1_{propId}_16 default -1 for Property_1_{propId};";

					long propId2 = CoreValues.GetPropertyId(16, "FirstDepositPaymentSourceCode");

					sql = sql + $"update Properties_16 set DefaultValue_1 = '-1'  where id = {propId2};" +
						$"alter table Items_16 drop constraint DF_Property_1_{propId2}_16;" +
						$"alter table Items_16 add constraint DF_Property_1_{propId2}_16 default -1 for Property_1_{propId2};";

					// Both batches are sent as one command inside the same transaction.
					using(var command = new SqlCommand(sql, (SqlConnection) t.Connection, (SqlTransaction) t)) {
						command.ExecuteNonQuery();
					}
				}, transaction);
		}

		///<summary> Установка в полянах кодов флагов, разделённых символом "|" </summary>
		public static void SetFlagCodes(IDbTransaction transaction = null) {
			IEnumerable<BaseDogovor> contracts = null;

			var factory = new ContractItemsFactory();
			var filter = factory.CreateNewFilter();

			// Both empty and empty-array flag values are excluded.
			filter.Condition("dogFlags", SearchSign.NotEqual, "");
			filter.Condition("dogFlags", SearchSign.NotEqual, "[]");

			// Contracts are processed in pages of 500, each page in its own InTransaction call;
			// pageNumber is incremented inside the delegate, so the first request asks for page 1.
			filter.PageSize = 500;
			int pageNumber = 0;

			do {
				try {
					TransactionHelper.InTransaction(
						t => {
							filter.PageNumber = ++pageNumber;
							contracts = factory.GetByFilter(filter, t);

							foreach(BaseDogovor dog in contracts) {
								Item item = dog.DBItem;

								if(item != null) {
									IEnumerable<FlagInfo> flags = dog.Flags;

									string flagCodes = "";
									if(flags != null) {
										// Null flags are dropped and their TemplateIds are joined
										// with "|"; a contract with no flags gets an empty string.
										flagCodes = flags.Where(x => x != null).Select(x => x.TemplateId).JoinSeparator("|", true);
									}

									//обновляестя только, если не равно текущнему значению
									if(flagCodes != item.AliasProperties["flagCodes"].StringValue) {
										item.AliasProperties["flagCodes"].StringValue = flagCodes;
										// The result of UpdateCoreItem is not checked, so a save
										// that returns false does not stop the run.
										CoreValues.UpdateCoreItem(item, t);
									}
								}
							}
						});
				} catch(Exception e) {
					// Any error from a page is rethrown with the Russian prefix and only the
					// original message, which ends the loop.
					throw new Exception("Ошибка обновления флагов. Оригинальный текст ошибки - " + e.Message);
				}
			} while(contracts != null && contracts.Count() > 0);
		}
	}
}
