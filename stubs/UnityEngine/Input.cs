// Stand-in for the game engine, not the engine itself: the host's keyboard and mouse, with the
// Down/Up edges derived once per frame from what the host holds.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> frameHeld = new HashSet<KeyCode>();
        private static HashSet<KeyCode> previous = new HashSet<KeyCode>();
        internal static readonly bool[] mouseHeld = new bool[3];
        private static readonly bool[] mouseFrame = new bool[3];
        private static readonly bool[] mousePrevious = new bool[3];

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => frameHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => frameHeld.Contains(key) && !previous.Contains(key);
        /// <summary>
        /// Only buttons 0 to 2 exist here, and a higher index throws IndexOutOfRangeException,
        /// unlike Unity, which also reads further mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => mouseFrame[button];
        public static bool GetMouseButtonDown(int button) => mouseFrame[button] && !mousePrevious[button];

        /// <summary>"Horizontal" from A/D and the side arrows, "Vertical" from S/W and the up/down arrows.</summary>
        public static float GetAxisRaw(string axisName)
        {
            if (axisName == "Horizontal")
                return Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
            if (axisName == "Vertical")
                return Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
            // An axis name other than Horizontal or Vertical gives 0 in this stub, unlike Unity,
            // which throws an ArgumentException for an axis that is not set up.
            return 0f;
        }

        private static float Axis(KeyCode plus, KeyCode plusArrow, KeyCode minus, KeyCode minusArrow)
        {
            float value = 0f;
            if (GetKey(plus) || GetKey(plusArrow))
                value += 1f;
            if (GetKey(minus) || GetKey(minusArrow))
                value -= 1f;
            return value;
        }

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down)
                held.Add(key);
            else
                held.Remove(key);
        }

        internal static void NextFrame()
        {
            previous = frameHeld;
            frameHeld = new HashSet<KeyCode>(held);
            for (int i = 0; i < mouseHeld.Length; i++)
            {
                mousePrevious[i] = mouseFrame[i];
                mouseFrame[i] = mouseHeld[i];
            }
        }

        internal static void Reset()
        {
            held.Clear();
            frameHeld.Clear();
            previous.Clear();
            for (int i = 0; i < mouseHeld.Length; i++)
                mouseHeld[i] = mouseFrame[i] = mousePrevious[i] = false;
            mousePosition = Vector3.zero;
        }
    }

    public enum KeyCode
    {
        Space = 32,
        A = 97, D = 100, S = 115, W = 119,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304
    }
}
