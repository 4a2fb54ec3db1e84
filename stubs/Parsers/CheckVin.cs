// Stands in for CheckVin of the maker's separate scraping service (pledge-registry check by VIN), which this
// build cannot reach: every call answers "service unavailable".
using System.Collections.Generic;

namespace DRADELIN.Parser.Shared
{
	public static class CheckVin
	{
		public class ReestrZalogovVinResult : ServiceUnavailableResult
		{
		}

		public static ReestrZalogovVinResult ExecuteByVin(string parserKey, List<KeyValuePair<string, string>> parameters,
			ref string error, ref bool cacheData, ref bool serviceUnavalable)
		{
			ServiceUnavailableResult.Answer(ref error, ref serviceUnavalable);
			cacheData = false;
			return new ReestrZalogovVinResult();
		}
	}
}
