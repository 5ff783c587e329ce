// Stand-in for UnityEngine.Object (the base of every Unity object): its name, Destroy/DestroyImmediate, Instantiate,
// DontDestroyOnLoad, and Unity's "== null" that also holds for an object that has been destroyed.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = string.Empty;
        internal bool m_Destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value ?? string.Empty; } }

        // A destroyed object compares equal to null, as in Unity
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.m_Destroyed, bNull = ReferenceEquals(b, null) || b.m_Destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object && this == (Object)o; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // Destroyed after the current frame's Update loop, as in Unity
        public static void Destroy(Object obj)
        {
            if (obj) PlayerLoopStandIn.m_PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj) obj.DestroyNow();
        }

        // Keeps a root GameObject (and its children) when another scene is loaded
        // The first live component of type T on the objects that exist
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in PlayerLoopStandIn.m_Objects)
            {
                if (!go) continue;
                if (go is T) return go as T;
                foreach (Component c in go.m_Components)
                    if (c is T && c) return c as T;
            }
            return null;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!go) return;
            if (go.transform.parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else go.m_Scene = SceneManagement.SceneManager.m_DontDestroyOnLoad;
        }

        public static T Instantiate<T>(T original) where T : Object { return Clone(original, null, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Clone(original, parent, null); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clone(original, null, t => { t.position = position; t.rotation = rotation; });
        }

        // The copy is placed before its scripts wake up, as in Unity
        private static T Clone<T>(T original, Transform parent, Action<Transform> place) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = go.CloneTree(parent, map);
            root.name = go.name + "(Clone)";
            place?.Invoke(root.transform);
            foreach (Object o in map.Values) (o as Component)?.RemapReferences(map);
            root.ActivateTree();
            return (T)map[original];
        }

        // Copy of a plain asset (texture, material, mesh...): the fields are copied as Unity copies the serialized data
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_Destroyed = false;
            return copy;
        }

        internal virtual void DestroyNow() { m_Destroyed = true; }

        // Fields pointing into the copied hierarchy are pointed at the copies, as Unity does for serialized references;
        // arrays of objects are copied
        internal static void RemapFields(object target, Dictionary<Object, Object> map)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    object v = f.GetValue(target);
                    if (v is Object o && map.TryGetValue(o, out Object n)) f.SetValue(target, n);
                    else if (v is Object[] arr)
                    {
                        Array copy = (Array)arr.Clone();
                        for (int i = 0; i < arr.Length; i++)
                            if (arr[i] is Object e && map.TryGetValue(e, out Object ne)) copy.SetValue(ne, i);
                        f.SetValue(target, copy);
                    }
                }
            }
        }
    }
}
