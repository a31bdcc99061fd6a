/*
 * Declares small tree contracts: byte constants for red and black node colors, a node visitor, a
 * parameterless condition, a rank-node writer and a read-only indexed list. Each default member of
 * the list forwards to Count() or GetAt(int), so an implementer writes only the abstract members.
 */
namespace App.Trees {
    using System.Collections.Generic;

    /// <summary>
    /// Plain byte constants rather than an enum, so a color is stored and compared as a byte.
    /// </summary>
    internal static class NodeColor {
        public const byte Red = 0;
        public const byte Black = 1;
    }

    public interface ITreeNodeVisitor {
        void Visit(TreeNode node);
    }

    public interface ICondition {
        bool Check();
    }

    public interface IPersistable {
        void WriteNode(RankNode node);
    }

    public interface ReadOnlyList<T> {
        bool Contains(T item);

        int IndexOf(T item);

        T GetAt(int index);

        int Count();

        int LastIndex();

        bool IsValidIndex(int index);

        bool IsEmpty();

        T this[int index] { get; }

        List<T> CopyTo(List<T> target);

        // Other names callers use for Count() and GetAt(int).

        int A() { return Count(); }

        int count() { return Count(); }

        int size() { return Count(); }

        int GetCount() { return Count(); }

        T b(int index) { return GetAt(index); }

        T at(int index) { return GetAt(index); }

        T get(int index) { return GetAt(index); }

        T Get(int index) { return GetAt(index); }
    }
}
