/*
 * Lets an untyped caller use a typed presenter by casting the object argument to T.
 */
using DRADELIN.Base.Metrics.Contracts;

namespace DRADELIN.Base.Metrics.Common
{
    public abstract class DefaultPresenter<T> : IPresenter<T>
    {
        public abstract string Present(T item);

        public string Present(object item)
        {
            return Present((T)item);
        }
    }
}
