// Stand-in for Unity's Input System package (UnityEngine.InputSystem): one keyboard whose keys the
// host presses, holds and releases between frames. Not Unity.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key { R, Numpad1, Numpad2 }

    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        /// <summary>The keyboard in use; null when none is present.</summary>
        public static Keyboard current { get; set; } = new Keyboard();

        public KeyControl this[Key key] => keys.TryGetValue(key, out var control) ? control : keys[key] = new KeyControl();
        public KeyControl numpad1Key => this[Key.Numpad1];
        public KeyControl numpad2Key => this[Key.Numpad2];

        /// <summary>The host's end of a frame: a key held on stays pressed, but not "this frame".</summary>
        public void EndFrame()
        {
            foreach (var control in keys.Values)
                control.wasPressedThisFrame = false;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; internal set; }

        public void Press()
        {
            wasPressedThisFrame = !isPressed;
            isPressed = true;
        }

        public void Release() => isPressed = false;
    }
}
