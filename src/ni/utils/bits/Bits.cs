using System;

namespace ni.utils.bits
{
    /// <summary>A set of bit flags (pooled by EditorEvents.BitsPool, which clears it on reuse).</summary>
    public class Bits
    {
        private ulong[] myWords = new ulong[1];

        /// <summary>Resets every bit to 0.</summary>
        public void clear()
        {
            Array.Clear(myWords, 0, myWords.Length);
        }
    }
}
