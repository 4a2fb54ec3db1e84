using System;
using DRADELIN.Base.Modules.Configs.TpsEvents;
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Base.Services.Interaction.Tps
{
	/// <summary>
	/// Settings of the Gelios tracking provider, read from TpsEventsConfig each time they are asked for.
	/// </summary>
	public class GeliosConfig : ITpsServiceConfig
	{
		public TpsEventProviders ProviderType => TpsEventProviders.Gelios;

		public bool Enabled => TpsEventsConfig.Instance.GeliosEnabled;

		public string Url => TpsEventsConfig.Instance.GeliosUrl;

		/// <summary>
		/// The loading task delay; 180 seconds (the setting's default) when it is not set.
		/// </summary>
		public TimeSpan Delay => TpsEventsConfig.Instance.GeliosLoadingTaskDelay ?? TimeSpan.FromSeconds(180);

		/// <summary>
		/// The last loading time; the minimal system date when none was saved.
		/// </summary>
		public DateTime LastRunnedTime
		{
			get { return TpsEventsConfig.Instance.GeliosLastLoadingTime ?? OBBELOR.Libs.DateTime2.MinSystemDate; }
			set { TpsEventsConfig.Instance.GeliosLastLoadingTime = value; }
		}
	}
}
