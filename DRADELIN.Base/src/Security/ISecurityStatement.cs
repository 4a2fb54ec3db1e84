/*
 * Status of a statement, held as a string and a code, plus its last step code and author name.
 */
namespace DRADELIN.Base.Security
{
	/// <summary>
	/// Заявление на СБ
	/// </summary>
	public interface ISecurityStatement
	{
		string AggregatedSecurityStatusString { get; set; }

		long AggregatedSecurityStatusCode { get; set; }

		string LastSecurityStepCode { get; set; }

		string LastSecurityStepAuthorName { get; set; }
	}
}
