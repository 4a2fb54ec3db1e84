namespace DRADELIN.Finmonitoring.Classes
{
	/// <summary>
	/// Outcome of checking a client against a list: Found is a full match, Matched a match on part
	/// of the data; both count as a hit.
	/// </summary>
	public enum CatalogSearchState
	{
		None = 0,
		NotFound = 1,
		Found = 2,
		Matched = 3,
	}
}
