/*
 * Gives an object a read-only link to its contract.
 */
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.Contacts
{
    public interface IContractHolder
    {
        BaseDogovor Contract { get; }
    }
}
