namespace ni.algo.graph {
  using System.Collections.Generic;
  
  /// <summary>
  /// Returns the sub nodes of a <see cref="Node{TValue}"/>.
  /// </summary>
  public interface SubNodesGetter<TValue> {

    List<Node<TValue>> getSubNodes(Node<TValue> node);
  }
}
