// Stand-in for UnityEngine's assets: TextAsset, Material, Shader, Texture, Texture2D, Font, Mesh, AnimationClip, AudioClip, AssetBundle, Caching. They hold values; nothing is drawn or played.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>A file from Resources: its bytes and their UTF-8 text.</summary>
    public class TextAsset : Object
    {
        readonly byte[] mBytes;

        internal TextAsset(byte[] bytes) { mBytes = bytes; }

        public byte[] bytes { get { return mBytes; } }

        public string text
        {
            get
            {
                var text = Encoding.UTF8.GetString(mBytes);
                return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
            }
        }

        public override string ToString() { return text; }
    }

    public class Shader : Object
    {
        static readonly HashSet<string> sKeywords = new HashSet<string>();

        public static void EnableKeyword(string keyword) { lock (sKeywords) sKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (sKeywords) sKeywords.Remove(keyword); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> mProperties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        public Color color
        {
            get { return mProperties.TryGetValue("_Color", out object c) ? (Color)c : Color.white; }
            set { mProperties["_Color"] = value; }
        }

        /// <summary>True for a property set on this material (the shaders' own lists are not known).</summary>
        public bool HasProperty(string propertyName) { return mProperties.ContainsKey(propertyName); }

        public void SetColor(string propertyName, Color color) { mProperties[propertyName] = color; }
        public void SetFloat(string propertyName, float value) { mProperties[propertyName] = value; }
        public void SetVector(string propertyName, Vector4 vector) { mProperties[propertyName] = vector; }

        internal override Object CloneAsset()
        {
            var copy = new Material(shader) { mainTexture = mainTexture };
            foreach (var pair in mProperties) copy.mProperties[pair.Key] = pair.Value;
            return copy;
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>No pixel data exists here: every sample is transparent black.</summary>
        public Color GetPixelBilinear(float u, float v) { return Color.clear; }
    }

    public class Font : Object
    {
        public Material material { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int vertexCount { get { return vertices.Length; } }
    }

    public class AnimationClip : Object
    {
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>Holds no assets: every Load is null.</summary>
    public class AssetBundle : Object
    {
        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            // The request comes back with its bundle already set. In Unity, the request's
            // assetBundle is only there once the load is done.
            return new AssetBundleCreateRequest { assetBundle = new AssetBundle() };
        }

        public Object Load(string name, System.Type type) { return null; }

        /// <summary>
        /// The argument is ignored here: this only marks the bundle destroyed. Unity, when given
        /// true, also unloads the objects loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { mDestroyed = true; }
    }

    /// <summary>Nothing is ever cached.</summary>
    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static bool IsVersionCached(string url, int version) { return false; }
    }
}
