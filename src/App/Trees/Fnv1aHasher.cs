/*
 * Hashes a string to a uint by XORing in each UTF-16 char and then multiplying by a fixed
 * constant; a null string yields 0.
 */
namespace App.Trees {
    internal sealed class Fnv1aHasher {
        internal static uint ComputeHash(string text) {
            if (text == null) return default(uint);
            uint hash = 2166136261u;
            for (int index = 0; index < text.Length; index++) {
                hash ^= text[index];
                hash *= 16777619;
            }
            return hash;
        }
    }
}
