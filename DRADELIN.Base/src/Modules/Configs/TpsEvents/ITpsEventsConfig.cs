/*
 * Settings for three TPS event sources: Stels, Gelios and Wialon. Each source has an enabled flag,
 * a URL, a nullable loading delay and a nullable last loading time.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.Modules.Configs.TpsEvents
{
	public interface ITpsEventsConfig
	{
		bool StelsEnabled { get; set; }

		string StelsLogin { get; set; }

		string StelsPassword { get; set; }

		string StelsUrl { get; set; }

		/// <summary>
		/// Only the Stels group has this extra password.
		/// </summary>
		string StelsControlPassword { get; set; }

		TimeSpan? StelsLoadingTaskDelay { get; set; }

		/// <summary>
		/// Nullable, so a source can report that no load time is recorded.
		/// </summary>
		DateTime? StelsLastLoadingTime { get; set; }

		bool GeliosEnabled { get; set; }

		string GeliosLogin { get; set; }

		string GeliosPassword { get; set; }

		string GeliosUrl { get; set; }

		TimeSpan? GeliosLoadingTaskDelay { get; set; }

		DateTime? GeliosLastLoadingTime { get; set; }

		bool WialonEnabled { get; set; }

		/// <summary>
		/// Wialon takes a single token where the other two sources take a login and a password.
		/// </summary>
		string WialonToken { get; set; }

		string WialonUrl { get; set; }

		TimeSpan? WialonLoadingTaskDelay { get; set; }

		DateTime? WialonLastLoadingTime { get; set; }

		IEnumerable<string> ErrorProcessorRoleIds { get; set; }

		IEnumerable<string> ProcessorRoleIds { get; set; }
	}
}
