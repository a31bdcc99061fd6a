// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode): named scenes holding root objects; loading makes an empty scene.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle
        {
            get { return m_Handle; }
        }

        public string name
        {
            get
            {
                SceneData data = Scenes.Get(m_Handle);
                return data == null ? null : data.Name;
            }
        }

        public bool IsValid()
        {
            return Scenes.Get(m_Handle) != null;
        }

        public override bool Equals(object other)
        {
            // Unity's Scene also defines the == and != operators; here only Equals and GetHashCode
            // compare handles.
            return other is Scene && ((Scene)other).m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }

    public static class SceneManager
    {
        // the loaded scenes (DontDestroyOnLoad is not counted)
        public static int sceneCount
        {
            get { return Scenes.Loaded.Count; }
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = Scenes.Get(scene.handle);
            if (data == null || !data.Loaded || data.Handle == Scenes.DontDestroyOnLoadHandle)
            {
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
            }
            Scenes.ActiveHandle = data.Handle;
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= Scenes.Loaded.Count)
            {
                throw new ArgumentException("SceneManager.GetSceneAt: index out of range");
            }
            return new Scene(Scenes.Loaded[index].Handle);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData data in Scenes.Loaded)
            {
                if (data.Name == name)
                {
                    return new Scene(data.Handle);
                }
            }
            return default(Scene);
        }

        public static Scene CreateScene(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                throw new ArgumentException("sceneName is null or empty");
            }
            if (GetSceneByName(sceneName).IsValid())
            {
                throw new ArgumentException("Cannot create a scene with the name '" + sceneName + "': a scene with that name already exists.");
            }
            return new Scene(Scenes.Add(sceneName, true).Handle);
        }

        // no scene files here: the loaded scene starts empty. Single takes effect at the end of the frame
        // (or at the start of the next PlayerHost.Frame when called between frames), as in Unity.
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Additive)
            {
                // The added scene counts as loaded at once, whereas Unity's LoadScene finishes the
                // load in the next frame in either mode.
                Scenes.Add(sceneName, true);
                return;
            }
            Scenes.RequestSingleLoad(sceneName);
        }

        // the scene's objects are destroyed (at the end of the frame). As in Unity, the last loaded scene cannot be
        // unloaded: an error is logged, null returned, and the scene keeps its objects.
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = Scenes.Get(scene.handle);
            if (data == null || !data.Loaded || data.Handle == Scenes.DontDestroyOnLoadHandle)
            {
                throw new ArgumentException("Scene to unload is invalid");
            }
            if (Scenes.Loaded.Count <= 1)
            {
                Debug.LogError("Unloading the last loaded scene " + data.Name + " is not supported. Please use SceneManager.LoadScene() to switch to another scene.");
                return null;
            }
            foreach (GameObject root in Scenes.RootsOf(data.Handle))
            {
                Object.Destroy(root);
            }
            Scenes.Remove(data);
            return new AsyncOperation();
        }
    }

    internal sealed class SceneData
    {
        public int Handle;
        public string Name;
        public bool Loaded;
    }
}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    // the scenes of the player: the loaded ones in order, the active one, and DontDestroyOnLoad
    internal static class Scenes
    {
        public const int DontDestroyOnLoadHandle = -1;
        /// <summary>
        /// The player starts in one empty scene of this name, whereas a Unity player starts in the
        /// first scene of its build settings.
        /// </summary>
        private const string FirstSceneName = "Main";

        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        private static readonly SceneData s_DontDestroyOnLoad = new SceneData { Handle = DontDestroyOnLoadHandle, Name = "DontDestroyOnLoad", Loaded = true };
        private static int s_NextHandle = 1;
        private static string s_PendingSingleLoad;
        private static SceneData s_PendingScene;

        internal static int ActiveHandle;

        static Scenes()
        {
            Reset();
        }

        public static SceneData Get(int handle)
        {
            if (handle == DontDestroyOnLoadHandle)
            {
                return s_DontDestroyOnLoad;
            }
            foreach (SceneData data in Loaded)
            {
                if (data.Handle == handle)
                {
                    return data;
                }
            }
            return s_PendingScene != null && s_PendingScene.Handle == handle ? s_PendingScene : null;
        }

        public static SceneData Add(string name, bool loaded)
        {
            SceneData data = new SceneData { Handle = s_NextHandle++, Name = name, Loaded = loaded };
            Loaded.Add(data);
            return data;
        }

        public static void Remove(SceneData data)
        {
            Loaded.Remove(data);
            data.Loaded = false;
            if (ActiveHandle == data.Handle && Loaded.Count > 0)
            {
                ActiveHandle = Loaded[0].Handle;
            }
        }

        public static List<GameObject> RootsOf(int handle)
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in PlayerLoop.AllGameObjects())
            {
                if (go.m_Transform.m_Parent == null && go.m_SceneHandle == handle && !go.m_Destroyed)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        public static void RequestSingleLoad(string name)
        {
            s_PendingSingleLoad = name;
            s_PendingScene = new SceneData { Handle = s_NextHandle++, Name = name, Loaded = false };
            Loaded.Add(s_PendingScene);
        }

        // a Single load: every object outside DontDestroyOnLoad goes, the new scene is the only one and active
        public static void ApplyPendingLoad()
        {
            if (s_PendingSingleLoad == null)
            {
                return;
            }
            SceneData scene = s_PendingScene;
            s_PendingSingleLoad = null;
            s_PendingScene = null;
            foreach (GameObject go in PlayerLoop.AllGameObjects())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_SceneHandle != DontDestroyOnLoadHandle)
                {
                    Object.DestroyImmediate(go);
                }
            }
            foreach (SceneData data in Loaded.ToArray())
            {
                if (data != scene)
                {
                    data.Loaded = false;
                    Loaded.Remove(data);
                }
            }
            scene.Loaded = true;
            ActiveHandle = scene.Handle;
            Time.LevelLoaded();
        }

        public static void Reset()
        {
            Loaded.Clear();
            s_PendingSingleLoad = null;
            s_PendingScene = null;
            s_NextHandle = 1;
            ActiveHandle = Add(FirstSceneName, true).Handle;
        }
    }
}
