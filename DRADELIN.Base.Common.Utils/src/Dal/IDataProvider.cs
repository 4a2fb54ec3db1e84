/*
 * Contract exposing one data value both directly and as a task.
 */
using System.Threading.Tasks;

namespace DRADELIN.Base.Common.Utils.Dal
{
    public interface IDataProvider<T>
    {
        T Data { get; }

        Task<T> DataAsync { get; }
    }
}
