/*
 * Source codes; MKK_MFO is 2, and after Lombard at 5 come OtherCompany at 6 and Leasing at 7.
 */
namespace DRADELIN.Base.Nbki.Models.GUTDF
{
	public enum SourceCodes
	{
		Creditor = 1,
		MKK_MFO,
		Lombard = 5,
		OtherCompany,
		Leasing
	}
}
