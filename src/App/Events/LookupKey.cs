/*
 * Cache key whose type and name are set after construction, so one instance can be refilled and
 * reused for dictionary lookups.
 */
using System;
using ni.utils.str;

namespace App.Events {

    public class LookupKey : Game.CacheKey {

        private Type keyType;

        public void SetName(Str name) {
            this.name = name;
        }

        public void SetType(Type type) {
            keyType = type;
        }

        public override Type KeyType() {
            return keyType;
        }

    }
}
