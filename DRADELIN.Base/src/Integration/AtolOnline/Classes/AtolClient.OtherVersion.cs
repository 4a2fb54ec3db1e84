/*
 * Buyer data for an Atol-Online receipt, serialized under these lowercase names; inn starts empty
 * and manual_input false.
 */
namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
	/// <summary>
	/// Клиент расчета Атол-Онлайн
	/// </summary>
	public class AtolClient
	{
		public string inn { get; set; } = "";
		public string name { get; set; }
		public string email { get; set; }
		public string phone { get; set; }
		public AtolClientAddress address { get; set; }
		public bool manual_input { get; set; } = false;
	}
}
