// Stands in for FedResursEncumbrance of the maker's separate scraping service (encumbrance search on the
// federal register by VIN), which this build cannot reach: every call answers "service unavailable".
using System.Collections.Generic;

namespace DRADELIN.Parser.Shared
{
	public static class FedResursEncumbrance
	{
		public class FedResursEncumbranceResult : ServiceUnavailableResult
		{
		}

		public static FedResursEncumbranceResult Execute(List<KeyValuePair<string, string>> parameters, string parserKey,
			ref string error, ref bool cacheData, ref bool serviceUnavalable, ref bool cacheFlag)
		{
			ServiceUnavailableResult.Answer(ref error, ref serviceUnavalable);
			cacheData = false;
			cacheFlag = false;
			return new FedResursEncumbranceResult();
		}
	}
}
