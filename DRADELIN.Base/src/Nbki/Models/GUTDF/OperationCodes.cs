/*
 * Operation codes, implicitly numbered from A at 0 to D4 at 7.
 */
namespace DRADELIN.Base.Nbki.Models.GUTDF
{
	public enum OperationCodes
	{
		A,
		B,
		C1,
		C2,
		D1,
		D2,
		D3,
		D4
	}
}
