/*
 * Archives a contract within the caller's transaction. It loads the contract and refuses if a
 * child contract exists. It then strips the contract's operations and payments, either by raw SQL
 * deletes or by cancelling each operation and deleting each payment. If the contract has parents,
 * every parent is stripped the full way, and all contracts in the chain are deleted except the
 * parent with the smallest ItemID. That surviving contract is the one marked archived, saved and
 * optionally rebalanced. RemoveContract calls Execute with the raw-delete path and no
 * recalculation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using static RennoLio.Dogovor;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Common.Contracts.Processor
{
	public class MoveToArchive : ValidationProcessor
	{
		/// <summary>
		/// Returns the contract that ends up archived. That is the given contract only when it has
		/// no parent. Every step uses the passed transaction, so after a throw, committing or
		/// rolling back is left to the caller.
		/// </summary>
		public static BaseDogovor Execute(long userId, string userName, long contractId, bool recalcContract, bool simpleDropObjects, [NotNull] IDbTransaction transaction)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}
			BaseDogovor baseDogovor = new ContractItemsFactory().GetById(contractId, transaction);
			if (baseDogovor == null)
			{
				throw new Exception("ошибка выборки договора");
			}
			List<DogovorInfo> contractsToDelete = new List<DogovorInfo>();
			// The direct cast throws if the factory returns a BaseDogovor that is not a
			// DogovorInfo.
			DogovorInfo dogovorInfo = (DogovorInfo)baseDogovor;
			BaseDogovor childContract = dogovorInfo.GetChildContract(transaction);
			if (childContract != null)
			{
				throw new Exception("указанный договор содержит дочерний договор: " + childContract.StringNumber);
			}
			// simpleDropObjects affects only the starting contract; parents below are always
			// stripped through DropObjectsFromContract.
			if (simpleDropObjects)
			{
				SimpleDropObjects(dogovorInfo.ID, transaction);
			}
			else
			{
				DropObjectsFromContract(dogovorInfo, transaction);
			}
			if (dogovorInfo.ParentContractId > 0)
			{
				// Parents are sorted by ItemID descending, so Last() is the one with the smallest
				// ItemID. For example, parents with ItemIDs 30, 20 and 10 leave 10 to be archived,
				// while 30, 20 and the starting contract are deleted.
				List<DogovorInfo> parentContracts = (from x in dogovorInfo.ParentContractsIds.Select(id => new ContractItemsFactory().GetById(id, transaction))
				select x as DogovorInfo into x
				orderby x.ItemID descending
				select x).ToList();
				contractsToDelete.Add(dogovorInfo);
				dogovorInfo = parentContracts.Last();
				// The surviving parent is stripped as well but is skipped when collecting
				// contracts to delete.
				foreach (DogovorInfo parentContract in parentContracts)
				{
					DropObjectsFromContract(parentContract, transaction);
					if (parentContract.ID != dogovorInfo.ID)
					{
						contractsToDelete.Add(parentContract);
					}
				}
				// Each contract is reloaded by ID before deleting, and a reload that is not a
				// DogovorInfo is skipped by the null-conditional call. Child contracts are not
				// cascaded.
				foreach (DogovorInfo contractToDelete in contractsToDelete)
				{
					(new ContractItemsFactory().GetById(contractToDelete.ID, transaction) as DogovorInfo)?.DeleteContract(transaction, deleteChildContracts: false);
				}
			}
			// Only the surviving contract gets the archived state, and a false Update aborts with
			// an exception.
			dogovorInfo.State = DogovorState.ArchivedDogovor;
			if (!dogovorInfo.Update(transaction))
			{
				throw new Exception("ошибка сохранения договора");
			}
			if (recalcContract)
			{
				dogovorInfo.RecalcCurrentBalance(transaction);
			}
			return dogovorInfo;
		}

		/// <summary>
		/// Deletes rows straight from the task table by dogId and from the operations table by
		/// objectid_2, so no per-operation cancel logic runs. The commands are bound to the
		/// connection and transaction handed to the delegate, and the casts require these to be
		/// SqlConnection and SqlTransaction.
		/// </summary>
		private static void SimpleDropObjects(long contractId, IDbTransaction transaction)
		{
			TransactionHelper.InTransaction(delegate(IDbTransaction t)
			{
				using (SqlCommand sqlCommand = new SqlCommand("delete from " + TaskFactory.DefaultTableName + " where dogId = @dogId", (SqlConnection)t.Connection, (SqlTransaction)t))
				{
					sqlCommand.Parameters.AddWithValue("@dogId", contractId);
					sqlCommand.ExecuteNonQuery();
				}
				using (SqlCommand sqlCommand = new SqlCommand("delete from " + DRADELIN.Base.Operations.Config.OperaitionsTableName + " where objectid_2 = @dogId", (SqlConnection)t.Connection, (SqlTransaction)t))
				{
					sqlCommand.Parameters.AddWithValue("@dogId", contractId);
					sqlCommand.ExecuteNonQuery();
				}
			}, transaction);
		}

		/// <summary>
		/// Cancels the contract's own operations, excluding parents, in two passes, each newest Id
		/// first. The first pass covers payment operations only; the second re-fetches the list and
		/// cancels every operation. Both passes force cancellation. Afterwards every payment the
		/// contract still lists is deleted.
		/// </summary>
		private static void DropObjectsFromContract(DogovorInfo contract, IDbTransaction transaction)
		{
			foreach (Operation paymentOperation in from x in contract.GetContractOperations(withotParentContracts: true, transaction)
			where x.IsPaymentOperation
			orderby x.Id descending
			select x)
			{
				paymentOperation.CancelOperation(transaction, aviableAnywayCancel: true, ignoreOperationGroupId: false);
			}
			foreach (Operation operation in from x in contract.GetContractOperations(withotParentContracts: true, transaction)
			orderby x.Id descending
			select x)
			{
				operation.CancelOperation(transaction, aviableAnywayCancel: true, ignoreOperationGroupId: false);
			}
			List<PayTask> allContractPayments = contract.GetAllContractPayments(withotParentContracts: true, transaction, true);
			foreach (PayTask payment in allContractPayments)
			{
				payment.DeletePayment(transaction);
			}
		}

		/// <summary>
		/// No form fields are declared for this processor.
		/// </summary>
		public override List<FieldValidResult> GetFormFields(string functionName)
		{
			return new List<FieldValidResult>();
		}
	}
}
