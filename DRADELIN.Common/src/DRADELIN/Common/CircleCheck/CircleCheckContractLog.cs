using System;
using DRADELIN.Parser.Shared;

namespace DRADELIN.Common.CircleCheck
{
	/// <summary>
	/// One registry request of the periodic check: what was asked, for which object, and how the
	/// registry answered. Written to the detail log as one JSON line and counted in the recorded
	/// actions.
	/// </summary>
	public class CircleCheckContractLog
	{
		public VinInfoCheckType CheckType { get; set; }
		public string Vin { get; set; } = "";
		public string ContractNumber { get; set; } = "";
		public long BaseObjectId { get; set; }

		public DateTime BeginTime { get; set; }
		public DateTime EndTime { get; set; }

		public bool serviceUnavalable { get; set; }
		public string originalResponse { get; set; } = "";
		public string error { get; set; } = "";
		public bool originalOKFlag { get; set; }
		public bool queueFull { get; set; }

		public DataResult Result { get; set; }
	}
}
