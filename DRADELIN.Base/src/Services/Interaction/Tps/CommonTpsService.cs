using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Base.Services.Interaction.Tps
{
	/// <summary>
	/// Passes a vehicle request to the service of its tracking provider, chosen among the enabled
	/// providers' settings.
	/// </summary>
	public class CommonTpsService
	{
		private readonly IEnumerable<ITpsServiceConfig> _configs;

		public CommonTpsService(IEnumerable<ITpsServiceConfig> configs)
		{
			_configs = configs;
		}

		public Task<TpsAutoInfo> GetVehicleAsync(TpsEventProviders provider, string id, CancellationToken ct)
		{
			return GetService(provider).GetVehicleAsync(id, ct);
		}

		public Task ExecVehicleCommand(TpsEventProviders provider, string id, Tuple<string, object> commandInfo, CancellationToken ct)
		{
			return GetService(provider).ExecVehicleCommand(id, commandInfo, ct);
		}

		/// <summary>
		/// The service of an enabled provider; a provider that is not enabled is reported to the user.
		/// </summary>
		private ITpsService GetService(TpsEventProviders provider)
		{
			var config = _configs.FirstOrDefault(x => x.ProviderType == provider);
			if (config == null)
			{
				throw new SimpleErrorMessageException(@"Провайдер " + provider + @" не подключен");
			}

			return CreateService(config);
		}

		/// <summary>
		/// The client of the config's provider, on the config's base URL.
		/// </summary>
		internal static ITpsService CreateService(ITpsServiceConfig config)
		{
			switch (config.ProviderType)
			{
				case TpsEventProviders.Stels:
					return new DRADELIN.Services.StelsTps.StelsTpsService(config.Url);
				case TpsEventProviders.Gelios:
					return new DRADELIN.Services.Gelios.GeliosTpsService(config.Url);
				case TpsEventProviders.Wialon:
					return new DRADELIN.Services.Wialon.WialonTpsService(config.Url);
				default:
					throw new ArgumentOutOfRangeException(nameof(config), config.ProviderType, @"Unknown tracking provider");
			}
		}
	}
}
