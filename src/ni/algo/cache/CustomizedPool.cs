namespace ni.algo.cache
{
    /// <summary>
    /// An objects pool whose creator, allocator and disposer are set up by the code that owns it
    /// (Game2.Pool).
    /// </summary>
    public class CustomizedPool : ObjectsPool
    {
        public CustomizedPool()
        {
        }
    }
}
