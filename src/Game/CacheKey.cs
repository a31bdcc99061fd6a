/*
 * Base for dictionary keys that identify an entry by a runtime type plus a name. Subclasses supply
 * the type through KeyType, and equality and hashing both use the type and the name.
 */
using System;
using ni.utils.str;

namespace Game {

    public abstract class CacheKey {

        protected Str name;

        public abstract Type KeyType();

        public override bool Equals(object obj) {
            CacheKey other = (CacheKey)obj;
            if (KeyType() != other.KeyType()) {
                return false;
            }

            if (name != other.name) {
                return false;
            }

            return true;
        }

        public override int GetHashCode() {
            int hash = KeyType().GetHashCode();
            if (name != null) {
                // A null name leaves the hash as the type's hash alone; otherwise the type hash is
                // scaled by 397 before the name's string hash is XORed in.
                hash = (hash * 397) ^ name.String.GetHashCode();
            }

            return hash;
        }
        
    }
}
