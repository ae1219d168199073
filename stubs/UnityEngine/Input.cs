// Stand-in for UnityEngine.Input, Touch and TouchScreenKeyboard: no device, so no touches, keys or axes.
namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }

        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
    }

    /// <summary>No on-screen keyboard: one opened keeps its text and is never done.</summary>
    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }

        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; private set; }

        public static TouchScreenKeyboard Open(string text) { return new TouchScreenKeyboard { text = text, active = true }; }
    }
}
