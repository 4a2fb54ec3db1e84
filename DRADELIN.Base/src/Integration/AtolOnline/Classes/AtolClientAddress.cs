namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
	/// <summary>
	/// Адрес клиента расчета Атол-Онлайн
	/// </summary>
	public class AtolClientAddress
	{
		/// <summary>
		/// Country defaults to RU unless set.
		/// </summary>
		public string country { get; set; } = "RU";
		public string region { get; set; }
		public string city { get; set; }
	}
}
