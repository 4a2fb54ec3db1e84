/*
 * Deletes a contract together with the collateral that belongs only to it, within the caller's
 * transaction. It first collects collateral linked once to this contract. When warehouse
 * integration is on, it blocks removal if vehicle collateral has observers. It then strips
 * operations and payments through MoveToArchive's raw-delete path and detaches a linked request.
 * Finally it deletes the collateral and the contract along with its child contracts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static RennoLio.Dogovor;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Collaterals.CollateralContractLinks;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Observers;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Common.Contracts.Processor
{
	public class RemoveContract : ValidationProcessor
	{
		public static BaseDogovor Execute(long userId, string userName, long contractId, [NotNull] IDbTransaction transaction)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}
			DogovorInfo dogovorInfo = (DogovorInfo)new ContractItemsFactory().GetById(contractId, transaction);
			CollateralItemsFactory collateralItemsFactory = new CollateralItemsFactory();
			// Collateral counts as own when exactly one of this contract's link rows points to it.
			// Only this contract's links are grouped, so sharing with other contracts is checked
			// again before deleting. Ids that fail to load are dropped by NotNull.
			List<CollateralBase> ownCollaterals = new List<CollateralBase>(
				(new CollateralContractLinkItemsFactory().GetForContract(dogovorInfo.ID, transaction)
					.GroupBy(l => l.CollateralId)
					.Where(g => 1 == g.Count())
					.Select(g => collateralItemsFactory.GetById(g.Key, transaction))).NotNull());
			if (DRADELIN.Base.Observers.Config.CheckUseIntegrationWithWarehouse == "1")
			{
				// Only vehicle collateral is checked for installed beacons; other collateral kinds
				// are skipped here.
				foreach (CollateralAuto item in ownCollaterals.OfType<CollateralAuto>().ToList())
				{
					if (item.ConcreteData != null && item.ConcreteData.Observers.Count > 0)
					{
						throw new Exception("Невозможно удалить договор с установленными маяками.\nУдалите маяки и повторите операцию.");
					}
				}
			}
			// Archiving uses raw deletes and skips recalculation; the contract itself is deleted
			// at the end of this method.
			if (MoveToArchive.Execute(userId, userName, contractId, recalcContract: false, simpleDropObjects: true, transaction) == null)
			{
				throw new Exception("ошибка выборки договора");
			}
			Request linkedRequest = new RequestItemsFactory().GetLinkedRequest(dogovorInfo.ID, transaction);
			if (linkedRequest != null)
			{
				// The request is kept but unlinked by setting DogovorId to 0, and a failed save
				// aborts the removal.
				linkedRequest.DogovorId = 0;
				if (!linkedRequest.Update(transaction))
				{
					throw new Exception("ошибка обновления заявки: " + linkedRequest.DBItem.ID);
				}
			}
			foreach (CollateralBase collateral in ownCollaterals)
			{
				// Up to 100 link rows are read for the collateral. More than one means another
				// contract uses it too, and the whole removal throws, even if earlier collateral
				// was already deleted in this transaction.
				if (new CollateralContractLinkItemsFactory().GetItems("", System.Data.SqlClient.SortOrder.Descending, null, 100, null, collateral.Id, null, transaction).Count() > 1)
				{
					throw new Exception(string.Format("предмет залога {0} одновременно принадлежит нескольким договорам, удаление невозможно", collateral.Id));
				}
				collateralItemsFactory.Delete(collateral, transaction);
			}
			// Unlike MoveToArchive's per-contract deletes, this call also deletes child contracts.
			// The returned object is the instance loaded before deletion.
			dogovorInfo.DeleteContract(transaction, deleteChildContracts: true);
			return dogovorInfo;
		}

		public override List<FieldValidResult> GetFormFields(string functionName)
		{
			return new List<FieldValidResult>();
		}
	}
}
