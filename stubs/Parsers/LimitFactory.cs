// Stands in for LimitFactory of the maker's separate scraping service (the remaining request quota of a
// provider), which this build cannot reach: with the service unavailable no quota is known to be left.
namespace DRADELIN.Parser.Shared
{
	public static class LimitFactory
	{
		/// <summary>
		/// Whether the provider has at least the needed requests left; false while the service cannot be reached.
		/// </summary>
		public static bool CheckEnoughLimit(string parserKey, string provider, int neededCount, int reserve)
		{
			return false;
		}
	}
}
