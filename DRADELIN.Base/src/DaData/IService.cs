/*
 * Parses a name string into Fio, either synchronously with an out error or asynchronously with
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks; 

namespace DRADELIN.Base.DaData
{
    public interface IService
    {
        Fio MakeFioRequest(string input, out string error, string token = null, string secret = null);

        Task<Fio> MakeFioRequestAsync(string input, CancellationToken ct, string token = null, string secret = null);
    }
}
