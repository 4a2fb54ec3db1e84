/*
 * Start and stop contract exposing separate flags for started and stopped states.
 */
namespace DRADELIN.Base.Common.Utils.Workers
{
    public interface IStartable
    {
        void Start();

        void Stop();

        bool Started { get; }

        bool Stopped { get; }
    }
}
