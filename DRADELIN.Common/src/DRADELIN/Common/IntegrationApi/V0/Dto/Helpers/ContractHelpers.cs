/*
 * Turns a loaded contract into the ContractDto returned by the integration API. It copies
 * identity, filial, codes, the contract's sums and state, and attaches the current payment graph.
 * Dates at or below DateTime2.MinSystemDate become null, so an unset date reaches the client as
 * null rather than a sentinel. When the contract has a current graph, today's payments for it are
 * fetched, each has its current sum recalculated, and then each is converted through
 * GraphHelper.ToDto.
 */
using System;
using System.Linq;
using OBBELOR.Libs;
using RennoLio;
using Newtonsoft.Json;
using static RennoLio.Dogovor;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto;

#pragma warning disable CS1591, CS1573, CS0612, CS0618

namespace DRADELIN.Common.IntegrationApi.V0.Dto.Helpers
{
	public static class ContractHelpers
	{
		#region Методы
		public static ContractDto ToDto(this DogovorInfo instance)
		{
			if (instance == null)
			{
				return null;
			}

			// A manager lookup that finds no user yields null here, replacing the DTO's
			// empty-string default. The date checks are strict: a date equal to MinSystemDate also
			// maps to null.
			var ctr = new ContractDto
			{
				ContractId = instance.ItemID,
				ClientId = instance.ClientId,
				CreationDate = instance.CreationDate > DateTime2.MinSystemDate ? instance.CreationDate : (DateTime?)null,
				CreateContractManagerName = instance.GetContractUser("OpenManagerId", true)?.FIO,
				FilialTitle = instance.Filial.Title,
				FilialId = instance.Filial.ID,
				CompanyId = instance.CompanyId,
				StringNumber = instance.StringNumber,
				InternalCode = instance.InternalCode,
				ExternalCode = instance.ExternalCode,
				PackTitle = instance.PackTitle,
				ClosedDate = instance.ClosedDate > DateTime2.MinSystemDate ? instance.ClosedDate : (DateTime?)null,
				PaymentDate = instance.PaymentDateSt > DateTime2.MinSystemDate ? instance.PaymentDateSt : (DateTime?)null,
				DaysToPayment = instance.DaysToPaymentSt,
				TarifTitle = instance.TarifTitle,
				OriginalContractSum = instance.OriginalContractSumSt,
				OriginalPercentSum = instance.OriginalPercentSumSt,
				BalanceBaseSum = instance.BalanceBaseSumSt,
				TotalBalanceSum = instance.TotalBalanceSumSt,
				OperationBalanceSum = instance.OperationBalanceSumSt,
				CurrentCalculationsDebitSum = instance.CurrentCalculationsDebitSumSt,
				DebitTotalSum = instance.DebitTotalSumSt,
				DebitBaseSum = instance.DebitBaseSumSt,
				DebitPercentSum = instance.DebitPercentSumSt,
				DebitAdditionalServicesSum = instance.DebitAdditionalServicesSumSt,
				DebitPenySum = instance.DebitPenySumSt,
				PaydBaseSum = instance.PaydBaseSumSt,
				PaydPercentSum = instance.PaydPercentSumSt,
				PaydPenySum = instance.PaydPenySumSt,
				PaydFineSum = instance.PaydFineSumSt,
				PaydAddServicesSum = instance.PaydAddServicesSumSt,
				PaydTotalSum = instance.PaydTotalSumSt,
				CollateralField2 = instance.CollateralField2,
				CollateralField1 = instance.CollateralField1,
				CollateralField3 = instance.CollateralField3,
				StateString = instance.StateString,
				State = (int)instance.State,

				CurrentToPaymentAdditionalServicesSumSt = instance.CurrentToPaymentAdditionalServicesSumSt,
				CurrentToPaymentBaseSumSt = instance.CurrentToPaymentBaseSumSt,
				CurrentToPaymentPenySumSt = instance.CurrentToPaymentPenySumSt,
				CurrentToPaymentPercentSumSt = instance.CurrentToPaymentPercentSumSt,
				CurrentToPaymentTotalSumSt = instance.CurrentToPaymentTotalSumSt,

				PaymentGraph = instance.CurrentPaymentGraph
			};
			// Payments are requested only when a current graph exists, using today's date without
			// time. Otherwise CurrentPayments stays null rather than becoming an empty list.
			var currentPayments = instance.CurrentPaymentGraph != null
				? instance.GetPaymentsForGraph(instance.CurrentPaymentGraph, DateTime.Now.Date, false, null)
				: null;

			if (currentPayments != null)
			{
				foreach (var kassaPaymentInfo in currentPayments)
				{
					// SetCurrentSum changes each payment in place, using its calculation sum plus
					// its recalculation sum. Both config flags count as on only when they equal
					// "1", and a missing company gives an NDS of 0.
					kassaPaymentInfo.SetCurrentSum(kassaPaymentInfo.TotalCalculationSum + kassaPaymentInfo.RecalculationSumm,
						instance.CurrentPaymentGraph,
						RennoLio.Config.PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1",
						instance.Company?.NDS ?? 0,
						RennoLio.Config.PaymentGraph.PaymentGraph_CalcNDSUpper == "1");
				}
				// Conversion runs after the loop, so every DTO carries the recalculated CurrentSum
				// rather than the value read from the graph.
				ctr.CurrentPayments = currentPayments.Select(x => x.ToDto()).ToList();
			}
			return ctr;
		}
		#endregion
	}
}
