// Stand-in for the Unity engine: Input and Touch (no keys, no touches; the mouse is played by the host or a test, which sets its position and pressed buttons as a device would)
namespace UnityEngine
{
    public enum TouchType
    {
        Direct = 0,
        Indirect = 1
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; }

        public static bool imeIsSelected
        {
            get { return false; }
        }

        static readonly bool[] s_mouseButtons = new bool[3];

        public static Vector3 mousePosition { get; set; }

        public static void SetMouseButton(int button, bool down)
        {
            s_mouseButtons[button] = down;
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new System.ArgumentException("Index out of bounds.");
        }

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButton(int button)
        {
            return s_mouseButtons[button];
        }
    }
}
