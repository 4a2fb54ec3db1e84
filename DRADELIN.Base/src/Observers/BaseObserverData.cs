/*
 * Pairs an ObserverItem with a ContractId and AutoId; ObserverStateFactory refreshes that item's
 * OState.
 */
namespace DRADELIN.Base.Observers
{
    public class BaseObserverData
    {
        public ObserverItem Observer { get; set; }

        public long ContractId { get; set; }

        public long AutoId { get; set; }
    }
}
