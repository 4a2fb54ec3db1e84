/*
 * Numeric severities whose values are the range boundaries Log4NetLogger checks against.
 */
namespace DRADELIN.Logging
{
    public enum LogLevels
    {
        Debug = 0,
        Info = 1000,
        Warning = 2000,
        Error = 3000,
        Fatal = 100000
    }
}
