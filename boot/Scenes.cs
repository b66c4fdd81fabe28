// The scene contents that Unity would load from the scene files (not written): each scene the code names, with
// the objects it holds, described in boot/Scenes/<name>.json in the prefab format of src/Resources; the boot
// scene comes first (build index 0). Each map scene is its "Map Container" prefab under Resources/Maps.
// Tests call the same registration.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class Scenes {
    public const string BootScene = "Boot";

    public static void Register() {
        string dir = Path.Combine(AppContext.BaseDirectory, "Scenes");
        var names = Directory.GetFiles(dir, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n == BootScene ? "" : n, StringComparer.Ordinal);
        foreach (string name in names) {
            string json = File.ReadAllText(Path.Combine(dir, name + ".json"));
            Engine.RegisterScene(name, () => Build(json, name));
        }
        string maps = Path.Combine(AppContext.BaseDirectory, "Resources", "Maps");
        foreach (string map in Directory.Exists(maps) ? Directory.GetFiles(maps, "*.json") : new string[0]) {
            string scene = Path.GetFileNameWithoutExtension(map);
            Engine.RegisterScene(scene, () => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Maps/" + scene)).name = "Map Container");
        }
    }

    // The scene file holds one object whose children are the scene's root objects.
    static void Build(string json, string name) {
        GameObject scene = Engine.Build(json, name);
        foreach (MonoBehaviour script in scene.GetComponentsInChildren<MonoBehaviour>(true)) {
            FillWidgets(script);
        }
        scene.transform.DetachChildren();
        UnityEngine.Object.DestroyImmediate(scene);
    }

    // A field the inspector would have pointed at a widget of the scene gets a blank one, a child named after it.
    static void FillWidgets(MonoBehaviour script) {
        if (script.GetType().Assembly != typeof(EventManager).Assembly) {
            return;
        }
        foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
            Type type = field.FieldType;
            bool widget = type == typeof(GameObject) ? !field.Name.ToLowerInvariant().Contains("prefab")
                : typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type.Assembly == typeof(GameObject).Assembly
                    && (type.Namespace == "UnityEngine.UI" || type == typeof(RectTransform) || type == typeof(CanvasGroup) || type == typeof(Transform));
            if (!widget || field.GetValue(script) as UnityEngine.Object) {
                continue;
            }
            var blank = new GameObject(field.Name);
            blank.transform.SetParent(script.transform, false);
            field.SetValue(script, type == typeof(GameObject) ? blank : type == typeof(Transform) ? blank.transform : (object)blank.AddComponent(type));
            // Not part of any screen: its serialized navigation left at None, no move lands on it.
            Selectable selectable = blank.GetComponent<Selectable>();
            if (selectable != null) {
                FieldInfo navigation = typeof(Selectable).GetField("m_Navigation", BindingFlags.Instance | BindingFlags.NonPublic);
                navigation.SetValue(selectable, Activator.CreateInstance(navigation.FieldType));
            }
        }
    }
}
