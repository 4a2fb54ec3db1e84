using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Common.Contracts.ContractsHistory.Processor
{
    /// <summary>
    /// Days of the contract history: the number of records per day and the filling of days
    /// the nightly history task left without records (XLContractHistoryApi).
    /// </summary>
    public class EmptyDays : ValidationProcessor
    {
        /// <summary>
        /// Number of history records of each day from dateFrom to dateTo (dates only, both
        /// included); a day without records has 0.
        /// </summary>
        public static Dictionary<DateTime, int> GetCountsByDays(DateTime dateFrom, DateTime dateTo, IDbTransaction transaction)
        {
            var result = new Dictionary<DateTime, int>();
            for (var day = dateFrom.Date; day <= dateTo.Date; day = day.AddDays(1))
            {
                result[day] = 0;
            }

            TransactionHelper.InTransaction(t =>
            {
                using (var cmd = new SqlCommand("select cast(AccountDate as date) as day, count(*) as cnt from " + HistoryItem.TableName
                    + " where AccountDate >= @dateFrom and AccountDate < @dateTo group by cast(AccountDate as date)", (SqlConnection)t.Connection, (SqlTransaction)t))
                {
                    cmd.Parameters.AddWithValue("@dateFrom", dateFrom.Date);
                    cmd.Parameters.AddWithValue("@dateTo", dateTo.Date.AddDays(1));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result[Convert.ToDateTime(reader["day"]).Date] = Convert.ToInt32(reader["cnt"]);
                        }
                    }
                }
            }, transaction);

            return result;
        }

        /// <summary>
        /// Fills each of the given days that has no history records with the records of the
        /// nearest earlier day that has them (the last known state of the contracts), dated on
        /// the empty day at their own time of day. Days with records, and days with no earlier
        /// records, are left as they are. Days are filled in date order, so a filled day serves
        /// the empty days after it.
        /// </summary>
        public static void FillEmptyDays(List<DateTime> dates, IDbTransaction transaction)
        {
            if (dates == null)
            {
                return;
            }

            TransactionHelper.InTransaction(t =>
            {
                var factory = new HistoryItemsFactory();
                foreach (var day in dates.Select(x => x.Date).Distinct().OrderBy(x => x))
                {
                    if (GetCountsByDays(day, day, t)[day] > 0)
                    {
                        continue;
                    }

                    DateTime? sourceDay = null;
                    using (var cmd = new SqlCommand("select max(AccountDate) from " + HistoryItem.TableName + " where AccountDate < @day",
                        (SqlConnection)t.Connection, (SqlTransaction)t))
                    {
                        cmd.Parameters.AddWithValue("@day", day);
                        var value = cmd.ExecuteScalar();
                        if (value != null && !(value is DBNull))
                        {
                            sourceDay = Convert.ToDateTime(value).Date;
                        }
                    }

                    if (sourceDay == null)
                    {
                        continue;
                    }

                    var items = factory.GetByFilter(factory.GetFilter("", sourceDay, sourceDay, null, null, null), t).ToList();
                    foreach (var item in items)
                    {
                        // The loaded record is stored again as a new row of the empty day.
                        item.Id = -1;
                        item.AccountDate = day + item.AccountDate.TimeOfDay;
                        factory.Add(item, t);
                    }
                }
            }, transaction);
        }

        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            switch (functionName)
            {
                case "XLContractHistoryApi.GetCountsByDays":
                    return new List<FieldValidResult>
                    {
                        new FieldValidResult
                        {
                            FieldCode = "dateAccountFrom",
                            FieldTitle = "Дата с",
                            FieldType = FieldType.DateTime,
                            ValidationValueType = ValidationValueType.DateTime,
                        },
                        new FieldValidResult
                        {
                            FieldCode = "dateAccountTo",
                            FieldTitle = "Дата по",
                            FieldType = FieldType.DateTime,
                            ValidationValueType = ValidationValueType.DateTime,
                        },
                    };
                case "XLContractHistoryApi.FillEmptyDays":
                    return new List<FieldValidResult>
                    {
                        new FieldValidResult
                        {
                            FieldCode = "dates",
                            FieldTitle = "Дни",
                            IsArray = true,
                            FieldType = FieldType.DateTime,
                            ValidationValueType = ValidationValueType.DateTime,
                        },
                    };
            }
            return new List<FieldValidResult>();
        }
    }
}
