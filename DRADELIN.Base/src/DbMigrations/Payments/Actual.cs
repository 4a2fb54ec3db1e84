/*
 * Payment migrations, each run through TransactionHelper.InTransaction with an optional outer
 * transaction. InitNewImprestValues recalculates balances of clients found on imprest payments.
 * UpdatePaymentsDescription pages through payments and then calculations, parsing each XML
 * Description with GetDescriptionInfo into MoneyDescription and CategoryTitle. The remaining
 * methods copy company ids onto client deposit payments, assign a ProfitType per category alias,
 * and fill loyalty and reporting-filial columns of a2_tasks by SQL.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using OBBELOR.Libs;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using System.Xml;
using System.Data;
using System.Linq;
using DRADELIN.Base.Money;

namespace DRADELIN.Base.DBMigrations.Payments
{
    public class Actual
    {
        #region payments fixing methods

        public static void InitNewImprestValues(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
                {
                    PaymentItemsFactory pif = new PaymentItemsFactory();
                    List<PayTask> clientImprestPayments = pif.GetImprestPayments();
                    foreach (PayTask pt in clientImprestPayments)
                    {
                        // Payments without a positive client id are skipped. A client who appears
                        // on several imprest payments is recalculated once per payment.
                        if (pt.PaymentClientId > 0)
                        {
                            Base.Clients.ClientInfo client = new Base.Clients.ClientItemsFactory().GetById(pt.PaymentClientId, t);
                            client.RecalcMoneyBalance(t);
                        }
                    }
                }, transaction);
        }

        /// <summary>
        /// Returns true when the description is the exact empty string, with both outputs left
        /// empty. It also returns true when the text loads as XML with a root element. Returns
        /// false when LoadXml throws, and then both outputs stay empty. For example,
        /// &lt;p&gt;&lt;comment&gt;Rent&lt;/comment&gt;&lt;cattitle&gt;Fees&lt;/cattitle&gt;&lt;/p&gt;
        /// gives paymentDescription "Rent" and categoryTitle "Fees".
        /// </summary>
        protected static bool GetDescriptionInfo(string desctiption, out string paymentDescription, out string categoryTitle)
        {
            bool fixProcess = false;
            paymentDescription = "";
            categoryTitle = "";
            if (desctiption != "")
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Real line breaks become <br /> so they survive inside the XML. Ampersands are
                // first reduced to bare & and then all escaped again, so "a &amp; b" and "a & b"
                // both load as "a & b" instead of making LoadXml throw.
                desctiption = desctiption.Replace("\r", "").Replace("\n", "<br />").Replace("&amp;", "&").Replace("&", "&amp;");
                // Only a parse failure reaches the catch. The exception is discarded there and
                // fixProcess stays false.
                try
                {
                    xmlDoc.LoadXml(desctiption);
                    if (xmlDoc.DocumentElement != null)
                    {
                        // Only direct children of the root are read, so a comment nested deeper is
                        // ignored. A later child with the same name overwrites an earlier one.
                        // InnerText drops the <br /> elements, so "a\nb" comes back as "ab".
                        foreach (XmlNode child in xmlDoc.DocumentElement.ChildNodes)
                        {
                            if (child.Name == "comment")
                            {
                                paymentDescription = child.InnerText;
                            }
                            if (child.Name == "cattitle")
                            {
                                categoryTitle = child.InnerText;
                            }
                        }
                        // True is returned even when neither child is present. In that case the
                        // caller clears both fields to empty strings.
                        fixProcess = true;
                    }
                }
                catch (Exception xmlexc)
                {
                    xmlexc.ToString();
                }
            }
            else
            {
                fixProcess = true;
            }

            return fixProcess;
        }

        public static void UpdatePaymentsDescription(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
                {
                    // Ids whose description fails to parse are appended here one per line, and
                    // those records are not updated.
                    string failedIds = "";
                    //платежи
                    List<PayTask> taskList = null;
                    int pageNum = 1;
                    // Pages are requested from 1 upward until GetPaysAll returns an empty list.
                    // The list is fetched inside t.
                    do
                    {
                        taskList =
                            new PaymentItemsFactory().GetPaysAll(
                                MoneyDirection.Undefined, (long[]) null, DateTime2.MinSystemDate, DateTime2.MinSystemDate,
                                OBBELOR.Libs.Services.Tasks.TaskStates.Undefined, null, -1,
                                -1, null, null, pageNum, "", null, -1, -1, null, -1, t);
                        foreach (PayTask pt in taskList)
                        {
                            string paymentCategoryTitle;
                            string paymentDescription;
                            //обновляем старые комментарии, очищая их от категории
                            if (GetDescriptionInfo(pt.Description, out paymentDescription, out paymentCategoryTitle))
                            {
                                // Both fields are overwritten on success. An empty or childless
                                // description therefore clears them.
                                pt.MoneyDescription = paymentDescription;
                                pt.CategoryTitle = paymentCategoryTitle;
                                if (!pt.Update(t))
                                {
                                    // The first failed save throws and ends the migration. A
                                    // description that doesn't parse only adds its id to
                                    // failedIds.
                                    throw new Exception("ошибка сохранения платежа");
                                }
                            }
                            else
                            {
                                failedIds += pt.Id + Environment.NewLine;
                            }
                        }
                        pageNum++;
                    } while (taskList != null && taskList.Count > 0);

                    //начисления
                    List<CalculationInfo> calculations = null;
                    // The counter restarts at 1 so the calculations are paged from their first
                    // page with the same parse-and-update rules as the payments.
                    pageNum = 1;
                    do
                    {
                        calculations =
                            new CalculationItemsFactory().GetCalculations(
                                MoneyDirection.Undefined, (long[]) null, DateTime2.MinSystemDate, DateTime2.MinSystemDate,
                                -1,
                                null, -1, pageNum, "", null, -1, -1, t);
                        foreach (CalculationInfo ci in calculations)
                        {
                            string paymentCategoryTitle;
                            string paymentDescription;
                            //обновляем старые комментарии, очищая их от категории
                            if (GetDescriptionInfo(ci.Description, out paymentDescription, out paymentCategoryTitle))
                            {
                                ci.MoneyDescription = paymentDescription;
                                ci.CategoryTitle = paymentCategoryTitle;
                                // A failed calculation save throws the same message used for
                                // payments.
                                if (!ci.Update(t))
                                {
                                    throw new Exception("ошибка сохранения платежа");
                                }
                            }
                            else
                            {
                                failedIds += ci.Id + Environment.NewLine;
                            }
                        }
                        pageNum++;
                    } while (calculations != null && calculations.Count > 0);

                }, transaction);
        }

        public static void FixClientAccountPaymentsCompanyId(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                List<PayTask> paymentTasnks = null;
                int pageNum = 1;
                do
                {
                    // Only inner-source payments in the clients-deposit category are fetched, one
                    // page at a time, until an empty page is returned.
                    paymentTasnks = new PaymentItemsFactory().GetPaysAll(MoneyDirection.Undefined, -1, DateTime2.MinSystemDate, DateTime2.MinSystemDate, OBBELOR.Libs.Services.Tasks.TaskStates.Undefined, Sources.SourcesManager.InnerSource, -1, -1, PaymentCategories.Config.PaysCategoryClientsDeposit, -1, pageNum, "", null, -1, -1, t);
                    foreach (PayTask pt in paymentTasnks)
                    {
                        // Payments without a positive operation id keep their CompanyId. Others
                        // take the CompanyId of the operation found by PaymentOperationId.
                        if (pt.PaymentOperationId > 0)
                        {
                            pt.CompanyId = new Base.Operations.OperationItemsFactory().GetById(pt.PaymentOperationId).CompanyId;
                            if (!pt.UpdateTask((SqlTransaction)t))
                            {
                                throw new Exception("ошибка обновления платежа");
                            }
                        }
                    }
                    pageNum++;
                } while (paymentTasnks != null && paymentTasnks.Count > 0);
            }, transaction);
        }

        public static void UpdateProfitType(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>{
                var categories = CategoriesFactory.GetCategoriesFromBuffer();
                foreach (var category in categories)
                {
                    // Each known alias maps to a fixed ProfitType. For example,
                    // paysCategoryPercentPay gives Profit, paysCategoryBuyCar gives Expense, and
                    // paysCategoryClientsDeposit gives None.
                    switch (category.DBItem.Alias)
                    {
                        case "paysCategoryBaseSummPay":
                            category.ProfitType = ProfitTypes.None;
                            break;
                        case "paysCategoryClientsDebtCancellation":
                            category.ProfitType = ProfitTypes.Expense;
                            break;
                        case "paysCategoryPercentPay":
                            category.ProfitType = ProfitTypes.Profit;
                            break;
                        case "paysCategoryDogovorDeposit":
                            category.ProfitType = ProfitTypes.None;
                            break;
                        case "paysCategoryContractPrepayment":
                            category.ProfitType = ProfitTypes.None;
                            break;
                        case "paysCategoryDogovorPeny":
                            category.ProfitType = ProfitTypes.Profit;
                            break;
                        case "paysCategoryDogovorBill":
                            category.ProfitType = ProfitTypes.Profit;
                            break;
                        case "paysCategoryClientDiscount":
                            category.ProfitType = ProfitTypes.Profit;
                            break;
                        case "paysCategorySaled":
                            category.ProfitType = ProfitTypes.Profit;
                            break;
                        case "paysCategoryKomissiaBill":
                            category.ProfitType = ProfitTypes.Profit;
                            break;
                        case "paysCategoryClientBalanceFlow":
                            category.ProfitType = ProfitTypes.None;
                            break;
                        case "paysCategoryBuyCar":
                            category.ProfitType = ProfitTypes.Expense;
                            break;
                        case "paysCategoryCarPay":
                            category.ProfitType = ProfitTypes.Expense;
                            break;
                        case "paysCategoryAddServices":
                            category.ProfitType = ProfitTypes.Profit;
                            break;
                        case "paysCategoryDefaultServices":
                            category.ProfitType = ProfitTypes.Profit;
                            break;
                        case "paysCategoryClientsDeposit":
                            category.ProfitType = ProfitTypes.None;
                            break;
                        case "paysCategoryAcquiringCommission":
                            category.ProfitType = ProfitTypes.Expense;
                            break;
                        case "paysCategoryPartnerCommission":
                            category.ProfitType = ProfitTypes.Expense;
                            break;
                        case "paysCategoryBaseMoneyMove":
                            category.ProfitType = ProfitTypes.None;
                            break;
                        case "investorOborotMoney":
                            category.ProfitType = ProfitTypes.None;
                            break;
                        case "investorPayPercent":
                            category.ProfitType = ProfitTypes.Expense;
                            break;
                    
                        default:
                            // Unlisted aliases fall through to here. A title equal to 'прочее' in
                            // any letter case, such as 'Прочее', gets ProfitAndExpense, and every
                            // other title gets Expense.
                            if (category.Title.ToLower() == "прочее")
                            {
                                category.ProfitType = ProfitTypes.ProfitAndExpense;
                            }
                            else
                            {
                                category.ProfitType = ProfitTypes.Expense;
                            }
                            break;
                    }
                    // Category values are pushed to linked objects only after the category itself
                    // saves. A failed save throws with the category's ItemID.
                    if (category.Update(t))
                    {
                        CategoriesFactory.UpdateCategoryValuesToObjects(category, t);
                    }
                    else
                    {
                        throw new Exception("update ctaegory: " + category.ItemID);
                    }
                }


            }, transaction);
        }

        public static void UpdatePaymentsLoayltyState(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t => {

                // This is a self-join on a2_tasks. Each row with objectType 0 takes
                // ClientLoyaltyStatus and ClientLegalStatus from the row whose id equals its
                // calculationId. Rows with no such row are skipped by the 'c.id is not null'
                // filter.
                SqlCommand cmd = new SqlCommand(
                    "update a2_tasks set a2_tasks.ClientLoyaltyStatus = c.ClientLoyaltyStatus, a2_tasks.ClientLegalStatus = c.ClientLegalStatus " +
                    "from a2_tasks left join a2_tasks c on (a2_tasks.calculationId = c.id) where a2_tasks.objectType = 0 and c.id is not null", (SqlConnection)t.Connection) { Transaction = (SqlTransaction)t };
                cmd.ExecuteNonQuery();


            }, transaction);
        }

        public static void InitReportsFilialId(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Order matters here. Every row first gets its own filialId, and the second
                // statement then overrides matching rows. Rows without a contract match keep
                // filialId.
                new SqlCommand("update a2_tasks set reportsFilialId = filialId", (SqlConnection)t.Connection)
                {
                    Transaction = (SqlTransaction)t
                }.ExecuteNonQuery();

                // The override takes property_1_52 of the items_16 row linked either by dogId with
                // baseObjectType 2 or by SecondaryObjectType 2 with SecondaryObjectId. It applies
                // only to rows with objectType 0 whose objectid_1 equals DogovorBaseSummPay. The
                // format arguments 2, 2, 0 fill those three comparisons in order.
                var sql = string.Format("update a2_tasks SET reportsFilialId = d.property_1_52 from a2_tasks t left join items_16 d on ((t.dogId = d.Id and t.baseObjectType = {0}) or (t.SecondaryObjectType = {1} and t.SecondaryObjectId = d.id)) where d.Id is not null and t.objectType = {2} and t.objectid_1 = {3}", 2, 2, 0, PaysStandartCategories.DogovorBaseSummPay);
                new SqlCommand(sql, (SqlConnection)t.Connection)
                {
                    Transaction = (SqlTransaction)t
                }.ExecuteNonQuery();

            }, transaction);
        }

        #endregion
    }
}
