// Stand-in for the copying behind UnityEngine.Object.Instantiate: a GameObject tree is rebuilt with its components' fields copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Fields are copied as Unity serializes them: for the game's components the public and [SerializeField] fields
    // (others keep what the constructor gave), for the engine's own components all their state. Arrays, lists and
    // [Serializable] classes are copied; references to objects inside the copied tree point to their copies.
    internal static class Cloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component == null)
            {
                return original.CloneAsset();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            GameObject source = go ?? component.m_GameObject;
            GameObject copy = CloneTree(source, parent, worldPositionStays, map);
            return go != null ? (Object)copy : map[component];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, bool worldPositionStays, Dictionary<Object, Object> map)
        {
            List<GameObject> built = new List<GameObject>();
            GameObject root = Build(source, map, built);
            root.m_Name = source.m_Name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
                }
            }

            Transform rootTransform = root.m_Transform;
            Transform sourceTransform = source.m_Transform;
            if (parent == null || worldPositionStays)
            {
                Vector3 worldPosition = sourceTransform.position;
                Quaternion worldRotation = sourceTransform.rotation;
                rootTransform.SetParent(parent, false);
                rootTransform.position = worldPosition;
                rootTransform.rotation = worldRotation;
            }
            else
            {
                rootTransform.SetParent(parent, false);
            }

            foreach (GameObject go in built)
            {
                go.m_Building = false;
            }
            if (root.activeInHierarchy)
            {
                root.NotifyActivation();
            }
            return root;
        }

        private static GameObject Build(GameObject source, Dictionary<Object, Object> map, List<GameObject> built)
        {
            GameObject copy = new GameObject(source.m_Name, true);
            built.Add(copy);
            map[source] = copy;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_ActiveSelf = source.m_ActiveSelf;
            foreach (Component component in source.m_Components.ToArray())
            {
                Component made = component is Transform ? (component is RectTransform ? copy.AddComponent(typeof(RectTransform)) : copy.m_Transform) : copy.AddComponentNoRequire(component.GetType());
                map[component] = made;
            }
            Transform sourceTransform = source.m_Transform;
            copy.m_Transform.m_LocalPosition = sourceTransform.m_LocalPosition;
            copy.m_Transform.m_LocalRotation = sourceTransform.m_LocalRotation;
            copy.m_Transform.m_LocalScale = sourceTransform.m_LocalScale;
            foreach (Transform child in sourceTransform.m_Children.ToArray())
            {
                GameObject childCopy = Build(child.m_GameObject, map, built);
                childCopy.m_Transform.m_Parent = copy.m_Transform;
                copy.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return copy;
        }

        private static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            if (source is Behaviour)
            {
                ((Behaviour)copy).SetEnabledQuiet(((Behaviour)source).enabled);
            }
            for (Type type = source.GetType(); type != null && !IsBaseEngineType(type); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in type.GetFields(InstanceFields))
                {
                    if (field.IsInitOnly || field.IsLiteral)
                    {
                        continue;
                    }
                    if (!engineType && !IsSerialized(field))
                    {
                        continue;
                    }
                    field.SetValue(copy, CopyValue(field.GetValue(source), map, 0));
                }
            }
        }

        private static bool IsBaseEngineType(Type type)
        {
            return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Transform);
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsNotSerialized)
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the copy here, whereas Unity's serializer gives a
            // serialized field of a [Serializable] class or list type a new instance instead of
            // null.
            if (value == null)
            {
                return null;
            }
            Object unityObject = value as Object;
            if (!ReferenceEquals(unityObject, null))
            {
                Object mapped;
                return map.TryGetValue(unityObject, out mapped) ? mapped : unityObject;
            }
            Type type = value.GetType();
            // Past depth 8 this stub hands back the nested object itself, so the copy shares it
            // with the original, whereas Unity's serializer stops at its own nesting limit and
            // does not share objects.
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType || depth > 8)
            {
                return value;
            }
            if (type.IsArray)
            {
                Array array = (Array)value;
                // Unity does not serialize multidimensional arrays, so in Unity such a field keeps
                // its constructor value in the copy; this stub makes a shallow clone instead.
                if (array.Rank != 1)
                {
                    return array.Clone();
                }
                Array result = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return result;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)value;
                IList result = (IList)Activator.CreateInstance(type, list.Count);
                foreach (object item in list)
                {
                    result.Add(CopyValue(item, map, depth + 1));
                }
                return result;
            }
            if (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object result = Activator.CreateInstance(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(InstanceFields))
                    {
                        if (!field.IsInitOnly && !field.IsLiteral && IsSerialized(field))
                        {
                            field.SetValue(result, CopyValue(field.GetValue(value), map, depth + 1));
                        }
                    }
                }
                return result;
            }
            // Any other reference, such as a Dictionary, a delegate or a class without
            // [Serializable], is passed over as is, so the copy shares it with the original,
            // whereas Unity does not serialize these and leaves the copy's field at what its
            // constructor gave.
            return value;
        }

        private sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(Object x, Object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
