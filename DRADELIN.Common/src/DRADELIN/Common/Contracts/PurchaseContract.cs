/*
 * A LombardContractBase subtype whose constructor only forwards the item to the base class.
 */
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Common.Contracts
{

	public class PurchaseContract : LombardContractBase
	{	
        public PurchaseContract(Item item) : base(item)
		{}
	}
}
