// Stands in for KadArbitr of the maker's separate scraping service (arbitration cases by INN), which this
// build cannot reach: every call answers "service unavailable".
using System.Collections.Generic;

namespace DRADELIN.Parser.Shared
{
	public static class KadArbitr
	{
		public class KadArbitrResult : ServiceUnavailableResult
		{
		}

		public static KadArbitrResult Execute(string parserKey, List<KeyValuePair<string, string>> parameters,
			ref string error, ref bool cacheData, ref bool serviceUnavalable)
		{
			ServiceUnavailableResult.Answer(ref error, ref serviceUnavalable);
			cacheData = false;
			return new KadArbitrResult();
		}
	}
}
