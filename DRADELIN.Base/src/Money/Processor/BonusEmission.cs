/*
 * Books a bonus emission as one internal operation carrying two equal, opposite payments in the
 * client-bonus category: one without a client and one to the client. The direction argument sets
 * the side of the client payment, and the emission payment takes the other side. For example,
 * direction In with sum 100 gives an emission payment of Out 100 and a client payment of In 100.
 * An optional expiry date is then written onto the client payment, and the client's bonus balance
 * is recalculated. The caller must supply an open transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using BaseObjectTypes = DRADELIN.Base.Common.BaseObjects.BaseObjectTypes;

namespace DRADELIN.Base.Money.Processor
{
    /// <summary>
    /// Логика эмиссии бонусов
    /// "Эмиссия бонусов обеспечивает механизм увеличения или уменьшения бонусов на ЛС клиентов без привязки
    /// к конкретному продукту (услуге)
    /// При этом, фактически существует 2 вида операций увеличения(Зачисления)/уменьшения (списания) бонусов -
    /// те, что не приводят к списанию бонусов со счета клиента - осуществляются как операции типа Внутренняя эмиссия
    /// Те, что приводят к списанию бонусов со счета клиента, так называемые "платежи бонусами", осуществляются
    /// как операции типа Эмиссия.
    /// Как платежами выступают документы:
    /// 1) Зачислить бонусы - увеличение ЛС клиента
    /// 2) Зачислить бонусы - документ уменьшения ЛС клиента"
    /// </summary>
    public class BonusEmission
    {
        public static Operation Execute(long userId, string userName, MoneyDirection direction,
            double sum, DateTime bonusBeforeDate,
            string operationDescription,
            string emissionPaymentDescription,
            string enrollPaymentDescription,
            long clientId, long filialId, long companyId, IDbTransaction transaction)
        {
            // A transaction is mandatory here because the operation, both payments and the expiry
            // update are all written through the same transaction object.
            if (transaction == null)
            {
                throw new Exception("транзакция не задана");
            }

            // Direction is passed separately, so sum must be strictly positive; zero and negative
            // values are rejected.
            if (sum <= 0)
            {
                throw new Exception("сумма эмиссии бонусов должна быть больше 0");
            }

            var client = new ClientItemsFactory().GetById(clientId, transaction);
            if (client == null)
            {
                throw new Exception("не удалось выбрать клиента по коду: " + clientId);
            }

            Filial filial = null;
            // A positive filialId must exist in FilialsBuffer, otherwise filial stays null and the
            // exception below fires. A zero or negative id takes the first buffered filial. The
            // company lookup below follows the same rule against CompaniesBuffer.
            if (filialId > 0)
            {
                if (Filials.Config.FilialsBuffer.ContainsKey(filialId))
                {
                    filial = Filials.Config.FilialsBuffer[filialId];
                }
            }
            else
            {
                filial = Filials.Config.FilialsBuffer.Values.FirstOrDefault();
            }

            if (filial == null)
            {
                throw new Exception("не удалось получить филиал по умолчанию");
            }

            Company company = null;
            if (companyId > 0)
            {
                if (Companies.Config.CompaniesBuffer.ContainsKey(companyId))
                {
                    company = Companies.Config.CompaniesBuffer[companyId];
                }
            }
            else
            {
                company = Companies.Config.CompaniesBuffer.Values.FirstOrDefault();
            }

            if (company == null)
            {
                throw new Exception("не удалось получить компанию по умолчанию");
            }

            // The operation uses MoneyDirection.Internal and the inner source, with no base object
            // (-1 ids and empty names). Both payments below reference its Id.
            var operation = new OperationItemsFactory().AddOperation(userId, userName,
                DateTime.Now, MoneyDirection.Internal, SourcesManager.InnerSource, OperationTypes.Payment, filial.ID, filial.Title, company.ItemID,
                -1, -1, -1, "", "", "",
                client, sum, operationDescription, "", 0, "", "", -1, true, null, false, "", transaction);

            //создание платежа эмиссии бонусов
            PayTask payTask = new PaymentItemsFactory().AddPayment(direction == MoneyDirection.In ? MoneyDirection.Out : MoneyDirection.In,
                "", null, null, null, DateTime.Now, null, PaymentCategories.Config.PaysCategoryClientBonus,
                "", userId, userName, emissionPaymentDescription, sum, 1, "", SourcesManager.InnerSource, filial.ID, company.ItemID, true, null, false,
                operation.Id, -1, transaction);

            //создаение платежа на зачисление клиенту
            PayTask clientTask = new PaymentItemsFactory().AddPayment(direction, "", null, null, client, DateTime.Now, null, PaymentCategories.Config.PaysCategoryClientBonus,
                    "", userId, userName, enrollPaymentDescription, sum, 1, "", SourcesManager.InnerSource, filial.ID, company.ItemID, true, null, false,
                operation.Id, -1, transaction);

            // The expiry is stored only when bonusBeforeDate is later than
            // DateTime2.MinSystemDate. A failed update of the client payment throws.
            if (bonusBeforeDate > DateTime2.MinSystemDate)
            {
                clientTask.BonusBeforeDate = bonusBeforeDate;
                if (!clientTask.UpdateTask(transaction as SqlTransaction))
                {
                    throw new Exception("ошибка обновления бонусного начисления");
                }
            }

            // The balance is recalculated only after both payments exist and any expiry date has
            // been saved.
            client.RecalcBonusesBalanse(transaction);

            return operation;
        }
    }
}
