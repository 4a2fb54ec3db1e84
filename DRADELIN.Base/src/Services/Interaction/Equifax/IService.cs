/*
 * Creates a credit history file for a contract and returns its contents as a byte array. It has a
 * synchronous form and a cancellable asynchronous form.
 */
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.Services.Interaction.Equifax
{
	public interface IService
	{
		byte[] CreateCreditHistoryFile(BaseDogovor contract, string targetFileName);

		Task<byte[]> CreateCreditHistoryFileAsync(BaseDogovor contract, string targetFileName, CancellationToken ct);
	}
}
