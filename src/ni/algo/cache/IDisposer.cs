namespace ni.algo.cache {
  /// <summary>
  /// Interface for destructing element in cache
  /// </summary>
  public interface IDisposer {
    
    void dispose(object obj);
  }
}
