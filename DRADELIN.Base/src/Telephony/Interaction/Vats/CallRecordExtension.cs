using MangoCalls;

namespace DRADELIN.Base.Telephony.Interaction.Vats
{
	public static class CallRecordExtension
	{
		/// <summary>
		/// Maps the provider's state text; matching is case-sensitive.
		/// </summary>
		public static CallState GetCallState(this CallRecord instance)
		{
			// A null record falls through to Unknown.
			switch (instance?.CallState)
			{
				case "Appeared":
					return CallState.Appeared;
				case "Connected":
					return CallState.Connected;
				case "Disconnected":
				// A held call is treated as disconnected.
				case "OnHold":
					return CallState.Disconnected;
				default:
					return CallState.Unknown;
			}
		}
	}
}
