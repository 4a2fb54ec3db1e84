/*
 * Books an acquiring payment from a queue message. The message's JSON metadata is deserialized,
 * then the client and payment source are looked up inside one database transaction and the payment
 * is booked in one of three ways. If checkout named calculation codes, or the strategy creates
 * calculations, the payment is spread over those calculations. Failing that, a positive contract
 * id gets a contract prepayment; otherwise the sum goes to the client's account. The company's
 * commission percent for the provider is passed to the first two routes, and any failed lookup
 * throws, which fails the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Logging;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Money.Processor;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Strategy;
using DRADELIN.Services.PaymentServices.Acquirinq;
using Newtonsoft.Json;

namespace DRADELIN.Base.Acquiring
{
    /// <summary>
    /// Books a payment that an acquiring provider reported through the queue: the message carries
    /// the provider type and the metadata (client, contract, sum, calculations, transaction) that
    /// was sent to the provider at checkout.
    /// </summary>
    public class AcquiringFactory
    {
        /// <summary>
        /// true: booked (the message is acked); an exception rejects the message.
        /// </summary>
        public Task<bool?> ProcessMessageAsync(AcquiringMetadata message, CancellationToken ct)
        {
            return Task.Run<bool?>(() =>
            {
                Logger.Instance.Info($"{nameof(AcquiringFactory)} {nameof(ProcessMessageAsync)} messageId = {message?.MessageId}, type = {message?.AcquiringType}, metadata = {message?.Metadata}");

                var metadata = JsonConvert.DeserializeObject<CommonMetadata>(message?.Metadata ?? "");
                // Metadata that deserializes to null stops processing before any transaction is
                // opened.
                if (metadata == null)
                    throw new Exception("не заданы данные платежа");

                // All lookups and the booking share one transaction t, so they see and write the
                // same uncommitted state.
                TransactionHelper.InTransaction(t => BookPayment((AcquiringType)message.AcquiringType, metadata, t));

                return true;
            }, ct);
        }

        private static void BookPayment(AcquiringType acquiringType, CommonMetadata metadata, System.Data.IDbTransaction transaction)
        {
            var client = new ClientItemsFactory().GetById(metadata.ClientId, transaction);
            if (client == null)
                throw new Exception("не найден клиент с кодом: " + metadata.ClientId);

            var source = SourcesManager.GetSourceByCode(metadata.SourceId);
            if (source == null)
                throw new Exception("не найден источник оплаты с кодом: " + metadata.SourceId);

            var company = CompaniesFactory.GetCompanyByIdFromBuffer(metadata.CompanyId);
            // This is computed before the branching, so a missing company only yields 0 percent
            // here; the company is required only on the account route below.
            var commissionPercent = GetCommissionPercent(acquiringType, company);
            // The provider's enum name is recorded as the external source of the payment.
            var externalSource = acquiringType.ToString();

            // Calculations named at checkout are paid; without them the strategy may create the
            // calculations for the payment graph first.
            var calculationIds = (metadata.CalculationCodes ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => Convert.ToInt64(x.Trim())).ToList();
            // Example: "12, 15;;7" gives ids 12, 15 and 7, while a non-numeric code makes
            // Convert.ToInt64 throw and fails the message. The strategy is asked only when no
            // codes were given, an operation code is set and the delegate is registered.
            if (calculationIds.Count == 0 && !string.IsNullOrEmpty(metadata.CreateCalculationsOperationCode) && StrategyHelper.Instance.CreateCalculationAfterPayment != null)
            {
                calculationIds = StrategyHelper.Instance.CreateCalculationAfterPayment(metadata, transaction).Select(x => x.Id).ToList();
            }

            if (calculationIds.Count > 0)
            {
                // Pays the listed calculations; a missing transaction id is passed as an empty
                // string.
                ExternalAddPaymentOperations.Execute(-1, "system", metadata.FilialId, metadata.CompanyId, client, source,
                    calculationIds, metadata.PaymentSum, "", externalSource, metadata.TransactionId ?? "", commissionPercent, transaction);
            }
            else if (metadata.ContractId > 0)
            {
                ExternalAddContractPrepayment.Execute(-1, "system", metadata.FilialId, metadata.CompanyId, client, source, metadata.ContractId,
                    metadata.PaymentSum, "", externalSource, metadata.TransactionId ?? "", commissionPercent, transaction);
            }
            else
            {
                // Branch and company are needed only on this route, so their absence fails here
                // and not on the other two routes.
                var filial = Filials.Config.FilialsBuffer.Values.FirstOrDefault(x => x.ID == metadata.FilialId);
                if (filial == null)
                    throw new Exception("не удалось определить филиал с кодом: " + metadata.FilialId);
                if (company == null)
                    throw new Exception("не удалось определить компанию с кодом: " + metadata.CompanyId);

                // This route takes the sum as a double and gets no commission.
                AddClientAccountPayment.Execute(-1, "system", client.ID, metadata.TransactionId ?? "", filial, company, source,
                    Convert.ToDouble(metadata.PaymentSum), null, "", true, transaction);
            }
        }

        /// <summary>
        /// The company's commission percent for the provider, as the personal account computes it.
        /// </summary>
        private static decimal GetCommissionPercent(AcquiringType acquiringType, Company company)
        {
            // A missing company and any provider not listed below both give 0 percent.
            if (company == null)
                return 0;

            switch (acquiringType)
            {
                case AcquiringType.Ukassa:
                    return company.Ukassa_Commission;
                case AcquiringType.Cloudpayments:
                    return company.CloudPayments_Commission;
                case AcquiringType.Tinkof:
                    return company.Tinkof_Commission;
                case AcquiringType.Mandarin:
                    return company.Mandarin_Commission;
                case AcquiringType.Moneta:
                    return company.Moneta_Commission;
                case AcquiringType.AlphaKvell:
                    return company.AlphaKvellAcquiring_Commission;
                default:
                    return 0;
            }
        }
    }
}
