/*
 * Doubly linked node contracts; the self-constrained generic form returns neighbours as the
 * concrete node type.
 */
namespace DRADELIN.Base.Common.Utils.TreeUtils
{
    public interface IListNode
    {
        IListNode PreviousNode { get; }
        IListNode NextNode { get; }
    }

    public interface IListNode<out T> : IListNode where T: IListNode<T>
    {
        new T PreviousNode { get; }
        new T NextNode { get; }
    }

}
