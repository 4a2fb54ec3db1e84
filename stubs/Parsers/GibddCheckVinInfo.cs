// Stands in for the GIBDD vehicle checks of the maker's separate scraping service (history of owners, accidents,
// restrictions, wanted list by VIN; the API parser and the personal "Gibdd3" parser), which this build cannot
// reach: every call answers "service unavailable".
using System.Collections.Generic;
using DRADELIN.Parser.Shared;

namespace DRADELIN.Parser.Gibdd
{
	public static class CheckVinInfo
	{
		public class GibddVinInfoResult : ServiceUnavailableResult
		{
		}

		internal static GibddVinInfoResult Unavailable(ref string error, ref bool serviceUnavalable, ref string originalResponse,
			ref bool originalOKFlag, ref bool queueFull)
		{
			ServiceUnavailableResult.Answer(ref error, ref serviceUnavalable);
			originalResponse = "";
			originalOKFlag = false;
			queueFull = false;
			return new GibddVinInfoResult();
		}
	}
}

namespace DRADELIN.Parser.ParserApi.Gibdd
{
	public static class CheckVinInfo
	{
		public static global::DRADELIN.Parser.Gibdd.CheckVinInfo.GibddVinInfoResult Execute(string parserKey, VinInfoCheckType checkType,
			List<KeyValuePair<string, string>> parameters, ref string error, ref bool cacheData, ref bool serviceUnavalable,
			ref string originalResponse, ref bool originalOKFlag, ref bool queueFull)
		{
			cacheData = false;
			return global::DRADELIN.Parser.Gibdd.CheckVinInfo.Unavailable(ref error, ref serviceUnavalable, ref originalResponse, ref originalOKFlag, ref queueFull);
		}
	}
}

namespace DRADELIN.Parser.PersonalParser.Gibdd
{
	public static class CheckVinInfo
	{
		public static global::DRADELIN.Parser.Gibdd.CheckVinInfo.GibddVinInfoResult Execute(string parserKey, VinInfoCheckType checkType,
			List<KeyValuePair<string, string>> parameters, int attempts, ref string error, ref bool cacheData, ref bool serviceUnavalable,
			ref string originalResponse, ref bool originalOKFlag, ref bool queueFull)
		{
			cacheData = false;
			return global::DRADELIN.Parser.Gibdd.CheckVinInfo.Unavailable(ref error, ref serviceUnavalable, ref originalResponse, ref originalOKFlag, ref queueFull);
		}
	}
}
