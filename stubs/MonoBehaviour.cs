// Stand-in for UnityEngine.MonoBehaviour (a game script, run by the player loop of PlayerLoop.cs), its coroutines
// (Coroutine) and the yield instructions they wait on: WaitForFixedUpdate, WaitForEndOfFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        // Runs the routine at once up to its first yield, then from the player loop
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            m_Coroutines.Add(c);
            PlayerLoopStandIn.m_Coroutines.Add(c);
            c.Resume();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop();
        }

        internal void WakeUp()
        {
            if (m_Awoken || m_Destroyed || gameObject.m_IsAsset) return;
            m_Awoken = true;
            PlayerLoopStandIn.Send(this, "Awake");
        }

        // A copy made by Instantiate: a new script whose serialized (public) fields are copied, as Unity does
        internal override Component CloneComponent()
        {
            var copy = (MonoBehaviour)Activator.CreateInstance(GetType(), true);
            // Only public, writable fields are copied here, and any value but an array keeps the
            // same reference (an array is copied one level deep). Unity's Instantiate also copies
            // private fields marked SerializeField, and gives the copy its own lists and
            // serializable class instances.
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    object v = f.GetValue(this);
                    f.SetValue(copy, v is Array a ? a.Clone() : v);
                }
            copy.enabled = enabled;
            return copy;
        }

        internal override void OnAttached()
        {
            if (!gameObject.m_IsAsset) PlayerLoopStandIn.m_Behaviours.Add(this);
        }

        internal override void OnDetached()
        {
            StopAllCoroutines();
            if (m_Awoken) PlayerLoopStandIn.Send(this, "OnDestroy");
            PlayerLoopStandIn.m_Behaviours.Remove(this);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A running coroutine: a stack of routines (a yielded IEnumerator runs nested) and what the top one waits on
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame, m_WaitFixedStep;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal void Resume()
        {
            while (m_Stack.Count > 0)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    Stop();
                    return;
                }
                if (!more) { m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { m_Stack.Push(nested); continue; }
                m_Wait = y;
                m_WaitFrame = Time.frameCount;
                m_WaitFixedStep = PlayerLoopStandIn.m_FixedSteps;
                return;
            }
            Stop();
        }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
            m_Owner.m_Coroutines.Remove(this);
            PlayerLoopStandIn.m_Coroutines.Remove(this);
        }
    }
}
