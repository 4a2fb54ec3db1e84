using System.Xml.Serialization;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
	/// <summary>
	/// No explicit values are given, so the members are numbered 0, 1 and 2 in declaration order.
	/// CreditBureauHistory and QBCH are the names the base layer (DRADELIN.Base) uses for two of them.
	/// </summary>
	public enum RequestType { CreditHistory, Score2, Qbch, CreditBureauHistory = CreditHistory, QBCH = Qbch }
	public enum Gender { Male, Female }
}
