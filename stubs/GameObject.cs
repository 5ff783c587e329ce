// Stand-in for UnityEngine.GameObject: a named object holding a Transform and its other components, active or not,
// placed in a scene (or, for a loaded prefab, outside every scene: it then gets no frame messages). Missing art is a
// blank placeholder (Resources), and so are its parts: a placeholder (or a copy of one) asked for a component or a
// child it lacks gets a blank one under the type or name asked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal readonly bool m_IsAsset;
        internal bool m_Placeholder;
        internal SceneManagement.SceneData m_Scene;
        private bool m_ActiveSelf = true;
        private int m_Layer;

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            transform = new Transform();
            Attach(transform);
            if (!asset)
            {
                m_Scene = SceneManagement.SceneManager.m_Active;
                PlayerLoopStandIn.m_Objects.Add(this);
            }
        }

        public Transform transform { get; private set; }

        public int layer
        {
            get { return m_Layer; }
            set
            {
                if (value < 0 || value > 31) throw new ArgumentException("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                m_Layer = value;
            }
        }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && !m_Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        // Activating wakes the scripts that never ran Awake; deactivating stops their coroutines, as in Unity
        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf) return;
            m_ActiveSelf = value;
            if (value) ActivateTree();
            else
                foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>(true)) b.StopAllCoroutines();
        }

        public T AddComponent<T>() where T : Component
        {
            if (typeof(T) == typeof(Transform)) throw new ArgumentException("A GameObject already has a Transform");
            T c = (T)Activator.CreateInstance(typeof(T), true);
            Attach(c);
            if (c is MonoBehaviour b && activeInHierarchy) b.WakeUp();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t) return t;
            return BlankPart<T>();
        }

        private T BlankPart<T>()
        {
            // An IK rig (FinalIK) works only set up on the model's bones: a blank model has none
            if (!m_Placeholder || !typeof(Component).IsAssignableFrom(typeof(T)) || typeof(T).IsAbstract || typeof(T).Namespace == "RootMotion.FinalIK") return default(T);
            var c = (Component)Activator.CreateInstance(typeof(T), true);
            Attach(c);
            if (c is Renderer r) r.sharedMaterial = new Material { name = name, mainTexture = new Texture2D(1, 1) { name = name } };   // a model's material and texture
            if (c is MonoBehaviour b && activeInHierarchy) b.WakeUp();
            return (T)(object)c;
        }

        // Depth first: the object itself whatever its state, then its active children, as in Unity
        public T GetComponentInChildren<T>()
        {
            T found = FindInChildren<T>();
            return found != null ? found : BlankPart<T>();
        }

        private T FindInChildren<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t) return t;
            foreach (Transform child in transform.m_Children)
            {
                if (!child.gameObject.activeInHierarchy) continue;
                T found = child.gameObject.FindInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in m_Components)
                if (c is T t) list.Add(t);
            foreach (Transform child in transform.m_Children) child.gameObject.CollectInChildren(list, includeInactive);
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            c.OnAttached();
        }

        // Awake for the scripts of the active part of the tree that have not run it yet
        internal void ActivateTree()
        {
            if (!activeInHierarchy || m_IsAsset) return;
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour b) b.WakeUp();
            foreach (Transform child in transform.m_Children.ToArray()) child.gameObject.ActivateTree();
        }

        // Copy of this object and its children for Instantiate; every original is mapped to its copy
        internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(name, false) { m_Layer = m_Layer, m_ActiveSelf = m_ActiveSelf, m_Placeholder = m_Placeholder };
            map[this] = go;
            map[transform] = go.transform;
            go.transform.SetLocal(transform);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Component c in m_Components)
            {
                if (c is Transform) continue;
                Component copy = c.CloneComponent();
                copy.m_Destroyed = false;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in transform.m_Children) child.gameObject.CloneTree(go.transform, map);
            return go;
        }

        internal override Object CloneAsset() { throw new InvalidOperationException(); }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (Transform child in transform.m_Children.ToArray()) child.gameObject.DestroyNow();
            for (int i = m_Components.Count - 1; i >= 0; i--)
            {
                Component c = m_Components[i];
                c.OnDetached();
                c.m_Destroyed = true;
            }
            transform.SetParent(null, false);
            PlayerLoopStandIn.m_Objects.Remove(this);
            m_Destroyed = true;
        }
    }
}
