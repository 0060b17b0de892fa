// Stand-in for the Unity engine: Input (keys and mouse from the start program's commands), KeyCode, Touch, Gyroscope.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        static Vector3 mouse;
        static readonly Gyroscope gyroscope = new Gyroscope();

        // A press or release is seen by the scripts in the next frame.
        internal static void SetKey(KeyCode key, bool down)
        {
            if (!down)
            {
                held.Remove(key);
            }
            else if (held.Add(key))
            {
                downFrame[key] = Time.frameCount + 1;
            }
        }

        internal static void SetMouse(bool down, Vector3 position)
        {
            mouse = position;
            SetKey(KeyCode.Mouse0, down);
        }

        internal static void Reset()
        {
            held.Clear();
            downFrame.Clear();
            mouse = Vector3.zero;
            gyroscope.enabled = false;
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int frame;
            return downFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static bool mousePresent
        {
            get { return true; }
        }

        public static bool touchSupported
        {
            get { return false; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        public static Gyroscope gyro
        {
            get { return gyroscope; }
        }
    }

    public sealed class Gyroscope
    {
        public bool enabled { get; set; }

        public Quaternion attitude
        {
            get { return Quaternion.identity; }
        }
    }

    public struct Touch
    {
        public Vector2 position { get; }
        public TouchPhase phase { get; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        Mouse0 = 323
    }
}
