/*
 * Loads Unity Resources assets and caches them as ResourceHandles. It looks in the platform's
 * current locale cache, whose assets come from "<locale>/<name>", and then in its own "Common"
 * cache, whose assets come from "Common/<name>". An asset is registered in the cache for the
 * folder it came from. Names ending in "_<n>" that are not found trigger one load of the whole
 * group, which registers the items as "<base>_0", "<base>_1" and so on, followed by a single
 * retry. All lookups share one static key object, so Release depends on the key left by its last
 * Lookup call. Sprites and text assets can also be written to disk.
 */
using ni.game.based;
using ni.utils.str;
using UnityEngine;

namespace Game {

    public class ResourceManager {

        /// <summary>
        /// Shared and mutated by every Lookup and UnloadSprite; its content is valid only until the
        /// next such call.
        /// </summary>
        private static readonly App.Events.LookupKey lookupKey = new App.Events.LookupKey();

        private static readonly Str CommonLocale = Str.create("Common");

        /// <summary>
        /// Cache for assets found under "Common", used when the locale folder lacks them or for
        /// LoadCommon.
        /// </summary>
        private readonly ResourceCache commonCache = new ResourceCache(CommonLocale);

        public ResourceManager() {
            Application.Game2.GetCoreLogger(Application.LogCategories.Core)?.Log("blue", "ResManager is up");
        }

        private void Register<T>(ResourceCache cache, Str name, App.Events.ResourceHandle<T> handle) where T : Object {
            // A fresh key is stored because the dictionary keeps the key object; storing the
            // shared lookupKey would corrupt the entry when it is next mutated.
            App.Events.LookupKey key = new App.Events.LookupKey();
            key.SetType(typeof(T));
            key.SetName(name);
            cache.cache[key] = handle;
            // Only Texture2D assets whose names contain "levelback" are tracked for explicit
            // unloading in ResourceCache.Clear.
            if (handle.Asset() is Texture2D && handle.Asset().name.Contains("levelback")) {
                cache.loadedAssets.Add(handle.Asset());
            }
        }
        
        public void UnloadAll() {
            Application.Game2.Platform.GetLocaleCache().Clear();
            commonCache.Clear();
            // After both caches drop their handles, Unity frees assets that are no longer
            // referenced and a managed collection follows.
            UnityEngine.Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }

        /// <summary>
        ///     You should call this method where you want unload your resource
        /// </summary>
        /// <param name="name"></param>
        public void UnloadSprite(Str name) {
            // The handle is looked up before removal so its asset can still be unloaded. The key
            // is then removed from both caches, whichever one held it.
            App.Events.ResourceHandle<Sprite> handle = Lookup<Sprite>(Application.Game2.Platform.GetLocaleCache(), name) ?? Lookup<Sprite>(commonCache, name);
            lookupKey.SetType(typeof(Sprite));
            lookupKey.SetName(name);
            Application.Game2.Platform.GetLocaleCache().cache.Remove(lookupKey);
            commonCache.cache.Remove(lookupKey);
            if (handle != null) {
                UnityEngine.Resources.UnloadAsset(handle.Asset());
            }
        }

        private App.Events.ResourceHandle<T> Lookup<T>(ResourceCache cache, Str name) where T : Object {
            lookupKey.SetType(typeof(T));
            lookupKey.SetName(name);
            // The key's type is typeof(T), so an entry registered under another T is not found
            // even for the same name.
            if (cache.cache.TryGetValue(lookupKey, out var found)) {
                try {
                    return (App.Events.ResourceHandle<T>)found;
                } catch (System.InvalidCastException e) {
                    throw e;
                }
            }

            return null;
        }

        public App.Events.ResourceHandle<T>[] LoadAllAssets<T>(ResourceCache cache, Str name) where T : Object {
            // Loads everything under "<locale>/<name>" at once; the caller chooses the cache, and
            // with it the folder.
            T[] assets = UnityEngine.Resources.LoadAll<T>(string.Concat(cache.Locale().String + "/" + name.String));
            App.Events.ResourceHandle<T>[] handles = new App.Events.ResourceHandle<T>[assets.Length];
            for (int i = 0; i < assets.Length; i++) {
                T asset = assets[i];
                // Items are named by index in load order. For "fx/spark" they are "fx/spark_0",
                // "fx/spark_1" and so on, which is what LoadInternal's retry then looks up.
                Str assetName = Str.create(string.Concat(name.String, "_", i));
                App.Events.ResourceHandle<T> handle = new App.Events.ResourceHandle<T>(asset, assetName);
                Register<T>(cache, assetName, handle);
                handles[i] = handle;
            }

            return handles;
        }

        public App.Events.ResourceHandle<T>[] FindAll<T>(Str name) where T : Object {
            ResourceCache localeCache = Application.Game2.Platform.GetLocaleCache();
            App.Events.ResourceHandle<T>[] handles = LoadAllAssets<T>(localeCache, name);
            // Falls back to Common only when the locale folder yields nothing.
            if (handles.Length == 0) {
                return LoadAllAssets<T>(commonCache, name);
            }

            return handles;
        }

        public App.Events.ResourceHandle<T> GetCached<T>(ResourceCache cache, Str name) where T : Object {
            return Lookup<T>(cache, name);
        }

        public App.Events.ResourceHandle<T> LoadCommon<T>(Str name) where T : Object {
            App.Events.ResourceHandle<T> handle;
            handle = Lookup<T>(commonCache, name);
            if (handle == null) {
                // Unlike Load, a missing common asset throws ConfigException instead of returning
                // null.
                T asset = UnityEngine.Resources.Load<T>("Common/" + name.String);
                if (asset == null) {
                    throw new ConfigException("Cannot load common resource: " + name);
                }

                handle = new App.Events.ResourceHandle<T>(asset, name);
                Register<T>(commonCache, name, handle);
            }

            return handle;
        }

        public App.Events.ResourceHandle<T> Load<T>(Str name) where T : Object {
            return LoadInternal<T>(name, 0);
        }

        private App.Events.ResourceHandle<T> LoadInternal<T>(Str name, int attempt) where T : Object {
            ResourceCache localeCache = Application.Game2.Platform.GetLocaleCache();
            // A locale cache with a locale name is required even when the asset ends up coming
            // from Common.
            if (localeCache == null || localeCache.Locale().String.Length == 0) {
                throw new StateException("locale == null || locale.Length == 0 ===> " + name);
            }

            // Cached entries are checked before any disk load, in the order locale then common.
            App.Events.ResourceHandle<T> handle = GetCached<T>(localeCache, name);
            if (handle == null) {
                handle = GetCached<T>(commonCache, name);
            }
            
            if (handle == null) {
                ResourceCache targetCache = localeCache;
                T asset = UnityEngine.Resources.Load<T>(string.Concat(localeCache.Locale().String, "/", name));
                if (asset == null) {
                    string commonPath = "Common/" + name;
                    targetCache = commonCache;
                    asset = UnityEngine.Resources.Load<T>(commonPath);
                }

                if (asset != null) {
                    handle = new App.Events.ResourceHandle<T>(asset, name);
                    // The asset is registered in the cache of the folder it was actually loaded
                    // from.
                    Register<T>(targetCache, name, handle);
                }
            }

            if (handle == null) {
                // attempt 1 marks the single retry after a group load, so recursion stops here and
                // the method returns null.
                if (attempt == 1) {
                    return null;
                }

                int slashIndex = name.String.LastIndexOf("/");
                int underscoreIndex = name.String.LastIndexOf("_");
                // The name must end in "_<suffix>" after its last slash. For "ui/icons/star_3",
                // folder is "ui/icons", baseName is "star" and the group is "ui/icons/star".
                if (slashIndex != -1 && underscoreIndex != -1 && underscoreIndex > slashIndex) {
                    string folder = name.String.Substring(0, slashIndex);
                    slashIndex++;
                    string baseName = name.String.Substring(slashIndex, underscoreIndex - slashIndex);
                    Str groupName = Str.create(folder + "/" + baseName);
                    // FindAll registers every group item as "<group>_<i>", so the retry can find
                    // "star_3" in a cache; if the group has fewer items, the retry returns null.
                    if (FindAll<T>(groupName).Length != 0) {
                        try {
                            handle = LoadInternal<T>(name, 1);
                        } catch (System.StackOverflowException e) {
                            Application.Game2.Errors.registerException(e);
                            throw e;
                        }
                    }
                }
            }

            return handle;
        }

        /// <summary>
        ///     Drops the resource from the caches and unloads its asset (ResourceHandle.Release)
        /// </summary>
        public void Release<T>(Str name) where T : Object {
            ResourceCache localeCache = Application.Game2.Platform.GetLocaleCache();
            // Without a locale cache only Common is searched.
            App.Events.ResourceHandle<T> handle = localeCache != null ? Lookup<T>(localeCache, name) : null;
            ResourceCache owner = localeCache;
            if (handle == null) {
                handle = Lookup<T>(commonCache, name);
                owner = commonCache;
            }

            if (handle == null) {
                return;
            }

            // lookupKey still holds (T, name) from the last Lookup call above, which is the call
            // that found this handle.
            owner.cache.Remove(lookupKey);
            owner.loadedAssets.Remove(handle.Asset());
            // GameObject assets are only dropped from the caches and are not passed to
            // UnloadAsset.
            if (!(handle.Asset() is GameObject)) {
                UnityEngine.Resources.UnloadAsset(handle.Asset());
            }
        }

        // The other names callers use for Load, LoadCommon and UnloadAll.
        public App.Events.ResourceHandle<T> get<T>(Str name) where T : Object { return Load<T>(name); }
        public App.Events.ResourceHandle<T> b<T>(Str name) where T : Object { return Load<T>(name); }
        public App.Events.ResourceHandle<T> B<T>(Str name) where T : Object { return Load<T>(name); }
        public App.Events.ResourceHandle<T> loadResource<T>(Str name) where T : Object { return Load<T>(name); }
        public App.Events.ResourceHandle<T> LoadResource<T>(Str name) where T : Object { return Load<T>(name); }
        public App.Events.ResourceHandle<T> getResource<T>(Str name) where T : Object { return Load<T>(name); }
        public App.Events.ResourceHandle<T> GetAsset<T>(Str name) where T : Object { return Load<T>(name); }
        public App.Events.ResourceHandle<T> getBundle<T>(Str name) where T : Object { return Load<T>(name); }
        public App.Events.ResourceHandle<T> loadSprite<T>(Str name) where T : Object { return Load<T>(name); }
        public App.Events.ResourceHandle<T> loadLazy<T>(Str name) where T : Object { return Load<T>(name); }
        public App.Events.ResourceHandle<T> getCommon<T>(Str name) where T : Object { return LoadCommon<T>(name); }
        public App.Events.ResourceHandle<T> getSharedResource<T>(Str name) where T : Object { return LoadCommon<T>(name); }
        public void cleanUp() { UnloadAll(); }

        public void SaveAsPng(Str name, string path) {
            Texture2D texture = CreateReadableTexture(name);
            byte[] data = texture.EncodeToPNG();
            System.IO.File.WriteAllBytes(path, data);
            BaseObject.destroy(texture);
        }

        public void SaveAsJpg(Str name, string path) {
            Texture2D texture = CreateReadableTexture(name);
            byte[] data = texture.EncodeToJPG(100);
            System.IO.File.WriteAllBytes(path, data);
            BaseObject.destroy(texture);
        }

        private Texture2D CreateReadableTexture(Str name) {
            // The copy spans the sprite's whole texture, not just the sprite's rectangle within
            // it.
            Texture2D source = Load<Sprite>(name).Asset().texture;
            // Pixels go into a new uncompressed ARGB32 texture without mipmaps, which the callers
            // encode and then destroy; the cached source stays loaded.
            Texture2D copy = new Texture2D(source.width, source.height, TextureFormat.ARGB32, false);
            copy.SetPixels(0, 0, source.width, source.height, source.GetPixels());
            copy.Apply();
            return copy;
        }

        public void ExportTextAsset(Str name, string path) {
            byte[] data = Load<TextAsset>(name).Asset().bytes;
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }

            System.IO.FileStream stream = System.IO.File.Create(path);
            // Write(byte[]) writes the raw bytes with no length prefix, so the file matches the
            // asset's bytes.
            new System.IO.BinaryWriter(stream).Write(data);
            stream.Close();
        }

    }
}
