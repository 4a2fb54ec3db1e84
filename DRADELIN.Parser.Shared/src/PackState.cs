/*
 * Two status enums, PackState and ResponseState; in both, Undefined comes first and so is the zero
 * value a field of either type holds before it is set.
 */
namespace DRADELIN.Parser.Shared
{
    public enum PackState
    {
        Undefined,
        Invalid,
        Ready,
        Added,
        Selected,
        Running,
        Suspended,
        Finished,
        Broken,
        Aborted,
        Canceled,
        NotFound,
        WaitParams,
        SystemCanceled,
        Retry,
        Obsolete
    }

    public enum ResponseState
    {
        Undefined,
        InputDataError,
        EndPointUnavailable,
        ProcessError,
        ParserError,
        OutputDataError,
        CapthaError,
        OK,
        SaveDataError,
        DataNotFound,
        MaxRetryCountExceed,
        EndPointBan
    }
}
