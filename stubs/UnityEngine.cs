// Stand-in for the Unity engine with its input and its immediate-mode GUI. Nothing is rendered:
// the host (the example or a test) sets the time and the keys down for each frame, sends the
// plug-in its Update and OnGUI, reads back the text that GUI and GUILayout drew, and queues
// clicks on controls by their text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode { None, F9 }
    public enum TextAnchor { MiddleLeft }
    public enum FontStyle { Normal, Bold }

    public struct Vector2
    {
        public float x, y;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class Object
    {
        private static readonly List<Object> Live = new List<Object>();

        public Object() { Live.Add(this); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Live.OfType<T>().ToArray();
        }

        public static void Destroy(Object obj) { Live.Remove(obj); }
    }

    public class MonoBehaviour : Object
    {
        public bool enabled = true;

        public bool isActiveAndEnabled { get { return enabled; } }

        // Calls this object's method of that name, public or not, as the engine does for Awake,
        // Update and OnGUI.
        public void SendMessage(string methodName)
        {
            MethodInfo mi = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (mi != null) mi.Invoke(this, null);
        }
    }

    public static class Input
    {
        // The keys that went down in this frame; the host fills and clears it.
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }
    }

    public static class Time
    {
        public static float unscaledTime { get; set; }
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
        public FontStyle fontStyle;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            fontStyle = other.fontStyle;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), box = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin = new GUISkin();
        // One line a control, or a horizontal group of them; the host clears it before OnGUI.
        public static readonly List<string> Drawn = new List<string>();
        // Texts of controls that the host clicks; a control takes its click when it is drawn.
        public static readonly List<string> Clicks = new List<string>();
        internal static bool InRow;

        public static Rect Window(int id, Rect rect, WindowFunction func, string text)
        {
            Draw("== " + text + " ==");
            func(id);
            return rect;
        }

        public static void DragWindow(Rect rect) { }

        internal static void Draw(string text)
        {
            if (InRow) Drawn[Drawn.Count - 1] += (Drawn[Drawn.Count - 1].Length > 0 ? "  " : "") + text;
            else Drawn.Add(text);
        }

        internal static bool Clicked(string text)
        {
            return Clicks.Remove(text.Trim());
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { BeginHorizontal(null, options); }

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add("");
            GUI.InRow = true;
        }

        public static void EndHorizontal() { GUI.InRow = false; }
        public static void FlexibleSpace() { }
        public static Vector2 BeginScrollView(Vector2 scroll, params GUILayoutOption[] options) { return scroll; }
        public static void EndScrollView() { }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Draw(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Draw(text); }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            if (GUI.Clicked(text)) value = !value;
            GUI.Draw((value ? "[x]" : "[ ]") + text);
            return value;
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.Draw("(" + text + ")");
            return GUI.Clicked(text);
        }

        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options)
        {
            for (int i = 0; i < texts.Length; i++)
                if (GUI.Clicked(texts[i])) selected = i;
            GUI.Draw(string.Join(" | ", texts.Select((t, i) => i == selected ? "<" + t + ">" : t)));
            return selected;
        }
    }
}
