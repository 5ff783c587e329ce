// Stand-in for Unity's object model (UnityEngine.Object, Component, Behaviour, MonoBehaviour, Transform): plain objects, no engine behind them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        private static readonly List<Object> m_Live = new List<Object>();

        // Live objects that FindObjectOfType looks through (the behaviours)
        protected static void Register(Object o) { lock (m_Live) m_Live.Add(o); }

        public static void Destroy(Object obj) { lock (m_Live) m_Live.Remove(obj); }

        public static T FindObjectOfType<T>() where T : Object
        {
            lock (m_Live) foreach (Object o in m_Live) if (o is T) return (T)o;
            return null;
        }
    }

    public class Component : Object
    {
        public Transform transform { get; internal set; }
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<IEnumerator> m_Coroutines = new List<IEnumerator>();

        public MonoBehaviour() { Register(this); }

        // Kept for the player loop that runs the coroutines
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            m_Coroutines.Add(routine);
            return new Coroutine();
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Transform() { transform = this; }

        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index) { return m_Children[index]; }
    }
}
