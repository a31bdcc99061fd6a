namespace ni.algo.cache {
  /// <summary>
  /// Interface for element creation in cache
  /// </summary>
  public interface ICreator {
    
    object create();

    object create(string allocator);

    string getAllocatorName();
  }
}
