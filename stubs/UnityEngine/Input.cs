// Stand-in for Unity's Input: mouse, one touch mirroring the mouse, and keys, as injected through Engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static bool held, downThisFrame, upThisFrame;
        internal static Vector3 lastPosition;
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// This stub tracks only button 0, so buttons 1 and 2 always read false, while Unity also
        /// reports the right and middle mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && downThisFrame; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && upThisFrame; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        public static int touchCount { get { return held || upThisFrame ? 1 : 0; } }

        public static Touch[] touches
        {
            get
            {
                if (touchCount == 0) return new Touch[0];
                TouchPhase phase = upThisFrame ? TouchPhase.Ended : downThisFrame ? TouchPhase.Began
                    : mousePosition != lastPosition ? TouchPhase.Moved : TouchPhase.Stationary;
                return new[] { new Touch(0, mousePosition, phase) };
            }
        }

        internal static void EndFrame()
        {
            downThisFrame = upThisFrame = false;
            keysDown.Clear();
            lastPosition = mousePosition;
        }

        internal static void Reset()
        {
            EndFrame();
            held = false;
            mousePosition = lastPosition = Vector3.zero;
        }
    }

    public struct Touch
    {
        internal Touch(int fingerId, Vector2 position, TouchPhase phase) { this.fingerId = fingerId; this.position = position; this.phase = phase; }
        public int fingerId { get; }
        public Vector2 position { get; }
        public TouchPhase phase { get; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }
}
