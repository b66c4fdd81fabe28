// Part of the UnityEngine.Resources stand-in: sets an object's fields by name from JSON, as Unity's serializer
// would from an asset file, and builds prefab templates. A reference is a Resources path, or "#" (the prefab's
// root) / "#Child/Grandchild" (a child of the prefab); a component field takes that object's component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
    internal static class AssetReader {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static Type FindType(string name) {
            if (types.TryGetValue(name, out Type found)) {
                return found;
            }
            if (types.Count == 0) {
                try {
                    Assembly.Load("Assembly-CSharp");
                } catch (System.IO.IOException) {
                }
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                Type[] all;
                try {
                    all = a.GetTypes();
                } catch (ReflectionTypeLoadException e) {
                    all = e.Types.Where(t => t != null).ToArray();
                }
                found = all.FirstOrDefault(t => (t.FullName == name || t.Name == name) && typeof(Object).IsAssignableFrom(t));
                if (found != null) {
                    break;
                }
            }
            types[name] = found;
            return found;
        }

        internal static GameObject BuildPrefab(JsonElement root, string name) {
            var fills = new List<KeyValuePair<Component, JsonElement>>();
            GameObject prefab = Build(root, name, null, fills);
            foreach (var fill in fills) {
                Fill(fill.Key, fill.Value, prefab);
            }
            return prefab;
        }

        static GameObject Build(JsonElement json, string name, Transform parent, List<KeyValuePair<Component, JsonElement>> fills) {
            var go = new GameObject(json.TryGetProperty("name", out JsonElement n) ? n.GetString() : name, true);
            if (parent != null) {
                go.transform.SetParent(parent, false);
            }
            if (json.TryGetProperty("tag", out JsonElement tag)) {
                go.tag = tag.GetString();
            }
            if (json.TryGetProperty("layer", out JsonElement layer)) {
                go.layer = layer.ValueKind == JsonValueKind.Number ? layer.GetInt32() : LayerMask.NameToLayer(layer.GetString());
            }
            if (json.TryGetProperty("active", out JsonElement active) && !active.GetBoolean()) {
                go.SetActive(false);
            }
            if (json.TryGetProperty("position", out JsonElement position)) {
                go.transform.localPosition = (Vector3)Convert(position, typeof(Vector3), null);
            }
            if (json.TryGetProperty("scale", out JsonElement scale)) {
                go.transform.localScale = (Vector3)Convert(scale, typeof(Vector3), null);
            }
            foreach (JsonElement c in json.GetProperty("components").EnumerateArray()) {
                string typeName = c.GetProperty("type").GetString();
                Type type = FindType(typeName);
                if (type == null) {
                    Debug.LogError("Prefab " + go.name + ": no component type " + typeName);
                    continue;
                }
                Component component = go.transform.GetType() == type ? go.transform : go.AddComponent(type);
                fills.Add(new KeyValuePair<Component, JsonElement>(component, c));
            }
            if (json.TryGetProperty("children", out JsonElement children)) {
                foreach (JsonElement child in children.EnumerateArray()) {
                    Build(child, "GameObject", go.transform, fills);
                }
            }
            return go;
        }

        /// <summary>
        /// Unlike Unity's serializer, which writes only public or [SerializeField] fields, this
        /// sets any instance field by name, private ones included, and falls back to a writable
        /// property of that name; a name that matches neither is logged as an error.
        /// </summary>
        internal static void Fill(object target, JsonElement json, GameObject prefab) {
            Type type = target.GetType();
            Defaults(target, 0);
            foreach (JsonProperty p in json.EnumerateObject()) {
                if (p.Name == "$type" || (p.Name == "type" && target is Component)) {
                    continue;
                }
                FieldInfo field = null;
                for (Type t = type; t != null && field == null; t = t.BaseType) {
                    field = t.GetField(p.Name, Fields | BindingFlags.DeclaredOnly);
                }
                try {
                    if (field != null) {
                        field.SetValue(target, Convert(p.Value, field.FieldType, prefab));
                        continue;
                    }
                    PropertyInfo property = type.GetProperty(p.Name, Fields);
                    if (property != null && property.CanWrite) {
                        property.SetValue(target, Convert(p.Value, property.PropertyType, prefab));
                        continue;
                    }
                } catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is ArgumentException || e is InvalidCastException) {
                    Debug.LogError("Asset field " + type.Name + "." + p.Name + ": " + e.Message);
                    continue;
                }
                Debug.LogError("Asset field " + type.Name + "." + p.Name + " doesn't exist");
            }
        }

        // Unity's serializer never leaves a script's serialized field null: strings are empty, arrays and lists
        // empty, serializable classes made.
        static void Defaults(object target, int depth) {
            // Only public fields get defaults here, so a private [SerializeField] field left null
            // stays null, while Unity's serializer would fill it too.
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(target) != null) {
                        continue;
                    }
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) {
                        f.SetValue(target, "");
                    } else if (ft.IsArray) {
                        f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    } else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
                        f.SetValue(target, Activator.CreateInstance(ft));
                    } else if (depth < 4 && ft.IsClass && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) {
                        object value = Activator.CreateInstance(ft);
                        Defaults(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
            }
        }

        internal static object Convert(JsonElement json, Type type, GameObject prefab) {
            if (json.ValueKind == JsonValueKind.Null) {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type)) {
                return Reference(json.GetString(), type, prefab);
            }
            if (type == typeof(string)) {
                return json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText();
            }
            if (type.IsEnum) {
                return json.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, json.GetInt32()) : Enum.Parse(type, json.GetString().Replace("|", ","), true);
            }
            if (type.IsPrimitive || type == typeof(decimal)) {
                if (type == typeof(bool)) {
                    return json.GetBoolean();
                }
                return System.Convert.ChangeType(json.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (type.IsArray) {
                Type element = type.GetElementType();
                JsonElement[] items = json.EnumerateArray().ToArray();
                Array array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) {
                    array.SetValue(Convert(items[i], element, prefab), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in json.EnumerateArray()) {
                    list.Add(Convert(item, type.GetGenericArguments()[0], prefab));
                }
                return list;
            }
            object value = Activator.CreateInstance(type, true);
            if (json.ValueKind == JsonValueKind.Array) {
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
                JsonElement[] items = json.EnumerateArray().ToArray();
                for (int i = 0; i < items.Length && i < fields.Length; i++) {
                    fields[i].SetValue(value, Convert(items[i], fields[i].FieldType, prefab));
                }
                return value;
            }
            Fill(value, json, prefab);
            return value;
        }

        static object Reference(string path, Type type, GameObject prefab) {
            if (path.StartsWith("#", StringComparison.Ordinal)) {
                Transform found = path.Length == 1 ? prefab.transform : prefab.transform.Find(path.Substring(1));
                if (found == null) {
                    Debug.LogError("Prefab " + prefab.name + ": no child " + path);
                    return null;
                }
                return type == typeof(GameObject) || type == typeof(Object) ? found.gameObject : (object)found.gameObject.GetComponent(type);
            }
            if (typeof(Component).IsAssignableFrom(type)) {
                return (Resources.Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            }
            return Resources.Load(path, type);
        }
    }
}
