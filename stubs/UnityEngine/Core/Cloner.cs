// Part of the UnityEngine.Object stand-in: Instantiate's copy. A GameObject is copied with its children and
// components; a component's serialized fields (the stand-ins' own state, a script's public fields) are copied
// deep, and references into the copied hierarchy point into the copy, as Unity's Instantiate does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.StandIn;

namespace UnityEngine {
    internal static class Cloner {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject CloneHierarchy(GameObject source) {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = Mirror(source, null, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach (var pair in pairs) {
                CopyFields(pair.Key, pair.Value, map, pair.Key.GetType());
            }
            if (source.transform.parent != null) {
                copy.transform.position = source.transform.position;
                copy.transform.rotation = source.transform.rotation;
            }
            var all = copy.GetComponentsInChildren<Transform>(true);
            if (Engine.building == null) {
                foreach (Transform t in all) {
                    t.gameObject.suspended = false;
                }
            }
            return copy;
        }

        static GameObject Mirror(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs) {
            var go = new GameObject(source.name);
            go.suspended = true;
            if (Engine.building != null && !Engine.building.Contains(go)) {
                Engine.building.Add(go);
            }
            go.tag = source.tag;
            go.layer = source.layer;
            if (!source.activeSelf) {
                go.SetActive(false);
            }
            if (parent != null) {
                go.transform.SetParent(parent, false);
            }
            map[source] = go;
            foreach (Component c in source.components) {
                Component copy = c is Transform ? (c.GetType() == typeof(Transform) ? go.transform : go.AddComponent(c.GetType())) : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) {
                    go.AttachComponent(copy);
                }
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.children) {
                Mirror(child.gameObject, go.transform, map, pairs);
            }
            return go;
        }

        internal static ScriptableObject CloneAsset(ScriptableObject source) {
            var copy = (ScriptableObject)Activator.CreateInstance(source.GetType(), true);
            CopyFields(source, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), source.GetType());
            copy.name = source.name + "(Clone)";
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, Type type) {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
                bool standIn = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Fields)) {
                    // Of a script's own fields only public ones are copied, so a private field
                    // marked SerializeField keeps its default in the clone, while Unity copies it;
                    // a ScriptableObject instead gets every non-public field copied, serialized or
                    // not.
                    if (f.IsNotSerialized || f.IsInitOnly || (!standIn && !f.IsPublic && !(from is ScriptableObject))) {
                        continue;
                    }
                    f.SetValue(to, Copy(f.GetValue(from), map));
                }
            }
        }

        static object Copy(object value, Dictionary<object, object> map) {
            if (value == null || value is string || value is Delegate || value.GetType().IsPrimitive || value.GetType().IsEnum) {
                return value;
            }
            if (map.TryGetValue(value, out object mapped)) {
                return mapped;
            }
            if (value is Object) {
                return value;
            }
            Type type = value.GetType();
            if (value is Array array) {
                Array copy = (Array)array.Clone();
                map[value] = copy;
                for (int i = 0; i < copy.Length; i++) {
                    copy.SetValue(Copy(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && type.IsGenericType) {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in list) {
                    copy.Add(Copy(item, map));
                }
                return copy;
            }
            // Dictionaries are copied entry by entry here, though Unity does not serialize
            // dictionary fields and so does not carry them into a clone.
            if (value is IDictionary dict && type.IsGenericType) {
                var copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry e in dict) {
                    copy[e.Key] = Copy(e.Value, map);
                }
                return copy;
            }
            if (type.IsValueType && type.Namespace == "UnityEngine") {
                return value;
            }
            // An object of a non-serializable class ends up shared by original and clone; Unity
            // does not serialize such a field, so its clone keeps its own initial value.
            if (!type.IsValueType && !type.IsSerializable && type.Assembly != typeof(Object).Assembly) {
                return value;
            }
            object clone = RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType) {
                map[value] = clone;
            }
            CopyFields(value, clone, map, type);
            return clone;
        }
    }
}
