/*
 * Pairs a client's risk level with its reason, defaulting to low with an empty reason, and maps
 * the level to a display title; every level other than High and Middle shows as low.
 */
namespace DRADELIN.Base.Clients
{
	/// <summary>
	/// Риск-фактор клиента: уровень и основание его присвоения
	/// </summary>
	public class RiskFactorInfo
	{
		public RiskFactorLevel Level { get; set; } = RiskFactorLevel.Low;

		public string Reason { get; set; } = "";

		public string RiskLevelTitle
		{
			get
			{
				switch (Level)
				{
					case RiskFactorLevel.High:
						return "Высокий";
					case RiskFactorLevel.Middle:
						return "Средний";
					default:
						return "Низкий";
				}
			}
		}
	}
}
