// Stand-in for the Unity player itself: each Step() is one frame of what Unity does for the scripts of the loaded scenes
// (Start, FixedUpdate at the fixed step, Update, coroutines, animators, LateUpdate, OnPreRender, OnGUI, end of frame,
// destructions, scene loading, quitting). The messages are found by name on the most derived class that declares
// them, whatever their access, as Unity does. The host (a program or a test) drives it and feeds its input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoopStandIn
    {
        internal static readonly List<GameObject> m_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> m_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal static readonly List<Object> m_PendingDestroy = new List<Object>();
        internal static int m_FixedSteps;
        internal static bool m_QuitRequested, m_QuitCancelled;
        private static bool s_FocusSent;
        private static List<string> s_Shown = new List<string>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        // Simulated length of a frame in seconds (60 frames a second)
        public static float frameTime { get; } = 1f / 60f;

        // Set once the application has quit (Application.Quit, not cancelled): Step then does nothing
        public static bool hasQuit { get; private set; }

        // The texts of the screen last written to the standard output, in draw order
        public static IReadOnlyList<string> shownTexts { get { return s_Shown; } }

        // Input lines (see README): each line is taken on a frame of its own
        public static void QueueInput(string lines)
        {
            foreach (string l in lines.Split('\n')) Input.m_Lines.Enqueue(l.TrimEnd('\r'));
        }

        // Reads input lines from the standard input on a background thread, without blocking the frames
        public static void ReadStandardInput() { Input.StartReadingStandardInput(); }

        // Runs frames until the application quits or maxFrames frames have run; returns the number of frames run
        public static int Run(int maxFrames)
        {
            int n = 0;
            while (n < maxFrames && Step()) n++;
            return n;
        }

        // One frame; false once the application has quit
        public static bool Step()
        {
            if (hasQuit) return false;
            AdvanceTime();
            Input.NewFrame();
            StartPending();
            if (!s_FocusSent)
            {
                s_FocusSent = true;
                foreach (MonoBehaviour b in Running()) Send(b, "OnApplicationFocus", true);
            }

            while (Time.m_FixedTime + Time.fixedDeltaTime <= Time.m_Time + 1e-7)
            {
                Time.m_FixedTime += Time.fixedDeltaTime;
                Time.m_InFixedStep = true;
                m_FixedSteps++;
                foreach (MonoBehaviour b in Running()) Send(b, "FixedUpdate");
                foreach (Animator a in Animator.m_All.ToArray())
                    if (a.updateMode == AnimatorUpdateMode.AnimatePhysics && a.enabled && a.gameObject.activeInHierarchy) a.Update(Time.fixedDeltaTime);
                ResumeCoroutines(c => c.m_Wait is WaitForFixedUpdate && m_FixedSteps > c.m_WaitFixedStep);
                Time.m_InFixedStep = false;
                DestroyPending();
            }

            StartPending();
            foreach (MonoBehaviour b in Running()) Send(b, "Update");
            ResumeCoroutines(IsDueAfterUpdate);
            foreach (Animator a in Animator.m_All.ToArray())
                if (a.updateMode != AnimatorUpdateMode.AnimatePhysics && a.enabled && a.gameObject.activeInHierarchy)
                    a.Update(a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            foreach (MonoBehaviour b in Running()) Send(b, "LateUpdate");
            DestroyPending();

            Camera.RenderAll();
            RunGUI();
            ResumeCoroutines(c => c.m_Wait is WaitForEndOfFrame);
            Application.TakePendingScreenshot();
            DestroyPending();
            SceneManagement.SceneManager.LoadPending();
            return !Quit();
        }

        private static void AdvanceTime()
        {
            Time.frameCount++;
            // Unlike Unity, which uses each frame's real elapsed time, every frame here advances
            // both clocks by exactly frameTime, whatever the wall clock did.
            Time.m_UnscaledDeltaTime = frameTime;
            Time.m_UnscaledTime += frameTime;
            Time.m_DeltaTime = Mathf.Min(frameTime, 1f / 3f) * Time.timeScale;
            Time.m_Time += Time.m_DeltaTime;
        }

        // The scripts that receive the frame messages: started, enabled, on an active object
        internal static List<MonoBehaviour> Running()
        {
            var list = new List<MonoBehaviour>();
            foreach (MonoBehaviour b in m_Behaviours)
                if (b.m_Started && !b.m_Destroyed && b.enabled && b.gameObject.activeInHierarchy) list.Add(b);
            return list;
        }

        // Start before the first Update of each script enabled on an active object
        private static void StartPending()
        {
            foreach (MonoBehaviour b in m_Behaviours.ToArray())
                if (b.m_Awoken && !b.m_Started && !b.m_Destroyed && b.enabled && b.gameObject.activeInHierarchy)
                {
                    b.m_Started = true;
                    Send(b, "Start");
                }
        }

        private static bool IsDueAfterUpdate(Coroutine c)
        {
            if (c.m_Wait is WaitForFixedUpdate || c.m_Wait is WaitForEndOfFrame) return false;
            if (c.m_Wait is Coroutine nested) return nested.m_Done;
            return Time.frameCount > c.m_WaitFrame;
        }

        private static void ResumeCoroutines(Predicate<Coroutine> due)
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
                if (!c.m_Done && !c.m_Owner.m_Destroyed && c.m_Owner.gameObject.activeInHierarchy && due(c)) c.Resume();
        }

        private static void DestroyPending()
        {
            while (m_PendingDestroy.Count > 0)
            {
                Object[] all = m_PendingDestroy.ToArray();
                m_PendingDestroy.Clear();
                foreach (Object o in all)
                    if (o) o.DestroyNow();
            }
        }

        // OnGUI: a Layout pass and an event pass for each input event of the frame, then a Layout and a Repaint pass
        private static void RunGUI()
        {
            List<MonoBehaviour> running = Running();
            foreach (Event e in Input.m_Events)
            {
                GuiPass(running, Event.Of(EventType.Layout));
                GuiPass(running, e);
            }
            GuiPass(running, Event.Of(EventType.Layout));
            GUI.m_Drawn.Clear();
            GuiPass(running, Event.Of(EventType.Repaint));
            Event.current = null;
            if (!GUI.m_Drawn.SequenceEqual(s_Shown)) Show(new List<string>(GUI.m_Drawn));
        }

        private static void GuiPass(List<MonoBehaviour> running, Event e)
        {
            foreach (MonoBehaviour b in running)
            {
                if (b.m_Destroyed) continue;
                // Each OnGUI starts with no transform; GUI.color goes on from the last call
                Event.current = e;
                GUI.matrix = Matrix4x4.identity;
                Send(b, "OnGUI");
            }
        }

        // One block a change: a header with the frame number, then each text on its own line
        private static void Show(List<string> texts)
        {
            s_Shown = texts;
            var sb = new System.Text.StringBuilder();
            sb.Append("--- screen, frame ").Append(Time.frameCount).Append(texts.Count == 0 ? ": no text ---\n" : " ---\n");
            foreach (string t in texts) sb.Append(t).Append('\n');
            Console.Out.Write(sb.ToString());
            Console.Out.Flush();
        }

        // After Application.Quit: OnApplicationQuit to the scripts, then, unless one cancelled, every object is destroyed
        private static bool Quit()
        {
            if (!m_QuitRequested) return false;
            m_QuitRequested = false;
            m_QuitCancelled = false;
            foreach (MonoBehaviour b in m_Behaviours.ToArray())
                if (b.m_Awoken && !b.m_Destroyed && b.gameObject.activeInHierarchy) Send(b, "OnApplicationQuit");
            if (m_QuitCancelled) return false;
            hasQuit = true;
            foreach (GameObject go in m_Objects.ToArray())
                if (go && go.transform.parent == null) go.DestroyNow();
            return true;
        }

        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            Type[] types = Array.ConvertAll(args, a => a.GetType());
            MethodInfo m;
            lock (s_Messages)
            {
                if (!s_Messages.TryGetValue((b.GetType(), message), out m))
                {
                    for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                        m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
                    s_Messages[(b.GetType(), message)] = m;
                }
            }
            if (m == null) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
        }
    }
}
