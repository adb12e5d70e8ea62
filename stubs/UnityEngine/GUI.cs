// Stands in for the Unity engine, written for this game: the immediate-mode GUI. There is no screen, so
// nothing is drawn; the GUI state (colour, depth, groups) is kept and no button is ever clicked.
namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1 }
    public enum TextAnchor { MiddleCenter = 4 }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public sealed class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent();
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; } = new GUIStyle { normal = { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
    }

    public static class GUI
    {
        static GUISkin defaultSkin;
        static int groups;
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static GUISkin skin => defaultSkin ? defaultSkin : defaultSkin = new GUISkin { name = "GameSkin" };

        internal static void Reset() { color = Color.white; depth = 0; groups = 0; defaultSkin = null; }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        // No pointer exists here, so no button is ever clicked.
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => false;
        public static void BeginGroup(Rect position) { groups++; }
        public static void EndGroup()
        {
            if (groups == 0) { Debug.LogError("You are popping more GUIClips than you are pushing. Make sure they are balanced."); return; }
            groups--;
        }
    }
}
