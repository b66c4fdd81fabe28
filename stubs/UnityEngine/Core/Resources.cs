// Stand-in for UnityEngine.Resources: loads the game's data from the Resources folder copied next to the program.
// <path>.json is a ScriptableObject asset (fields by name, "$type" when the class isn't the one asked for) or a
// prefab ("components" by type with their fields, "children"); other text files are TextAssets; art and sound are
// blank placeholders named after the path. An asset is loaded once and the same object handed out again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {
    public static class Resources {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly string[] soundExtensions = { ".wav", ".ogg", ".mp3" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".psd" };

        internal static string Root {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static T Load<T>(string path) where T : Object {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path) {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance) {
            string key = path + "|" + systemTypeInstance.Name;
            if (loaded.TryGetValue(key, out Object cached) && cached) {
                return cached;
            }
            Object asset = LoadFresh(path, systemTypeInstance);
            if (asset != null) {
                loaded[key] = asset;
            }
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) {
                return new T[0];
            }
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/'))
                .Select(f => f.Substring(0, f.Length - Path.GetExtension(f).Length))
                .Distinct()
                .Select(p => Load(p, typeof(T)) as T)
                .Where(a => a != null)
                .ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object {
            return loaded.Values.OfType<T>().Concat(Object.FindObjectsOfType<T>()).Distinct().ToArray();
        }

        static Object LoadFresh(string path, Type type) {
            string file = FindFile(path);
            string name = Path.GetFileName(path);
            string ext = file == null ? "" : Path.GetExtension(file).ToLowerInvariant();
            bool blankArt = !typeof(GameObject).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type)
                && !typeof(TextAsset).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(Object);
            // Art and sound types get a blank placeholder named after the path even when no file
            // exists there, unlike Unity, which returns null for a path that holds no asset.
            if (blankArt || soundExtensions.Contains(ext) || imageExtensions.Contains(ext)) {
                Type artType = type != typeof(Object) ? type : soundExtensions.Contains(ext) ? typeof(AudioClip) : typeof(Texture2D);
                Object art = (Object)Activator.CreateInstance(artType, true);
                art.name = name;
                return art;
            }
            if (file == null) {
                return null;
            }
            string text = File.ReadAllText(file);
            if (ext != ".json" || typeof(TextAsset).IsAssignableFrom(type)) {
                return typeof(TextAsset).IsAssignableFrom(type) || type == typeof(Object) ? new TextAsset { text = text, name = name } : null;
            }
            using (JsonDocument doc = JsonDocument.Parse(text, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })) {
                JsonElement root = doc.RootElement;
                if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("components", out _)) {
                    GameObject prefab = AssetReader.BuildPrefab(root, name);
                    if (typeof(Component).IsAssignableFrom(type)) {
                        return prefab.GetComponent(type);
                    }
                    return prefab;
                }
                if (type == typeof(Object) && (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("$type", out _))) {
                    return new TextAsset { text = text, name = name };
                }
                Type assetType = root.TryGetProperty("$type", out JsonElement t) ? AssetReader.FindType(t.GetString()) : type;
                if (assetType == null || !type.IsAssignableFrom(assetType) || !typeof(ScriptableObject).IsAssignableFrom(assetType)) {
                    return null;
                }
                var asset = (ScriptableObject)Activator.CreateInstance(assetType, true);
                asset.name = name;
                loaded[path + "|" + type.Name] = asset;
                AssetReader.Fill(asset, root, null);
                return asset;
            }
        }

        static string FindFile(string path) {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) {
                return null;
            }
            return Directory.GetFiles(dir)
                .Where(f => Path.GetFileName(f).StartsWith(name + ".", StringComparison.Ordinal) && Path.GetFileNameWithoutExtension(f) == name)
                .OrderBy(f => Path.GetExtension(f) == ".json" ? 0 : 1)
                .FirstOrDefault();
        }
    }
}
