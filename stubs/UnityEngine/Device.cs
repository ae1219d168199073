// Stand-in for UnityEngine's device classes Screen, iPhone, Physics, Gizmos and GUILayout: a fixed desktop screen, no physics scene, no drawing.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
    }

    public static class iPhone
    {
        public static iPhoneGeneration generation { get { return iPhoneGeneration.Unknown; } }
    }

    /// <summary>There are no colliders in a physics scene: rays hit nothing.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) { return new Collider[0]; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public sealed class GUILayoutOption
    {
    }

    /// <summary>No GUI is shown: buttons are never pressed.</summary>
    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Space(float pixels) { }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
    }
}
