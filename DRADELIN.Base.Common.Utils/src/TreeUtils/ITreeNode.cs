using System.Collections.Generic;

namespace DRADELIN.Base.Common.Utils.TreeUtils
{
    /// <summary>
    /// A node with no parent is a root, and a node with no children is a leaf.
    /// </summary>
    public interface ITreeNode
    {
        /// <summary>
        /// Признак того что это узел является конечным.
        /// </summary>
        bool IsLeaf { get;}

        /// <summary>
        /// Признак того что это узел является вершиной дерева.
        /// </summary>
        bool IsRoot { get; }

        /// <summary>
        /// Родительский узел. 
        /// </summary>
        ITreeNode Parent { get; }

        /// <summary>
        /// Дочерние узлы. 
        /// </summary>
        IEnumerable<ITreeNode> Children { get; }
    }

    /// <summary>
    /// T is constrained to the node's own type, so Parent and Children come back typed without
    /// casts. These typed members hide the base ITreeNode members, which stay reachable through the
    /// base interface.
    /// </summary>
    public interface ITreeNode<out T> : ITreeNode where T: ITreeNode<T>
    {
        new T Parent { get; }

        new IEnumerable<T> Children { get; }
    }

}
