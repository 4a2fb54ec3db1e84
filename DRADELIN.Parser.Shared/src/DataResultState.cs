/*
 * Outcome categories for a data result, from success to data-not-found.
 */
using Newtonsoft.Json;

namespace DRADELIN.Parser.Shared
{
    public enum DataResultState
    {
        Undefined,
        Success,
        Warning,
        Danger,
        DataNotFound
    }
}
