// Stand-in for UnityEngine.Resources: assets are the files "<path>.*" under StandIn.ResourcesPath.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        /// <summary>
        /// StandIn.Assets first; then a text or binary file becomes a TextAsset, a .json file asked for as a
        /// ScriptableObject type fills a new instance of that type. Anything else (prefabs, textures, absent
        /// files) is null.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            if (path != null && StandIn.Assets.TryGetValue(path, out Object content) && type.IsInstanceOfType(content)) return content;
            var candidates = FindFiles(path);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var json = candidates.FirstOrDefault(f => string.Equals(Path.GetExtension(f), ".json", StringComparison.OrdinalIgnoreCase));
                if (json == null) return null;
                var asset = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(File.ReadAllText(json), asset, new JsonSerializerSettings
                {
                    ObjectCreationHandling = ObjectCreationHandling.Replace,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
                asset.name = Path.GetFileNameWithoutExtension(json);
                return asset;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)) && candidates.Length > 0)
            {
                var file = candidates[0];
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            }
            return null;
        }

        /// <summary>Nothing is held to unload; the operation is finished at once.</summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        // Files named like the last part of the path (any extension), the folders matched without regard to case.
        static string[] FindFiles(string path)
        {
            if (string.IsNullOrEmpty(path)) return new string[0];
            var parts = path.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return new string[0];
            string dir = StandIn.ResourcesPath;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!Directory.Exists(dir)) return new string[0];
                dir = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
                if (dir == null) return new string[0];
            }
            if (!Directory.Exists(dir)) return new string[0];
            string name = parts[parts.Length - 1];
            return Directory.GetFiles(dir)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(Path.GetExtension(f), ".meta", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToArray();
        }
    }
}
