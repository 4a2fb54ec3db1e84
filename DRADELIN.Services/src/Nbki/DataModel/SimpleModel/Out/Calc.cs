/*
 * Defines the aggregated credit-report result. CreditHistory owns one Calc summary, one response
 * header and a list per kind of detail record, all created with the object and exposed get-only,
 * so callers fill them in place and never get a null collection. Calc keeps counts, sums and dates
 * as nullable values, so an unset figure stays distinct from zero, and five dictionaries hold
 * decimal totals by string key.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out
{
    public class Calc : IAggregationData
    {
        #region Аккаунт данные

        /// <summary>
        /// общее колчиество
        /// </summary>
        public Nullable<int> AccountsTotal { get; set; }
        public Nullable<int> AccountsNegative { get; set; }
        public Nullable<int> AccountsOpened { get; set; }
        /// <summary>
        /// Остаток ссуд 
        /// </summary>
        public Nullable<decimal> BalanceTotalBalance { get; set; }
        /// <summary>
        /// Общая сумма полученных кредитов 
        /// </summary>
        public Nullable<decimal> BalanceTotalLoan { get; set; }
        /// <summary>
        /// Сумма просроченной задолженности (долг + %) 
        /// </summary>
        public Nullable<decimal> BalanceTotalLoanFailed { get; set; }
        /// <summary>
        /// Заем открыт 
        /// </summary>
        public Nullable<DateTime> FirstAccountOpened { get; set; }
        public Nullable<DateTime> LastAccountOpened { get; set; }
        /// <summary>
        /// Количество запросолв о кредитной истории за все время
        /// </summary>
        public Nullable<int> AllInquiries { get; set; }
        /// <summary>
        /// Количество запросолв о кредитной истории за последние 30 дней
        /// </summary>
        public Nullable<int> AllInquiriesLastMonth { get; set; }
        /// <summary>
        /// Количество запросолв о кредитной истории за последние 2 года
        /// </summary>
        public Nullable<int> AllInquiriesLastTwoYears { get; set; }
        /// <summary>
        /// Месяц последнего запроса
        /// </summary>
        public string LastInquiryPerioud { get; set; }
        /// <summary>
        /// Request count and date span sit beside the rejected, succeeded and defaulted counts
        /// below; each is stored on its own, none is derived from another.
        /// </summary>
        public Nullable<int> RequestsCount { get; set; }
        public Nullable<DateTime> FirstRequestDate { get; set; }
        public Nullable<DateTime> LastRequestDate { get; set; }
        /// <summary>
        /// Количество отказов
        /// </summary>
        public Nullable<int> RequestsRejectedCount { get; set; }
        /// <summary>
        ///  Количество одобренных заявок
        /// </summary>
        public Nullable<int> RequestsSuccededCount { get; set; }
        /// <summary>
        ///  Дефолт
        /// </summary>
        public Nullable<int> RequestsDefaultedCount { get; set; }
        /// <summary>
        /// The count and the latest date are set separately, so either can be null while the other
        /// has a value.
        /// </summary>
        public Nullable<int> BamkruptcyCount { get; set; }
        public Nullable<DateTime> LastBamkruptcyDate { get; set; }
        public Nullable<int> FinishedForLastFiveYears { get; set; }
        /// <summary>
        /// Get-only and created empty: fillers add entries rather than replace the dictionary; the
        /// indexer overwrites an existing key, while Add throws on a duplicate.
        /// </summary>
        public Dictionary<string, decimal> TotalLimits { get; } = new Dictionary<string, decimal>();
        public Dictionary<string, decimal> TotalPayment { get; } = new Dictionary<string, decimal>();
        public Dictionary<string, decimal> TotalBalance { get; } = new Dictionary<string, decimal>();
        public Dictionary<string, decimal> TotalLoan { get; } = new Dictionary<string, decimal>();
        public Dictionary<string, decimal> TotalLoanFailed { get; } = new Dictionary<string, decimal>();
        #endregion
    }
    /// <summary>
    /// Root of the output model for one report; AggregationData is a single Calc instance created
    /// with the history and never replaced.
    /// </summary>
    public class CreditHistory
    {
        /// <summary>
        /// Both start empty, not null, so they can be written out even if never set.
        /// </summary>
        public string ClientInfoType { get; set; } = "";
        public string ClientInfoTableHeader { get; set; } = "";
        public List<Base.BusinessData> BusinessDatas { get; } = new List<Base.BusinessData>();
        public Calc AggregationData { get; } = new Calc();
        public List<Base.PersonData> PersonDatas { get; } = new List<Base.PersonData>();
        public List<Base.IdData> IdDatas { get; } = new List<Base.IdData>();
        /// <summary>
        /// Same IdData shape as IdDatas but a distinct list, so entries added here do not appear
        /// there.
        /// </summary>
        public List<Base.IdData> IdDatasCompany { get; } = new List<Base.IdData>();
        public List<Base.AddressData> AddressDatas { get; } = new List<Base.AddressData>();
        public List<Base.RequestData> RequestDatas { get; } = new List<Base.RequestData>();
        public List<Base.InquiryData> InquiryDatas { get; } = new List<Base.InquiryData>();
        public List<Base.BankruptcyData> BankruptcyDatas { get; } = new List<Base.BankruptcyData>();
        public List<Base.AccountData> AccountDatas { get; } = new List<Base.AccountData>();
        /// <summary>
        /// One response header per history, not a list, created with it and never replaced.
        /// </summary>
        public Base.RequestResponseData RequestResponseData { get; } = new Base.RequestResponseData();
    }
}
