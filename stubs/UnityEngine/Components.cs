// Stand-in for UnityEngine's built-in components: renderers, mesh filter, colliders, text mesh, particle system, audio and animation. They hold their properties; nothing is drawn, simulated or played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material mMaterial;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        /// <summary>This renderer's own material: a copy of the shared one, made on first use.</summary>
        public Material material
        {
            get
            {
                if (mMaterial == null && sharedMaterial != null) mMaterial = (Material)sharedMaterial.CloneAsset();
                return mMaterial;
            }
            set
            {
                mMaterial = value;
                sharedMaterial = value;
            }
        }

        /// <summary>No geometry is known: an empty box at the object's position.</summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> mPositions = new List<Vector3>();

        public bool useWorldSpace { get; set; } = true;

        public void SetVertexCount(int count)
        {
            while (mPositions.Count < count) mPositions.Add(Vector3.zero);
            if (mPositions.Count > count) mPositions.RemoveRange(count, mPositions.Count - count);
        }

        public void SetPosition(int index, Vector3 position) { mPositions[index] = position; }

        /// <summary>
        /// This and SetWidth discard their arguments, whereas Unity keeps them on the line
        /// renderer.
        /// </summary>
        public void SetColors(Color start, Color end) { }

        public void SetWidth(float start, float end) { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            // Unity hands back a copy of the shared mesh on first read, but this returns the
            // shared mesh itself and only makes a new one when none is set.
            get { return sharedMesh ?? (sharedMesh = new Mesh()); }
            set { sharedMesh = value; }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>The box in world space (rotation ignored).</summary>
        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); }
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public bool richText { get; set; } = true;
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
    }

    /// <summary>Emits nothing, so it is never alive.</summary>
    public class ParticleSystem : Component
    {
        public float startLifetime { get; set; } = 5f;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Emit(int count) { }
        public void Simulate(float t) { }
        public bool IsAlive(bool withChildren) { return false; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Pause or Stop, even without a clip, whereas Unity clears it
        /// when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class TrackedReference
    {
    }

    /// <summary>The play settings of one clip on an Animation; they are held, nothing moves.</summary>
    public class AnimationState : TrackedReference
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float weight { get; set; }
    }

    /// <summary>Plays nothing: isPlaying stays false.</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> mStates = new Dictionary<string, AnimationState>();

        public AnimationClip clip { get; set; }
        public bool isPlaying { get { return false; } }

        public AnimationState this[string name]
        {
            get
            {
                // An unknown name adds a new state here, so a later Play of that name returns
                // true; Unity gives null for a name with no clip.
                if (!mStates.TryGetValue(name, out AnimationState state))
                {
                    state = new AnimationState { name = name };
                    mStates[name] = state;
                }
                return state;
            }
        }

        public void AddClip(AnimationClip clip, string newName) { this[newName].clip = clip; }

        public bool Play() { return clip != null; }
        public bool Play(string animation) { return mStates.ContainsKey(animation); }
        public AnimationState PlayQueued(string animation) { return mStates.ContainsKey(animation) ? this[animation] : null; }
        public void Stop() { }
    }
}
