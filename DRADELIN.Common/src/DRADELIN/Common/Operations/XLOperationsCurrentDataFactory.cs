/*
 * Rebuilds extra data objects for operations; the current object is always null.
 */
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;

namespace DRADELIN.Common.Operations
{
	public class XLOperationsCurrentDataFactory : IOperationCurrentDataFactory
	{
		public object GetAdditionalObject(Operation operation)
		{
			object result = null;
			switch (operation.OperationType)
			{
				case OperationTypes.LatePayment:
					// AdditionalInfo holds JSON here; other operation types skip the switch and
					// return null.
					result = LatePaymentInfo.RestoreFromJson(operation.AdditionalInfo);
					break;
			}
			return result;
		}

		public object GetCurrentObject(Operation operation)
		{
			return null;
		}
	}
}
