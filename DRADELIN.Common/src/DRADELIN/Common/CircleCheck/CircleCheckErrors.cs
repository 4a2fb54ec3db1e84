using Newtonsoft.Json;

namespace DRADELIN.Common.CircleCheck
{
	/// <summary>
	/// Checks of a contract whose registry did not answer at the last run; the correction pass
	/// repeats only these.
	/// </summary>
	public class CircleCheckErrors
	{
		public bool OwnersError { get; set; }
		public bool DtpError { get; set; }
		public bool RestrictError { get; set; }
		public bool WantedError { get; set; }
		public bool ArbitrError { get; set; }
		public bool ReestrZalogovError { get; set; }
		public bool FedResursError { get; set; }

		[JsonIgnore]
		public bool HasErrors
		{
			get
			{
				return OwnersError || DtpError || RestrictError || WantedError || ArbitrError || ReestrZalogovError || FedResursError;
			}
		}
	}
}
