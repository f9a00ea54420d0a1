// Stand-in for Unity's Input System: the keyboard and its keys. The host presses a key for the next frame.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
        F12
    }

    public sealed class KeyControl
    {
        internal KeyControl(bool wasPressedThisFrame)
        {
            this.wasPressedThisFrame = wasPressedThisFrame;
        }

        public bool wasPressedThisFrame { get; }
    }

    public sealed class Keyboard
    {
        private HashSet<Key> _pressed = new HashSet<Key>();
        private HashSet<Key> _thisFrame = new HashSet<Key>();

        /// <summary>Null until the host sets one, as when no keyboard is attached.</summary>
        public static Keyboard current { get; set; }

        public KeyControl this[Key key] => new KeyControl(_thisFrame.Contains(key));

        /// <summary>Stand-in only: the key counts as pressed during the next frame.</summary>
        public void Press(Key key) => _pressed.Add(key);

        internal void BeginFrame()
        {
            _thisFrame = _pressed;
            _pressed = new HashSet<Key>();
        }
    }
}
