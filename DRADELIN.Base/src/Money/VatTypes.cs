/*
 * VAT kinds numbered 0 to 11; the value is a code, not the rate (Vat20 is 4).
 */
namespace DRADELIN.Base.Money
{
	public enum VatTypes
	{
		None = 0,
		Vat0 = 1,
		Vat10 = 2,
		Vat18 = 3,
		Vat20 = 4,
		Vat110 = 5,
		Vats118 = 6,
		Vats120 = 7,
		Vats5 = 8,
		Vats7 = 9,
		Vats105 = 10,
		Vats107 = 11
	}
}
