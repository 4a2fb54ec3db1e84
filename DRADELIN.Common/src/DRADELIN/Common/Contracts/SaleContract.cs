/*
 * An empty class that has only a parameterless constructor and no state or behavior.
 */
using OBBELOR.Libs;

using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Common.Contracts
{
    public class SaleContract
    {
        public SaleContract()
        {
        }
    }
}
