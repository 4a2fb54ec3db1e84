/*
 * Holds separate migrations over VehicleFine records, each wrapped in
 * TransactionHelper.InTransaction with an optional outer transaction. Some run a single SQL
 * UPDATE, and others load fines through VehicleFineItemsFactory, change fields and save them back.
 * This class enforces no order between them. Some are not repeatable:
 * ChangeUtcToLocalTimeVehicleFine shifts the times again on every run.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.DateTimes;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.VehicleFines;

namespace DRADELIN.Base.DBMigrations.VehicleFines
{
    public static class Actual
    {
        #region Contracts

        /// <summary>
		/// Устанавливаем данные авто штрафа "Контракт закрыт"
		/// </summary>
		/// <param name="transaction">Транзакция, в том случае, если миграция запускается в процессе транзакции (согласованная)</param>
		public static void SetContractIsClosed(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                // The left join combined with "c.id is not null" behaves like an inner join, so
                // fines whose contract is not in items_16 are left untouched. A property_1_48
                // value of 9 sets 1, and any other value, NULL included, sets 0.
                SqlCommand command = new SqlCommand(@"update VehicleFine set ContractIsClosed = case c.property_1_48 when 9 then 1 else 0 end 
                                                    from VehicleFine left join items_16 c on (VehicleFine.ContractCode = c.Id) where c.id is not null", t.Connection as SqlConnection);
                command.Transaction = t as SqlTransaction;
                command.ExecuteNonQuery();
            }, transaction);
        }
        #endregion

        #region Update

        public static void UpdateVehicleFines(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                VehicleFineItemsFactory factory = new VehicleFineItemsFactory();
                foreach (VehicleFine item in factory.GetByFilter(factory.NewFilter, t))
                {
                    // Copies the unique fine id from FineData into the column that stores it as a
                    // string.
                    item.UniqueFineIdString = item.FineData.UniqueFineId;
                    // A save that returns false throws, which ends the loop.
                    if (!item.Update(t, null))
                      throw new Exception("FAIL");
                }
            }, transaction);
        }

        public static void UpdateVehicleFineDateFines(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                VehicleFineItemsFactory factory = new VehicleFineItemsFactory();
                foreach (VehicleFine item in factory.GetAll(t))
                {
                    // A fine without FineData gets a null date.
                    DateTime? fineDate = item.FineData?.FineAccuringDate;
                    // A date outside the range that DateTimeUtils.InA2LibsDateTime2Range accepts
                    // is stored as null.
                    if (fineDate != null && !DateTimeUtils.InA2LibsDateTime2Range(fineDate.Value))
                        fineDate = null;
                    item.FineAccuringDate = fineDate;

                    factory.Modify(item);
                }
            }, transaction);
        }

        public static void ChangeUtcToLocalTimeVehicleFine(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                VehicleFineItemsFactory factory = new VehicleFineItemsFactory();

                foreach (VehicleFine item in factory.GetByFilter(factory.NewFilter, t))
                {
                    // Adds a fixed 3 hours to each of the five nullable times, and null stays
                    // null, so 10:00 becomes 13:00. Nothing marks a fine as converted, so a second
                    // run shifts the times by another 3 hours.
                    item.ExternalFoundationDateTime = item.ExternalFoundationDateTime?.AddHours(3);
                    item.ExternalDiscountDueDateTime = item.ExternalDiscountDueDateTime?.AddHours(3);
                    item.ExternalPaymentDueDateTime = item.ExternalPaymentDueDateTime?.AddHours(3);
                    item.ExternalCreationDateTime = item.ExternalCreationDateTime?.AddHours(3);
                    item.ExternalUpdationDateTime = item.ExternalUpdationDateTime?.AddHours(3);
                  
                    factory.Modify(item, t);
                }
            }, transaction);
        }

        #endregion

        #region InitCompanyPaidFlag

        public static void InitCompanyPaidFlag(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                // Only fines with a positive CompanyPaymentCode get the flag. Rows with 0, a
                // negative value or NULL are not touched, and the flag is never set back to 0
                // here.
                using (var command = new System.Data.SqlClient.SqlCommand(
                    @"update VehicleFine set IsCompanyPaid = 1 where CompanyPaymentCode > 0", (SqlConnection)t.Connection, (SqlTransaction)t)
                )
                {
                    command.ExecuteNonQuery();
                }
            }, transaction);
        }

        #endregion

        #region Init LegalStatus

        public static void InitLegalAndLoyaltyTypes(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                VehicleFineItemsFactory factory = new VehicleFineItemsFactory();

                Common.MyTasks.MyTaskFilter filter = factory.NewFilter;
                var sb = new System.Text.StringBuilder();
                // Builds extra filter text that keeps only fines with ContractCode greater than 0
                // and stores it in the filter's AdditionalFilter.
                Common.MyTasks.DefaultMyTaskItemsFactory<VehicleFine, long>.AppendFilter(filter, sb, (int)0, null, Common.OldTasks.Conditions.Greater, "ContractCode", new string[]{"ContractCode"});
                filter.AdditionalFilter = sb.ToString();

                ContractItemsFactory dogFactory = new ContractItemsFactory();
                // Caches contracts by code so each one is loaded only once per run. A null result
                // is cached too, so a missing contract is not looked up again.
                System.Collections.Generic.Dictionary<long, BaseDogovor> dict = new System.Collections.Generic.Dictionary<long, BaseDogovor>();
                foreach (VehicleFine item in factory.GetByFilter(filter, t))
                {
                    BaseDogovor dog = null;
                    if (!dict.ContainsKey(item.ContractCode)) {
                        dog = dogFactory.GetById(item.ContractCode, t);
                        dict.Add(item.ContractCode, dog);
                    } else {
                        dog = dict[item.ContractCode];
                    }

                    // A fine whose contract is missing gets None for both types.
                    item.ClientLoyaltyType = dog?.ClientLoyaltyStatus ?? Contacts.ClientLoyaltyStatusTypes.None;
                    item.ClientLegalType = dog?.ClientLegalStatus ?? Contacts.ClientLegalStatusTypes.None;
                    factory.Modify(item, t);
                }
            }, transaction);
        }

        #endregion

    }
}
