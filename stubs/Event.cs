// Stand-in for UnityEngine.Event, EventType and GUIUtility (IMGUI's events and clipboard): the player loop sends each
// OnGUI pass with Event.current set to the key, Layout or Repaint event of that pass.
namespace UnityEngine
{
    public enum EventType
    {
        KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12,
    }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }

        // Marks the event as handled, so that the following OnGUI code leaves it
        public void Use()
        {
            if (type != EventType.Repaint && type != EventType.Layout) type = EventType.Used;
        }

        internal static Event Of(EventType type)
        {
            return new Event { type = type };
        }

        internal static Event ForKey(KeyCode key, bool down)
        {
            Event e = Of(down ? EventType.KeyDown : EventType.KeyUp);
            e.keyCode = key;
            return e;
        }

        internal static Event ForChar(char c)
        {
            Event e = Of(EventType.KeyDown);
            e.character = c;
            return e;
        }
    }

    public static class GUIUtility
    {
        // The clipboard: the stand-in keeps it in memory
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}
