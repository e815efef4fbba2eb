// Stand-in for the Unity engine (UnityEngine): only the members the plug-in calls. The renderer is
// not rebuilt: GUI.Label records each label's text and screen rectangle so the host can print them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) { }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        /// <summary>
        /// Quaternion.identity is the default value in this stub, a struct with no components,
        /// while Unity's identity is the rotation (0, 0, 0, 1).
        /// </summary>
        public static Quaternion identity => default;
    }

    /// <summary>Only translation and scale: the overlay's matrix has no rotation.</summary>
    public struct Matrix4x4
    {
        public Vector3 position, scale;
        public static Matrix4x4 identity => new() { scale = new Vector3(1f, 1f, 1f) };
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new() { position = pos, scale = s };
        public Vector2 MultiplyPoint(Vector2 p) => new(position.x + p.x * scale.x, position.y + p.y * scale.y);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public override string ToString() => $"[{x:0},{y:0} {width:0}x{height:0}]";
    }

    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }
    public enum CursorLockMode { None, Locked, Confined }
    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, ScrollWheel, Repaint, Used }
    public enum KeyCode { None, Return, KeypadEnter, Escape, F8, F9, F10, F11, F12 }

    public class Texture2D
    {
        public static Texture2D whiteTexture { get; } = new();
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public GUIStyleState normal { get; } = new();
    }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type;
        public KeyCode keyCode;
        public bool shift;
        public int button;
        public Vector2 mousePosition, delta;
        public void Use() => type = EventType.Used;
    }

    public static class GUI
    {
        /// <summary>What the last pass drew: each label's text and its rectangle on the screen.</summary>
        public static readonly List<(string Text, Rect Screen)> Labels = new();
        public static Color color;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static int depth;

        /// <summary>
        /// The style is ignored in this stub: only the text and the screen rectangle are recorded,
        /// while Unity's GUI.Label draws with the style's font, colour and alignment.
        /// </summary>
        public static void Label(Rect rect, string text, GUIStyle style) => Label(rect, text);

        public static void Label(Rect rect, string text)
        {
            var corner = matrix.MultiplyPoint(new Vector2(rect.x, rect.y));
            Labels.Add((text, new Rect(corner.x, corner.y, rect.width * matrix.scale.x, rect.height * matrix.scale.y)));
        }

        /// <summary>
        /// Boxes draw nothing and are not recorded in this stub, unlike Unity, which draws them.
        /// </summary>
        public static void Box(Rect rect, string text, GUIStyle style) { }
        public static void Box(Rect rect, string text) { }
    }

    public static class Screen
    {
        /// <summary>
        /// These are writable fields with a fixed 1920 by 1080 here, while Unity's Screen.width and
        /// Screen.height are read-only and report the real window.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public static class Time
    {
        public static float unscaledTime;
    }

    public static class Cursor
    {
        public static bool visible;
        public static CursorLockMode lockState;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);
    }
}
