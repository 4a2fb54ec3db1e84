/*
 * Exposes the contract that belongs to a request result.
 */
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.Requests
{
	public interface IRequestContractResult
	{
		BaseDogovor CurrentContract { get; }
	}
}
