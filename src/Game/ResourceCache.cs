/*
 * Per-locale store of loaded resource handles, keyed by type and name, plus a list of assets that
 * Clear unloads explicitly before emptying both collections.
 */
using System.Collections.Generic;
using ni.utils.str;
using UnityEngine;

namespace Game {

    public class ResourceCache {

        private readonly Str locale;

        /// <summary>
        /// Keys and values are both CacheKey, so a stored handle can be found with a reused
        /// LookupKey that compares equal to its stored key.
        /// </summary>
        public readonly Dictionary<CacheKey, CacheKey> cache = new Dictionary<CacheKey, CacheKey>(1000);

        public readonly List<Object> loadedAssets = new List<Object>();

        public ResourceCache(Str locale) {
            this.locale = locale;
        }
        
        public Str Locale() {
            return locale;
        }

        public Str A() {
            return locale;
        }

        public void Clear() {
            for (int i = 0; i < loadedAssets.Count; i++) {
                UnityEngine.Resources.UnloadAsset(loadedAssets[i]);
            }

            loadedAssets.Clear();
            cache.Clear();
        }

    }
}
