/*
 * Holds simple contract terms (document pack alias, sum, date range and a period of percent,
 * length and type) as a JSON object, and reports from them whether they are empty, valid or fully
 * completed, plus a short text summary. Unset dates are not stored with defaults; the getters
 * compute a fallback on each read. Clear resets every stored value, and Remove just calls Clear
 * and returns true without using the transaction.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using OBBELOR.Libs;

using LANBEREX.Fields;

using Newtonsoft.Json;

using DRADELIN.Base.Classes;
using DRADELIN.Base.Documents;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Utils;

namespace DRADELIN.Common.Contracts
{
    public class ContractSimpleInfo : JsonObject, IContractSimpleInfo
    {
        public const string ClassDescriptionConst = "Условия договора";

        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        public string DocumentPackNameAlias { get; set; } = "";

        public double ContractSum { get; set; } = 0;
        private DateTime _dateFrom = DateTime2.MinSystemDate;
        public DateTime DateFrom
        {
            // Any stored value at or before MinSystemDate counts as unset, and the fallback from
            // DateTools.RoundToUpperCompliteHour is computed on every read, so two reads of an
            // unset DateFrom can differ as time passes.
            get => DateTime2.MinSystemDate >= _dateFrom
                ? DateTools.RoundToUpperCompliteHour()
                : _dateFrom;
            set => _dateFrom = value;
        }

        private DateTime _dateTo = DateTime2.MinSystemDate;
        public DateTime DateTo
        {
            // An unset DateTo follows DateFrom, even a fallback one: if both are unset and
            // DateFrom resolves to 14:00 today, DateTo is 14:00 tomorrow, and CountDays is worked
            // out from those two values.
            get => DateTime2.MinSystemDate >= _dateTo ? DateFrom.AddDays(1) : _dateTo;
            set => _dateTo = value;
        }

        public override void Clear()
        {
            // Resets the backing fields rather than the properties, so the getters go back to
            // their computed defaults.
            _dateFrom = DateTime2.MinSystemDate;
            _dateTo = DateTime2.MinSystemDate;
            ContractSum = 0;
            DocumentPackNameAlias = "";
            PeriodPercent = 0;
            PeriodType = null;
            PeriodLength = 0;
        }

        public decimal PeriodPercent { get; set; } = 0;
        public int PeriodLength { get; set; } = 0;
        public PayPeriodType? PeriodType { get; set; } = null;

        /// <summary>
        /// PeriodType is not checked, so a contract with no period type can still count as fully
        /// completed.
        /// </summary>
        public override bool IsFullyCompleted =>
            !string.IsNullOrEmpty(DocumentPackNameAlias)
            && ContractSum > 0
            && PeriodPercent > 0
            && PeriodLength > 0;

        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override string ClassDescription => ClassDescriptionConst;

        [JsonIgnore]
        public double CountDays => DateTools.GetRoundedCountDaysBetweenDates(DateFrom, DateTo);

        public override string ShortValue
        {
            get
            {
                var str = new StringBuilder();
                if (!string.IsNullOrEmpty(DocumentPackNameAlias))
                {
                    str.Append(DocumentsFactory.GetPackByAlias(DocumentPackNameAlias)?.Title ?? "");
                }
                if (ContractSum > 0)
                {
                    if (str.Length > 0)
                    {
                        str.Append(", ");
                    }
                    str.Append(CommonTools.FormatSumm(ContractSum) + " руб.");
                }
                if (PeriodLength > 0)
                {
                    if (PeriodType.HasValue)
                    {
                        str.Append(", ");
                        var periodLengthStr = CommonTools.GetPeriodLengthString(PeriodLength, PeriodType.Value, 0);
                        str.Append(periodLengthStr);
                    }
                }
                return str.ToString();
            }
        }

        /// <summary>
        /// IsEmpty needs both alias and sum to be absent, while IsValid needs both to be present,
        /// so an object with only an alias, or only a positive sum, is neither empty nor valid.
        /// </summary>
        public override bool IsEmpty => string.IsNullOrEmpty(DocumentPackNameAlias) && ContractSum <= 0;

        public override bool IsValid => !string.IsNullOrEmpty(DocumentPackNameAlias) && ContractSum > 0;

        public override void SetFieldsValues(FieldGroup group)
        {
        }

        public override FieldGroup GetFieldsValues() => null;
    }
}
