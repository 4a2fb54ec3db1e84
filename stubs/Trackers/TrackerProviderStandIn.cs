// Stand-in base for the GPS-tracker provider clients (iRZ Online, iRZ Observers, Autofon,
// Vehicle Control, Starline, X-Keeper, Wayrecall): outside servers that command the devices in
// vehicles, not rebuilt here. A stand-in returns no states, and a Start or Stop is recorded in the
// log and then refused, so nothing reports a remote action that did not happen.
using System;
using System.Collections.Generic;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.Observers
{
    public abstract class TrackerProviderStandIn : IObserverProvider
    {
        protected TrackerProviderStandIn(string providerKey)
        {
            ProviderKey = providerKey;
        }

        /// <summary>
        /// The provider's display name, as Config.Init matches it.
        /// </summary>
        public string ProviderKey { get; }

        public List<ObserverState> GetObserverStates(List<string> ids, out string originalRequest, out string originalResponse)
        {
            originalRequest = "";
            originalResponse = "";
            return new List<ObserverState>();
        }

        public void Start(string observerId, ObserverItem observer, long filialId, long clientId, string clientFio)
        {
            Refuse(UserActionType.Start, observerId, filialId, clientId, clientFio);
        }

        public void Stop(string observerId, ObserverItem observer, long filialId, long clientId, string clientFio)
        {
            Refuse(UserActionType.Stop, observerId, filialId, clientId, clientFio);
        }

        private void Refuse(UserActionType action, string observerId, long filialId, long clientId, string clientFio)
        {
            var text = ProviderKey + ": " + action + " observer " + observerId + " (filial " + filialId + ", client " + clientId + " " + clientFio + ")";
            UserLogManager.Instance.AddMessageLog("Observers", action, text);
            throw new NotSupportedException(text + ": no " + ProviderKey + " client in this build");
        }
    }
}
