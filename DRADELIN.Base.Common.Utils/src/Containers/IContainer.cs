/*
 * Wrapper contract holding one readable and writable value of a type.
 */
namespace DRADELIN.Base.Common.Utils.Containers
{
    public interface IContainer<T>
    {
        T ConcreteData { get; set; }
    }
}
