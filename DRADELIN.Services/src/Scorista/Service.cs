using System;

namespace DRADELIN.Services.Scorista
{
	/// <summary>
	/// Addresses of the reports of a check request on the credit-history service, by the request
	/// id it gave.
	/// </summary>
	public static class Service
	{
		public static string ApiUrl = "https://api.scorista.ru/";

		/// <summary>
		/// The dossier (Delo) report of the request.
		/// </summary>
		public static string GetDossierUrl(string requestId)
		{
			return ApiUrl.TrimEnd('/') + "/dossier/" + Uri.EscapeDataString(requestId ?? "");
		}

		/// <summary>
		/// The full credit-history report of the request.
		/// </summary>
		public static string GetFullHistoryUrl(string requestId)
		{
			return ApiUrl.TrimEnd('/') + "/fullhistory/" + Uri.EscapeDataString(requestId ?? "");
		}
	}
}
