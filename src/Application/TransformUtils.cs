using UnityEngine;

namespace Application
{
    /// <summary>
    /// Static helpers for transforms, vectors, components and colours. Names as the callers spell them;
    /// several are synonyms. Vector3 helpers return a modified copy; Transform helpers change the transform.
    /// "Position" names work in world space, "Local" names and SetZ/ys/c/setZ on a Transform in local space.
    /// </summary>
    public static class TransformUtils
    {
        // ---- Vector3 copies with one component replaced

        public static Vector3 WithX(Vector3 v, float x)
        {
            v.x = x;
            return v;
        }

        public static Vector3 WithY(Vector3 v, float y)
        {
            v.y = y;
            return v;
        }

        public static Vector3 WithZ(Vector3 v, float z)
        {
            v.z = z;
            return v;
        }

        public static Vector3 withX(Vector3 v, float x)
        {
            return WithX(v, x);
        }

        public static Vector3 withY(Vector3 v, float y)
        {
            return WithY(v, y);
        }

        public static Vector3 A(Vector3 v, float x)
        {
            return WithX(v, x);
        }

        public static Vector3 setX(Vector3 v, float x)
        {
            return WithX(v, x);
        }

        public static Vector3 getNewPositionX(Vector3 v, float x)
        {
            return WithX(v, x);
        }

        public static Vector3 SetY(Vector3 v, float y)
        {
            return WithY(v, y);
        }

        public static Vector3 setY(Vector3 v, float y)
        {
            return WithY(v, y);
        }

        public static Vector3 ys(Vector3 v, float y)
        {
            return WithY(v, y);
        }

        public static Vector3 ChangeY(Vector3 v, float y)
        {
            return WithY(v, y);
        }

        public static Vector3 SetZ(Vector3 v, float z)
        {
            return WithZ(v, z);
        }

        public static Vector3 changedToZ(Vector3 v, float z)
        {
            return WithZ(v, z);
        }

        public static Vector3 offsetX(Vector3 v, float dx)
        {
            v.x += dx;
            return v;
        }

        // the scale stretched along X (DropDownListMesh: a list button as wide as the list)
        public static Vector3 Scale(Vector3 v, float factor)
        {
            v.x *= factor;
            return v;
        }

        // ---- Transform positions

        public static void SetPositionX(Transform t, float x)
        {
            t.position = WithX(t.position, x);
        }

        public static void SetPositionY(Transform t, float y)
        {
            t.position = WithY(t.position, y);
        }

        public static void SetPositionZ(Transform t, float z)
        {
            t.position = WithZ(t.position, z);
        }

        public static void setPositionZ(Transform t, float z)
        {
            SetPositionZ(t, z);
        }

        /// <summary>
        /// Sets the world z.
        /// </summary>
        public static void A(Transform t, float z)
        {
            SetPositionZ(t, z);
        }

        public static void SetLocalY(Transform t, float y)
        {
            t.localPosition = WithY(t.localPosition, y);
        }

        public static void c(Transform t, float y)
        {
            SetLocalY(t, y);
        }

        public static void SetZ(Transform t, float z)
        {
            t.localPosition = WithZ(t.localPosition, z);
        }

        public static void setZ(Transform t, float z)
        {
            SetZ(t, z);
        }

        public static void ys(Transform t, float z)
        {
            SetZ(t, z);
        }

        /// <summary>
        /// Shifts the local y by dy (start offset of a popup that then slides back in).
        /// </summary>
        public static void MoveObject(Transform t, float dy)
        {
            Vector3 p = t.localPosition;
            p.y += dy;
            t.localPosition = p;
        }

        public static void addAlphaDeltaPosition(Transform t, float dy)
        {
            MoveObject(t, dy);
        }

        // setters of the Gameplay.Transform{Move,Shift,Warp}Tween property tweens: local x, y, z
        public static void Move(Transform t, float x)
        {
            t.localPosition = WithX(t.localPosition, x);
        }

        public static void Shift(Transform t, float y)
        {
            t.localPosition = WithY(t.localPosition, y);
        }

        public static void Warp(Transform t, float z)
        {
            t.localPosition = WithZ(t.localPosition, z);
        }

        /// <summary>
        /// Sets the local scale.
        /// </summary>
        public static void Set(Transform t, Vector3 scale)
        {
            t.localScale = scale;
        }

        /// <summary>
        /// Turns the transform around z by <c>degreesPerSecond</c> times this frame's real time.
        /// </summary>
        public static void FastRotate(Transform t, float degreesPerSecond)
        {
            Vector3 angles = t.localEulerAngles;
            angles.z = (angles.z + degreesPerSecond * GameTime.RawDeltaTime()) % 360f;
            t.localEulerAngles = angles;
        }

        // ---- RectTransform size

        public static void setSizeDeltaX(RectTransform rt, float width)
        {
            rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
        }

        public static void setSizeDeltaY(RectTransform rt, float height)
        {
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
        }

        // The same first sizing of a text created in code, under several names: the rect width, as
        // TextObjectTMP._unSerializeImpl does for a text loaded from data (setRectTransformWidth(1)).
        public static void A(RectTransform rt, float width)
        {
            setSizeDeltaX(rt, width);
        }

        public static void initSize(RectTransform rt, float width)
        {
            setSizeDeltaX(rt, width);
        }

        public static void Scale(RectTransform rt, float width)
        {
            setSizeDeltaX(rt, width);
        }

        public static void SetUniformScale(RectTransform rt, float width)
        {
            setSizeDeltaX(rt, width);
        }

        public static void setTotalHeight(RectTransform rt, float width)
        {
            setSizeDeltaX(rt, width);
        }

        // ---- hierarchy

        public static void SetParent(GameObject parent, GameObject child, bool worldPositionStays)
        {
            child.transform.SetParent(parent != null ? parent.transform : null, worldPositionStays);
        }

        public static void addChild(GameObject parent, GameObject child)
        {
            SetParent(parent, child, false);
        }

        /// <summary>
        /// The direct child (or path) of that name, or null.
        /// </summary>
        public static Transform FindChild(Transform parent, string name)
        {
            return parent.Find(name);
        }

        /// <summary>
        /// Depth-first search of the whole subtree for a descendant of that name, or null.
        /// </summary>
        public static Transform findInChildren(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                Transform found = findInChildren(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // ---- components: every getter adds the component when it is missing

        public static T getOrAddComponent<T>(GameObject owner) where T : Component
        {
            T component = owner.GetComponent<T>();
            if (component == null)
            {
                component = owner.AddComponent<T>();
            }
            return component;
        }

        public static T getOrAddComponent<T>(Component owner) where T : Component
        {
            return getOrAddComponent<T>(owner.gameObject);
        }

        public static T GetOrAddComponent<T>(GameObject owner) where T : Component
        {
            return getOrAddComponent<T>(owner);
        }

        public static T getComponent<T>(Component owner) where T : Component
        {
            return getOrAddComponent<T>(owner.gameObject);
        }

        public static T GetComponent<T>(Component owner) where T : Component
        {
            return getOrAddComponent<T>(owner.gameObject);
        }

        public static T updateComponent<T>(Component owner) where T : Component
        {
            return getOrAddComponent<T>(owner.gameObject);
        }

        public static T MyAddComponent<T>(Component owner) where T : Component
        {
            return getOrAddComponent<T>(owner.gameObject);
        }

        public static T A<T>(Component owner) where T : Component
        {
            return getOrAddComponent<T>(owner.gameObject);
        }

        public static T addComponent<T>(Component owner) where T : Component
        {
            return owner.gameObject.AddComponent<T>();
        }

        // ---- arrays

        /// <summary>
        /// Index of the value in the array, or -1.
        /// </summary>
        public static int A<T>(T[] array, T value)
        {
            return System.Array.IndexOf(array, value);
        }

        // ---- colours packed as 0xRRGGBBAA

        public static uint ColorToUInt(Color color)
        {
            return ((uint)toByte(color.r) << 24) | ((uint)toByte(color.g) << 16) | ((uint)toByte(color.b) << 8) | toByte(color.a);
        }

        public static Color UIntToColor(uint value)
        {
            return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
        }

        private static uint toByte(float channel)
        {
            return (uint)Mathf.Round(Mathf.Clamp01(channel) * 255f);
        }
    }
}
