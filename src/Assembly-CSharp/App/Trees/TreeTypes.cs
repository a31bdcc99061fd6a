namespace App.Trees {
    using System.Collections.Generic;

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
    }
}
