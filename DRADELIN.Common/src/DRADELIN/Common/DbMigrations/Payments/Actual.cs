/*
 * Pages through every payment and aligns the contract data stored on it with the contract it
 * points to. All contracts are loaded once. Pages are then requested from 1 upward until one comes
 * back null or empty. A payment is considered only if its first slave object is a contract found
 * in that set. It is saved only when its descriptors or company differ from the contract. Any save
 * failure throws inside the transaction.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Bots;
using DRADELIN.Base.Bots.Telegram;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Utils;
using System.Collections.Generic;
using DRADELIN.Base.Clients;
using System.Data.SqlClient;
using DRADELIN.Base.Money;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Common.Transactions;
using System.Data;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Dogovors;
using static RennoLio.Dogovor;
using DRADELIN.Base.PaymentCategories;

namespace DRADELIN.Common.DbMigrations.Payments
{
    public class Actual
    {
        public static void FixContractParamsForPayments(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var contracts = new ContractItemsFactory().GetByFilter(new Query(BaseInfo.ConfigSettings.DefaultLanguage, 16L), t).Cast<DogovorInfo>();

                List<PayTask> pays = null;
                int page = 1;
                
                // The loop ends on the first empty or null page. For example, three pages of data
                // take four calls, and the last call returns nothing.
                do
                {
                    pays = new PaymentItemsFactory().GetPaysAll(default(MoneyDirection),-1,DateTime2.MinSystemDate,DateTime2.MinSystemDate,default(OBBELOR.Libs.Services.Tasks.TaskStates),null,-1,-1,-1,-1,page, "", null, -1, -1, t);

                    foreach (var payment in pays)
                    {
                        if(payment.FirstSlaveObjectId > 0 && payment.FirstSlaveObjectType == BaseObjectTypes.Contract)
                        {
                            // Contracts are matched by ItemID against the payment's slave object
                            // id. A payment whose contract is not in the loaded set is left
                            // unchanged.
                            var contract = contracts.FirstOrDefault(x => x.ItemID == payment.FirstSlaveObjectId);

                            if(contract != null)
                            {
                                // CompanyId takes part in the mismatch test. A payment that
                                // differs only in company still gets its descriptors rewritten and
                                // saved, even when its category keeps the company unchanged.
                                if (payment.FirstSlaveObjectDescriptor1 != contract.FamilyCode || payment.FirstSlaveObjectDescriptor2 != contract.ContractTypeName || payment.CompanyId != contract.CompanyId)
                                {
                                    payment.FirstSlaveObjectDescriptor1 = contract.FamilyCode;
                                    payment.FirstSlaveObjectDescriptor2 = contract.ContractTypeName;

                                    // The company is copied only for the four contract-charge
                                    // categories and never for Saled. A contract CompanyId <= 0
                                    // leaves the payment's company as it is.
                                    if (payment.CategoryId != PaysStandartCategories.Saled)
                                    {
                                        if (payment.CategoryId == PaysStandartCategories.DogovorBaseSummPay ||
                                          payment.CategoryId == PaysStandartCategories.DogovorPercentPay ||
                                          payment.CategoryId == PaysStandartCategories.DogovorPeny ||
                                          payment.CategoryId == PaysStandartCategories.DogovorBill)
                                        {
                                            if (contract.CompanyId > 0)
                                            {
                                                payment.CompanyId = contract.CompanyId;
                                            }
                                        }
                                    }

                                    if (!payment.Update(t))
                                    {
                                        // LastError is appended so the exception carries the
                                        // store's own reason.
                                        throw new Exception("ошибка сохранения платежа: " + payment.LastError);
                                    }
                                }
                            }
                        }
                    }

                    page++;

                } while (pays != null && pays.Count > 0);
            }, transaction);
        }
    }
}
