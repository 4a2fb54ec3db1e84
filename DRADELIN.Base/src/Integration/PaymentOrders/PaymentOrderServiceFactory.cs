/*
 * Picks the payment-order service for a company from the cached company list, or returns null when
 * none applies.
 */
using System;
using System.Linq;

using DRADELIN.Base.Companies;
using DRADELIN.Base.Integration.PaymentOrders.ModuleBank;
using DRADELIN.Base.Integration.PaymentOrders.TBank;
using static DRADELIN.Base.Companies.Config;

namespace DRADELIN.Base.Integration.PaymentOrders
{
    public class PaymentOrderServiceFactory
    {
        public static IPaymentOrderService GetService(Int64 companyId)
        {
            IPaymentOrderService service = null;

            // Looks the company up in CompaniesBuffer. An unknown id returns null instead of
            // throwing.
            var company = CompaniesBuffer.Values.ToList().Where(c => c.ItemID == companyId).FirstOrDefault();

            if (company == null)
            {
                return service;
            }

            // TBank wins when both banks are enabled. With neither enabled, the result stays null.
            if (company.Orders_TBank_Enable)
            {
                service = new TBankService(company);
            }
            else if (company.Orders_ModuleBank_Enable)
            {
                service = new ModuleBankService(company);
            }

            return service;
        }
    }
}
