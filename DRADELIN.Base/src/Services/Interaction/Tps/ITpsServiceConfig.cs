/*
 * Configuration for one TPS provider. Every member is read-only except LastRunnedTime, which can
 * be updated after each run.
 */
using System;
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Base.Services.Interaction.Tps
{
	public interface ITpsServiceConfig
	{
		TpsEventProviders ProviderType { get; }

		bool Enabled { get; }

		string Url { get; }

		TimeSpan Delay { get; }

		DateTime LastRunnedTime { get; set; }
	}
}
