/*
 * Wraps a loaded Unity asset with its name. As a CacheKey it reports the asset's runtime type, and
 * Release forwards Release<T> with this name to Application.Game2.Profile.
 */
using System;
using ni.utils.str;
using UnityEngine;

namespace App.Events {

    public class ResourceHandle<T> : Game.CacheKey where T : UnityEngine.Object {

        private T asset;

        private Type assetType;

        public ResourceHandle(T asset, Str name) {
            this.asset = asset;
            this.name = name;
            // The runtime type can be more specific than T; the keys stored by
            // ResourceManager.Register use typeof(T) instead.
            assetType = this.asset.GetType();
        }

        public void Release() {
            Application.Game2.Profile.Release<T>(name);
        }

        public T Asset() {
            return asset;
        }

        public T B() {
            return asset;
        }

        public T getValue() {
            return asset;
        }

        public Str Key() {
            return name;
        }

        public override Type KeyType() {
            return assetType;
        }

    }
}
