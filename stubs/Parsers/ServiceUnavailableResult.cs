// Stands in for the answer of the maker's separate scraping (parser) service, which this build cannot reach:
// the base of the stand-in results below. Every stand-in call answers "service unavailable" (ServerError set,
// the error text below), never a finding of its own.
using System.Collections.Generic;

namespace DRADELIN.Parser.Shared
{
	public abstract class ServiceUnavailableResult : ParserResult
	{
		public const string UnavailableText = "сервис проверки недоступен";

		protected ServiceUnavailableResult()
			: base(true, UnavailableText, "", UnavailableText)
		{
		}

		public override bool DataError => false;
		public override bool DataNotFound => false;
		public override string DataErrorText => "";
		public override bool CaptchaError => false;
		public override bool AccountBlocked => false;
		public override DataResultState ResultState => DataResultState.Undefined;
		public override string ResponseResultText => ErrorText;
		public override string AdditionalData => "";
		public override List<DataField> Fields => new List<DataField>();

		/// <summary>
		/// Sets the caller's outputs the way an unreachable service reports itself.
		/// </summary>
		internal static void Answer(ref string error, ref bool serviceUnavalable)
		{
			error = UnavailableText;
			serviceUnavalable = true;
		}
	}
}
