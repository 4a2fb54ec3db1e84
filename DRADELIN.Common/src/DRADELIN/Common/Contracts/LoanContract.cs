/*
 * A LombardContractBase subtype that only passes its item to the base constructor.
 */
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Common.Contracts
{

	public class LoanContract : LombardContractBase
	{	
        public LoanContract(Item item) : base(item)
		{}
	}
}
