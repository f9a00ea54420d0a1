// Stand-in for Unity's immediate-mode GUI (a renderer): each frame's controls become a text "screen", one line per
// horizontal group, that a host can print; the host can click a control by its text and type into the N-th TextField.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold
    }

    public sealed class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontStyle = other.fontStyle;
            fontSize = other.fontSize;
        }

        public FontStyle fontStyle { get; set; }

        public int fontSize { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();

        public GUIStyle toggle { get; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        private static readonly StringBuilder Frame = new StringBuilder();
        private static readonly List<string> Line = new List<string>();
        private static readonly Dictionary<int, string> Typed = new Dictionary<int, string>();
        private static string _click;
        private static bool _horizontal;
        private static int _fields;

        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>Stand-in only: the text of the last frame's controls; empty when none was drawn.</summary>
        public static string screen { get; private set; } = "";

        /// <summary>Stand-in only: clicks the control with this text in the next frame.</summary>
        public static void Click(string text) => _click = text;

        /// <summary>Stand-in only: the N-th TextField of the next frame (from 1) returns this text.</summary>
        public static void Type(int field, string text) => Typed[field] = text;

        /// <summary>
        /// Returns the rectangle as given, and DragWindow below does nothing, so a window never
        /// moves here; in Unity, dragging a window through DragWindow changes the rectangle
        /// returned.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Add("== " + text + " ==");
            func(id);
            return clientRect;
        }

        public static void DragWindow(Rect position)
        {
        }

        internal static void BeginFrame()
        {
            Frame.Clear();
            _fields = 0;
        }

        internal static void EndFrame()
        {
            Flush();
            screen = Frame.ToString();
            _click = null;
            Typed.Clear();
        }

        internal static bool Clicked(string text)
        {
            if (!string.Equals(_click, text.Trim(), StringComparison.Ordinal))
            {
                return false;
            }

            _click = null;
            return true;
        }

        internal static string TextField(string text)
        {
            return Typed.TryGetValue(++_fields, out string typed) ? typed : text;
        }

        internal static void Add(string control)
        {
            Line.Add(control);
            if (!_horizontal)
            {
                Flush();
            }
        }

        internal static void SetHorizontal(bool horizontal)
        {
            Flush();
            _horizontal = horizontal;
        }

        private static void Flush()
        {
            if (Line.Count > 0)
            {
                Frame.AppendLine(string.Join("   ", Line));
                Line.Clear();
            }
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Every option is empty, so sizes are ignored here, unlike Unity, which applies them to
        /// the control.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        public static void BeginVertical(string style = null)
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginHorizontal() => GUI.SetHorizontal(true);

        public static void EndHorizontal() => GUI.SetHorizontal(false);

        /// <summary>
        /// The scroll position comes back unchanged, so content never scrolls here as it would in
        /// Unity.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;

        public static void EndScrollView()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Label(string text, GUIStyle style) => GUI.Add(text);

        public static void Label(string text, params GUILayoutOption[] options) => GUI.Add(text);

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.Add("[" + text + "]");
            return GUI.Clicked(text);
        }

        public static bool Toggle(bool value, string text, GUIStyle style)
        {
            bool result = GUI.Clicked(text) ? !value : value;
            GUI.Add((result ? "[x] " : "[ ] ") + text.Trim());
            return result;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            string result = GUI.TextField(text);
            GUI.Add("<" + result + ">");
            return result;
        }

        public static int Toolbar(int selected, string[] texts)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                if (GUI.Clicked(texts[i]))
                {
                    selected = i;
                }
            }

            GUI.Add(string.Join(" | ", texts.Select((text, i) => i == selected ? text + "*" : text)));
            return selected;
        }
    }
}
