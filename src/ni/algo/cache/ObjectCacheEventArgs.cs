using System;

namespace ni.algo.cache
{
    /// <summary>
    /// Arguments of ObjectCacheEventHandler.
    /// </summary>
    public class ObjectCacheEventArgs : EventArgs
    {
    }
}
