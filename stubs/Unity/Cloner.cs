// Stand-in for Unity's Instantiate: clones a GameObject tree with its components and their serialized
// fields; references into the cloned tree (objects, components, arrays and lists of them, and event
// listener targets) are remapped to the clones, references outside it are kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, parent, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, (Component)pair.Value, map);
                }
                else if (pair.Key is Transform t)
                {
                    var ct = (Transform)pair.Value;
                    ct.localPosition = t.localPosition;
                    ct.localScale = t.localScale;
                    ct.localRotation = t.localRotation;
                    if (t is RectTransform rt && ct is RectTransform crt)
                    {
                        crt.sizeDelta = rt.sizeDelta;
                        crt.anchorMin = rt.anchorMin;
                        crt.anchorMax = rt.anchorMax;
                        crt.pivot = rt.pivot;
                        crt.offsetMin = rt.offsetMin;
                        crt.offsetMax = rt.offsetMax;
                    }
                }
            }
            if (copy.activeInHierarchy)
            {
                Engine.ActivationChanged(copy, true);
            }
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeSelfField = source.activeSelfField;
            map[source] = go;
            map[source.transform] = go.transform;
            go.scene = parent != null ? parent.gameObject.scene : SceneManagement.SceneManager.activeIndex;
            if (parent != null)
            {
                Engine.roots.Remove(go);
                go.transform.parentField = parent;
                parent.children.Add(go.transform);
            }
            foreach (Component c in source.components.Skip(1))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        static bool Serialized(FieldInfo f, bool engineType)
        {
            if (f.IsStatic || f.IsInitOnly && !engineType || f.IsDefined(typeof(NonSerializedAttribute)))
            {
                return false;
            }
            if (typeof(Delegate).IsAssignableFrom(f.FieldType))
            {
                return false;
            }
            return engineType || f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Cloner).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f, engineType))
                    {
                        continue;
                    }
                    f.SetValue(to, Copy(f.GetValue(from), map, engineType));
                }
            }
        }

        static object Copy(object value, Dictionary<object, object> map, bool engineType)
        {
            switch (value)
            {
                case null:
                    return null;
                case string _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out object m) ? m : o;
                case Events.UnityEventBase e:
                    return e.CloneRemapped(map);
                case Array a:
                {
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        na.SetValue(Copy(a.GetValue(i), map, engineType), i);
                    }
                    return na;
                }
                case IList l when value.GetType().IsGenericType:
                {
                    var nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object x in l)
                    {
                        nl.Add(Copy(x, map, engineType));
                    }
                    return nl;
                }
            }
            Type type = value.GetType();
            if (type.IsValueType)
            {
                return value;
            }
            if (engineType || type.IsDefined(typeof(SerializableAttribute)))
            {
                object clone = RuntimeHelpers.GetUninitializedObject(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(clone, Copy(f.GetValue(value), map, engineType));
                    }
                }
                return clone;
            }
            // A field whose class is neither [Serializable] nor from this assembly is set to null
            // here. Unity does not copy such a field, so in Unity the clone keeps whatever its
            // constructor gave it.
            return null;
        }
    }
}
