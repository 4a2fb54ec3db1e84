// Stand-in for the requests exchange with the Torvomex partner service: nothing in the tree gives
// its address, token or data format, so the half-hour task's step (run only when Torvomex_Enabled
// is set) only records that the exchange is not available in this build.
namespace DRADELIN.Base.Services.Torvomex
{
    public static class Processor
    {
        public static void Run()
        {
            System.Diagnostics.Trace.TraceWarning("Torvomex exchange: no partner service in this build");
        }
    }
}
