// Stand-in for UnityEngine.Component and Behaviour: a part attached to a GameObject, reaching its siblings and children.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject?.transform; } }
        public override string name { get { return m_GameObject != null ? m_GameObject.name : base.name; } set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }

        // Called once attached to its GameObject
        internal virtual void OnAttached() { }

        // Copy for Instantiate: Unity's own components copy all their state
        internal virtual Component CloneComponent() { return (Component)MemberwiseClone(); }

        internal void RemapReferences(Dictionary<Object, Object> map) { RemapFields(this, map); }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            // Destroying a Transform destroys its whole GameObject in this stub, unlike Unity,
            // which refuses to destroy a Transform component, logs an error and leaves the object
            // in place.
            if (this is Transform)
            {
                m_GameObject.DestroyNow();
                return;
            }
            OnDetached();
            m_GameObject.m_Components.Remove(this);
            base.DestroyNow();
        }

        internal virtual void OnDetached() { }
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }
}
