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
				// A held call is still live, so it stays connected.
				case "OnHold":
					return CallState.Connected;
				case "Disconnected":
					return CallState.Disconnected;
				default:
					return CallState.Unknown;
			}
		}
	}
}
