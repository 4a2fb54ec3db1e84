/*
 * Holds one payment source's incoming and outgoing balances for a set of branches and companies as
 * of one day. The values are either passed to the constructor or filled by LoadData, which asks
 * the payment factory once for each money direction inside a single transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Sources
{
    using DRADELIN.Base.Money;
    using DRADELIN.Base.Payments;

    public class SourceBalance
    {
        public SourceBalance(SourceObject source, List<long> filialIds, List<long> companyIds, DateTime date)
        {
            // Only the calendar day is kept; for example, 15:30 on a given day is stored as
            // midnight of that same day.
            Date = date.Date;
            // The lists are stored by reference, so later changes the caller makes to them are
            // visible to LoadData.
            FilialIds = filialIds;
            CompanyIds = companyIds;
            Source = source;
        }

        public SourceBalance(SourceObject source, List<long> filialIds, List<long> companyIds, DateTime date, double inBalance, double outBalance)
        {
            Date = date.Date;
            FilialIds = filialIds;
            CompanyIds = companyIds;
            Source = source;
            InBalance = inBalance;
            OutBalance = outBalance;
        }

        public List<long> FilialIds { get; private set; }
        public List<long> CompanyIds { get; private set; }

        public DateTime Date { get; private set; }
        public SourceObject Source { get; private set; }

        public double InBalance { get; private set; }
        public double OutBalance { get; private set; }

        /// <summary>
        /// The two sums are added first and then rounded to two places with Math.Round's default
        /// to-even mode; for example, 10.125 + 0 gives 10.12.
        /// </summary>
        public double TotalBalance => Math.Round(this.InBalance + this.OutBalance, 2);

        public void LoadData(IDbTransaction transaction)
        {
            // Both balance queries run in one transaction, either the caller's or one managed by
            // TransactionHelper, and each overwrites any values already held.
            TransactionHelper.InTransaction(t =>
            {
                string sqlCmd;
                this.InBalance = new PaymentItemsFactory().GetBalance(this.Date, this.FilialIds, this.CompanyIds, this.Source, MoneyDirection.In, -1, null, t, out sqlCmd);
                // The two calls differ only in the MoneyDirection value; the SQL text returned
                // through sqlCmd is discarded.
                this.OutBalance = new PaymentItemsFactory().GetBalance(this.Date, this.FilialIds, this.CompanyIds, this.Source, MoneyDirection.Out, -1, null, t, out sqlCmd);
            }, transaction);
        }
    }
}
