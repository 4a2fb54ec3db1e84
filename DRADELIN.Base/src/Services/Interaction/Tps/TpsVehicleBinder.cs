using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Base.Services.Interaction.Tps
{
	/// <summary>
	/// Collects the vehicles of all enabled tracking providers, for binding them to local vehicles
	/// by plate.
	/// </summary>
	public class TpsVehicleBinder
	{
		private readonly IEnumerable<ITpsServiceConfig> _configs;

		public TpsVehicleBinder(IEnumerable<ITpsServiceConfig> configs)
		{
			_configs = configs;
		}

		/// <summary>
		/// One tuple per provider vehicle: provider, the vehicle's id at the provider, plate.
		/// </summary>
		public async Task<IEnumerable<Tuple<TpsEventProviders, string, string>>> GetVehiclesAsync(CancellationToken ct)
		{
			var result = new List<Tuple<TpsEventProviders, string, string>>();
			foreach (var config in _configs)
			{
				var vehicles = await CommonTpsService.CreateService(config).GetVehiclesAsync(ct);
				foreach (var vehicle in vehicles)
				{
					result.Add(Tuple.Create(config.ProviderType, vehicle.Id, vehicle.GosNumber));
				}
			}

			return result;
		}
	}
}
