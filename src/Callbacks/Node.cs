namespace Callbacks
{
    /// <summary>
    /// A link of the job lists of JobProcessor and AsyncProcessor (their head/tail lists of due jobs,
    /// the spare links in nodesMemory, and Job.bucket, the link a due job sits in).
    /// Not the path-finding ni.algo.graph.Node&lt;T&gt;: a file that imports both Callbacks and
    /// ni.algo.graph must name that one in full.
    /// </summary>
    internal class Node<T>
    {
        internal T value;
        internal Node<T> next;
    }
}
