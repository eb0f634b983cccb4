// Stand-in for the Unity engine: Input and Touch (the mouse, keys and touches are played by the host or a test, which sets the mouse position and buttons, the keys held and the touches as a device would; as on a phone, setting the touches moves the mouse position to the first touch's)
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
        static readonly System.Collections.Generic.HashSet<KeyCode> s_keys = new System.Collections.Generic.HashSet<KeyCode>();
        static readonly System.Collections.Generic.Dictionary<KeyCode, int> s_keyUpFrames = new System.Collections.Generic.Dictionary<KeyCode, int>();

        public static Vector3 mousePosition { get; set; }

        public static void SetMouseButton(int button, bool down)
        {
            s_mouseButtons[button] = down;
        }

        // A key released between frames reads as up in the next engine frame, as a device's would.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) s_keys.Add(key);
            else if (s_keys.Remove(key)) s_keyUpFrames[key] = Time.frameCount + 1;
        }

        static Touch[] s_touches = new Touch[0];

        public static Touch[] touches
        {
            get { return s_touches; }
            set
            {
                s_touches = value;
                if (value.Length > 0) mousePosition = value[0].position;
            }
        }

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetKey(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_keyUpFrames.TryGetValue(key, out int frame) && frame == Time.frameCount;
        }

        public static bool GetMouseButton(int button)
        {
            return s_mouseButtons[button];
        }
    }
}
