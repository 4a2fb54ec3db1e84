/*
 * Carries the editable settings of one source between the UI and AddOrUpdateSource, which copies
 * each field onto a SourceObject. Equals compares every field, so two DTOs are equal only when all
 * settings match.
 */
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Money;

namespace DRADELIN.Base.Sources
{
    public class SourceDTO
    {
        /// <summary>
        /// -1 marks a new source: AddOrUpdateSource treats any ID of 0 or less as an insert and
        /// then overwrites the ID.
        /// </summary>
        public long ID { get; set; } = -1;

        public long SortIndex { get; set; } = -1;

        /// <summary>
        /// Must not match the Code of any other buffered source, or saving throws.
        /// </summary>
        public long Code { get; set; } = -1;

        public string Title { get; set; } = "";

        /// <summary>
        /// An empty list means no filial restriction: SourceObject.IsEnableForFilial returns true
        /// for every filial.
        /// </summary>
        public List<long> EnabledInFilials { get; set; } = new List<long>();

        /// <summary>
        /// An empty list leaves the source open to all roles, as IsRoleEnable returns true when no
        /// roles are set.
        /// </summary>
        public List<string> EnabledForRoles { get; set; } = new List<string>();

        public bool CreateCashPointDoucments { get; set; }

        public bool IsBlocked { get; set; }

        public bool UseInClientOperations { get; set; }

        public bool UseInKassaOperations { get; set; }

        public bool UseInCashPointReport { get; set; }

        public bool HideInFilters { get; set; }

        public SourceDirection Direction { get; set; }

        /// <summary>
        /// Matched against source codes, since SourceObject.LinkedSource looks it up with
        /// GetSourceByCode.
        /// </summary>
        public long LinkedSourceId { get; set; } = -1;

        public double CommissionIn { get; set; }

        public double MinCommissionIn { get; set; }

        public double SourceDiscountPercent { get; set; }

        public double CommissionOut { get; set; }

        public double MinCommissionOut { get; set; }

        public bool CalcBalanceByFilial { get; set; }

        public bool CalcBalanceByCompany { get; set; }

        public bool TakeAccountBalanceInPaymentCalendar { get; set; }

        public bool MoveBalanceToLinkedSource { get; set; }

        /// <summary>
        /// Stored as a plain string, and an empty string is the default.
        /// </summary>
        public string MoveBalanceToLinkedSourceRuleId { get; set; } = "";

        public long LinkedCompanyId { get; set; } = -1;

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// SourceType and ViewInOperationExchangeShortList are stored in
        /// SourceObject.AdditionalInfo JSON rather than in their own columns.
        /// </summary>
        public MoneyTransferTypes SourceType { get; set; }
        public bool ViewInOperationExchangeShortList { get; set; }
        public string ColorCode { get; set; } = "";

        public override bool Equals(object obj)
        {
            bool result = true;
            if (obj is SourceDTO b)
            {
                result &= ID == b.ID;
                result &= Code == b.Code;
                result &= CreateCashPointDoucments == b.CreateCashPointDoucments;
                result &= Title == b.Title;
                result &= IsBlocked == b.IsBlocked;
                result &= UseInClientOperations == b.UseInClientOperations;
                result &= UseInKassaOperations == b.UseInKassaOperations;
                result &= UseInCashPointReport == b.UseInCashPointReport;
                result &= HideInFilters == b.HideInFilters;
                result &= Direction == b.Direction;
                result &= LinkedSourceId == b.LinkedSourceId;
                // Doubles are compared exactly, so values that differ only in the last bits are
                // not equal.
                result &= CommissionIn == b.CommissionIn;
                result &= MinCommissionIn == b.MinCommissionIn;
                result &= SourceDiscountPercent == b.SourceDiscountPercent;
                result &= CommissionOut == b.CommissionOut;
                result &= MinCommissionOut == b.MinCommissionOut;
                result &= SortIndex == b.SortIndex;
                result &= CalcBalanceByFilial == b.CalcBalanceByFilial;
                result &= CalcBalanceByCompany == b.CalcBalanceByCompany;
                result &= TakeAccountBalanceInPaymentCalendar == b.TakeAccountBalanceInPaymentCalendar;
                // Lists are compared in order: [1,2] and [2,1] are unequal. A null list on either
                // side makes SequenceEqual throw ArgumentNullException.
                result &= EnabledInFilials.SequenceEqual(b.EnabledInFilials);
                result &= EnabledForRoles.SequenceEqual(b.EnabledForRoles);
                result &= MoveBalanceToLinkedSource == b.MoveBalanceToLinkedSource;
                result &= MoveBalanceToLinkedSourceRuleId == b.MoveBalanceToLinkedSourceRuleId;
                result &= LinkedCompanyId == b.LinkedCompanyId;
                result &= SourceType == b.SourceType;
                result &= ViewInOperationExchangeShortList == b.ViewInOperationExchangeShortList;
                result &= ColorCode == b.ColorCode;
            }
            else
            {
                // Null or any other type is never equal.
                result = false;
            }

            return result;
        }
    }
}
