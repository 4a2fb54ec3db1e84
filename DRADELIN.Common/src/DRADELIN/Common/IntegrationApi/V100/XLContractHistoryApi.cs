/*
 * Serves two contract-history operations to the JSON-RPC integration API: counting entries per day
 * over a date range, and filling empty days. Both delegate to EmptyDays. Each entry point rejects
 * a call with no current user, writes its own operation code into the parameters, and runs
 * Validate. Validate chooses the validator by that code, and only the validated results, never the
 * raw input, are passed on. GetValidationProcessors lists the same two codes with EmptyDays as
 * their processor.
 */
using static RennoLio.Dogovor;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Common.Contracts.ContractsHistory.Processor;
using System;
using System.Collections.Generic;

#pragma warning disable CS1591, CS1573, CS0612, CS0618

namespace DRADELIN.Common.IntegrationApi.V100
{
	public class XLContractHistoryApi
	{
		public Dictionary<DateTime, int> GetCountsByDays(ValidateObjectInputParams parameters)
		{
			if (parameters.CurrentUser == null)
			{
				throw new UnauthorizedAccessException("пользователь не авторизован");
			}
			// The code must be set before Validate because Validate picks the validator by
			// OperationCode, and an unknown code throws NotImplementedException. Any code the
			// caller supplied is overwritten here.
			parameters.OperationCode = "XLContractHistoryApi.GetCountsByDays";
			var validationResults = Validate(parameters);
			if (!validationResults.TotalOk)
			{
				throw new Exception("Объект не прошёл валидацию");
			}
			// The range comes from the validator's results under the keys dateAccountFrom and
			// dateAccountTo. If a key is missing or its date is empty, this line throws.
			var dateFrom = validationResults.Results["dateAccountFrom"].DateTimeValue.Value;

			var dateTo = validationResults.Results["dateAccountTo"].DateTimeValue.Value;
			return EmptyDays.GetCountsByDays(dateFrom, dateTo, null);
		}

		public VoidRequestParams FillEmptyDays(ValidateObjectInputParams parameters)
		{
			if (parameters.CurrentUser == null)
			{
				throw new UnauthorizedAccessException("пользователь не авторизован");
			}

			parameters.OperationCode = "XLContractHistoryApi.FillEmptyDays";
			var validationResults = Validate(parameters);
			if (!validationResults.TotalOk)
			{
				throw new Exception("Объект не прошёл валидацию");
			}
			// The dates come from the validated list under the key dates. An empty
			// VoidRequestParams is returned only to confirm success.
			EmptyDays.FillEmptyDays(validationResults.Results["dates"].LstDateTimeValue, null);
			return new VoidRequestParams();
		}

		public Validator.Validation.ValidationSummary Validate(ValidateObjectInputParams parameters)
		{
			if (parameters.CurrentUser == null)
			{
				throw new UnauthorizedAccessException("пользователь не авторизован");
			}
			if (parameters.Vals == null)
			{
				throw new ArgumentNullException("Vals", "Входные значения полей не заданы");
			}
			// Both operations share the EmptyDays validator. Adding a new operation needs a case
			// here and a matching entry in GetValidationProcessors.
			switch (parameters.OperationCode)
			{
				case "XLContractHistoryApi.GetCountsByDays":
				case "XLContractHistoryApi.FillEmptyDays":
					return new EmptyDays().Validate(parameters.OperationCode, parameters.Vals);
			}
			throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
		}

		public static List<Tuple<string, string, Type>> GetValidationProcessors()
		{
			var retVal = new List<Tuple<string, string, Type>>
			{
				Tuple.Create("XLContractHistoryApi.GetCountsByDays", "XLContractHistoryApi.GetCountsByDays", typeof(EmptyDays)),
				Tuple.Create("XLContractHistoryApi.FillEmptyDays", "XLContractHistoryApi.FillEmptyDays", typeof(EmptyDays))
			};

			return retVal;
		}
	}
}
