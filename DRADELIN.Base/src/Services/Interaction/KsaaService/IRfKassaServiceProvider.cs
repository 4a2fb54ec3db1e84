/*
 * Exposes an asynchronous RfKassa interoper through a read-only property.
 */
using BaseKassaInteraction;

namespace DRADELIN.Base.Services.Interaction.KsaaService
{
	public interface IRfKassaServiceProvider
	{
		IAsyncRfKassaInteroper Interoper { get; }
	}
}
