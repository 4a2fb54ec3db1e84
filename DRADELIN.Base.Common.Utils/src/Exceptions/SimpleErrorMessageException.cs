using System;

namespace DRADELIN.Base.Common.Utils.Exceptions
{
	/// <summary>
	/// An error whose message is meant to be shown to the user as it is.
	/// </summary>
	public class SimpleErrorMessageException : Exception
	{
		public SimpleErrorMessageException(string message) : base(message)
		{
		}

		public SimpleErrorMessageException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
