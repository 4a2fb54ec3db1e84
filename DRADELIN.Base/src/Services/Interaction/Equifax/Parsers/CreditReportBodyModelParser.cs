/*
 * Supplies the credit and guarantee parts of a credit report model from a contract, and both
 * methods return null for any contract, including null.
 */
using UEquifax = DRADELIN.Services.Equifax;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.Services.Interaction.Equifax.Parsers
{
	public class CreditReportBodyModelParser
	{
		public UEquifax.DataModel.SimpleModel.Contract.GuaranteePart
			CreateGuaranteePart(BaseDogovor contract)
		{
			return null;
		}

		public UEquifax.DataModel.SimpleModel.Contract.CreditPart CreateCreditPart(BaseDogovor contract)
		{
			return null;
		}
	}
}
