// Stand-in for the Unity Input System: the keyboard and mouse controls the overlay reads. The host
// sets them for one frame.
using System.Reflection;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool isPressed { get; set; }
        /// <summary>
        /// These are settable in this stub; in Unity's Input System they are read-only and follow
        /// the device's input state.
        /// </summary>
        public bool wasPressedThisFrame { get; set; }
        public bool wasReleasedThisFrame { get; set; }
    }

    public class Vector2Control
    {
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; set; }
        public readonly ButtonControl f8Key = new(), f9Key = new(), f10Key = new(), f11Key = new(), f12Key = new();
        public readonly ButtonControl leftShiftKey = new(), rightShiftKey = new(), leftCtrlKey = new(), rightCtrlKey = new();
        public readonly ButtonControl leftAltKey = new(), rightAltKey = new(), aKey = new();
        public readonly ButtonControl escapeKey = new(), enterKey = new(), numpadEnterKey = new();
        public readonly ButtonControl backspaceKey = new(), deleteKey = new();
        public readonly ButtonControl periodKey = new(), numpadPeriodKey = new(), commaKey = new();
        public readonly ButtonControl digit0Key = new(), digit1Key = new(), digit2Key = new(), digit3Key = new(), digit4Key = new();
        public readonly ButtonControl digit5Key = new(), digit6Key = new(), digit7Key = new(), digit8Key = new(), digit9Key = new();
        public readonly ButtonControl numpad0Key = new(), numpad1Key = new(), numpad2Key = new(), numpad3Key = new(), numpad4Key = new();
        public readonly ButtonControl numpad5Key = new(), numpad6Key = new(), numpad7Key = new(), numpad8Key = new(), numpad9Key = new();

        /// <summary>A key control by its name without "Key", such as "f8" or "digit3"; null when there is none.</summary>
        public ButtonControl this[string name] =>
            GetType().GetField(name + "Key", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(this) as ButtonControl;
    }

    public class Mouse
    {
        public static Mouse current { get; set; }
        public Vector2Control position { get; } = new();
        public readonly ButtonControl leftButton = new();
    }
}
