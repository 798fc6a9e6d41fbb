/*
 * Stand-in for Unity's immediate-mode GUI as the app uses it: Event.current in OnGUI (mouse down,
 * drag and up from the player's touches, then a repaint) and GUI.Label, whose labels of the last
 * repaint appear in the screen print. Also the engine namespaces that the app imports without using.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, Repaint = 7, Layout = 8 }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; internal set; }
        /// <summary>In GUI coordinates: pixels from the top-left corner.</summary>
        public Vector2 mousePosition { get; internal set; }
    }

    public static class GUI
    {
        internal static readonly List<string> Labels = new List<string>();
        public static void Label(Rect position, string text) { if (Event.current != null && Event.current.type == EventType.Repaint) Labels.Add(text); }
    }
}

// A namespace reaches another assembly only through a type in it.
namespace UnityEngine.AI { static class Namespace { } }
namespace UnityEngine.Profiling { static class Namespace { } }
namespace UnityEngine.Scripting { static class Namespace { } }
namespace UnityEngine.SocialPlatforms { static class Namespace { } }
