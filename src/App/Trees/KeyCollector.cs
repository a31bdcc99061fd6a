using System.Collections;

namespace App.Trees
{
    /// <summary>
    /// Something that gathers the row keys (int ids) a table search finds.
    /// IdCollection is the collector the object database uses.
    /// </summary>
    public abstract class KeyCollector
    {
        /// <summary>
        /// Adds every key (boxed int) of the collection.
        /// </summary>
        public abstract void AddRange(ICollection keys);
    }
}
