/*
 * Exposes one readable and replaceable item of type T on a control.
 */
namespace DRADELIN.Controls
{
    public interface IItemControl<T>
    {
        T Item { set; get; }
    }
}
