/*
 * Print request body: each new instance gets an external_id from Helper.GetUid, a new timestamp
 * and no receipt.
 */
using DRADELIN.Base.Clients;

namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
	public class AtolPrintObject
	{
		public string external_id { get; set; } = Helper.GetUid();
		public AtolReceipt receipt { get; set; } = null;
		public AtolTimestamp timestamp { get; set; } = new AtolTimestamp();
	}
}
