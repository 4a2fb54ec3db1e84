
/*
 * A BaseDogovor subtype with no members of its own; it hands the item to the BaseDogovor
 * constructor.
 */
using Tortalor.Aquilon2.Core;

using Newtonsoft.Json;

using DRADELIN.Base.Dogovors;

namespace DRADELIN.Common.Contracts
{
	public class LombardContractBase : BaseDogovor
	{	
        public LombardContractBase(Item item) : base(item)
		{}		
	}
}
