using DRADELIN.Logging;

namespace DRADELIN.Base.Common.Utils.Logging
{
	/// <summary>
	/// The program's shared logger: log4net's logger "DRADELIN", set up from the application's
	/// configuration.
	/// </summary>
	public class Logger : LoggerProxy
	{
		public static Logger Instance { get; } = new Logger(new Log4NetLogger("DRADELIN"));

		protected Logger(ILogger logger) : base(logger)
		{
		}
	}
}
