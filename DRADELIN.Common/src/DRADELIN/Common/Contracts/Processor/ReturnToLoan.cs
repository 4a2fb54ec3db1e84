/*
 * Returns a contract from realisation or default by cancelling the operation that moved it there.
 * In MoveToSalonType "0", a realisation copy points to its original through linkedDogIdForClosed,
 * so the original is loaded. Otherwise the given contract is used directly. Any other mode yields
 * no target and throws.
 */
using System;
using System.Data;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using static RennoLio.Dogovor;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Money;
using DRADELIN.Base.Observers;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Validator.Validation;
using BaseOperation = DRADELIN.Base.Operations.Operation;
using OperationTypes = DRADELIN.Base.Operations.OperationTypes;

namespace DRADELIN.Common.Contracts.Processor
{
	public class ReturnToLoan
	{
		public static void Execute(long contractId, [NotNull] IDbTransaction transaction)
		{
			BaseDogovor baseDogovor = new ContractItemsFactory().GetById(contractId, transaction);
			if (baseDogovor == null)
			{
				throw new Exception("ошибка выборки контракта");
			}
			DogovorInfo dogovorInfo = (DogovorInfo)baseDogovor;
			BaseDogovor baseDogovor2 = null;
			switch (RennoLio.Config.MoveToSalonType)
			{
			case "0":
				// A positive linked id means the given contract is a realisation copy. Zero means
				// it is the original itself, as in the default path of mode "0".
				if ((dogovorInfo.DBItem.AliasProperties["linkedDogIdForClosed"] as IntegerProperty).TypedValue > 0)
				{
					baseDogovor2 = new ContractItemsFactory().GetById((dogovorInfo.DBItem.AliasProperties["linkedDogIdForClosed"] as IntegerProperty).TypedValue, transaction);
				}
				else
				{
					baseDogovor2 = dogovorInfo;
				}
				break;
			case "1":
				baseDogovor2 = dogovorInfo;
				break;
			default:
				break;
			}
			if (baseDogovor2 == null)
			{
				throw new Exception("договор для возвращения в залог не найден");
			}
			DogovorInfo dogovorInfo2 = (DogovorInfo)baseDogovor2;
			OperationTypes operationType = OperationTypes.None;
			// The target's current state selects which operation type to cancel. Any state other
			// than realisation or default throws.
			switch (dogovorInfo2.State)
			{
			case DogovorState.Realisation:
				operationType = OperationTypes.MoveToRealisation;
				break;
			case DogovorState.Defolt:
				operationType = OperationTypes.Defolt;
				break;
			default:
				throw new Exception("договор имеет некорректный статус для возвращения в займ: " + dogovorInfo2.StateString);
			}
			// The first matching operation is taken, with parent contracts excluded.
			BaseOperation baseOperation = dogovorInfo2.GetContractOperations(withotParentContracts: true, transaction).Where((BaseOperation x) => x.OperationType == operationType).FirstOrDefault();
			if (baseOperation == null)
			{
				throw new Exception("операция для отмены не найдена");
			}
			// Cancellation is not forced here, unlike the archive path, so the operation's own
			// cancel rules decide whether it succeeds.
			baseOperation.CancelOperation(transaction, aviableAnywayCancel: false, ignoreOperationGroupId: false);
		}
	}
}
