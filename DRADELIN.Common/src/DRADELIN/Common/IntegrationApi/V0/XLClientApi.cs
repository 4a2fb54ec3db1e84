/*
 * Serves two client-facing integration API calls: listing a client's contracts, and recording a
 * payment of the client's current obligations on a payment-graph contract. Both calls first
 * resolve the client from the input parameters through the shared helper. The payment call checks
 * its input first. Then, inside one transaction, it loads the contract, checks ownership, prepares
 * the payment and creates the operation, and it returns that operation as a base object. A static
 * list exposes both method names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using static RennoLio.Dogovor;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Common.IntegrationApi.V0.Dto;
using DRADELIN.Common.IntegrationApi.V0.Dto.Helpers;
using DRADELIN.Common.IntegrationApi.V0.Dto.Params;

namespace DRADELIN.Common.IntegrationApi.V0
{
    public partial class XLClientApi
    {

        #region Clients

        public GetClientContractsOutputDto GetClientContracts(BasicClientInputDto parameters)
        {
            var outputDto = new GetClientContractsOutputDto();

            var domClient = global::DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Helpers.GetDomClient(parameters);

            // Strategy results are filtered to DogovorInfo before mapping, so other item kinds are
            // dropped. A null result from the strategy gives an empty contract list rather than
            // null.
            outputDto.Contracts =
                StrategyHelper.Instance.GetActualClientsContractsStrategy(domClient.ID, false, (-4).ToString(),
                    SortModes.DESC, null)?.OfType<DogovorInfo>()?.Select(x => x.ToDto()) ?? Enumerable.Empty<ContractDto>();

            return outputDto;
        }

        public BaseObjectResponse CreateCurrentCalculationsByGraph(SimpleObjectInputDto parameters)
        {

            var client = global::DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Helpers.GetDomClient(parameters);

            if (client == null)
            {
                throw new Exception("не удалось найти клиента по указанным параметрам");
            }

            if (parameters.ObjectId <= 0)
            {
                throw new Exception("код договора не задан");
            }

            // ObjectDescriptorLong carries the payment type as a number and is cast straight to
            // FactPaymentTypes, so None is refused here, before any transaction starts.
            var paymentType = (FactPaymentTypes)parameters.ObjectDescriptorLong;
            if (paymentType == FactPaymentTypes.None)
            {
                throw new Exception("не указан тип платежа клиента");
            }

            // Assigned inside the transaction lambda and read after it, so it holds a value only
            // once the whole transaction body has finished without throwing.
            Operation operation = null;

            TransactionHelper.InTransaction(t =>
            {

                // Loaded by ObjectId inside the transaction. A missing contract and a contract
                // owned by another client are refused with the same message.
                var contract = (DogovorInfo)(new ContractItemsFactory().GetById(parameters.ObjectId, t));

                if (contract == null || contract.ClientId != client.ID)
                {
                    throw new Exception("Авторизованный пользователь не является клиентом по договору");
                }

                // Only the first payment of the requested type in the contract's current payment
                // graph is used.
                var paymentInfo = contract.GetPaymentsForGraph(contract.CurrentPaymentGraph, null, false, t).FirstOrDefault(x => x.PaymentType == paymentType);

                // The payment is recorded in full: its calculated total plus recalculation, the sum
                // the contract's current payments show the client.
                paymentInfo.SetCurrentSum(paymentInfo.TotalCalculationSum + paymentInfo.RecalculationSumm, contract.CurrentPaymentGraph,
                    RennoLio.Config.PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1", contract.Company?.NDS ?? 0, RennoLio.Config.PaymentGraph.PaymentGraph_CalcNDSUpper == "1");


                var paymentMessage =
                    $"Внесено через Личный кабинет в качестве \"Текущие обязательства по договору\".";


                // Runs with the same transaction t, so the operation is created in the same
                // transaction as the contract checks above. The last out value is discarded.
                operation = global::DRADELIN.Common.Contracts.Processor.CretatePaymentGraphCalculations.Execute(-1, "system", contract.FilialId, -1, DateTime.Now,
                    DRADELIN.Base.Money.ActualPaymentSourceTypes.PayRightNow, contract.ID, paymentInfo, paymentMessage, false, t, out _);

            }, null);

            var result = new BaseObjectResponse();

            // Without an operation, the response is returned with no ResultObject.
            if (operation != null)
            {
                result.ResultObject = new BaseObjectDto()
                {
                    BaseObjectId = operation.Id,
                    BaseObjectType = BaseObjectTypes.Operation,
                    BaseObjectName = operation.BaseObjectName,
                };
            }

            return result;
        }

        public static List<string> GetVoidValidationProcessors()
        {
            // Built with nameof, so the entries follow any rename of the two methods.
            return new List<string>()
            {
                nameof(GetClientContracts),
                nameof(CreateCurrentCalculationsByGraph)
            };
        }

        #endregion

    }
}
