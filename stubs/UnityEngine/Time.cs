/*
 * Stand-in for the Unity API: Time (game time advances by the scaled frame time the runtime
 * gives) and Input (keys and mouse buttons pressed through UnityEngine.StandIn.Runtime are down
 * for one frame and up in the next).
 */
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            // Advances only by the dt given to Frame, not by the wall clock as in Unity.
            realtimeSinceStartup += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Runtime.keysDown.Contains(key); }

        /// <summary>
        /// GetKey matches GetKeyDown here and is true only on the press frame; Unity keeps it true
        /// every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return Runtime.keysDown.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return Runtime.keysUp.Contains(key); }

        public static bool GetMouseButtonDown(int button) { return Runtime.mouseDown.Contains(button); }

        public static bool GetMouseButton(int button) { return Runtime.mouseDown.Contains(button); }

        public static bool GetMouseButtonUp(int button) { return Runtime.mouseUp.Contains(button); }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
