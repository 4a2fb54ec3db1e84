/*
 * Contract for an observer provider identified by a key. It fetches states for a list of ids and
 * starts or stops one observer for a filial and client.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.Observers
{
    public interface IObserverProvider
    {
        String ProviderKey { get; }

        /// <summary>
        /// Besides the states, it returns the raw request and response text through out parameters.
        /// </summary>
        List<ObserverState> GetObserverStates(List<String> ids, out String originalRequest, out String originalResponse);

        void Start(String observerId, ObserverItem observer, Int64 filialId, Int64 clientId, String clientFio);

        /// <summary>
        /// Takes the same arguments as Start.
        /// </summary>
        void Stop(String observerId, ObserverItem observer, Int64 filialId, Int64 clientId, String clientFio);
    }
}
