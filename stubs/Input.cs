// Stand-in for UnityEngine.Input: the keys, mouse and typed text of the current frame. They come from lines of a plain
// text protocol (README, "Stand-ins"), queued by code (PlayerLoopStandIn.QueueInput) or read from the standard input
// (PlayerLoopStandIn.ReadStandardInput): one line is taken on a frame where no key was down on the frame before.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly ConcurrentQueue<string> m_Lines = new ConcurrentQueue<string>();
        internal static readonly List<Event> m_Events = new List<Event>();
        private static readonly Dictionary<KeyCode, int> s_Held = new Dictionary<KeyCode, int>();
        private static HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Prev = new HashSet<KeyCode>();
        private static int s_WaitFrames;
        private static Vector3 s_MousePosition, s_PrevMousePosition;
        private static string s_InputString = string.Empty;
        private static Thread s_Reader;

        public static bool GetKey(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key) && !s_Prev.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !s_Down.Contains(key) && s_Prev.Contains(key); }

        public static bool anyKey { get { return s_Down.Count > 0; } }
        public static bool anyKeyDown { get { return !s_Prev.IsSupersetOf(s_Down); } }
        public static string inputString { get { return s_InputString; } }

        // The axes of Unity's default input settings; any other axis is a joystick's, and no joystick is attached
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Pressed(KeyCode.RightArrow, KeyCode.D) - Pressed(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Pressed(KeyCode.UpArrow, KeyCode.W) - Pressed(KeyCode.DownArrow, KeyCode.S);
                case "Mouse X": return (s_MousePosition.x - s_PrevMousePosition.x) * 0.1f;
                case "Mouse Y": return (s_MousePosition.y - s_PrevMousePosition.y) * 0.1f;
                // An axis name that is not listed gives 0 in this stub, unlike Unity, which throws
                // ArgumentException for an axis not set up in the input settings.
                default: return 0f;
            }
        }

        private static float Pressed(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

        // The player loop's start of a frame: releases the keys whose time is up, then takes the next line if no key
        // was down on the frame before, and makes the GUI events of the frame
        internal static void NewFrame()
        {
            s_Prev = s_Down;
            s_PrevMousePosition = s_MousePosition;
            s_InputString = string.Empty;
            m_Events.Clear();
            foreach (KeyCode k in new List<KeyCode>(s_Held.Keys))
                if (--s_Held[k] <= 0) s_Held.Remove(k);
            if (s_WaitFrames > 0) s_WaitFrames--;
            else if (s_Held.Count == 0 && s_Prev.Count == 0 && m_Lines.TryDequeue(out string line)) TakeLine(line);
            s_Down = new HashSet<KeyCode>(s_Held.Keys);
            foreach (KeyCode k in s_Down)
                if (!s_Prev.Contains(k)) m_Events.Add(Event.ForKey(k, true));
            foreach (KeyCode k in s_Prev)
                if (!s_Down.Contains(k)) m_Events.Add(Event.ForKey(k, false));
            foreach (char c in s_InputString) m_Events.Add(Event.ForChar(c));
        }

        private static void TakeLine(string line)
        {
            string[] tok = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (tok.Length == 0) return;
            switch (tok[0].ToLowerInvariant())
            {
                case "wait":
                    if (tok.Length == 2 && int.TryParse(tok[1], out int n)) { s_WaitFrames = n - 1; return; }
                    break;
                case "type":
                    s_InputString = line.Trim().Substring(4).TrimStart();
                    return;
                case "mouse":
                    if (tok.Length == 3 && SetMouse(tok[1], tok[2])) return;
                    break;
                case "click":
                    if (tok.Length == 1 || (tok.Length == 3 && SetMouse(tok[1], tok[2]))) { s_Held[KeyCode.Mouse0] = 1; return; }
                    break;
                case "quit":
                    if (tok.Length == 1) { Application.Quit(); return; }
                    break;
            }
            foreach (string t in tok)
            {
                string keyName = t;
                int frames = 1, star = t.LastIndexOf('*');
                if (star > 0 && int.TryParse(t.Substring(star + 1), out int f) && f > 0) { keyName = t.Substring(0, star); frames = f; }
                if (keyName.Length == 1)
                {
                    char c = keyName[0];
                    s_InputString += c;
                    c = char.ToLowerInvariant(c);
                    if (Enum.IsDefined(typeof(KeyCode), (int)c)) { s_Held[(KeyCode)c] = frames; continue; }
                }
                else if (!char.IsDigit(keyName[0]) && Enum.TryParse(keyName, true, out KeyCode k) && Enum.IsDefined(typeof(KeyCode), k))
                {
                    s_Held[k] = frames;
                    if (k == KeyCode.Return || k == KeyCode.KeypadEnter) s_InputString += '\n';     // Unity types these too
                    else if (k == KeyCode.Backspace) s_InputString += '\b';
                    continue;
                }
                Console.Error.WriteLine("Input: unknown key '" + t + "'");
            }
        }

        private static bool SetMouse(string x, string y)
        {
            if (!float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out float fx)
                || !float.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out float fy)) return false;
            s_MousePosition = new Vector3(fx, fy, 0f);
            return true;
        }

        internal static void StartReadingStandardInput()
        {
            if (s_Reader != null) return;
            s_Reader = new Thread(() =>
            {
                string l;
                while ((l = Console.In.ReadLine()) != null) m_Lines.Enqueue(l);
            }) { IsBackground = true, Name = "Standard input" };
            s_Reader.Start();
        }
    }
}
