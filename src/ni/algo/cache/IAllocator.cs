/*
 * A single callback that receives an element, typed object, to allocate.
 */
namespace ni.algo.cache {
  public interface IAllocator {
    
    void allocate(object element);
  }
}
