/*
 * Event-shaped delegate that takes a sender plus ObjectCacheEventArgs and returns nothing.
 */
namespace ni.algo.cache {

  public delegate void ObjectCacheEventHandler(object sender, ObjectCacheEventArgs e);
  
}
