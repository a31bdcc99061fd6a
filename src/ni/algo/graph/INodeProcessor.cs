/*
 * Two callbacks, each receiving one graph Node of TValue.
 */
namespace ni.algo.graph {
  public interface INodeProcessor<TValue> {
    
    void processNode(Node<TValue> node);

    void visitNodeFromPrimArray(Node<TValue> node);
  }
}
