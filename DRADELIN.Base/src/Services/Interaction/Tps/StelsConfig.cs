using System;
using DRADELIN.Base.Modules.Configs.TpsEvents;
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Base.Services.Interaction.Tps
{
	/// <summary>
	/// Settings of the Stels tracking provider, read from TpsEventsConfig each time they are asked for.
	/// </summary>
	public class StelsConfig : ITpsServiceConfig
	{
		public TpsEventProviders ProviderType => TpsEventProviders.Stels;

		public bool Enabled => TpsEventsConfig.Instance.StelsEnabled;

		public string Url => TpsEventsConfig.Instance.StelsUrl;

		/// <summary>
		/// The loading task delay; 180 seconds (the setting's default) when it is not set.
		/// </summary>
		public TimeSpan Delay => TpsEventsConfig.Instance.StelsLoadingTaskDelay ?? TimeSpan.FromSeconds(180);

		/// <summary>
		/// The last loading time; the minimal system date when none was saved.
		/// </summary>
		public DateTime LastRunnedTime
		{
			get { return TpsEventsConfig.Instance.StelsLastLoadingTime ?? OBBELOR.Libs.DateTime2.MinSystemDate; }
			set { TpsEventsConfig.Instance.StelsLastLoadingTime = value; }
		}
	}
}
