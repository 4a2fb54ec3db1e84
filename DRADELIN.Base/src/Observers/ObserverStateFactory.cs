/*
 * Refreshes the OState of a batch of observers from the configured GPS providers.
 * UpdateStateObservers checks its inputs and gathers states from every provider. It then marks
 * observers that no state matches as Unknown. Finally it assigns each state to the first observer
 * whose IMEI, digits-only phone number, SerialNumber, Id or ExternalID equals the state's
 * non-empty AlternateId or Id. Provider failures, unmatched observers and states matching several
 * observers go to the Observers error log instead of being thrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Observers
{
	/// <summary>
	/// Класс для работы с состояниями объектов
	/// </summary>
	public class ObserverStateFactory
	{
		/// <summary>
		/// Queries each provider in turn and concatenates the results, so the same device can
		/// appear in more than one returned state.
		/// </summary>
		private List<ObserverState> GetListObserverState<T>(List<IObserverProvider> currentProviderConfigs, List<T> observers) where T : BaseObserverData
		{
			var result = new List<ObserverState>();
			
			if (currentProviderConfigs == null || currentProviderConfigs.Count == 0 || observers == null || observers.Count == 0)
			{
				return result;
			}

			foreach (var provider in currentProviderConfigs)
			{
				var originalRequest = "";
				var originalResponse = "";

				Exception exception = null;
				// A failing provider is logged and the loop moves on, keeping the states already
				// collected from earlier providers.
				ExceptionsEater.TryCallDefault(() =>
				{
					// Keys are matched by substring, so any ProviderKey containing this text takes
					// this branch; it receives the phone numbers of all observers, whatever their
					// Provider.
					if (provider.ProviderKey.Contains("X-Keeper"))
					{
						var phoneList = observers.Select(x => x.Observer.PhoneNumber).ToList();
						var states = provider.GetObserverStates(phoneList, out originalRequest, out originalResponse);
						result.AddRange(states);
					}
					else if (provider.ProviderKey.Contains("Wayrecall"))
                    {
                        // Only observers whose Provider is exactly "Wayrecall" contribute, and
                        // their ExternalID is sent.
                        var imeiList = observers.Where(x => x.Observer.Provider == "Wayrecall").Select(x => x.Observer.ExternalID).ToList();
                        var states = provider.GetObserverStates(imeiList, out originalRequest, out originalResponse);
                        result.AddRange(states);
                    }
                    else
					{
						// Every other provider is called with null instead of an identifier list.
						var states = provider.GetObserverStates(null, out originalRequest, out originalResponse);
						result.AddRange(states);
					}
				}, out exception);

				// The log entry holds the provider's type plus the raw request and response
				// captured up to the failure.
				if (exception != null)
				{
					UserLogManager.Instance.AddErrorLog(
						"Observers",
						exception.Message,
						"[провайдер]" + Environment.NewLine + provider.GetType() + ":"
						+ Environment.NewLine + "[запрос]" + Environment.NewLine + originalRequest
						+ Environment.NewLine + "[ответ]" + Environment.NewLine + Environment.NewLine + originalResponse);
				}

			}
			return result;
		}

		/// <summary>
		/// Проверка непривязанных маяков
		/// </summary>
		/// <param name="states"></param>
		/// <param name="observers"></param>
		private void CheckEmptyStateObservers<T>(List<ObserverState> states, List<T> observers) where T : BaseObserverData
		{
			// Nothing happens when either list is null; an empty states list leaves every observer
			// unmatched.
			if (observers == null || states == null)
			{
				return;
			}

			var empty = new List<T>();

			// Phone numbers are compared with non-digits stripped, e.g. "+1 (23) 4-5" becomes
			// "12345" before comparison.
			foreach (var obs in observers)
			{
				//во время анализа состояния маяков, если состояние найдено, не устанавливаем OState в Unknown.Что поможет восстановить состояние маяка
				//при перезапуске сервиса контроля и диспетчеризации или после обнаружения состояния в чёрном списке неизвестных маяков.
				if (states.Count(state =>
						((!string.IsNullOrEmpty(state.AlternateId) && (obs.Observer.IMEI == state.AlternateId ||
																	  Regex.Replace(obs.Observer.PhoneNumber, "\\D", "") == state.AlternateId ||
																	  obs.Observer.SerialNumber == state.AlternateId || obs.Observer.Id == state.AlternateId ||
																	  obs.Observer.ExternalID == state.AlternateId) ||
					  (!string.IsNullOrEmpty(state.Id) && (obs.Observer.IMEI == state.Id || Regex.Replace(obs.Observer.PhoneNumber, "\\D", "") == state.Id ||
														   obs.Observer.SerialNumber == state.Id || obs.Observer.Id == state.Id ||
														   obs.Observer.ExternalID == state.Id))))
                )== 0)
				{
					empty.Add(obs);

					// The old state is read before it is replaced, so StateChanged is true when
					// there was no state or it was not Unknown; an observer that was already
					// Unknown gets false.
					var currentStateNull = obs.Observer.OState == null;
					var lastState = obs.Observer.OState?.State ?? ObserverHealthStates.Unknown; 

                    // The replacement has Id "-" and Unknown health, with every other field at its
                    // default.
                    obs.Observer.OState = new ObserverState
					{
						Id = "-",
						State = ObserverHealthStates.Unknown,
					};
					obs.Observer.OState.StateChanged = currentStateNull || lastState != obs.Observer.OState.State;
				}
			}

			// All unmatched observers go into a single log entry, serialized as JSON.
			if (empty.Count > 0)
			{
				UserLogManager.Instance.AddErrorLog("Observers",
									"Обнаружены непривязанные маяки",
									JsonConvert.SerializeObject(empty.Select(x => x.Observer)));
			}
		}

		/// <summary>
		/// Обновить состояние большого количества маяков
		/// </summary>
		/// <param name="currentProviderConfigs">Текущие конфигурация провайдеров</param>
		/// <param name="observers">Список маяков</param>
		public void UpdateStateObservers<T>(List<IObserverProvider> currentProviderConfigs, List<T> observers) where T : BaseObserverData
		{
			// Both inputs are checked before returning, so each missing one gets its own log
			// entry.
			var hasError = false;
			if (currentProviderConfigs == null || currentProviderConfigs.Count == 0)
			{
				UserLogManager.Instance.AddErrorLog("Observers", "ObserverStateFactory:UpdateStateObservers", "currentProviderConfigs: не удалось получить значение параметра");
				hasError = true;
			}

			if (observers == null || observers.Count == 0)
			{
				UserLogManager.Instance.AddErrorLog("Observers", "ObserverStateFactory:UpdateStateObservers", "observers: не удалось получить значение параметра");
				hasError = true;
			}

			if (hasError) return;

			var states = GetListObserverState(currentProviderConfigs, observers);

			// This runs before assignment and only touches observers that no state matches, so the
			// loop below never overwrites them.
			CheckEmptyStateObservers(states, observers);

			List<ObserverState> duplicates = new List<ObserverState>();

			foreach (var state in states)
			{
				// Same matching rule as in CheckEmptyStateObservers; the query is deferred and is
				// evaluated again by Count and FirstOrDefault.
				var stateToSearch = observers.Where(x => (!string.IsNullOrEmpty(state.AlternateId) &&
										(x.Observer.IMEI == state.AlternateId ||
										Regex.Replace(x.Observer.PhoneNumber, "\\D", "") == state.AlternateId ||
										x.Observer.SerialNumber == state.AlternateId ||
										x.Observer.Id == state.AlternateId || x.Observer.ExternalID == state.AlternateId))
											  || (!string.IsNullOrEmpty(state.Id) &&
										(x.Observer.IMEI == state.Id ||
										Regex.Replace(x.Observer.PhoneNumber, "\\D", "") == state.Id ||
										x.Observer.SerialNumber == state.Id ||
										x.Observer.Id == state.Id || x.Observer.ExternalID == state.Id)));

				// A state that matches several observers is logged as a duplicate but is still
				// applied only to the first match.
				if (stateToSearch.Count() > 1)
				{
					duplicates.Add(state);
				}

				// When several states match one observer, the last one in the list wins, because
				// each assignment overwrites OState.
				var observer = stateToSearch.FirstOrDefault();
				if (observer != null)
				{
					// The instance from the states list itself becomes the observer's OState, so
					// the flags below are set on that object.
					var prevState = observer.Observer.OState;
					observer.Observer.OState = state;
					// Compares last activity time, coordinates, health and provider key with the
					// previous state; a missing previous state counts as changed.
					observer.Observer.OState.ValuesChanged = state.IsChanged(prevState);

					// StateChanged is only ever set to true here; when health is unchanged the
					// flag keeps whatever value the state object already carried.
					if (prevState == null || (prevState != null && prevState.State != state.State))
					{
						observer.Observer.OState.StateChanged = true;
					}
				}
			}

			// Duplicate states are logged once, together, as JSON.
			if (duplicates.Count > 0)
			{
				UserLogManager.Instance.AddErrorLog("Observers",
								   "Обнаружены дубликаты маяков",
								   JsonConvert.SerializeObject(duplicates));
			}
		}
	}
}
