using System;
using DRADELIN.Base.Modules.Configs.TpsEvents;
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Base.Services.Interaction.Tps
{
	/// <summary>
	/// Settings of the Wialon tracking provider, read from TpsEventsConfig each time they are asked for.
	/// </summary>
	public class WialonConfig : ITpsServiceConfig
	{
		public TpsEventProviders ProviderType => TpsEventProviders.Wialon;

		public bool Enabled => TpsEventsConfig.Instance.WialonEnabled;

		public string Url => TpsEventsConfig.Instance.WialonUrl;

		/// <summary>
		/// The loading task delay; 180 seconds (the setting's default) when it is not set.
		/// </summary>
		public TimeSpan Delay => TpsEventsConfig.Instance.WialonLoadingTaskDelay ?? TimeSpan.FromSeconds(180);

		/// <summary>
		/// The last loading time; the minimal system date when none was saved.
		/// </summary>
		public DateTime LastRunnedTime
		{
			get { return TpsEventsConfig.Instance.WialonLastLoadingTime ?? OBBELOR.Libs.DateTime2.MinSystemDate; }
			set { TpsEventsConfig.Instance.WialonLastLoadingTime = value; }
		}
	}
}
