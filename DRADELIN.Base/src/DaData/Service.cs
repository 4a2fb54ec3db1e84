/*
 * Sends a full-name string to the DaData name operation and returns the parsed Fio. It can run
 * synchronously with an error message, or asynchronously on the thread pool without one, and a
 * nested factory hands out new Service instances behind IService.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.DaData
{
    public class Service : IService
    {
        public static class ServiceFactory
        {
            public static IService CreateService()
            {
                return new Service();
            }
        }

        public Fio MakeFioRequest(string input, out string error, string token = null, string secret = null)
        {
            // A null input is sent as an empty string, and token and secret are passed through
            // unchanged.
            return DRADELIN.Services.DaData.Api.ExecuteSingleRequest<Fio>(
                input ?? "", 
                DRADELIN.Services.DaData.Api.OperationTypes.NAME,
                out error, 
                token, 
                secret);
        }

        public async Task<Fio> MakeFioRequestAsync(
            string input,
            CancellationToken ct, 
            string token = null, 
            string secret = null
            )
        {
            // The token can only cancel the task before it starts, and the error text from
            // MakeFioRequest is dropped.
            return await Task.Run<Fio>(() =>
            {
                string error;
                return MakeFioRequest(input, out error, token, secret);
            }, ct);
        }
    }
}
