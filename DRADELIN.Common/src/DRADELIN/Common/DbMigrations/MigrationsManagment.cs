/*
 * Keeps two hand-kept lists of data migration names: one that a client database must already
 * contain, and one that is handed to a migration manager together with the method that performs
 * each step. CheckRequiredMigrationNames reads the DataMigrations rows of the DbInfo table
 * directly through SqlClient and collects their _key values. It then walks the required array in
 * order to find the first name that is absent. InitMigrationManger only fills the
 * MigrationLManager singleton with CoreMigration entries, and the check never reads that manager,
 * so the two methods can be called in either order. The two lists are linked only by text: a
 * required name is satisfied only by a DbInfo key with exactly the same characters, so the name
 * strings, not the method paths, must stay in step.
 */
using static Tortalor.Aquilon2.Core.BaseInfo;
using System.Collections.Generic;
using System.Data.SqlClient;
using DRADELIN.Base.DbMigrations;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Common.DbMigrations
{
	/// <summary>
	/// Static class with no fields, so each call rebuilds its data from scratch. Calling
	/// InitMigrationManger more than once calls Register again for every entry on the same shared
	/// manager instance.
	/// </summary>
	public static class MigrationsManagment
	{
		/// <summary>
		/// Builds a new array on every call, so a caller that changes the returned array does not
		/// affect later calls. Order matters only to CheckRequiredMigrationNames, which reports the
		/// earliest absent entry. The list ends with the FixPhotosSize name, so nothing registered
		/// after that in InitMigrationManger is looked for.
		/// </summary>
		public static string[] GetRequiredMigrationNamesForClient()
		{
			// Entries are compared ordinally and case-sensitively against DbInfo keys. The
			// DbMigrations/DBMigrations spelling and any numeric suffix such as -2 or -8 must
			// therefore be copied exactly. A name that appears twice is looked up twice with the
			// same result, so repeating it changes neither the outcome nor which name is reported.
			return new string[]
			{
				"XL.Base.DbMigrations.CommonChecks.Actual.UpdateFilials",
				"XL.Base.DbMigrations.Clients.Actual.IntroduceContacts",
				"XL.Base.DbMigrations.Requests.Actual.InitSummaryFieldsAndCurrentSalesStep",
				"XL.Base.DbMigrations.Collateral.Actual.IntroduceCollaterals",
				"XL.Base.DbMigrations.TemporaryFixes.PhonesFix.UpdatePhones",
				"XL.Base.DbMigrations.PhoneCalls.Actual.FixTalkDurationRedundancy",
				"XL.Base.DbMigrations.ContactPersons.Actual.UpdateContactPersons",
				"XL.Base.DbMigrations.ContactPersons.Actual.UpdateContactPersons",
				"XL.Base.DbMigrations.Contracts.Actual.UpdateFlags",
				"XL.Base.DbMigrations.Clients.Actual.FixEmptyLastName",
				"XL.Base.DbMigrations.Clients.Actual.SeparateClientDueTypes",
				"XL.Common.DbMigrations.UserRoles.Actual.MigrateRoles",
				"XL.Base.DbMigrations.Clients.Actual.IntroduceContractsCountStatuses",
				"XL.Base.DBMigrations.Events.PhoneCallEventsMigration.FixCallEventsStructure",
				"XL.Base.DbMigrations.Requests.Actual.InitCloseDate",
				"XL.Base.DbMigrations.Requests.Actual.ChangeRequestWorkingState",
				"XL.Base.DBMigrations.Notifications.TypesSplitMigration.SplitTypes",
				"XL.Base.DBMigrations.Notifications.HoldingClientsCreation.FillLinkedClientsInformation",
				"XL.Base.DbMigrations.Requests.Actual.InitFeedBackDateMax",
				"XL.Base.DbMigrations.PhoneCalls.Actual.SetClientLegalStatusAndLoyaltyStatus",
				"XL.Base.DbMigrations.Money.Actual.FixPaydSumInCalculations",
				"XL.Base.DBMigrations.VehicleFines.Actual.UpdateVehicleFines",
				"XL.Base.DbMigrations.Clients.Phones.IntroducePhonesRedundancy",
				"XL.Base.DBMigrations.Clients.Redundancy.IntroducePhonesRedundancy",
				"XL.Base.DbMigrations.Contracts.Actual.UpdateClientsTypes",
				"XL.Base.DBMigrations.Requests.Phones.IntroducePhonesRedundancy",
				"XL.Base.DbMigrations.Config.Actual.UpdateSummaryInfoStructure",
				"XL.Base.DbMigrations.Clients.Phones.RetryFixInternationalPhones",
				"XL.Common.DbMigrations.Contracts.Actual.MigrateParentContractsIds",
				"XL.Common.DbMigrations.Operations.Actual.PaymentOperationsCorrection-2",
				"XL.Common.DbMigrations.Contracts.Actual.MigrateContractSums-8",
				"XL.Base.DBMigrations.Operations.Actual.UpdateDirectionForInnerPaymentOperations-2",
				"XL.Base.DBMigrations.Payments.Actual.UpdatePaymentsDescription",
				"XL.Base.DBMigrations.VehicleFines.Simple.IntroduceCreationDateTime",
				"XL.Base.DBMigrations.Requests.Clients.UpdateClientsTypes",
				"XL.Base.DBMigrations.Payments.Actual.UpdatePaymentsLoayltyState",
				"XL.Base.DbMigrations.Requests.Actual.FixStatesTime",
				"XL.Base.DBMigrations.Payments.Actual.UpdateProfitType-2",
				"XL.Base.DbMigrations.Requests.Actual.FixLastManagerId",
				"XL.Base.DBMigrations.Operations.Actual.FixClientAccountCalculations-2",
				"XL.Common.DbMigrations.Requests.Temporary.SingleLinkedRequestTipization",
				"XL.Common.DbMigrations.ModuleFilter.Actual.RenameTextFilter",
				"XL.Common.DbMigrations.Contracts.Actual.MigrateSaleInfo-2",
				"XL.Base.DbMigrations.Clients.Actual.InitClientGroups",
				"XL.Base.DbMigrations.Requests.Actual.InitSummaryInfoCodesList",
				"XL.Common.DbMigrations.Operations.Actual.FixOperationClientId",
				"XL.Common.DbMigrations.Contracts.Actual.MigrateInSalonSum",
				"XL.Base.DBMigrations.Payments.Actual.FixClientAccountPaymentsCompanyId",
				"XL.Common.DbMigrations.Operations.Actual.FixContractParamsForPayments-2",
				"XL.Common.DbMigrations.Operations.Actual.FixOperationCreationTime",
				"XL.Common.DbMigrations.Contracts.Actual.MigrateCollateralDocList-3",
				"XL.Base.DBMigrations.Clients.Actual.IntroduceContractsFilialsAndCompanies",
				"XL.Common.DbMigrations.Contracts.Actual.FixDayPercent-2",
				"XL.Base.DbMigrations.Contracts.Actual.InitFeedBackTime",
				"XL.Base.DbMigrations.Clients.Actual.UpdateDriverLicence01",
				"XL.Base.DbMigrations.Clients.Actual.UpdateDriverLicence02",
				"XL.Base.DbMigrations.Requests.Actual.UpdatePassports",
				"XL.Base.DbMigrations.Clients.Actual.InitClientGender-2",
				"XL.Base.DbMigrations.Modules.Actual.UpdateRequestsFilters",
				"XL.Base.DBMigrations.Operations.Actual.FixOperationsExchangePreviousClosedDate-2",
				"XL.Base.DBMigrations.Clients.Redundancy.IntroduceCitiesRedundancy",
				"XL.Base.DbMigrations.Modules.Actual.MigrateCustomTabs",
				"XL.Base.DbMigrations.Modules.Actual.FixMigrateCustomTabs",
				"XL.Base.DBMigrations.VehicleFines.Actual.ChangeUtcToLocalTimeVehicleFine",
				"XL.Base.DBMigrations.Requests.Actual.InitCurrentSalesStepState",
				"XL.Base.DBMigrations.Requests.Actual.InitCurrentSalesStepState",
				"XL.Base.DBMigrations.Clients.Redundancy.IntroduceContractDatesRedundancy",
				"XL.Base.DbMigrations.UserRoles.Actual.AddRoleAndPersonalDataAccess",
				"XL.Base.DbMigrations.Users.Actual.ChangeFormatAddFilials",
				"XL.Common.DbMigrations.ModuleFilter.Actual.ChangeUsersComboboxes",
				"XL.Base.DbMigrations.Requests.Actual.FixFirstActivity",
				"XL.Base.DBMigrations.Clients.Redundancy.FixClientBirthDayWithowtYear",
				"XL.Common.DbMigrations.ModulesLists.Actual.InitSearchAndActivitiesLists",
				"XL.Base.DbMigrations.Users.Actual.InitLinkedPhones",
				"XL.Base.DBMigrations.VehicleFines.Actual.InitCompanyPaidFlag",
				"XL.Base.DbMigrations.Requests.Actual.FixFirstActivity2",
				"XL.Base.DbMigrations.Clients.Actual.InitReverseContactPersons",
				"XL.Base.DbMigrations.Clients.Actual.FixDoubleInnProperty",
				"XL.Base.DBMigrations.Clients.Redundancy.FixBirthDay",
				"XL.Base.DbMigrations.Clients.Actual.FixContractRedundancy",
				"XL.Base.DbMigrations.Requests.Actual.FixDealParams",
				"XL.Base.DbMigrations.Contracts.Actual.FixFirstPaymentSource",
				"XL.Base.DBMigrations.Auto.Actual.FixPhotosSize",
			};
		}

		/// <summary>
		/// The return value says whether the lookup finished, not whether every migration is
		/// present. True with an empty failMigrationName means every required name was found. True
		/// with a name means that name is the first missing one. False means an exception was
		/// reported, and failMigrationName is then empty. Example: a DbInfo table with no
		/// DataMigrations rows gives true and the first array entry, the CommonChecks UpdateFilials
		/// name.
		/// </summary>
		public static bool CheckRequiredMigrationNames(out string failMigrationName)
		{
			// The out parameter must be assigned on every path, and setting it here gives the
			// false branch its empty value.
			failMigrationName = "";
			// A lambda cannot capture an out parameter, so the lambda writes to this local
			// instead. The value is copied to failMigrationName only after the exception check has
			// passed.
			string localFailMigration = "";
			// Filled by TryCallDefault. A non-null value is the only failure signal this method
			// looks at.
			System.Exception exception;
			// The whole database read and comparison run inside this wrapper, which reports an
			// exception through its out argument. The check after the call decides the result from
			// that argument alone.
			DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(
				() =>
				{
					// Selects whole rows, but only the _key and _value columns are read. The
					// _group filter keeps rows from other DbInfo groups out of the set. The query
					// takes no parameters, because the group name is part of the constant text.
					const string exchangeQry = "select * from DbInfo where _group = 'DataMigrations'";
					// Maps each applied migration name to its stored number. Only the keys take
					// part in the check; the number is parsed but never compared.
					var appliedMigrations = new Dictionary<string, long>();
					// The connection string is read on every call, so the check always uses the
					// current setting.
					var cnnStr = ConfigSettings.ConnectionString;
					// The connection is created and opened inside the lambda, so connection
					// failures fall under the same wrapper as the query and are handled by the
					// exception check below.
					var cnn = new SqlConnection(cnnStr);
					cnn.Open();
					var cmd = new SqlCommand(exchangeQry, cnn);
					// ExecuteReader returns a forward-only reader, and each Read moves one row
					// ahead, so the set is built in a single pass.
					var reader = cmd.ExecuteReader();
					// With no rows the dictionary stays empty, every required name counts as
					// missing, and the first array entry is reported.
					if (reader.HasRows)
						while (reader.Read())
						{
							// ToString is applied to the column value as read. A DBNull key
							// becomes an empty string, which matches no required name.
							var appliedMigrationName = reader["_key"].ToString();
							// GetLong turns the text form of _value into a long. How text that is
							// not a number is treated is decided by that helper.
							var migrationNumber = reader["_value"].ToString().GetLong();
							// If the same name appears in several rows, the first row's number is
							// kept and later rows are skipped. Add would throw on a repeated key,
							// so this guard is needed.
							if (!appliedMigrations.ContainsKey(appliedMigrationName))
								appliedMigrations.Add(appliedMigrationName, migrationNumber);
						}

					// The reader and connection are closed before the comparison, which needs only
					// the in-memory dictionary.
					reader.Close();
					cnn.Close();
					// Walks the required names in array order. GetRequiredMigrationNamesForClient
					// runs once here and builds a fresh array.
					foreach (string requiredMigrationName in GetRequiredMigrationNamesForClient())
					{
						// ContainsKey uses the dictionary's default string comparer, which is
						// ordinal and case-sensitive. For example,
						// "XL.Base.DBMigrations.Clients.Redundancy.IntroducePhonesRedundancy" and
						// the same text with DbMigrations are different keys.
						if (!appliedMigrations.ContainsKey(requiredMigrationName))
						{
							// Stops at the first gap. Example: if only the IntroduceContacts and
							// TemporaryFixes UpdatePhones entries are absent, IntroduceContacts is
							// recorded because it is second in the array, and the loop never
							// reaches the fifth entry.
							localFailMigration = requiredMigrationName;
							// This leaves the lambda, not CheckRequiredMigrationNames. Control
							// goes on to the exception check with the name already stored in the
							// local.
							return;
						}
					}
				},
			out exception);
			// A reported exception makes the result false, however far the read got.
			if (exception != null)
			{
				// Clears the local. failMigrationName was set to the empty string on entry, so the
				// caller sees an empty name together with false.
				localFailMigration = "";
				return false;
			}

			// Copies the lambda's result out. It is empty when the loop ran through the whole
			// array without a gap.
			failMigrationName = localFailMigration;
			return true;
		}

		/// <summary>
		/// Registers one CoreMigration per call with the shared MigrationLManager.Instance. Each
		/// entry pairs a method group from a migrations namespace with the name string it is known
		/// by. CheckRequiredMigrationNames never reads this manager, so adding an entry here does
		/// not make the check look for it.
		/// </summary>
		public static void InitMigrationManger()
		{
			// Registration order here differs from the order of the required array.
			// UpdatePaymentsDescription comes first here but sits far down the required list, so
			// neither list tells the order of the other.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Payments.Actual.UpdatePaymentsDescription,
				"XL.Base.DBMigrations.Payments.Actual.UpdatePaymentsDescription"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.MigrateParentContractsIds,
				"XL.Common.DbMigrations.Contracts.Actual.MigrateParentContractsIds"));
			// This and the next five registrations pass two extra integer arguments, both 100,
			// that the other registrations leave out. What they control is decided by the
			// CoreMigration constructor. None of these six names is in the required array.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.UpdateAddresses,
				"XL.Base.DbMigrations.Clients.Actual.UpdateAddresses", 100, 100));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.UpdateFios,
				"XL.Base.DbMigrations.Clients.Actual.UpdateFios", 100, 100));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.UpdatePhones, 
				"XL.Base.DbMigrations.Clients.Actual.UpdatePhones", 100, 100));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.UpdatePhones,
				"XL.Base.DbMigrations.Requests.Actual.UpdatePhones", 100, 100));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Contracts.Actual.UpdateAttorneys,
				"XL.Base.DbMigrations.Contracts.Actual.UpdateAttorneys", 100, 100));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Contracts.Actual.UpdateChecks,
				"XL.Base.DbMigrations.Contracts.Actual.UpdateChecks", 100, 100));
			// From here on the registrations follow the start of the required array closely. Any
			// name held by both lists must keep exactly the same spelling in both places.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.CommonChecks.Actual.UpdateFilials,
				"XL.Base.DbMigrations.CommonChecks.Actual.UpdateFilials"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.IntroduceContacts,
				"XL.Base.DbMigrations.Clients.Actual.IntroduceContacts"));
			// The method comes from the Common Collaterals namespace but is registered under a
			// Base Collateral name. The string, which is what the required array holds, is the
			// identity that must stay unchanged.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Collaterals.Actual.IntroduceCollaterals,
				"XL.Base.DbMigrations.Collateral.Actual.IntroduceCollaterals"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.TemporaryFixes.PhonesFix.UpdatePhones,
				"XL.Base.DbMigrations.TemporaryFixes.PhonesFix.UpdatePhones"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.PhoneCalls.Actual.FixTalkDurationRedundancy,
				"XL.Base.DbMigrations.PhoneCalls.Actual.FixTalkDurationRedundancy"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Contracts.Actual.UpdateFlags,
				"XL.Base.DbMigrations.Contracts.Actual.UpdateFlags"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.FixEmptyLastName,
				"XL.Base.DbMigrations.Clients.Actual.FixEmptyLastName"));	
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.SeparateClientDueTypes,
				"XL.Base.DbMigrations.Clients.Actual.SeparateClientDueTypes"));
			// The XL.Base and XL.Common prefixes are part of each name string and must match the
			// required entry exactly, whatever namespace the method lives in.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.UserRoles.Actual.MigrateRoles,
				"XL.Common.DbMigrations.UserRoles.Actual.MigrateRoles"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.IntroduceContractsCountStatuses,
				"XL.Base.DbMigrations.Clients.Actual.IntroduceContractsCountStatuses"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.VehicleFines.Actual.UpdateVehicleFines,
				"XL.Base.DBMigrations.VehicleFines.Actual.UpdateVehicleFines"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Events.PhoneCallEventsMigration.FixCallEventsStructure,
				"XL.Base.DBMigrations.Events.PhoneCallEventsMigration.FixCallEventsStructure"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.ChangeRequestWorkingState,
				"XL.Base.DbMigrations.Requests.Actual.ChangeRequestWorkingState"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.InitCloseDate,
				"XL.Base.DbMigrations.Requests.Actual.InitCloseDate"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Notifications.TypesSplitMigration.SplitTypes,
				"XL.Base.DBMigrations.Notifications.TypesSplitMigration.SplitTypes"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Notifications.HoldingClientsCreation.FillLinkedClientsInformation,
				"XL.Base.DBMigrations.Notifications.HoldingClientsCreation.FillLinkedClientsInformation"));	
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Money.Actual.FixPaydSumInCalculations,
				"XL.Base.DbMigrations.Money.Actual.FixPaydSumInCalculations"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.InitFeedBackDateMax,
				"XL.Base.DbMigrations.Requests.Actual.InitFeedBackDateMax"));
			// This name has no counterpart in the required array, so CheckRequiredMigrationNames
			// never reports it as missing from DbInfo.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Money.Actual.
				SetClientLegalTypeAndClientLoyaltyStatusInMoneyObjects,
				"XL.Base.DbMigrations.Money.Actual.SetClientLegalTypeAndClientLoyaltyStatusInMoneyObjects"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.PhoneCalls.Actual.SetClientLegalStatusAndLoyaltyStatus,
				"XL.Base.DbMigrations.PhoneCalls.Actual.SetClientLegalStatusAndLoyaltyStatus"));
			// The same method is registered twice: here under a Clients.Phones name and next under
			// a Clients.Redundancy name. Both names are in the required array, so both keys must
			// exist in DbInfo for the check to pass them.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Clients.Redundancy.IntroducePhonesRedundancy,
				"XL.Base.DbMigrations.Clients.Phones.IntroducePhonesRedundancy"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Clients.Redundancy.IntroducePhonesRedundancy,
				"XL.Base.DBMigrations.Clients.Redundancy.IntroducePhonesRedundancy"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Contracts.Actual.UpdateClientsTypes,
				"XL.Base.DbMigrations.Contracts.Actual.UpdateClientsTypes"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Requests.Phones.IntroducePhonesRedundancy,
				"XL.Base.DBMigrations.Requests.Phones.IntroducePhonesRedundancy"));
			// InitSummaryInfoCodesList is registered here under the UpdateSummaryInfoStructure
			// name, and again further down under its own name. The required array lists both names
			// as separate entries.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.InitSummaryInfoCodesList,
				"XL.Base.DbMigrations.Config.Actual.UpdateSummaryInfoStructure"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Phones.RetryFixInternationalPhones,
				"XL.Base.DbMigrations.Clients.Phones.RetryFixInternationalPhones"));
			// The line break inside the qualified name is only layout; the method group is still
			// one dotted path.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Operations.Actual.
				FixOperationClientId,"XL.Common.DbMigrations.Operations.Actual.FixOperationClientId"));
			// The -2 suffix makes this name distinct from the same name without a suffix. To the
			// ordinal lookup in CheckRequiredMigrationNames, suffixed and unsuffixed names are
			// unrelated keys.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Operations.Actual.PaymentOperationsCorrection,
				"XL.Common.DbMigrations.Operations.Actual.PaymentOperationsCorrection-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Operations.Actual.UpdateDirectionForInnerPaymentOperations,
				"XL.Base.DBMigrations.Operations.Actual.UpdateDirectionForInnerPaymentOperations-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.VehicleFines.Simple.IntroduceCreationDateTime,
				"XL.Base.DBMigrations.VehicleFines.Simple.IntroduceCreationDateTime"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Payments.Actual.UpdateProfitType,
				"XL.Base.DBMigrations.Payments.Actual.UpdateProfitType-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.FixStatesTime, 
				"XL.Base.DbMigrations.Requests.Actual.FixStatesTime"));
			
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Requests.Clients.UpdateClientsTypes,
				"XL.Base.DBMigrations.Requests.Clients.UpdateClientsTypes"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Payments.Actual.UpdatePaymentsLoayltyState,
				"XL.Base.DBMigrations.Payments.Actual.UpdatePaymentsLoayltyState"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.FixLastManagerId,
				"XL.Base.DbMigrations.Requests.Actual.FixLastManagerId"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Operations.Actual.FixClientAccountCalculations,
				"XL.Base.DBMigrations.Operations.Actual.FixClientAccountCalculations-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.ModuleFilter.Actual.RenameTextFilter,
				"XL.Common.DbMigrations.ModuleFilter.Actual.RenameTextFilter"));
			// Only the full string, suffix included, is compared. MigrateContractSums-8 is the
			// required name, and a DbInfo key with any other suffix or none does not satisfy it.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.MigrateContractSums,
				"XL.Common.DbMigrations.Contracts.Actual.MigrateContractSums-8"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.MigrateSaleInfo,
				"XL.Common.DbMigrations.Contracts.Actual.MigrateSaleInfo-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.MigrateInSalonSum,
				"XL.Common.DbMigrations.Contracts.Actual.MigrateInSalonSum"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Requests.Temporary.
				SingleLinkedRequestTipization,"XL.Common.DbMigrations.Requests.Temporary.SingleLinkedRequestTipization"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.InitClientGroups,
				"XL.Base.DbMigrations.Clients.Actual.InitClientGroups"));
			// The required array holds this name too. The two registrations of
			// InitSummaryInfoCodesList therefore match two separate DbInfo keys.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.InitSummaryInfoCodesList,
				"XL.Base.DbMigrations.Requests.Actual.InitSummaryInfoCodesList"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Payments.Actual.FixClientAccountPaymentsCompanyId,
				"XL.Base.DBMigrations.Payments.Actual.FixClientAccountPaymentsCompanyId"));
			// A method from the Common Payments namespace is registered under an Operations name
			// with the -2 suffix. The required array holds that Operations name, so the string
			// must keep its Operations wording even though the namespace differs.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Payments.Actual.FixContractParamsForPayments,
				"XL.Common.DbMigrations.Operations.Actual.FixContractParamsForPayments-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Operations.Actual.FixOperationCreationTime,
				"XL.Common.DbMigrations.Operations.Actual.FixOperationCreationTime"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				MigrateCollateralDocList,"XL.Common.DbMigrations.Contracts.Actual.MigrateCollateralDocList-3"));
			// The method path uses DbMigrations, while the name uses DBMigrations. Because the
			// comparison is case-sensitive, the name's capitalization is what the required entry
			// must match.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.
				IntroduceContractsFilialsAndCompanies,"XL.Base.DBMigrations.Clients.Actual.IntroduceContractsFilialsAndCompanies"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.FixDayPercent,
				"XL.Common.DbMigrations.Contracts.Actual.FixDayPercent-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Contracts.Actual.InitFeedBackTime,
				"XL.Base.DbMigrations.Contracts.Actual.InitFeedBackTime"));
			// The method UpdateDriverLicence2 is registered as UpdateDriverLicence02, which is the
			// spelling the required array expects.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.UpdateDriverLicence2,
				"XL.Base.DbMigrations.Clients.Actual.UpdateDriverLicence02"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.
				InitClientGender,"XL.Base.DbMigrations.Clients.Actual.InitClientGender-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Modules.Actual.UpdateRequestsFilters,
				"XL.Base.DbMigrations.Modules.Actual.UpdateRequestsFilters"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Operations.Actual.
				FixOperationsExchangePreviousClosedDate,"XL.Base.DBMigrations.Operations.Actual.FixOperationsExchangePreviousClosedDate-2"));
			// FixSalonOperation is registered but is not among the required names.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.FixSalonOperation,
				"XL.Common.DbMigrations.Contracts.Actual.FixSalonOperation"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Clients.Redundancy.IntroduceCitiesRedundancy,
				"XL.Base.DBMigrations.Clients.Redundancy.IntroduceCitiesRedundancy"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Modules.Actual.MigrateCustomTabs,
				"XL.Base.DbMigrations.Modules.Actual.MigrateCustomTabs"));
			// FixMigrateCustomTabs comes right after MigrateCustomTabs here, and the required
			// array keeps the same order. If both are missing, the check reports
			// MigrateCustomTabs.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Modules.Actual.FixMigrateCustomTabs,
				"XL.Base.DbMigrations.Modules.Actual.FixMigrateCustomTabs"));	
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.VehicleFines.Actual.ChangeUtcToLocalTimeVehicleFine,
				"XL.Base.DBMigrations.VehicleFines.Actual.ChangeUtcToLocalTimeVehicleFine"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Clients.Redundancy.
				IntroduceContractDatesRedundancy,"XL.Base.DBMigrations.Clients.Redundancy.IntroduceContractDatesRedundancy"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.UserRoles.Actual.AddRoleAndPersonalDataAccess,
				"XL.Base.DbMigrations.UserRoles.Actual.AddRoleAndPersonalDataAccess"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Users.Actual.ChangeFormatAddFilials,
				"XL.Base.DbMigrations.Users.Actual.ChangeFormatAddFilials"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.ModuleFilter.Actual.ChangeUsersComboboxes,
				"XL.Common.DbMigrations.ModuleFilter.Actual.ChangeUsersComboboxes"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.FixFirstActivity,
				"XL.Base.DbMigrations.Requests.Actual.FixFirstActivity"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Clients.Redundancy.FixClientBirthDayWithowtYear,
				"XL.Base.DBMigrations.Clients.Redundancy.FixClientBirthDayWithowtYear"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.ModulesLists.Actual.InitSearchAndActivitiesLists,
				"XL.Common.DbMigrations.ModulesLists.Actual.InitSearchAndActivitiesLists"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Users.Actual.InitLinkedPhones,
				"XL.Base.DbMigrations.Users.Actual.InitLinkedPhones"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.VehicleFines.Actual.InitCompanyPaidFlag,
				"XL.Base.DBMigrations.VehicleFines.Actual.InitCompanyPaidFlag"));
			// FixFirstActivity is registered a second time, under the FixFirstActivity2 name. The
			// required array lists both names, so each needs its own DbInfo row.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.FixFirstActivity,
				"XL.Base.DbMigrations.Requests.Actual.FixFirstActivity2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.InitReverseContactPersons,
				"XL.Base.DbMigrations.Clients.Actual.InitReverseContactPersons"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.FixDoubleInnProperty,
				"XL.Base.DbMigrations.Clients.Actual.FixDoubleInnProperty"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Clients.Redundancy.FixBirthDay,
				"XL.Base.DBMigrations.Clients.Redundancy.FixBirthDay"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.FixContractRedundancy,
				"XL.Base.DbMigrations.Clients.Actual.FixContractRedundancy"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.FixDealParams,
				"XL.Base.DbMigrations.Requests.Actual.FixDealParams"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Contracts.Actual.FixFirstPaymentSource,
				"XL.Base.DbMigrations.Contracts.Actual.FixFirstPaymentSource"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Auto.Actual.FixPhotosSize,
				"XL.Base.DBMigrations.Auto.Actual.FixPhotosSize"));
			// None of the registrations from here to the end has an entry in the required array,
			// which ends with the FixPhotosSize name registered just above.
			// CheckRequiredMigrationNames never reports any of them as missing.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Contracts.Actual.UpdateKPIManager,
				"XL.Base.DbMigrations.Contracts.Actual.UpdateKPIManager"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Contracts.Actual.UpdateRequestCreatorContractManager,
				"XL.Base.DbMigrations.Contracts.Actual.UpdateRequestCreatorContractManager"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.FixKpp,
				"XL.Base.DbMigrations.Clients.Actual.FixKpp"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Users.Actual.FixFioAndPassport,
				"XL.Base.DbMigrations.Users.Actual.FixFioAndPassport"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.ModulesLists.Actual.InitModuleLists,
				"XL.Common.DbMigrations.ModulesLists.Actual.InitModuleLists"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.FixImprestPayments,
				"XL.Base.DbMigrations.Requests.Actual.FixImprestPayments"));
			// ResetSessionKey is registered under four names in this method, with suffixes -18,
			// -19, -33 and -44. Each is a separate Register call with its own name.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Users.Actual.ResetSessionKey,
				"XL.Base.DbMigrations.Users.Actual.ResetSessionKey-18"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.FixOriginalPercentSum,
				"XL.Common.DbMigrations.Contracts.Actual.FixOriginalPercentSum"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Users.Actual.ResetSessionKey,
				"XL.Base.DbMigrations.Users.Actual.ResetSessionKey-19"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.SetEndContractDate,
				"XL.Common.DbMigrations.Contracts.Actual.SetEndContractDate"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.InitDealDateAndSum,
				"XL.Base.DbMigrations.Requests.Actual.InitDealDateAndSum-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				InitCurrentToPaymentSum,"XL.Common.DbMigrations.Contracts.Actual.InitCurrentToPaymentSum-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.InitCollateralType,
				"XL.Common.DbMigrations.Contracts.Actual.InitCollateralType-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.InitCountOpenedDays,
				"XL.Common.DbMigrations.Contracts.Actual.InitCountOpenedDays"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.InitOriginalPercent,
				"XL.Common.DbMigrations.Contracts.Actual.InitOriginalPercent-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.MigrateFullCloseMinMonth,
				"XL.Common.DbMigrations.Contracts.Actual.MigrateFullCloseMinMonth-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Contracts.Actual.UpdateClientGender,
				"XL.Base.DbMigrations.Contracts.Actual.UpdateClientGender-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.FixLegalStatus,
				"XL.Common.DbMigrations.Contracts.Actual.FixLegalStatus"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.InitLastActionTime,
				"XL.Base.DbMigrations.Requests.Actual.InitLastActionTime"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.InitSaleProfit,
				"XL.Common.DbMigrations.Contracts.Actual.InitSaleProfit-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.SetPaymentGraphType,
				"XL.Common.DbMigrations.Contracts.Actual.SetPaymentGraphType-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.InitClientsLastRequestClosedTime,
				"XL.Base.DbMigrations.Requests.Actual.InitClientsLastRequestClosedTime-3"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				InitCollateralSearchPattern,"XL.Common.DbMigrations.Contracts.Actual.InitCollateralSearchPattern-1"));
			// The method comes from the Common Requests namespace, while the name uses the Base
			// prefix. Only the name string is used wherever this class matches names.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Requests.Actual.FixRequestDealSum,
				"XL.Base.DbMigrations.Requests.Actual.FixRequestDealSum"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Chat.Actual.InitDialogEndime,
				"XL.Base.DBMigrations.Chat.Actual.InitDialogEndime-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.InitLastPaymentDate,
				"XL.Common.DbMigrations.Contracts.Actual.InitLastPaymentDate"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Config.Actual.LoadObserversFromConfig,
				"XL.Common.DbMigrations.Config.Actual.LoadObserversFromConfig"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.ModulesLists.Actual.InitModuleListsForLombard,
				"XL.Common.DbMigrations.ModulesLists.Actual.InitModuleListsForLombard"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Config.Actual.InitNBKIForCompany,
				"XL.Common.DbMigrations.Config.Actual.InitNBKIForCompany-3"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				FixCurrentGraphInOperaions,
				"XL.Common.DbMigrations.Contracts.Actual.FixCurrentGraphInOperaions-5"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Payments.Actual.InitNewImprestValues,
				"XL.Base.DBMigrations.Payments.Actual.InitNewImprestValues"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.FixContractHistory,
				"XL.Common.DbMigrations.Contracts.Actual.FixContractHistory"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Payments.Actual.InitReportsFilialId,
				"XL.Base.DBMigrations.Payments.Actual.InitReportsFilialId-1"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				UploadIdentifiersFromObservers,"XL.Common.DbMigrations.Contracts.Actual.UploadIdentifiersFromObservers"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				UpdateContractsWithEmptyCBRFUniqueId,
				"XL.Common.DbMigrations.Contracts.Actual.UpdateContractsWithEmptyCBRFUniqueId"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.InitPreSaleInfo,
				"XL.Common.DbMigrations.Contracts.Actual.InitPreSaleInfo"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				MigrateClientPdnValue,"XL.Common.DbMigrations.Contracts.Actual.MigrateClientPdnValue"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.LK.Actual.
				FillListLkFiledItems,"XL.Common.DbMigrations.LK.Actual.FillListLkFiledItems-3"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Config.Actual.ResetClientsFlag,
				"XL.Base.DbMigrations.Config.Actual.ResetClientsFlag"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				InitLastChangeTimeBeforeActualizationContract,
				"XL.Common.DbMigrations.Contracts.Actual.InitLastChangeTimeBeforeActualizationContract"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.AccountsReceivable.Actual.
				FillFilialIdIntoDeloItems,"XL.Common.DbMigrations.AccountsReceivable.Actual.FillFilialIdIntoDeloItems"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.InitClientDefoltFlag,
				"XL.Common.DbMigrations.Contracts.Actual.InitClientDefoltFlag"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Money.Actual.InitCalcualtionAccountDate,
				"XL.Base.DbMigrations.Money.Actual.InitCalcualtionAccountDate"));			
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Wazzup.Actual.FillChannelIdForMessagesAndDialogs,
				"XL.Base.DBMigrations.Wazzup.Actual.FillChannelIdForMessagesAndDialogs"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Wazzup.Actual.SetAccessToFilialsForManagers,
				"XL.Base.DBMigrations.Wazzup.Actual.SetAccessToFilialsForManagers"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Modules.Actual.InitSearchCalculations,
				"XL.Base.DbMigrations.Modules.Actual.InitSearchCalculations-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.DeleteOldSmses,
				"XL.Base.DbMigrations.Clients.Actual.DeleteOldSmses"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				FixSummaryPaymentGraphFieldSize,
				"XL.Common.DbMigrations.Contracts.Actual.FixSummaryPaymentGraphFieldSize"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				UpdateQRCodeInContracts,"XL.Common.DbMigrations.Contracts.Actual.UpdateQRCodeInContracts-4"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Wazzup.Actual.
				SetMessageTextInNVarcharField,"XL.Base.DBMigrations.Wazzup.Actual.SetMessageTextInNVarcharField"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Chat.Actual.InitTemplateMessageTextField,
				"XL.Base.DBMigrations.Chat.Actual.InitTemplateMessageTextField"));
			// This ResetSessionKey name differs from the -18 and -19 strings, so it is a distinct
			// entry and not a repeat of them.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Users.Actual.ResetSessionKey,
				"XL.Base.DbMigrations.Users.Actual.ResetSessionKey-33"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.TelegramBot.Actual.
				FillBotConfigFieldItems,"XL.Common.DbMigrations.TelegramBot.Actual.FillBotConfigFieldItems-3"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				InitIsPaymentGraphContractSt,"XL.Common.DbMigrations.Contracts.Actual.InitIsPaymentGraphContractSt-3"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				InitBigDataInOperations,"XL.Common.DbMigrations.Contracts.Actual.InitBigDataInOperations"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.
				ResetFlagSendToExternalServices,
				"XL.Base.DbMigrations.Requests.Actual.ResetFlagSendToExternalServices"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.
				FixBsoProperties,"XL.Common.DbMigrations.Contracts.Actual.FixBsoProperties"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Users.Actual.ResetSessionKey,
				"XL.Base.DbMigrations.Users.Actual.ResetSessionKey-44"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.FixAddServices,
				"XL.Common.DbMigrations.Contracts.Actual.FixAddServices-1"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.FixSaledContractNumber,
				"XL.Common.DbMigrations.Contracts.Actual.FixSaledContractNumber"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.FixSaledContractNumberNew,
				"XL.Common.DbMigrations.Contracts.Actual.FixSaledContractNumberNew"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.UpdateRequestResponsibleManagerIds,
				"XL.Base.DbMigrations.Requests.Actual.UpdateRequestResponsibleManagerIds"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Config.Actual.InitCircleCheckConfig,
				"XL.Common.DbMigrations.Config.Actual.InitCircleCheckConfig"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DBMigrations.Operations.Actual.SetDocPackToOperations,
				"XL.Base.DBMigrations.Operations.Actual.SetDocPackToOperations"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Contracts.Actual.SetFlagCodes,
				"XL.Base.DbMigrations.Contracts.Actual.SetFlagCodes"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Telephony.Actual.UpdatePhoneCallCompletionUser,
				"XL.Base.DbMigrations.Telephony.Actual.UpdatePhoneCallCompletionUser"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Money.Actual.FixNullAccountDate,
				"XL.Base.DbMigrations.Money.Actual.FixNullAccountDate"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Config.Actual.FixProgrammTitle,
				"XL.Base.DbMigrations.Config.Actual.FixProgrammTitle"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.UpdateClientAgreements,
				"XL.Base.DbMigrations.Clients.Actual.UpdateClientAgreements"));
			// ChangeFlagTemplateSaveFormat comes from the Config namespace but is registered under
			// a Clients name. Keep the string unchanged when moving or renaming the method.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Config.Actual.ChangeFlagTemplateSaveFormat,
				"XL.Base.DbMigrations.Clients.Actual.ChangeFlagTemplateSaveFormat"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.UpdateClientPrimaryPhoneColumn,
				"XL.Base.DbMigrations.Clients.Actual.UpdateClientPrimaryPhoneColumn"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.UpdateClientThreePhoneColumns,
				"XL.Base.DbMigrations.Clients.Actual.UpdateClientThreePhoneColumns"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.InitCountRequest,
				"XL.Base.DbMigrations.Clients.Actual.InitCountRequest"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Common.DbMigrations.Contracts.Actual.SetCircleCheckRedundancyFields,
				"XL.Common.DbMigrations.Contracts.Actual.SetCircleCheckRedundancyFields"));
			// CheckingDuplicateCodesInDealTypes is registered here without a suffix and again
			// below with -2, which gives the same method two distinct names.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Config.Actual.CheckingDuplicateCodesInDealTypes,
				"XL.Base.DbMigrations.Config.Actual.CheckingDuplicateCodesInDealTypes"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Requests.Actual.UpdateBigDataSalesSteps,
				"XL.Base.DbMigrations.Requests.Actual.UpdateBigDataSalesSteps"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Clients.Actual.UpdateClientCountPhoneColumn,
				"XL.Base.DbMigrations.Clients.Actual.UpdateClientCountPhoneColumn"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.PhoneCalls.Actual.FixCallSubjectsSh,
				"XL.Base.DbMigrations.PhoneCalls.Actual.FixCallSubjectsSh"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Config.Actual.ActivateOptimizeListQueryAndMoneyOperationOnserver,
				"XL.Base.DbMigrations.Config.Actual.ActivateOptimizeListQueryAndMoneyOperationOnserver"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Config.Actual.CheckingDuplicateCodesInDealTypes,
				"XL.Base.DbMigrations.Config.Actual.CheckingDuplicateCodesInDealTypes-2"));
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.PhoneCalls.Actual.FixColumnsSize,
				"XL.Base.DbMigrations.PhoneCalls.Actual.FixColumnsSize"));
			// Last registration. Registering a name here does not make CheckRequiredMigrationNames
			// look for it; only adding the same string to the required array does that.
			MigrationLManager.Instance.Register(new CoreMigration(DRADELIN.Base.DbMigrations.Users.Actual.FixFavoriteModules,
				"XL.Base.DbMigrations.Users.Actual.FixFavoriteModules"));
		}

	}
}
