// Stand-in only (no Unity counterpart): what the Unity player itself does — runs frames, feeds input, owns paths, and keeps the live objects.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerHost
    {
        // folder whose files Resources.Load reads (null: no files, only placeholders for art)
        public static string ResourcesPath { get; set; }

        // Application.dataPath/persistentDataPath/streamingAssetsPath; the PlayerPrefs file lives here
        public static string DataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-stand-in-data");

        // one frame: Time advances, pending Start, Update, LateUpdate, OnGUI, then the deferred Destroy and scene loads
        public static void Frame(float deltaTime = 1f / 60f)
        {
            PlayerLoop.RunFrame(deltaTime);
        }

        // destroys every object and scene, resets Time, Input and the PlayerPrefs cache (the kept Screen read again)
        public static void Reset()
        {
            PlayerLoop.Reset();
        }

        // screen pixels, origin at the bottom left as in Unity
        public static void SetMousePosition(float x, float y)
        {
            Input.s_MousePosition = new Vector3(x, y, 0f);
        }

        public static void SetMouseButton(int button, bool down)
        {
            Input.SetMouseButton(button, down);
        }

        // as in Unity, Enter pressed is also a new line in the frame's input string, Backspace a "\b"
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && !Input.GetKey(key) && (key == KeyCode.Return || key == KeyCode.KeypadEnter))
            {
                AddInputString("\n");
            }
            if (down && !Input.GetKey(key) && key == KeyCode.Backspace)
            {
                AddInputString("\b");
            }
            Input.SetKey(key, down);
        }

        public static void AddInputString(string text)
        {
            Input.s_PendingInputString += text;
        }

        public static IEnumerable<GameObject> RootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in PlayerLoop.AllGameObjects())
            {
                if (go.m_Transform.m_Parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }
    }

    // the player's bookkeeping: live objects, behaviours, colliders, cameras, deferred destroys
    internal static class PlayerLoop
    {
        private struct PendingDestroy
        {
            public Object Target;
            public float DueTime;
        }

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> s_Colliders = new List<Collider>();
        internal static readonly List<Camera> s_Cameras = new List<Camera>();
        private static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();
        private static bool s_InFrame;

        public static IEnumerable<GameObject> AllGameObjects()
        {
            return s_GameObjects.ToArray();
        }

        public static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        public static void Register(Component component)
        {
            if (component is MonoBehaviour)
            {
                s_Behaviours.Add((MonoBehaviour)component);
            }
            else if (component is Collider)
            {
                s_Colliders.Add((Collider)component);
            }
            else if (component is Camera)
            {
                s_Cameras.Add((Camera)component);
            }
        }

        // a prefab asset's tree (PrefabAsset): out of the scene's objects and of the messages
        public static void TakeOutOfScene(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            Collect(root, tree);
            foreach (GameObject go in tree)
            {
                s_GameObjects.Remove(go);
                foreach (Component component in go.m_Components)
                {
                    Unregister(component);
                }
            }
        }

        private static void Unregister(Component component)
        {
            if (component is MonoBehaviour)
            {
                s_Behaviours.Remove((MonoBehaviour)component);
            }
            else if (component is Collider)
            {
                s_Colliders.Remove((Collider)component);
            }
            else if (component is Camera)
            {
                s_Cameras.Remove((Camera)component);
            }
        }

        public static void ScheduleDestroy(Object target, float delay)
        {
            PendingDestroy pending;
            pending.Target = target;
            pending.DueTime = delay > 0f ? Time.time + delay : float.NegativeInfinity;
            s_PendingDestroys.Add(pending);
        }

        public static void DestroyNow(Object target)
        {
            if (target is GameObject)
            {
                DestroyGameObject((GameObject)target);
            }
            else if (target is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (target is Component)
            {
                DestroyComponent((Component)target);
            }
            else if (!target.m_Destroyed)
            {
                target.m_Destroyed = true;
                target.OnDestroyInternal();
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component.m_Destroyed)
            {
                return;
            }
            GameObject go = component.m_GameObject;
            if (go == null || go.m_Destroying)
            {
                return;
            }
            component.OnDestroyingInternal();
            go.m_Components.Remove(component);
            Unregister(component);
            component.m_Destroyed = true;
        }

        // the whole subtree: OnDisable everywhere, then OnDestroy (parents first; what an OnDestroy moves out of the tree is spared, as in Unity), then everything is gone
        private static void DestroyGameObject(GameObject root)
        {
            if (root.m_Destroyed || root.m_Destroying)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            Collect(root, tree);
            foreach (GameObject go in tree)
            {
                go.m_Destroying = true;
            }
            foreach (GameObject go in tree)
            {
                foreach (Component component in go.m_Components.ToArray())
                {
                    component.OnActivationChanged();
                }
            }
            foreach (GameObject go in tree)
            {
                // moved out of the tree by an OnDestroy before it (as the game's mesh animator pool does): it lives on
                if (!go.m_Transform.IsChildOf(root.m_Transform))
                {
                    go.m_Destroying = false;
                    foreach (Component component in go.m_Components.ToArray())
                    {
                        component.OnActivationChanged();
                    }
                    continue;
                }
                foreach (Component component in go.m_Components.ToArray())
                {
                    component.OnDestroyingInternal();
                }
            }
            Transform parent = root.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(root.m_Transform);
                root.m_Transform.m_Parent = null;
            }
            // children made during OnDestroy go too
            tree.Clear();
            Collect(root, tree);
            foreach (GameObject go in tree)
            {
                foreach (Component component in go.m_Components)
                {
                    Unregister(component);
                    component.m_Destroyed = true;
                }
                go.m_Destroyed = true;
                s_GameObjects.Remove(go);
            }
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                Collect(child.m_GameObject, into);
            }
        }

        public static void RunFrame(float deltaTime)
        {
            if (s_InFrame)
            {
                throw new InvalidOperationException("PlayerHost.Frame called from inside a frame");
            }
            s_InFrame = true;
            try
            {
                Time.Advance(deltaTime);
                Input.BeginFrame();
                Scenes.ApplyPendingLoad();

                RunStarts();
                foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
                {
                    if (behaviour.m_Started && behaviour.m_EnableSent && !behaviour.m_Destroyed && behaviour.HasUpdate)
                    {
                        behaviour.CallUpdate();
                    }
                }
                foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
                {
                    if (behaviour.m_Started && behaviour.m_EnableSent && !behaviour.m_Destroyed && behaviour.HasLateUpdate)
                    {
                        behaviour.CallLateUpdate();
                    }
                }
                // OnGUI runs once per frame here, after LateUpdate, where Unity calls it several
                // times a frame (layout, repaint and each input event); this loop also has no
                // FixedUpdate step, which Unity runs before Update.
                foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
                {
                    if (behaviour.m_Started && behaviour.m_EnableSent && !behaviour.m_Destroyed)
                    {
                        behaviour.CallOnGUI();
                    }
                }

                RunPendingDestroys();
                Scenes.ApplyPendingLoad();
                RunPendingDestroys();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        // Start for every behaviour that is enabled and active and has not started; again for those made meanwhile
        private static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
                {
                    if (behaviour.ReadyForStart)
                    {
                        any = true;
                        behaviour.CallStart();
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        private static void RunPendingDestroys()
        {
            for (int pass = 0; pass < 100 && s_PendingDestroys.Count > 0; pass++)
            {
                List<Object> due = new List<Object>();
                for (int i = 0; i < s_PendingDestroys.Count; i++)
                {
                    if (s_PendingDestroys[i].DueTime <= Time.time)
                    {
                        due.Add(s_PendingDestroys[i].Target);
                        s_PendingDestroys.RemoveAt(i);
                        i--;
                    }
                }
                if (due.Count == 0)
                {
                    return;
                }
                foreach (Object target in due)
                {
                    if (Object.IsAlive(target))
                    {
                        DestroyNow(target);
                    }
                }
            }
        }

        public static void Reset()
        {
            s_PendingDestroys.Clear();
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                {
                    DestroyGameObject(go);
                }
            }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Colliders.Clear();
            s_Cameras.Clear();
            s_PendingDestroys.Clear();
            s_InFrame = false;
            Scenes.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.ResetCache();
            Resources.ResetCache();
            Application.Reset();
            Debug.Reset();
        }
    }
}
